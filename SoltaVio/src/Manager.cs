/*
 * Keeps a hidden form that watches for an attached device on a background thread, reads its
 * information and flash tables through DeviceHandler and DataProcessing, and reports results to
 * the GUI through events. A polling thread calls OpenDevice every 500 ms. When the device count
 * changes, OpenDevice reads device 0 through GetDeviceInfo and ReadDeviceFlashCard and raises
 * FillDeviceInfoGUIEvent. UpdataFirmware saves the read information to an XML backup, burns new
 * firmware and sets _isBootloaderBurn. The next count change then makes OpenDevice write the
 * backed-up flash bulks back to the device. Most shared state is guarded by _objectSinchonisation,
 * and the constructor must have run before polling, since OpenDevice does nothing until the window
 * handle exists.
 */
using System;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Threading;
using System.Management;
using SoltaVio;
using Utils;

namespace SoltaVio
{
    /// <summary>
    /// Derives from Form only so that it has a window handle, which lets calls be marshalled
    /// through Invoke; InitializeComponent keeps the window transparent and out of the taskbar.
    /// </summary>
    public class Manager : System.Windows.Forms.Form
    {        
        #region FillDeviceInfoGUI events
        /// <summary>
        /// Carries null when no device is attached or a read failed, together with the error code
        /// left by the most recent GetDeviceInfo call.
        /// </summary>
        public delegate void FillDeviceInfoGUI(DeviceInfo di, ApplicationErrorCodes errorCode);
        public event FillDeviceInfoGUI FillDeviceInfoGUIEvent;
        #endregion

        #region WriteProccessPercentManagerEvents events
        /// <summary>
        /// Relays the progress percentage reported by DeviceHandler while firmware is written.
        /// </summary>
        public delegate void WriteProccessPercentManager(Object sender, double percent);
        public event WriteProccessPercentManager WriteProccessPercentManagerEvent;        
        #endregion

        #region SendMessage Events
        public delegate void SendMessage(string msg, string title);
        public event SendMessage SendMessageEvent;
        #endregion

        #region DeviceInBootloaderMode Events
        /// <summary>
        /// Raised when DeviceHandler reports that the device entered bootloader mode.
        /// </summary>
        public delegate void DeviceInBootloaderModeManager();
        public event DeviceInBootloaderModeManager DeviceInBootloaderModeManagerEvent;
        #endregion        

        #region ChangePanelsVisiblity Events
        /// <summary>
        /// OpenDevice raises this with false when the device is in bootloader mode and its
        /// information cannot be read.
        /// </summary>
        public delegate void ChangePanelsVisiblity(bool isMainVis);
        public event ChangePanelsVisiblity ChangePanelsVisiblityEvent;
        #endregion

        /// <summary>
        /// Wraps DeviceHandler.GetDeviceCount so OpenDevice can run the count on the form's own
        /// thread through Invoke.
        /// </summary>
        private DelegateGetNumberDevices _delegateGetNumberDevices;
        private DelegateIsDeviceInWork _delegateIsDeviceInWork;

        public delegate int DelegateGetNumberDevices();
        public delegate bool DelegateIsDeviceInWork();
        public delegate ThreadDeviceState DelegateGetThreadDeviceState();
        /// <summary>
        /// Lock shared by the getters below, UpdataFirmware, UpdateFirmwareWhenInBootloaderMode,
        /// the restore from backup and the close path in OpenDevice.
        /// </summary>
        private object _objectSinchonisation = new object();

        /// <summary>
        /// Condition of the polling loop; once it is false, exceptions caught in OpenDevice are
        /// also dropped without a message.
        /// </summary>
        private bool _threadRun = true;
        public bool ThreadRun
        {
            get
            {
                lock (_objectSinchonisation)
                {
                    return _threadRun;
                }
            }
            set { _threadRun = value; }

        }

