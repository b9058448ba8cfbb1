using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace SoltaVio
{
    /// <summary>
    /// Holds the message-box titles, the backup and update folder names relative to the app folder,
    /// and builds a device's backup file name.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Message title of the message with icon error
        /// </summary>
        public const string msgError = "Error";
        /// <summary>
        /// Message title of the message with icon warning
        /// </summary>
        public const string msgWarning = "Warning";
        /// <summary>
        /// Message title of the message with icon information
        /// </summary>
        public const string msgInfo = "Information";
        /// <summary>
        /// Backup's device folder name in app folder 
        /// </summary>
        public const string SaveBackupPath = "Save\\";
        /// <summary>
        /// Firmware version folder name in app folder
        /// </summary>
        public const string UpdateFirmwarePath = "UpdateFW\\";
        /// <summary>
        /// Firmware application executable name
        /// </summary>
        public const string ExecutableFileName = "SoltaVio.exe";

        /// <summary>
        /// get the backup file name by the device definition
        /// </summary>
        /// <param name="di">the device link</param>
        /// <returns>return the file name - the usb serial number of the device, or empty when there is none</returns>
        public static string GetBackupFileName(DeviceInfo di)
        {
            // Empty string, never null, is the "no backup name" result, so callers must test with
            // string.IsNullOrEmpty rather than against null.
            string fileName = "";
            // A null device or a device without a USB serial yields no name; otherwise the path is
            // relative, e.g. serial "A12" gives "Save\A12.xml".
            if (di != null && !string.IsNullOrEmpty(di.UsbSerial))
                fileName = SaveBackupPath + di.UsbSerial + ".xml";
            // The returned path has no folder of its own, so it resolves against the current
            // working directory unless the caller prefixes the app folder.
            return fileName;
        }
    }
    /// <summary>
    /// this class contain all the informtion about device firmware
    /// </summary>
    [Serializable]
    public struct FWInfo
    {
        /// <summary>
        /// defintion of nutral circut or norml open Circut
        /// </summary>
        private string _fwType;
        /// <summary>
        /// device model is depend on the FWType
        /// </summary>
        private string _fwDeviceModel;
        /// <summary>
        /// CircuitType BralaRex / Smartview
        /// </summary>
        private string _fwCircuitType;
        /// <summary>
        /// TAOS_5 or TAOS_6 see documents for more info
        /// </summary>
        private string _fwSensorType;
        /// <summary>
        /// Version of firmware and the number after 'V' of the firmware file name, the form Vx.x.x
        /// </summary>
        private string _fwVersion;
        /// <summary>
        /// Device name depend on the models and circut type
        /// </summary>
        private string _deviceName;
        /// <summary>
        /// BootloaderNumber are high and low Bootloaders
        /// </summary>
        private string _bootloaderNumber;
        /// <summary>
        /// Firmware number
        /// </summary>
        private string _fwNumber;
        /// <summary>
        /// Maximum Counts of the sensor
        /// </summary>
        private int _maximumCounts;
        /// <summary>
        /// resolution is the counts per inch of the current sensor
        /// </summary>
        private int _resolution;
        /// <summary>
        /// number of sensors in device
        /// </summary>
        private int _numOfSensors;
        /// <summary>
        /// Has no summary; its property describes it as the location number of the different
        /// sensor.
        /// </summary>
        private int _middleSensor;
        /// <summary>
        /// every sensor has different number of segments in differents devices
        /// </summary>
        private int _numOfSegments;
        /// <summary>
        /// the sensors send packet contain the X samples
        /// </summary>
        private int _samplesPerPacket;

      /// <summary>
      /// The DisplayName, Description and Category attributes drive how a PropertyGrid shows each
      /// field; renaming a category regroups the grid.
      /// </summary>
      [DisplayName("Firmware Type")]
      [Description("Gets or sets the firmware type NC/NO")]
        [Category("My Options")]
        public string FwType
        {
            // FWInfo is a struct, so reading it through DeviceInfo.GetFWInfo returns a copy;
            // setting a property on that copy does not change the stored value.
            get { return _fwType; }
            set
            {
                _fwType = value;
            }
        }

        [Description("Gets or sets the device model name")]
      [DisplayName("Device Model")]
        [Category("My Options")]
        public string FwDeviceModel
        {
            get { return _fwDeviceModel; }
            set
            {
                _fwDeviceModel = value;
            }
        }

        [Description("Gets or sets the circuit type")]
      [DisplayName("Circuit Type")]
        [Category("My Options")]
        public string FwCircuitType
        {
            get { return _fwCircuitType; }
            set
            {
                _fwCircuitType = value;
            }
        }

        [Description("Gets or sets the sensor type")]
      [DisplayName("Sensor Type")]
        [Category("My Options")]
        public string FwSensorType
        {
            get { return _fwSensorType; }
            set
            {
                _fwSensorType = value;
            }
        }

        [Description("Gets or sets the version")]
        [DisplayName("Version")]
        [Category("My Options")]
        public string FwVersion
        {
            get { return _fwVersion; }
            set
            {
                _fwVersion = value;
            }
        }

        /// <summary>
        /// ReadOnly(true) only stops editing in a property grid; code can still assign through the
        /// public setter.
        /// </summary>
        [Category("Constant")]
        [DisplayName("BootLoader Number")]
        [Description("Gets the Bootloader number")]
        [ReadOnly(true)]
        public string BootloaderNumber
        {
            get
            {
                return _bootloaderNumber;
            }
            set
            {
                _bootloaderNumber = value;
            }
        }

        /// <summary>
        /// Like BootloaderNumber, shown as read-only in the grid but writable from code.
        /// </summary>
        [Category("Constant")]
        [Description("Gets Firmware number")]
        [ReadOnly(true)]
        [DisplayName("Firmware Number")]
        public string FwNumber
        {
            get
            {
                return _fwNumber;
            }
            set
            {
                _fwNumber=value;
            }
        }

        [Description("Gets or sets the device name")]
        [DisplayName("Device Name")]
        [Category("My Options")]
        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
            }
        }

         /// <summary>
         /// The integer sensor settings sit in their own "My Options 111" category, apart from the
         /// string identity fields.
         /// </summary>
         [DisplayName("Maximum Counts")]
         [Description("Gets or sets the maximum counts of the sensor")]
         [Category("My Options 111")]
        public int MaximumCounts
        {
            get
            {
                return _maximumCounts;
            }
            set
            {
                _maximumCounts = value;
            }
        }
        [DisplayName("Resolution")]
        [Category("My Options 111")]
        [Description("Gets or sets the sensor counts resolution for per inch")]
        public int Resolution
        {
            get
            {
                return _resolution;
            }
            set
            {
                _resolution = value;
            }
        }

  
        [Description("Gets or sets the amount of sensors in device")]
        [Category("My Options 111")]
        [DisplayName("Number of Sensors")]
        public int NumOfSensors
        {
            get
            {
                return _numOfSensors;
            }
            set
            {
                _numOfSensors = value;
            }
        }
        [Description("Gets or sets the location number of the different sensor")]
        [Category("My Options 111")]
        [DisplayName("Middle Sensors")]
        public int MiddleSensor
        {
            get
            {
                return _middleSensor;
            }
            set
            {
                _middleSensor = value;
            }
        }
  
        [Category("My Options 111")]
        [Description("Gets or sets the amount of segments for each sensor in device")]
        [DisplayName("Number of Segments")]
        public int NumOfSegments
        {
            get
            {
                return _numOfSegments;
            }
            set
            {
                _numOfSegments = value;
            }
        }
      

        [DisplayName("Samples Per Packet")]
        [Category("My Options 111")]
        [Description("Gets or sets the amount of samples in each recived packet")]
        public int SamplesPerPacket
        {
            get
            {
                return _samplesPerPacket;
            }
            set
            {
                _samplesPerPacket = value;
            }
        }



    }
}
