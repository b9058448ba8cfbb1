#region Using Directives

using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;

#endregion

namespace Logger
{
    /// <summary>
    /// Logger class
    /// </summary>
    public class Logger
    {

        /// <summary>
        /// The levels of log data that can be written to a file
        /// </summary>
        public enum SevirityLevelEnum
        {
            None,
            Fatal,
            Error,
            Warning,
            Info,
            Debug
        }

        #region [ CONSTRUCTORS ]

        /// <summary>
        /// default private constructor.
        /// </summary>
        private Logger()
        {
            // The file must be open before the start banner, although LogToFile would also open it
            // on demand.
            OpenLogFile();
            LogInfo("========= STARTING LOG =========");
        }
        #endregion

        #region DESTRUCTOR
        ~Logger()
        {

        }

        #endregion

        #region [ MEMBER VARIABLES ]
        /// <summary>
        /// 1024 * 1024 * 5 = 5,242,880 bytes.
        /// </summary>
        private const long LOG_FILE_MAX_SIZE = 1024 * 1024 * 5;
        private static Logger _instance;
        private string _logFileName;
        private string LOG_FILE_FORMAT = "ResxImportExport_{0}.log";
        private string LOG_FILE_FORMAT2 = "ResxImportExport_{0}_{1}.log";
        private TextWriter _fileObject;
        private SevirityLevelEnum _sevirityLevel = SevirityLevelEnum.Debug;
        private long _fileMaxSize = LOG_FILE_MAX_SIZE;
        #endregion

        #region [ GLOBAL MEMBER VARIABLES ]
        //to sync threads: the creation of the instance and each write to the file
        private static readonly object _synchObject = new object();

        //log folder
        private static string _logPath = Environment.CurrentDirectory;

        #region getter/setters
        /// <summary>
        /// The format is used only when a file is next opened. The constructor has already opened
        /// one by the time Instance returns.
        /// </summary>
        public string SetLOG_FILE_FORMAT { set { LOG_FILE_FORMAT = value; }
                                           get { return LOG_FILE_FORMAT; } }
        public string SetLOG_FILE_FORMAT2
        {
            set { LOG_FILE_FORMAT2 = value; }
            get { return LOG_FILE_FORMAT2; }
        }
        #endregion
        #endregion

        #region [ MAIN CLASS FUNCTIONALITY ]

        #region File Handling
        #region [ OpenLogFile ]
        private void OpenLogFile()
        {
            try
            {

                if (_fileObject == null)
                {
                    // If no writable folder is found, the level becomes None, so every later
                    // message fails the level check. Each later call still comes back here because
                    // the writer stays null.
                    if (!SetLogPath())
                    {
                        //could not find a valid path for logging turning off log
                        _sevirityLevel = SevirityLevelEnum.None;                        
                        return;
                    }

                    //todays log file name
                    _logFileName = _logPath + "\\" + string.Format(LOG_FILE_FORMAT, DateTime.Now.ToString("yyyyMMdd"));

                    //if file exists check the size
                    if (File.Exists(_logFileName))
                    {
                        FileInfo fileInfo = new FileInfo(_logFileName);
                        //create a new log file
                        if (fileInfo.Length >= _fileMaxSize)
                        {
                            //just add the time to the log file name
                            _logFileName = _logPath + "\\" + string.Format(LOG_FILE_FORMAT2, DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.ToString("HHmmss"));
                        }
                    }
                    // Passing true appends, so reopening on the same day continues the existing
                    // file.
                    _fileObject = new StreamWriter(_logFileName, true);
                }
            }
            catch (Exception)
            {
                // Resetting to null lets the next log call try to open the file again before the
                // exception propagates.
                _fileObject = null;
                throw;
            }

        }