        private DelegateGetThreadDeviceState _delegateGetThreadDeviceState;
        /// <summary>
        /// Set on each successful flash-info read in GetDeviceInfo and sent with every
        /// FillDeviceInfoGUIEvent, so a null report carries the last value.
        /// </summary>
        private ApplicationErrorCodes _appErrorCode;
        /// <summary>
        /// Backup name with its .xml suffix; OpenDevice passes it to the restore after a bootloader
        /// burn, and the restore looks it up inside the "Save" folder.
        /// </summary>
        private string _backupFileName = "";
        #region Member Fields

        /// <summary>
        /// A flash-info reply of exactly this many bytes marks a device whose firmware cannot be
        /// updated.
        /// </summary>
        public const int OLD_DEVICES_RECIEVE_COUNTS = 4;

        private DataProcessing _dataProcessing;

        private DeviceInfo _deviceInfo;
        /// <summary>
        /// Last device count seen; OpenDevice acts only when a new count differs from it.
        /// </summary>
        private int _numOfDevices = 0;
        protected DeviceHandler _deviceHandler;

        private ProcessState _processState;

        private bool _isInBootloaderMode = false;
        private bool _isBootloaderBurn = false;
        private System.Threading.Thread _threadDeviceConnected;
        private gwXML _gwXML;
        private bool _isDeviceInWork;
        private ThreadDeviceState _threadDeviceState;        
        #endregion Member Fields
        #region Constructor

        /// <summary>
        /// Show creates the window handle that Invoke in OpenDevice needs, and Hide follows at
        /// once; DeviceHandler events are relayed through this form's own events.
        /// </summary>
        public Manager()
        {
            InitializeComponent();
            Show();
            _gwXML = new gwXML();
            _deviceHandler = new DeviceHandler();
            _deviceHandler.WriteProccessPercentEvent += new DeviceHandler.WriteProccessPercent(OnWriteProccessPercentManagerEvent);
            _deviceHandler.DeviceInBootloaderModeEvent += new DeviceHandler.DeviceInBootloaderMode(OnDeviceInBootloaderModeManagerEvent);
            _dataProcessing = new DataProcessing();

            _delegateIsDeviceInWork = new DelegateIsDeviceInWork(IsDeviceInWork);
            _delegateGetNumberDevices = new DelegateGetNumberDevices(DeviceHandler.GetDeviceCount);
            _delegateGetThreadDeviceState = new DelegateGetThreadDeviceState(GetThreadDeviceState);
            Hide();
        }

        #endregion Constructor
        #region Delegates

        public bool IsDeviceInWork()
        {
            lock (_objectSinchonisation)
            {
                return _isDeviceInWork;
            }
        }

        public ThreadDeviceState GetThreadDeviceState()
        {
            lock (_objectSinchonisation)
            {
                return _threadDeviceState;
            }
        }
        #endregion Delegates

        #region Events
                
        public void OnFillDeviceInfoGUIEvent(DeviceInfo di)
        {

            if (FillDeviceInfoGUIEvent != null)
            {
                this.FillDeviceInfoGUIEvent(di, _appErrorCode);
            }
            
        }

        public void OnWriteProccessPercentManagerEvent(object sender, double percent)
        {
            if (WriteProccessPercentManagerEvent != null)
            {
                this.WriteProccessPercentManagerEvent(sender, percent);
            }
        }


        /// <summary>
        /// The bootloader flag is set only when a listener is attached; without one the event is
        /// ignored entirely.
        /// </summary>
        public void OnDeviceInBootloaderModeManagerEvent()
        {
            if (DeviceInBootloaderModeManagerEvent != null)
            {
                _isInBootloaderMode = true;
                this.DeviceInBootloaderModeManagerEvent();
            }
        }
        public void OnChangePanelsVisiblityEvent(bool isMainVis)
        {
            if (ChangePanelsVisiblityEvent != null)
            {
                ChangePanelsVisiblityEvent(isMainVis);
            }
        }
        public void OnSendMessageEvent(string msg, string title)
        {
            if (SendMessageEvent != null)
            {
                this.SendMessageEvent(msg, title);
            }
        }
        #endregion Events
        #region Property

        /// <summary>
        /// Write-only, so callers can force the state that UpdataFirmware checks before burning.
        /// </summary>
        public ProcessState SetProcessState
        {
            set { _processState = value; }
        }

        #endregion Property

