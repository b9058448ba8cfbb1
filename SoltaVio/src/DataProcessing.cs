/*
 * Turns raw device reply packets into a DeviceInfo and matches it against a table of supported
 * firmware. The constructor loads that table from a binary file. GetDeviceInfo parses the
 * bootloader and firmware version strings from the packet. FillDeviceInfoFWI then looks the
 * bootloader number up in the table, sets the device name, bulk count and current firmware file
 * name, and calls GetAvailableUpdateFileName to scan the update folder for a newer file of the
 * same family. Smaller getters read serials, terminal and size from other packets, and
 * CreateDATFile rebuilds the table from hard-coded entries and writes it back to the same file.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Utils;

namespace SoltaVio
{
    public class DataProcessing
    {
        /// <summary>
        /// Supported firmware table keyed by bootloader number in the dotted five-digit form, such
        /// as "1.1.1.2.1". ReadSupportedFWFromFile or FillSupportedVersionsFile replaces it as a
        /// whole, and it stays null if the constructor's read fails.
        /// </summary>
        private Dictionary<string, FWInfo> _supportedFW;
        /// <summary>
        /// Fallback numbers used for old-size packets, unrecognised sizes and a failed parse; they
        /// also form the table's first key, so an old device still finds a match.
        /// </summary>
        private const string _defaultBootloaderSN = "1.1.1.1.1";
        private const string _defaultFirmwareSN = "3.1.1.1.1";
        /// <summary>
        /// Relative path, resolved against the process working directory both when the constructor
        /// loads it and when CreateDATFile writes it.
        /// </summary>
        private const string DatFileName = "FWI.dat";
        private const string MFWExtention = ".mfw";
        /// <summary>
        /// Also relative; GetAvailableUpdateFileName strips its length plus one separator character
        /// from each found path to get the bare file name.
        /// </summary>
        private const string UpdateDirectoryPath = "UpdateFW";

        public DataProcessing()
        {
            // A load failure is only logged, so the object is still created, with the table left
            // null.
            ReadSupportedFWFromFile(DatFileName);
        }

        /// <summary>
        /// Create DeviceInfo object from firmware version packet
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public DeviceInfo GetDeviceInfo(byte[] bytes)
        {
            DeviceInfo di = new DeviceInfo();
            try
            {
                // Device information packet
                int deviceInfoStartIndex = 8;

                // Packet length alone selects the format: the old size carries no version fields,
                // so the defaults are used, and only the new size is parsed.
                if (bytes.Length == (int)DeviceInformationSizes.oldBootloaderSize)
                {
                    di.BootloaderNumber = _defaultBootloaderSN;
                    di.FirmwareNumber = _defaultFirmwareSN;
                }
                else if (bytes.Length == (int)DeviceInformationSizes.newBootloaderSize)
                {
                    string dataconv = Encoding.ASCII.GetString(bytes);

                    // Bootloader
                    string bootloaderVersion = "";
                    // Each version digit is stored as two ASCII digit characters whose values are
                    // added, with a dot appended after each. For example, a field holding
                    // "0102020301" gives 1, 2, 2, 3, 1, which builds "1.2.2.3.1." before
                    // Substring(0, 9) keeps "1.2.2.3.1". A non-digit character makes int.Parse
                    // throw, and a result shorter than nine characters makes Substring throw; both
                    // reach the outer catch and yield null.
                    for (int i = deviceInfoStartIndex; i < deviceInfoStartIndex + (int)DeviceInformationSizes.bootloaderSNSize; i += 2)
                    {
                        int digit = int.Parse(dataconv[i].ToString()) + int.Parse(dataconv[i + 1].ToString());
                        bootloaderVersion += digit.ToString() + ".";
                    }
                    di.BootloaderNumber = bootloaderVersion.Substring(0, 9);

                    // Firmware
                    try
                    {
                        // The firmware field starts 16 characters after the bootloader field, at
                        // index 24, and is decoded the same way.
                        deviceInfoStartIndex += 16;
                        string firmwareVersion = "";
                        for (int i = deviceInfoStartIndex; i < deviceInfoStartIndex + (int)DeviceInformationSizes.firmwareSNSize; i += 2)
                        {
                            int digit = int.Parse(dataconv[i].ToString()) + int.Parse(dataconv[i + 1].ToString());
                            firmwareVersion += digit.ToString() + ".";
                        }
                        di.FirmwareNumber = firmwareVersion.Substring(0, 9);
                    }
                    catch (Exception ex)
                    {
                        Logger.Instance.LogError(ex.Message);

                        // Replace firmware number 
                        // If the firmware field cannot be parsed, the firmware number becomes the
                        // bootloader number with its first character replaced by "3". For example,
                        // "1.2.2.3.1" becomes "3.2.2.3.1", which is the same pairing the supported
                        // table uses.
                        di.FirmwareNumber = "3" + di.BootloaderNumber.Substring(1);
                    }
                }
                else
                {
                    di.BootloaderNumber = _defaultBootloaderSN;
                    di.FirmwareNumber = _defaultFirmwareSN;
                }

                // Runs with both numbers set. An unknown bootloader number leaves the firmware
                // details and file names unset, but di is still returned.
                FillDeviceInfoFWI(ref di);
                return di;
            }
            catch (Exception ex)
            {
                // Any failure in parsing or lookup returns null, so callers must handle a null
                // result.
                Logger.Instance.LogError(ex.Message);
                di.BootloaderNumber = _defaultBootloaderSN;
                di.FirmwareNumber = _defaultFirmwareSN;
                return null;
            }
        }

        /// <summary>
        /// Fill deviceInfo with FW info
        /// </summary>
        /// <param name="deviceInfo"></param>
        private void FillDeviceInfoFWI(ref DeviceInfo deviceInfo)
        {
            try
            {
                FWInfo fw = new FWInfo();
                // The lookup uses the exact bootloader string; with no match, deviceInfo is left
                // untouched.
                if (_supportedFW.ContainsKey(deviceInfo.BootloaderNumber))
                {
                    fw = _supportedFW[deviceInfo.BootloaderNumber];
                    deviceInfo.GetFWInfo = fw;
                    // For example, the "Hand" entry with six sensors gives DeviceName "HandTutor"
                    // and BulkCount 8, and firmware "3.1.1.2.1" gives the current file name
                    // "fw.3.1.1.2.1.mfw".
                    deviceInfo.DeviceName = fw.DeviceName + "Tutor";
                    deviceInfo.BulkCount = fw.NumOfSensors + 2;
                    deviceInfo.CurrentFirmwareVersionFileName = "fw." + deviceInfo.FirmwareNumber + MFWExtention;
                    // Must follow the file name assignment, because the update search compares
                    // candidates against CurrentFirmwareVersionFileName.
                    GetAvailableUpdateFileName(ref deviceInfo);
                }
            }
            catch (Exception ex)
            {
                // This also catches the NullReferenceException from ContainsKey when the table
                // failed to load, so such devices get no firmware data.
                Logger.Instance.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Read supported fw from file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool ReadSupportedFWFromFile(string fileName)
        {
            try
            {
                // FileShare.Read lets other readers open the file at the same time. A missing file
                // throws and the method returns false.
                using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    BinaryFormatter formater = new BinaryFormatter();
                    // The binder refuses every type but the table's own, so a file holding anything
                    // else is reported as false before any of its objects is created.
                    formater.Binder = new SupportedFWBinder();
                    // On success the whole table is replaced. If deserialization throws, the
                    // assignment never happens and the previous table, if any, is kept.
                    this._supportedFW = (Dictionary<string, FWInfo>)formater.Deserialize(stream);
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
        /// Binds only the types that make up the supported table: the dictionary, its comparer,
        /// its entries and FWInfo.
        /// </summary>
        private class SupportedFWBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType returns null for a name it cannot resolve; null matches none of the
                // allowed types, so that case also throws.
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == typeof(Dictionary<string, FWInfo>) || type == typeof(KeyValuePair<string, FWInfo>) ||
                    type == typeof(FWInfo) || type == EqualityComparer<string>.Default.GetType())
                {
                    return type;
                }
                throw new SerializationException("The supported table file holds an unexpected type: " + typeName);
            }
        }

        public string GetDeviceMatrixSerial(byte[] receivePacket)
        {
            try
            {
                int matrixSerialStartIndex = 3;
                // Takes idMatrix ASCII characters from index 3 and trims NUL padding from both
                // ends. A packet too short for that range throws, and an empty string is returned.
                return Encoding.ASCII.GetString(receivePacket).Substring(matrixSerialStartIndex, (int)DeviceInformationSizes.idMatrix).Trim(new char[] { '\0' });

            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex.Message);
                return "";
            }
        }

        public string GetDeviceTerminal(byte[] receivePacket)
        {
            try
            {
                // Packets longer than the old offset use it, and shorter ones fall back to the new
                // offset. If that offset is out of range too, the index throws and an empty string
                // is returned.
                int deviceTerminalIndex = DeviceInfo.TerminalLocationOld;
                if (receivePacket.Length <= deviceTerminalIndex)
                {
                    deviceTerminalIndex = DeviceInfo.TerminalLocationNew;
                }
                // Returns the byte's decimal value as text; for example, 5 gives "5".
                return receivePacket[deviceTerminalIndex].ToString();
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex.Message);
                return "";
            }
        }

        public string GetDeviceSize(byte[] receivePacket)
        {
            try
            {
                // Chooses the offset the same way as GetDeviceTerminal, using the size offsets.
                int deviceSizeIndex = DeviceInfo.SizeLocationOld;
                if (receivePacket.Length <= deviceSizeIndex)
                {
                    deviceSizeIndex = DeviceInfo.SizeLocationNew;
                }
                return receivePacket[deviceSizeIndex].ToString();
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex.Message);
                return "";
            }
        }

        public string GetDeviceUSBSerial(byte[] receivePacket)
        {
            try
            {
                // Reads from the same index 3 as the matrix serial, but takes idUsb characters.
                return Encoding.ASCII.GetString(receivePacket).Substring(3, (int)DeviceInformationSizes.idUsb).Trim(new char[] { '\0' });
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex.Message);
                return "";
            }
        }

        public void GetAvailableUpdateFileName(ref DeviceInfo di)
        {
            try
            {
                // A missing folder throws here and ends in the catch, which leaves no available
                // update.
                string[] files = Directory.GetFiles(UpdateDirectoryPath);

                // hledam jetlti jsou ve FW listu odpovidajici firmwari
                // nebo ta ktera je nova
                ArrayList fileList = new ArrayList();

                for (int i = 0; i < files.Length; i++)
                {
                    if ((files[i]).EndsWith(MFWExtention))
                    {
                        // Keeps only the bare name; for example, "UpdateFW\fw.3.1.1.2.2.mfw"
                        // becomes "fw.3.1.1.2.2.mfw".
                        fileList.Add(files[i].Substring(UpdateDirectoryPath.Length + 1));
                    }
                }

                if (fileList.Count > 0)
                {
                    string filena = (string)fileList[0];
                    for (int i = 0; i < fileList.Count; i++)
                    {

                        // Candidates are kept only if they share the first 11 characters with the
                        // current file and are not the current file itself. A shorter name never
                        // shares them and is dropped.
                        if (string.CompareOrdinal((string)fileList[i], 0, di.CurrentFirmwareVersionFileName, 0, 11) != 0 ||
                            ((string)fileList[i]) == di.CurrentFirmwareVersionFileName)
                        {
                            // Smazu soubory s rozdilnou prvni casti nazvu
                            fileList.RemoveAt(i);
                            filena = (string)fileList[0];
                            // After RemoveAt, the next item shifts into index i, so stepping back
                            // makes the loop test that item instead of skipping it.
                            i--;
                        }
                    }
                }

                // Nyni vybiram ten ktery je nejvyssi v poradi
                if (fileList.Count > 0)
                {
                    // Sorting and taking the last item picks the highest remaining name. Index 11
                    // holds the last version digit, because the first 11 characters "fw.a.b.c.d."
                    // were required to match.
                    fileList.Sort();
                    int currentDigit = Convert.ToInt32(di.CurrentFirmwareVersionFileName.Substring(11, 1));
                    int availableDigit = Convert.ToInt32(((string)fileList[fileList.Count - 1]).Substring(11, 1));

                    // For example, the current file "fw.3.1.1.2.1.mfw" and the highest candidate
                    // "fw.3.1.1.2.3.mfw" give 3 > 1, so the candidate is offered. A non-digit at
                    // index 11 makes Convert.ToInt32 throw, and the catch clears the name.
                    if (availableDigit > currentDigit)
                    {
                        di.AvailableFirmwareVersionFileName = (string)fileList[fileList.Count - 1];
                    }
                    else
                    {
                        di.AvailableFirmwareVersionFileName = "";
                    }
                }
                else
                {
                    di.AvailableFirmwareVersionFileName = "";
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.LogError(ex.Message);
                di.AvailableFirmwareVersionFileName = "";
            }
        }

        public bool CreateDATFile()
        {
            // Discards whatever table was loaded and replaces it with the built-in entries before
            // writing, so the written file holds exactly that list.
            FillSupportedVersionsFile();
            return SaveToFile(DatFileName);
        }

        public bool SaveToFile(string fileName)
        {
            try
            {
                // FileMode.Create overwrites an existing file. Any failure returns false without
                // logging.
                FileStream file = new FileStream(fileName, FileMode.Create);
                BinaryFormatter form = new BinaryFormatter();
                form.Serialize(file, this._supportedFW);
                file.Close();
                file.Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region Supported firmware versions
        private void FillSupportedVersionsFile()
        {
            // Entries are added with Add, which throws on a duplicate key, so each bootloader
            // number may appear only once. In every entry, the key is the same string as
            // fw.BootloaderNumber. Entries come in pairs: a BootloaderNO number starting with 1
            // and a BootloaderNC number starting with 2, both sharing one firmware number that
            // starts with 3.
            this._supportedFW = new Dictionary<string, FWInfo>();
            FWInfo fw = new FWInfo();

            fw.FwType = "BootloaderNO";
            fw.FwDeviceModel = "HT100";
            fw.FwCircuitType = "MBRD-001-A";
            fw.FwSensorType = "6-ADNS-6010";
            fw.FwVersion = "1";

            fw.DeviceName = "Hand";
            fw.MaximumCounts = 6200;
            fw.Resolution = 2000;
            fw.MiddleSensor = 1;
            fw.NumOfSensors = 6;
            fw.NumOfSegments = 10;
            fw.SamplesPerPacket = 8;

            // The first pair uses the default numbers, so old-size packets resolve to this HT100
            // "Hand" entry.
            fw.BootloaderNumber = _defaultBootloaderSN;
            fw.FwNumber = _defaultFirmwareSN;
            this._supportedFW.Add(_defaultBootloaderSN, fw);

            fw.FwType = "BootloaderNC";
            fw.FwDeviceModel = "HT100";
            fw.FwCircuitType = "MBRD-001-A";
            fw.FwSensorType = "6-ADNS-6010";
            fw.FwVersion = "1";

            fw.DeviceName = "Hand";
            fw.MaximumCounts = 6200;
            fw.Resolution = 2000;
            fw.MiddleSensor = 1;
            fw.NumOfSensors = 6;
            fw.NumOfSegments = 10;
            fw.SamplesPerPacket = 8;

            fw.BootloaderNumber = "2.1.1.1.1";
            fw.FwNumber = _defaultFirmwareSN;
            this._supportedFW.Add("2.1.1.1.1", fw);

            //////////03.09.2013 - HT100
            fw.FwType = "BootloaderNO";
            // The second HT100 pair uses the 6090 sensor type, with higher maximum counts and
            // resolution and firmware 3.1.1.2.1.
            fw.FwDeviceModel = "HT100";
            fw.FwCircuitType = "MBRD-001-A";
            fw.FwSensorType = "6-ADNS-6090";
            fw.FwVersion = "1";

            fw.DeviceName = "Hand";
            fw.MaximumCounts = 9300;
            fw.Resolution = 3000;
            fw.MiddleSensor = 1;
            fw.NumOfSensors = 6;
            fw.NumOfSegments = 10;
            fw.SamplesPerPacket = 8;

            fw.BootloaderNumber = "1.1.1.2.1";
            fw.FwNumber = "3.1.1.2.1";
            this._supportedFW.Add("1.1.1.2.1", fw);

            fw.FwType = "BootloaderNC";
            fw.FwDeviceModel = "HT100";
            fw.FwCircuitType = "MBRD-001-A";
            fw.FwSensorType = "6-ADNS-6090";
            fw.FwVersion = "1";

            fw.DeviceName = "Hand";
            fw.MaximumCounts = 9300;
            fw.Resolution = 3000;
            fw.MiddleSensor = 1;
            fw.NumOfSensors = 6;
            fw.NumOfSegments = 10;
            fw.SamplesPerPacket = 8;

            fw.BootloaderNumber = "2.1.1.2.1";
            fw.FwNumber = "3.1.1.2.1";
            this._supportedFW.Add("2.1.1.2.1", fw);

            // The ET100 "Elbow" pair has two sensors, 16 segments and middle sensor 0.
            fw.FwType = "BootloaderNO";
            fw.FwDeviceModel = "ET100";
            fw.FwCircuitType = "MBRD-002-A";
            fw.FwSensorType = "2-ADNS9500 & 1-ADXL";
            fw.FwVersion = "1";

            fw.DeviceName = "Elbow";
            fw.MaximumCounts = 15500;
            fw.Resolution = 5000;
            fw.MiddleSensor = 0;
            fw.NumOfSensors = 2;
            fw.NumOfSegments = 16;
            fw.SamplesPerPacket = 8;

            fw.BootloaderNumber = "1.2.2.3.1";
            fw.FwNumber = "3.2.2.3.1";
            this._supportedFW.Add("1.2.2.3.1", fw);

            fw.FwType = "BootloaderNC";
            fw.FwDeviceModel = "ET100";
            fw.FwCircuitType = "MBRD-002-A";
            fw.FwSensorType = "2-ADNS9500 & 1-ADXL";
            fw.FwVersion = "1";

            fw.DeviceName = "Elbow";
            fw.MaximumCounts = 15500;
            fw.Resolution = 5000;
            fw.MiddleSensor = 0;
            fw.NumOfSensors = 2;
            fw.NumOfSegments = 16;
            fw.SamplesPerPacket = 8;

            fw.BootloaderNumber = "2.2.2.3.1";
            fw.FwNumber = "3.2.2.3.1";
            this._supportedFW.Add("2.2.2.3.1", fw);

            // The KT100 "Leg" pair shares the elbow entries' counts, resolution and segment
            // settings but has its own bootloader and firmware numbers.
            fw.FwType = "BootloaderNO";
            fw.FwDeviceModel = "KT100";
            fw.FwCircuitType = "MBRD-002-A";
            fw.FwSensorType = "1-ADNS9500 & 1-ADXL345";
            fw.FwVersion = "1";

            fw.DeviceName = "Leg";
            fw.MaximumCounts = 15500;
            fw.Resolution = 5000;
            fw.MiddleSensor = 0;
            fw.NumOfSensors = 2;
            fw.NumOfSegments = 16;
            fw.SamplesPerPacket = 8;

            fw.BootloaderNumber = "1.3.2.4.1";
            fw.FwNumber = "3.3.2.4.1";
            this._supportedFW.Add("1.3.2.4.1", fw);

            fw.FwType = "BootloaderNC";
            fw.FwDeviceModel = "KT100";
            fw.FwCircuitType = "MBRD-002-A";
            fw.FwSensorType = "1-ADNS9500 & 1-ADXL345";
            fw.FwVersion = "1";

            fw.DeviceName = "Leg";
            fw.MaximumCounts = 15500;
            fw.Resolution = 5000;
            fw.MiddleSensor = 0;
            fw.NumOfSensors = 2;
            fw.NumOfSegments = 16;
            fw.SamplesPerPacket = 8;

            fw.BootloaderNumber = "2.3.2.4.1";
            fw.FwNumber = "3.3.2.4.1";
            this._supportedFW.Add("2.3.2.4.1", fw);
        }
        #endregion
    }
}