        private static bool SetLogPath()
        {
            try
            {               

                // _logPath is static, so once it falls back to the TEMP folder, every later open
                // uses that folder too.
                if (!HasWriteAccessToFolder(_logPath))
                {
                    //use the environment var "TEMP" path instead of the supplied log path
                    _logPath = System.Environment.GetEnvironmentVariable("Temp");
                    if (!HasWriteAccessToFolder(_logPath))
                    {
                        //could not find a valid path for logging;
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool HasWriteAccessToFolder(string folderPath)
        {
            try
            {
                // Attempt to create and delete a dummy file in the folder.
                // This will raise an exception if the folder is not writable.

                string file = folderPath + "\\dummy.txt";

                // The write check is made by actually creating the file in append mode and then
                // deleting it. Any failure along the way counts as not writable.
                TextWriter twriter = new StreamWriter(file, true);
                twriter.Close();
                twriter = null;
                File.Delete(file);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void CloseLogFile()
        {
            try
            {
                if (_fileObject != null)
                {
                    _fileObject.Close();
                    _fileObject.Dispose();
                    _fileObject = null;
                }

            }
            catch (Exception)
            {               
                throw;
            }
        }

        #endregion

        public static Logger Instance
        {
            get
            {
                // Exactly one instance is built even when several threads ask at once.
                lock (_synchObject)
                {
                    if (_instance == null) _instance = new Logger();
                    return _instance;
                }
            }
        }

        public SevirityLevelEnum SevirityLevel
        {
            get { return _sevirityLevel; }
            set { _sevirityLevel = value; }
        }

        #endregion

        #region [ LOG FUNCTIONALITY ]
        #region [ NAMING CONVENTION : LogNameOfCallingLevel ]

        #region Logging Functions

        #region Fatal : Custom parameter name
        /// <summary>
        /// Writes a fatal entry together with the name of the calling method.
        /// </summary>
        /// <param name="data">Objects whose text will be written to the file</param>
        public void LogFatal(params object[] data)
        {
            // Frame 1 is the method that called LogFatal. Called from the constructor, this gives
            // "Logger.Logger:.ctor".
            StackFrame frame = new StackFrame(1);
            MethodBase mb = frame.GetMethod();
            string methodFullName = string.Format("{0}:{1}", mb.DeclaringType.FullName, mb.Name);

            LogToFile(Logger.SevirityLevelEnum.Fatal, methodFullName, data);
        }
        #endregion


        #region Logging function,Error: Custom parameter name.
        /// <summary>
        /// Writes an error entry together with the name of the calling method.
        /// </summary>
        /// <param name="data">Objects whose text will be written to the file</param>
        public void LogError(params object[] data)
        {
            StackFrame frame = new StackFrame(1);
            MethodBase mb = frame.GetMethod();
            string methodFullName = string.Format("{0}:{1}", mb.DeclaringType.FullName, mb.Name);
            LogToFile(Logger.SevirityLevelEnum.Error, methodFullName, data);
        }
        #endregion


        #region Logging Functions,Warning.

        public void LogWarning(params object[] data)
        {
            StackFrame frame = new StackFrame(1);
            MethodBase mb = frame.GetMethod();
            string methodFullName = string.Format("{0}:{1}", mb.DeclaringType.FullName, mb.Name);
            LogToFile(Logger.SevirityLevelEnum.Warning, methodFullName, data);
        }

        #endregion


        #region Logging Function.
        public void LogInfo(params object[] data)
        {
            StackFrame frame = new StackFrame(1);
            MethodBase mb = frame.GetMethod();
            string methodFullName = string.Format("{0}:{1}", mb.DeclaringType.FullName, mb.Name);
            LogToFile(Logger.SevirityLevelEnum.Info, methodFullName, data);
        }
        #endregion


        #region Logging Function.
        public void LogDebug(params object[] data)
        {
            StackFrame frame = new StackFrame(1);
            MethodBase mb = frame.GetMethod();
            string methodFullName = string.Format("{0}:{1}", mb.DeclaringType.FullName, mb.Name);
            LogToFile(Logger.SevirityLevelEnum.Debug, methodFullName, data);
        }
        #endregion
        #endregion
        #endregion
        #region writing to file
        //writes data to file
        private void LogToFile(SevirityLevelEnum level, string callerInfo, params object[] data)
        {           
            //one thread at a time, so lines from several threads do not mix in the writer
            lock (_synchObject)
            {
                try
                {
                    //open the file if not open
                    if (!IsOpen())
                        OpenLogFile();

                    //if level is higher than the required level then return
                    if (level > _sevirityLevel)
                        return;

                    //number of elements
                    int len = data.Length;
                               
                    //start composing the string to write to the file
                    string strLevel = level.ToString().ToUpper();
                    // DateTime.Now.ToString() uses the current culture, so the timestamp format
                    // follows the machine's settings.
                    string temp = "[" + DateTime.Now.ToString() + "]";//date
                    temp = temp + " [" + strLevel + "] "; //level
                    temp = temp + " ["+callerInfo+"]"; //name of method or sth
                    temp = temp + " | "; //data
                    for (int i = 0; i < len; i++)
                    {
                        // Null items are written as empty text. Items are joined with no separator
                        // between them.
                        temp += data[i] == null ? string.Empty : data[i].ToString();
                    }
                    _fileObject.WriteLine(temp);

                    //flush buffer so we can see the results immediately
                    _fileObject.Flush();
                }
                catch (Exception)
                {                
                    throw;
                }
            }
          
        }

        #endregion
        #endregion

        #region Aux
        public bool IsOpen()
        {
            return _fileObject != null;
        }
        #endregion

        #endregion
    }
}