        #region Methods
        /// <summary>
        /// Open All the Supported Devices attached to the system
        /// and Fill the array of Device status structures accordingly
        /// </summary>
        public void OpenDevice()
        {
            try
            {
                if (this.IsHandleCreated)
                {
                    // Invoke blocks the polling thread until the count runs on the form's thread;
                    // e.g. a previous count of 0 and a new count of 1 reads device 0, while 1 and
                    // 1 does nothing.
                    int numOfDevices = (int)this.Invoke(_delegateGetNumberDevices);
                    if (_numOfDevices != numOfDevices)
                    {
                        _numOfDevices = numOfDevices;

                        if (_numOfDevices > 0)
                        {
                            _deviceInfo = GetDeviceInfo(0);
                            // Null information while in bootloader mode switches the GUI panels
                            // instead of reporting; the count is already stored, so there is no
                            // retry until it changes again.
                            if (_deviceInfo == null && _isInBootloaderMode)
                            {
                                OnChangePanelsVisiblityEvent(false);                                
                                return;
                            }
                            // After a firmware burn the device comes back as a new count change,
                            // so its saved flash information is written back here and the backup
                            // is deleted on success.
                            if (_isBootloaderBurn)
                            {
                                this.SaveDeviceInformationToDeviceFromBackupFile(this._backupFileName,true);
                                _isBootloaderBurn = false;                                
                            }
                            OnFillDeviceInfoGUIEvent(_deviceInfo);
                        }
                        else
                        {
                            // All devices are gone, so the handle is closed and the GUI is told
                            // there is no device. The lock keeps both from an update in progress.
                            lock (_objectSinchonisation)
                            {
                                _deviceHandler.CloseDeviceHandler();
                                _deviceInfo = null;
                            }
                            OnFillDeviceInfoGUIEvent(null);
                            _isDeviceInWork = false;                            
                        }
                    }                    
                }                
            }
            catch (Exception ex)
            {                                
                if (this.ThreadRun)
                {
                    _processState = ProcessState.ErrorReadingDevice;                    
                    OnSendMessageEvent(FormMain._resourceMain.GetString("ErrorReadingDevice"), "Error");
                    Logger.Instance.LogError(ex.Message);
                }
                               
            }
            // Clears the bootloader flag after each poll that reaches this point; the early return
            // for the panel switch skips it.
            if(_isInBootloaderMode)
                _isInBootloaderMode = false;
        }


        /// <summary>
        /// Get Device Information from the device.
        /// </summary>
        /// <returns></returns>

