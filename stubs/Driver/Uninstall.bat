#!/bin/sh
# Stand-in for the vendor's Windows driver tool Uninstall.bat: this system needs no driver for the unit.
echo "Uninstall.bat: stand-in for the Windows driver tool; nothing to do here."
