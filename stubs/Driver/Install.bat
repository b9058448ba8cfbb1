#!/bin/sh
# Stand-in for the vendor's Windows driver tool Install.bat: this system needs no driver for the unit.
echo "Install.bat: stand-in for the Windows driver tool; nothing to do here."