        private DeviceInfo GetDeviceInfo( int indexDeviceDll)
        {
            // Refreshes the handle, rejects bootloader mode, reads and parses the flash info, then
            // reads every flash bulk; any failure returns null, usually after an error message.
            try
            {
                DeviceInfo di = null;

                if (!_deviceHandler.RefreshDeviceHandler(indexDeviceDll))
                {
                    _processState = ProcessState.ErrorReadingDevice;                    
                    OnSendMessageEvent(FormMain._resourceMain.GetString("ErrorReadingDevice"), "Error");
                    return null;
                }

                // A device in bootloader mode returns null without a message, and the flag lets
                // OpenDevice switch panels.
                if (_deviceHandler.CheckIsInBootLoader)
                {
                    _isInBootloaderMode = true;
                    return null;
                }
                
                //Get Flash info from the device
                byte[] deviceFlashInfoData = _deviceHandler.GetFwPicVer(indexDeviceDll);

                if (deviceFlashInfoData==null || deviceFlashInfoData.Length == 0)
                {
                    _processState = ProcessState.ErrorReadingDevice;                    
                    
                    // In bootloader mode the empty reply is expected, so the messages are
                    // suppressed.
                    if(!_isInBootloaderMode)
                    {
                        OnSendMessageEvent(FormMain._resourceMain.GetString("ErrorReadingDevice"), "Error");
                        OnSendMessageEvent(FormMain._resourceMain.GetString("DisconnectConnectDevice"), "Warning");
                        
                        
                    }
                    return null;
                }
                // An old device is still parsed and shown; only the error code and a warning box
                // differ.
                if (deviceFlashInfoData.Length == OLD_DEVICES_RECIEVE_COUNTS)
                {
                    _appErrorCode = ApplicationErrorCodes.DeviceUpdateNotSupported;
                    MessageBox.Show("This device does not support firware update.\nPlease contact your vendor for more information.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                {
                    _appErrorCode = ApplicationErrorCodes.NoError;
                }
                
                //Parse it
                di = _dataProcessing.GetDeviceInfo(deviceFlashInfoData);
                if (di == null)
                {
                    _processState = ProcessState.ErrorReadingDevice;
                    
                    OnSendMessageEvent(FormMain._resourceMain.GetString("ErrorReadingDevice"), "Error");                    
                    return null;
                }

                //Retrieve the rest of Device Information from the FLASH
                if (!ReadDeviceFlashCard(ref di))
                {
                    _processState = ProcessState.ErrorReadingDevice;
                    OnSendMessageEvent(FormMain._resourceMain.GetString("ErrorReadingDevice"), "Error");
                    return null;
                }

                // The device is ready to update unless no firmware file is available; right after
                // a bootloader burn it stays ready.
                _processState = ProcessState.DeviceReadAndReadyToUpdate;


                if (string.IsNullOrEmpty(di.AvailableFirmwareVersionFileName) && !_isBootloaderBurn)
                {
                    _processState = ProcessState.DeviceReadNoUpdateAvailable;
                }
                return di;
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Retrieve from the Device Information Table in Flash
        /// device information..
        /// </summary>
        /// <param name="di"></param>
        /// <returns></returns>
        private bool ReadDeviceFlashCard(ref DeviceInfo di)
        {
            try
            {                
                // Bulks are numbered from 1 but stored from slot 0; e.g. BulkCount 3 reads bulks
                // 1, 2 and 3 into slots 0, 1 and 2.
                for (int i = 1; i <= di.BulkCount; i++)
                {
                    //Read the flash tabel , this function will pass use a CBW to the device telling it the bulk and the file which requested.
                    byte[] flashTableArray = _deviceHandler.GetFlashTableByBulk((byte)i);
                    //Save the data in the Processed byte matrix
                    di.FillFlashBackupBytesArrayEachBulk(i - 1, flashTableArray);
                    // Serials, terminal and size are taken from the bulk whose number matches the
                    // DeviceInformationSizes constant, so they stay unset if BulkCount is smaller
                    // than it.
                    if (i == (int)DeviceInformationSizes.MatrixBulkNumber)
                    {
                        di.MatrixSerial = _dataProcessing.GetDeviceMatrixSerial(flashTableArray);
                        di.Terminal = _dataProcessing.GetDeviceTerminal(flashTableArray);
                        di.Size = _dataProcessing.GetDeviceSize(flashTableArray);

                    }
                    if (i == (int)DeviceInformationSizes.USBBulkNumber)
                    {                        
                        di.UsbSerial = _dataProcessing.GetDeviceUSBSerial(flashTableArray);
                    }
                    



                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex.Message);
                return false;                
            }

        }



        /// <summary>
        /// Send the firwmware to device
        /// </summary>
        /// <returns>true for userUpadte Approved, false otherwise.</returns>
        public bool UpdataFirmware()
        {            
            // Only acts in DeviceReadAndReadyToUpdate with device information present; otherwise
            // it returns false without a message.
            bool retValue = false;
            
            try
            {
                // The lock is held for the whole backup and burn, including the two-second sleep,
                // so the lock-guarded getters wait until the burn ends.
                lock (_objectSinchonisation)
                {
                    if (_processState == ProcessState.DeviceReadAndReadyToUpdate && _deviceInfo != null)
                    {
                        string backupFileName = Utils.GetBackupFileName(_deviceInfo);
                        if (String.IsNullOrEmpty(backupFileName))
                        {
                            _processState = ProcessState.ErrorCreatinBackupFile;
                            this.OnSendMessageEvent(FormMain._resourceMain.GetString("ErrorCreatinBackupFile"), "Error");
                            return retValue;
                        }
                        if (!_gwXML.SerializeObjectNoStatic(_deviceInfo, backupFileName))
                        {
                            _processState = ProcessState.ErrorCreatinBackupFile;
                            this.OnSendMessageEvent(FormMain._resourceMain.GetString("ErrorCreatinBackupFile"), "Error");
                            return retValue;
                        }

                        // The restore name is built from the USB serial, separately from the path
                        // Utils returned for writing the backup.
                        this._backupFileName = _deviceInfo.UsbSerial+ ".xml";                        
                        _isBootloaderBurn = false;

                        this._isDeviceInWork = true;
                        
                        //Set the bootloader mode
                        _deviceHandler.SetDeviceToBootLoaderMode();

                        // Gives the device two seconds after the switch to bootloader mode before
                        // the burn starts.
                        Thread.Sleep(2000);
                        //Burn the new FW
                        retValue = _deviceHandler.UpdateFirmware(_deviceInfo);
                        // Marks the device as coming back from the bootloader; _isBootloaderBurn
                        // then triggers the restore on the next count change in OpenDevice.
                        this._threadDeviceState = ThreadDeviceState.DeviceAfterBL;
                        this._isDeviceInWork = false;
                        _isBootloaderBurn = true;
                    }
                } // End lock
            }
            catch (Exception ex)
            {
                // The backup steps report their own failures above, so an exception here is
                // reported as a failed update.
                Logger.Instance.LogError(ex.Message);
                _processState = ProcessState.ErrorUpdatingDevice;
                this.OnSendMessageEvent(FormMain._resourceMain.GetString("ErrorFirmwareUpdate"), "Error");
                this._isDeviceInWork = false;
                return false;
            }
            return retValue;
        }

        /// <summary>
        /// Burns firmware on a device already in bootloader mode, taking its information from
        /// Save/&lt;fileName&gt;.xml instead of reading the device.
        /// </summary>
        public void UpdateFirmwareWhenInBootloaderMode(string fileName)
        {
            try
            {
                this._backupFileName = fileName + ".xml";
                //Delserialize backup file
                string fileNameBackup = Path.Combine("Save", fileName + ".xml");
                // Without the backup there is no device information to burn with, so the user is
                // told and nothing changes.
                if (!File.Exists(fileNameBackup))
                {
                    this.OnSendMessageEvent(FormMain._resourceMain.GetString("ErrorReadBackupFile"), "Error");
                    return;
                }

                lock (_objectSinchonisation)
                {
                    _deviceInfo = (DeviceInfo)_gwXML.DeserializeObjectNoStatic(fileNameBackup, typeof(DeviceInfo));
                    _deviceHandler.UpdateFirmwareImmediate(_deviceInfo);

                    // Sets the same after-burn flags as UpdataFirmware, so polling restores the
                    // flash bulks once the device reconnects.
                    this._threadDeviceState = ThreadDeviceState.DeviceAfterBL;
                    _isInBootloaderMode = false;
                    _isBootloaderBurn = true;
                }                

            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex.Message);                
            }
        }

        /// <summary>
        /// Callers pass the file name with its .xml suffix; bulks 1 to BulkCount are written back
        /// in order, stopping at the first failure.
        /// </summary>
        private bool SaveDeviceInformationToDevice(string usbSerial)
        {
            try
            {
                //Delserialize backup file
                string fileNameBackup = Path.Combine("Save", usbSerial);
                DeviceInfo di = (DeviceInfo)_gwXML.DeserializeObjectNoStatic(fileNameBackup, typeof(DeviceInfo));
                // A missing backup, an unreadable backup or no bulk array returns false; a
                // BulkCount of 0 also returns false, since retValue never becomes true.
                if (di != null && di.FlashBackupBytesArray != null)
                {
                    //Get the backup data array.
                    byte[][] arrayBytesBackup = di.FlashBackupBytesArray;
                    bool retValue = false;                    
                    // Reopens device 0 before writing, since the device has re-enumerated after
                    // the burn.
                    _deviceHandler.RefreshDeviceHandler(0);
                    for (byte i = 1; i <= di.BulkCount; i++)
                    {
                        retValue = _deviceHandler.SaveFlasBulkToDavice(i, arrayBytesBackup[i - 1]);
                        if (!retValue)
                            break;
                    }
                    return retValue;
                }
                return false;

            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex.Message);
                _processState = ProcessState.ErrorCreatinBackupFile;
                this.OnSendMessageEvent(FormMain._resourceMain.GetString("ErrorCreatinBackupFile"), "Error");
                return false;
            }
        }

        /// <summary>
        /// Writes the backup to the device under the lock, then reports success or failure;
        /// isDelete decides whether a successful restore removes the backup file.
        /// </summary>
        public void SaveDeviceInformationToDeviceFromBackupFile(string usbSerial, bool isDelete)
        {            
            try
            {
                bool retValue = false;                
                lock (_objectSinchonisation)
                {
                    retValue = this.SaveDeviceInformationToDevice(usbSerial);                    
                } // End lock

                if (retValue)
                {
                    this._processState = ProcessState.DeviceUpdateSuccessfully;
                    this.OnSendMessageEvent(FormMain._resourceMain.GetString("DeviceUpdateSuccessfully"), "Information");
                    // Reads the device again, so the GUI shows the information as it stands after
                    // the restore.
                    this.RefreshDeviceInfoGUI();
                    // remove the back up file if everything is OK.
                    if (File.Exists(Path.Combine("Save", usbSerial)))
                    {
                        if(isDelete)
                            File.Delete(Path.Combine("Save", usbSerial));
                    }
                                        
                }
                else
                {
                    _processState = ProcessState.ErrorWritingInfoToDevice;
                    this.OnSendMessageEvent(FormMain._resourceMain.GetString("ErrorWritingInfoToDevice"), "Error");
                }

            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex.Message);                
                _processState = ProcessState.ErrorCreatinBackupFile;
                this.OnSendMessageEvent(FormMain._resourceMain.GetString("ErrorCreatinBackupFile"), "Error");                
            }
            // Reached on success, failure and exception alike, returning the device to its normal
            // working state.
            this._isDeviceInWork = false;           
            this._threadDeviceState = ThreadDeviceState.DeviceWorking;

        }

