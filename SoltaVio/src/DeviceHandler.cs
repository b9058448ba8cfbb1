/*
 * Talks to a USB device through the native mpusbapi.dll. It opens one read handle and one write
 * handle on a fixed endpoint, sends short command packets that start with a message-type byte and
 * a command byte, and copies replies out of a shared scratch buffer. Every native call runs under
 * one static lock, so all instances are serialized. Handles start at -1. GetFlashTableByBulk and
 * UpdateFirmware open them through RefreshDeviceHandler; the other request methods use them as
 * they are. SetDeviceToBootLoaderMode and CloseDeviceHandler reset them to -1. Bootloader
 * detection and firmware download go through a BootLoaderIF instance, whose progress is passed on
 * as WriteProccessPercentEvent.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BootLoader;



namespace SoltaVio
{
    public class DeviceHandler
    {
        #region Dll Consts
        /// <summary>
        /// Endpoint name passed to every MPUSBOpen call; the read and write handles both use it and
        /// differ only in the direction argument.
        /// </summary>
        private const string _ep = @"\MCHP_EP1";
        /// <summary>
        /// Device filter string used both for counting devices and for opening handles.
        /// </summary>
        private static string _pidVid = "vid_04B4&pid_1005";
        #endregion

        #region Dll Functions
        /// <summary>
        /// Each import binds to an underscore-prefixed export of mpusbapi.dll with the Cdecl
        /// convention, so the EntryPoint names must match the DLL's exports exactly.
        /// </summary>
        [DllImport(@"DLLs\mpusbapi.dll", EntryPoint = "_MPUSBGetDLLVersion", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MPUSBGetDLLVersion();
        [DllImport(@"DLLs\mpusbapi.dll", EntryPoint = "_MPUSBGetDeviceCount", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MPUSBGetDeviceCount(string VID_PID);
        /// <summary>
        /// The code treats a returned -1 as a failed open; direction 1 opens the read handle and 0
        /// the write handle.
        /// </summary>
        [DllImport(@"DLLs\mpusbapi.dll", EntryPoint = "_MPUSBOpen", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MPUSBOpen(int Instance_number, string VID_PID, string EP, int ReadWrite_Dir, int Reserved_Dll);
        [DllImport(@"DLLs\mpusbapi.dll", EntryPoint = "_MPUSBClose", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool MPUSBClose(int Handle);
        /// <summary>
        /// Read and Write report the transferred byte count through the ref argument, and callers
        /// check that count rather than the return value.
        /// </summary>
        [DllImport(@"DLLs\mpusbapi.dll", EntryPoint = "_MPUSBRead", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MPUSBRead(int USBHandle, byte[] ReadDataBuffer, int ReadDataBufferSize, ref int pReceivedByteSize, int Milliseconds);
        [DllImport(@"DLLs\mpusbapi.dll", EntryPoint = "_MPUSBWrite", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MPUSBWrite(int USBHandle, byte[] WriteDataBuffer, int WriteDataBufferSize, ref int pReceivedByteSize, int Milliseconds);
        #endregion

        #region Events & Delegets
        public delegate void WriteProccessPercent(object sender, double percent);
        public event WriteProccessPercent WriteProccessPercentEvent;
        public delegate void DeviceInBootloaderMode();
        public event DeviceInBootloaderMode DeviceInBootloaderModeEvent;
        #endregion
        #region Fields
        /// <summary>
        /// Static, so this lock is shared by every instance and by GetDeviceCount. The nested lock
        /// statements on it in one thread do not block, because Monitor locks are reentrant.
        /// </summary>
        static object _objectSinchonisation = new object();
        /// <summary>
        /// -1 means closed. The field is volatile, so reads outside the lock, such as
        /// RefreshDeviceHandler's final check, see the latest value.
        /// </summary>
        volatile int _usbHandleRead = -1;
        volatile int _usbHandleWrite = -1;
        /// <summary>
        /// Device instance that GetFlashTableByBulk and UpdateFirmware pass to
        /// RefreshDeviceHandler.
        /// </summary>
        private int _indexActiveDevice = 0;
        /// <summary>
        /// 200-byte reply buffer. It is created only in GetFwPicVer and reused by
        /// GetFlashTableByBulk, so a version read must come first for flash reads to have a buffer.
        /// </summary>
        byte[] _tmpReceivedBytes;
        /// <summary>
        /// Holds the start time while SaveFlasBulkToDavice's write is under way, and
        /// DateTime.MinValue otherwise.
        /// </summary>
        DateTime _timeCall_mpusbapiDll = DateTime.MinValue;
        BootLoader.BootLoaderIF _bootloader = null;
        #endregion

        /// <summary>
        /// Creates the bootloader interface and routes its progress into WriteProccessPercentEvent;
        /// DataChanged goes to a handler that does nothing.
        /// </summary>
        public DeviceHandler()
        {
            _bootloader = new BootLoaderIF();
            _bootloader.WriteProccess += new BootLoaderIF.WriteProccessEventHandler(OnWriteProccessPercentEvent);
            _bootloader.DataChanged += new BootLoaderIF.DataChangedEventHandler(Bootloader_DataChanged);
        }
        ~DeviceHandler()
        {

        }

        /// <summary>
        /// Raises DeviceInBootloaderModeEvent only when it has subscribers; GetFwPicVer calls it
        /// when it finds the device in bootloader mode.
        /// </summary>
        public virtual void OnDeviceInBootloaderModeEvent()
        {
            if (DeviceInBootloaderModeEvent != null)
            {
                DeviceInBootloaderModeEvent();
            }
        }

        private void Bootloader_DataChanged(object sender, string comment)
        {
        }

        /// <summary>
        /// Passes bootloader write progress on with the original sender, so listeners see the
        /// BootLoaderIF instance as the sender.
        /// </summary>
        public virtual void OnWriteProccessPercentEvent(object sender, double percent)
        {
            if (WriteProccessPercentEvent != null)
            {
                WriteProccessPercentEvent(sender, percent);
            }
        }

        #region Public Function
        /// <summary>
        /// Counts attached devices that match the device filter and needs no open handle.
        /// </summary>
        public static int GetDeviceCount()
        {
            lock (_objectSinchonisation)
            {
                return MPUSBGetDeviceCount(_pidVid);
            }
        }

        /// <summary>
        /// Opens only the handles that are still -1, so a call with both handles open just returns
        /// true. It returns true only when both are open. If one opens and the other returns -1,
        /// the open one stays open and the next call retries only the other. Exceptions are logged
        /// and give false.
        /// </summary>
        public bool RefreshDeviceHandler(int indexDeviceDll)
        {
            try
            {
                lock (_objectSinchonisation)
                {
                    // open the dll
                    if (_usbHandleRead == -1)
                    {
                        _usbHandleRead = MPUSBOpen(indexDeviceDll, _pidVid, _ep, 1, 0);
                    }
                    if (_usbHandleWrite == -1)
                    {
                        _usbHandleWrite = MPUSBOpen(indexDeviceDll, _pidVid, _ep, 0, 0);

                    }
                }
                if (_usbHandleRead != -1 && _usbHandleWrite != -1)
                {
                    return true;

                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                global::Utils.Logger.Instance.LogError(ex.Message);
                return false;
            }
        }

        public void CloseDeviceHandler()
        {
            try
            {
                lock (_objectSinchonisation)
                {
                    // Closes both handles when either is open, even if the other is still -1. Both
                    // are then reset, so a later RefreshDeviceHandler reopens them.
                    if (_usbHandleRead != -1 || _usbHandleWrite != -1)
                    {
                        MPUSBClose(_usbHandleRead);
                        MPUSBClose(_usbHandleWrite);
                    }
                    _usbHandleRead = -1;
                    _usbHandleWrite = -1;
                }
            }
            catch (Exception ex)
            {
                global::Utils.Logger.Instance.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Sends the two-byte version request and returns a copy of the reply. Returns null if the
        /// request was not fully written, no reply came or the device was found in bootloader mode.
        /// </summary>
        public byte[] GetFwPicVer(int indexDeviceDll)
        {
            byte[] retArray = null;
            lock (_objectSinchonisation)
            {
                byte[] buffer = null;
                try
                {
                    int byteReceived = 0;
                    int readCounter = 0;
                    // A fresh buffer on each call; GetFlashTableByBulk also reads into this
                    // buffer.
                    _tmpReceivedBytes = new byte[200];
                    buffer = new byte[2];
                    // Request packet: message type, then the command byte, with no payload.
                    buffer[0] = (byte)M_T.mtPcToPic;
                    buffer[1] = (byte)CMD.readMicrocontrollerFWRev;
                    lock (_objectSinchonisation)
                    {
                        // Uses the write handle as it is. This method does not open handles, so
                        // RefreshDeviceHandler must have succeeded beforehand.
                        MPUSBWrite(_usbHandleWrite, buffer, 2, ref byteReceived, 500);
                    }
                    // byteReceived now holds the count written, and its value of 2, being below 4,
                    // also lets the read loop start.
                    if (byteReceived != 2)
                    {
                        return null;
                    }
                    // Runs up to nine reads, because readCounter values 0 to 8 pass the
                    // post-increment test. A reply counts only when it is 4 to 60 bytes. Example:
                    // a first read of 12 bytes ends the loop at once, while a read of 0 bytes
                    // tries again.
                    while ((readCounter++ <= 8) && ((byteReceived < 4) || (byteReceived > 60)))
                    {
                        try
                        {
                            lock (_objectSinchonisation)
                            {
                                MPUSBRead(_usbHandleRead, _tmpReceivedBytes, 200, ref byteReceived, 1000);
                            }
                        }
                        catch (Exception)
                        {
                            string ver, date;
                            // A read that throws leads to a bootloader query. The event is raised
                            // if the device is in bootloader mode, and null is returned either way
                            // without logging.
                            bool isInBootLoader = _bootloader.IsInBootLoader((uint)_usbHandleWrite, out ver, out date);
                            if (isInBootLoader)
                            {
                                OnDeviceInBootloaderModeEvent();
                            }
                            return null;
                        }
                    }
                    // When no read gave a reply, bootloader mode is reported through the event.
                    // Otherwise the thrown exception is caught below and logged, and null returned.
                    if ((byteReceived < 4) || (byteReceived > 60))
                    {
                        
                        string ver, date;
                        bool isInBootLoader = _bootloader.IsInBootLoader((uint)_usbHandleWrite, out ver, out date);
                        if (isInBootLoader)
                        {
                            OnDeviceInBootloaderModeEvent();
                        }
                        else
                        {
                            throw new Exception("Too many errors. cannot detect device");
                        }
                        return null;
                    }
                    // Copies exactly the received bytes, so the caller gets an array the length of
                    // the reply rather than the 200-byte buffer.
                    buffer = new byte[byteReceived];
                    for (int i = 0; i < byteReceived; ++i)
                    {
                        buffer[i] = _tmpReceivedBytes[i];
                    }
                }
                catch (Exception ex)
                {
                    global::Utils.Logger.Instance.LogError(ex.Message);
                    buffer = null;
                }
                retArray = buffer;
            }
            return retArray;
        }

        public byte[] GetFlashTableByBulk(byte bulkNumber)
        {
            byte[] retArray = null;
            lock (_objectSinchonisation)
            {
                try
                {
                    // Opens the handles if needed before sending; an open failure returns null
                    // without logging.
                    if (!RefreshDeviceHandler(_indexActiveDevice))
                    {
                        return null;
                    }
                    int byteReceived = 0;
                    int readCounter = 0;
                    byte[] buffer = new byte[3];
                    buffer[0] = (byte)M_T.mtPcToPic;
                    buffer[1] = (byte)CMD.readWriteFlash;
                    // Three-byte request: message type, flash read command and the caller's bulk
                    // number.
                    buffer[2] = bulkNumber;
                    lock (_objectSinchonisation)
                    {
                        MPUSBWrite(_usbHandleWrite, buffer, 3, ref byteReceived, 500);
                    }
                    if (byteReceived != 3)
                    {
                        return null;
                    }

                    // Needs at least 50 bytes. The check inside the loop returns null once the
                    // eighth read is still short, so at most eight reads run, each with a 500 ms
                    // timeout. Example: replies of 0, 0 and 64 bytes end the loop on the third
                    // read and return 64 bytes.
                    while ((readCounter++ <= 8) && (byteReceived < 50))
                    {
                        try
                        {
                            lock (_objectSinchonisation)
                            {
                                MPUSBRead(_usbHandleRead, _tmpReceivedBytes, 200, ref byteReceived, 500);
                            }
                        }
                        catch (Exception)
                        {
                            // A read that throws returns null with no logging and no bootloader
                            // check, unlike in GetFwPicVer.
                            return null;
                        }
                        if (readCounter >= 8 && byteReceived < 50)
                        {
                            return null;
                        }
                    }
                    buffer = new byte[byteReceived];
                    for (int i = 0; i < byteReceived; ++i)
                    {
                        buffer[i] = _tmpReceivedBytes[i];
                    }
                    retArray = buffer;
                }
                catch (Exception ex)
                {
                    global::Utils.Logger.Instance.LogError(ex.Message);
                }
            }
            return retArray;
        }

        /// <summary>
        /// Sends the bootloader command, then closes and resets both handles, so the next
        /// RefreshDeviceHandler must reopen them. The written count is not checked, so true means
        /// only that nothing threw.
        /// </summary>
        public bool SetDeviceToBootLoaderMode()
        {
            lock (_objectSinchonisation)
            {
                try
                {
                    int byteReceived = 0;
                    byte[] writeComand = new byte[2];
                    writeComand[0] = (byte)M_T.mtPcToPic;
                    writeComand[1] = (byte)CMD.bootLoaderMode;
                    lock (_objectSinchonisation)
                    {
                        MPUSBWrite(_usbHandleWrite, writeComand, 2, ref byteReceived, 500);
                    }
                    if (_usbHandleRead != -1 || _usbHandleWrite != -1)
                    {
                        MPUSBClose(_usbHandleRead);
                        MPUSBClose(_usbHandleWrite);
                        _usbHandleRead = -1;
                        _usbHandleWrite = -1;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    global::Utils.Logger.Instance.LogError(ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Overwrites the first three bytes of the caller's array with the header (message type,
        /// flash write command, bulk number), so the payload must start at index 3. The first
        /// calibrationMatrixPacketSize bytes of data are sent, and only the write itself is locked.
        /// Returns true only when the whole packet was written; exceptions give false without
        /// logging.
        /// </summary>
        public bool SaveFlasBulkToDavice(byte bulkNumber, byte[] data)
        {
            try
            {
                int byteReceived = 0;
                data[0] = (byte)M_T.mtPcToPic;
                data[1] = (byte)CMD.writeToFlash;
                data[2] = bulkNumber;
                _timeCall_mpusbapiDll = DateTime.Now;
                lock (_objectSinchonisation)
                {
                    MPUSBWrite(_usbHandleWrite, data, (int)Set.calibrationMatrixPacketSize, ref byteReceived, 500);
                }
                _timeCall_mpusbapiDll = DateTime.MinValue;
                if (byteReceived != (int)Set.calibrationMatrixPacketSize)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the handles, ignoring the result, then asks up to three times whether the device
        /// is in bootloader mode, stopping at the first yes. Only then is the named file under the
        /// UpdateFW folder downloaded. The result says whether bootloader mode was found;
        /// exceptions are logged and give false.
        /// </summary>
        public bool UpdateFirmware(DeviceInfo di)
        {
            lock (_objectSinchonisation)
            {
                try
                {
                    RefreshDeviceHandler(_indexActiveDevice);
                    bool isInBootLoader = false;
                    int counter = 0;
                    for (; !isInBootLoader && counter < 3; ++counter)
                    {
                        isInBootLoader = this.CheckIsInBootLoader;
                    }
                    if (isInBootLoader)
                    {
                        string filePath = @"UpdateFW\" + di.AvailableFirmwareVersionFileName;
                        _bootloader.DownloadFirmware((uint)_usbHandleWrite, filePath);
                    }
                    return isInBootLoader;
                }
                catch (Exception ex)
                {
                    global::Utils.Logger.Instance.LogError(ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Each access queries the device through the write handle and discards the reported
        /// version and date. The property takes no lock itself, so callers other than
        /// UpdateFirmware run it outside the shared lock.
        /// </summary>
        public bool CheckIsInBootLoader
        {
            get
            {
                string ver = String.Empty;
                string date = String.Empty;
                return _bootloader.IsInBootLoader((uint)_usbHandleWrite, out ver, out date);
            }
        }

        /// <summary>
        /// Downloads the firmware at once, without opening handles or checking bootloader mode, so
        /// the caller must make sure the write handle is open and the device is ready. Returns true
        /// when the download does not throw.
        /// </summary>
        public bool UpdateFirmwareImmediate(DeviceInfo di)
        {
            lock (_objectSinchonisation)
            {
                try
                {
                    string filePath = @"UpdateFW\" + di.AvailableFirmwareVersionFileName;
                    _bootloader.DownloadFirmware((uint)_usbHandleWrite, filePath);
                    return true;
                }
                catch (Exception ex)
                {
                    global::Utils.Logger.Instance.LogError(ex.Message);
                    return false;
                }
            }
        }

        #endregion
    }
}
