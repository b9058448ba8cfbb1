/*
 * Keeps the identity strings, firmware details and a flash backup buffer for one connected device,
 * where the buffer holds one byte array per bulk. Setting BulkCount allocates that buffer, so it
 * must come before FillFlashBackupBytesArrayEachBulk copies each received bulk into its slot. When
 * bulk 0 arrives in the longer old layout, its terminal and size bytes are moved to the new
 * offsets, so later readers only use offsets 50 and 51.
 */
using System;

namespace SoltaVio
{
    [Serializable]
    public class DeviceInfo
    {
        /// <summary>
        /// A first bulk longer than this many bytes is treated as the old layout and gets its
        /// terminal and size bytes copied to the new positions.
        /// </summary>
        const int BulkSizeNewProtocol = 63;
        /// <summary>
        /// Old and new byte offsets of the terminal and size values in bulk 0; the old ones lie
        /// beyond the new layout's length.
        /// </summary>
        public const int TerminalLocationOld = 65;
        public const int TerminalLocationNew = 50;
        public const int SizeLocationOld = 66;
        public const int SizeLocationNew = 51;
        private string _deviceName;
        private string _bootloaderNumber;
        private string _firmwareNumber;
        private string _usbSerial;
        private string _matrixSerial;
        private string _terminal;

        private string _size;
        private int _bulkCount;
        private FWInfo _FWInfo;
        private byte[][] _flashBackupBytesArray;
        private string _currentFirmwareVersionFileName;
        private string _availableFirmwareVersionFileName;



        public DeviceInfo()
        { }


        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }

        public string BootloaderNumber
        {
            get { return _bootloaderNumber; }
            set { _bootloaderNumber = value; }
        }

        public string FirmwareNumber
        {
            get { return _firmwareNumber; }
            set { _firmwareNumber = value; }
        }

        public string UsbSerial
        {
            get { return _usbSerial; }
            set { _usbSerial = value; }
        }

        public string MatrixSerial
        {
            get { return _matrixSerial; }
            set { _matrixSerial = value; }
        }

        public string Terminal
        {
            get { return _terminal; }
            set { _terminal = value; }
        }

        public string Size
        {
            // Parses the stored text and adds one, so a stored "7" reads back as "8", and a null
            // value converts to 0 and reads back as "1". Text that is not a number throws
            // FormatException.
            get { return (Convert.ToInt32(_size) + 1).ToString(); }
            set { _size = value; }
        }

        public int BulkCount
        {
            get { return _bulkCount; }
            // Each set allocates a new, zeroed buffer of that many bulks, so any bytes already
            // filled in are lost.
            set { _bulkCount = value;InitFlashBackupBytesArray(value);}
        }

        public FWInfo GetFWInfo
        {
            get { return _FWInfo; }
            set { _FWInfo = value; }
        }

        public byte[][] FlashBackupBytesArray
        {
            // The setter replaces the buffer as given, without BulkCount or any check on the bulk
            // sizes.
            get { return _flashBackupBytesArray; }
            set { _flashBackupBytesArray = value; }
        }

        public string CurrentFirmwareVersionFileName
        {
            get { return _currentFirmwareVersionFileName; }
            set { _currentFirmwareVersionFileName = value; }
        }
        public string AvailableFirmwareVersionFileName
        {
            get { return _availableFirmwareVersionFileName; }
            set { _availableFirmwareVersionFileName = value; }
        }

        private void InitFlashBackupBytesArray(int size)
        {
            // Each bulk gets Set.calibrationMatrixPacketSize bytes; a count of zero gives an empty
            // array and a negative one throws.
            _flashBackupBytesArray = new byte[size][];
            for (int i = 0; i < size; i++)
            {
                _flashBackupBytesArray[i] = new byte[(int)Set.calibrationMatrixPacketSize];
            }
        }

        /// <summary>
        /// Copies the bytes into the start of the chosen bulk's 67-byte slot. The bulk index must
        /// be below BulkCount, and more than 67 bytes throws IndexOutOfRangeException.
        /// </summary>
        public void FillFlashBackupBytesArrayEachBulk(int bulk,byte []bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                _flashBackupBytesArray[bulk][i] = bytes[i];
            }
            if(bulk==0 && bytes.Length>BulkSizeNewProtocol)
            {
                // This runs after the copy loop so that it overwrites offsets 50 and 51. For
                // example, with a 67-byte bulk 0, byte 65 goes to offset 50 and byte 66 goes to
                // offset 51.
                _flashBackupBytesArray[bulk][TerminalLocationNew] = bytes[TerminalLocationOld];
                _flashBackupBytesArray[bulk][SizeLocationNew] = bytes[SizeLocationOld];
            }
        }
    }
}