        /// <summary>
        /// Refresh DeviceInfo for Simple device in GUI.
        /// Call it after to set DeviceInfo
        /// </summary>
        private void RefreshDeviceInfoGUI()
        {
            // Reads device 0 afresh and replaces the stored information, which becomes null if the
            // read fails.
            this._deviceInfo = GetDeviceInfo(0);
            this.OnFillDeviceInfoGUIEvent(this._deviceInfo);
        }


        /// <summary>
        /// Changes only the stored information, and does nothing when no device has been read.
        /// </summary>
        public void ChangeAvailableFirmwareVersionFileName(string fileName)
        {
            if (this._deviceInfo != null)
                this._deviceInfo.AvailableFirmwareVersionFileName = fileName;
        }


        /// <summary>
        /// Starts the polling loop on its own thread; KillNumberOfDevicesThread aborts it.
        /// </summary>
        public void StartNumberOfDevicesThread()
        {
            this._threadDeviceConnected = new Thread(new ThreadStart(GetNumberOfDevicesThread));
            this._threadDeviceConnected.Start();
        }
        public void KillNumberOfDevicesThread()
        {
            this._threadDeviceConnected.Abort();
        }
        public void GetNumberOfDevicesThread()
        {
            //Get the active device if exist.
            
            while (this.ThreadRun)
            {
                // Each pass waits 500 ms and then polls, both under a lock on this form; ThreadRun
                // is checked before every pass.
                lock (this)
                {
                    System.Threading.Thread.Sleep(500);

                    OpenDevice();
                } // End lock
            }
            
        }

        #endregion Methods

        /// <summary>
        /// Zero opacity, no icon and no taskbar entry keep the form invisible while it still owns a
        /// window handle.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Manager
            // 
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Name = "Manager";
            this.Load += new System.EventHandler(this.Manager_Load);
            this.Opacity = 0;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);

        }

        private void Manager_Load(object sender, EventArgs e)
        {

        }
    }
}
