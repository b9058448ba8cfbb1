using System;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Utils
{
  /// <summary>
  /// Logger is a singleton class. Call the static Instance property to get the instance, and then use LogXXXX to start logging.
  /// The default path for the log is the current directory; if it is not writable, the Temp folder is used.
  /// </summary>
  public class Logger
  {
    /// <summary>
    /// Log level enum belows for filtering the logged text.
    /// </summary>
    public enum SevirityLevelEnum { None = 0, Fatal = 1, Error = 2, Warning = 3, Info = 4, Debug = 5 }

    /// <summary>
    /// Guards the creation and replacement of the instance, and each write to the log file.
    /// </summary>
    private static readonly Object                  _synchObject = new Object();  // Used for locking the object so only one thread will actually create the object.

    /// <summary>
    /// Static, so a base name set through the constructor or LogFileBaseName applies to every later
    /// instance. It is read only when a file is opened.
    /// </summary>
    private static string                           _logFileBaseName = "bralarex_logger";                              // Default base name for the log file.                      
    /// <summary>
    /// Read when the class is first used. SetLogPath may replace it with the Temp folder for the
    /// rest of the process.
    /// </summary>
    private static string                           _logPath = System.Environment.CurrentDirectory;                     // Default
    private const string                            LOG_FILE_FORMAT = "_{0}.log";                                         // Format in which the actual filename is created.
    private const string                            LOG_FILE_FORMAT2 = "_{0}_{1}.log";                                    // Format in which the actual filename is created in the case the MaxFileSize is exceeded
    /// <summary>
    /// 5 * 1024 * 1024 bytes. Checked only when a file is opened, so an open file keeps growing
    /// past it.
    /// </summary>
    private const long                              LOG_FILE_MAX_SIZE = 5242880;                                          // 5MB
    private static Logger                           _instance;                                                            // Actual static Instance
    private System.IO.TextWriter _fileObject;

    /// <summary>
    /// Messages whose level number is above this are dropped. Debug lets every level through.
    /// </summary>
    private SevirityLevelEnum _sevirityLevel = SevirityLevelEnum.Debug;
    private long _fileMaxSize = LOG_FILE_MAX_SIZE;
    
    private string _logFileName = "";
    public string LogFileName { get { return _logFileName; } }

    /********************************************************************************************
     * Description: Default Constructor, the log file is opened on the first log call.
     *******************************************************************************************/
    private Logger()
    {
    }

    /********************************************************************************************
     * Description: Constructor setting the base name of the log file and opening it.
     *******************************************************************************************/
    private Logger(string logBaseName)
    {
      _logFileBaseName = logBaseName;
      Init();
    }

    ~Logger()
    {
    }

    private void Init()
    {
      // Close first so a re-init does not keep the previous writer. The start line marks each new
      // session in an appended file.
      CloseLogFile();
      OpenLogFile();
      LogInfo("========= STARTING LOG =========");
    }

    private void OpenLogFile()
    {
      try
      {
        if (_fileObject == null)
        {
          // With no writable folder, severity drops to None so LogToFile filters every message
          // instead of failing. The open is still retried on each log call.
          if (!SetLogPath())
          {
            _sevirityLevel = SevirityLevelEnum.None;
            return;
          }

          // build the log file name, using DateTime if exists
          _logFileName = _logPath + "\\" + _logFileBaseName + string.Format(LOG_FILE_FORMAT, DateTime.Now.ToString("yyyyMMdd"));
          
          // The name is the base name plus '_' and the eight-digit date, giving one file per day.
          // If that file already reaches the size limit, a name with an added '_' and six-digit
          // time of day is used. A later open the same day checks the dated file again and can
          // start another timed file.
          if (File.Exists(_logFileName))
          {
            FileInfo file = new FileInfo(_logFileName);
            if (file.Length >= _fileMaxSize)
            {
              _logFileName = _logPath + "\\" + _logFileBaseName + string.Format(LOG_FILE_FORMAT2, DateTime.Now.ToString("yyyyMMdd"), DateTime.Now.ToString("HHmmss"));
            }
          }

          // Appends, so reopening on the same day continues the existing file.
          _fileObject = new StreamWriter(_logFileName, true);
        }
      }
      catch (Exception)
      {
        // Leave the writer null so the next log call tries to open again. The exception still
        // reaches the caller.
        _fileObject = null;
        throw;
      }
    }

    /// <summary>
    /// Changing this affects only files opened afterwards.
    /// </summary>
    public static string LogFileBaseName
    {
      get { return _logFileBaseName; }
      set { _logFileBaseName = value; }
    }
    
    private static bool SetLogPath()
    {
      try
      {
        // Check if access to folder is legal - mostly No Access for backup server login, or no access to program files folder in vista
        if (!HasWriteAccessToFolder(_logPath))
        {
          // Changes _logPath for the whole process, including all later files.
          _logPath = System.Environment.GetEnvironmentVariable("Temp");
          // check if temp has write access
          if (!HasWriteAccessToFolder(_logPath))
          {
            // no write exisis for this user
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

    /// <summary>
    /// Probes by creating and then deleting dummy.txt in the folder. A failure in either step
    /// counts as no access, and an existing dummy.txt there is removed.
    /// </summary>
    private static bool HasWriteAccessToFolder(string folderPath)
    {
      try
      {
        string checkFileName = folderPath + "\\dummy.txt";

        TextWriter tw = new StreamWriter(checkFileName, true);
        tw.Close();
        tw = null;
        File.Delete(checkFileName);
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

    /********************************************************************************************
     * Description: Create a simple new instance of Logger and return.
     *              Same as 'get' of instance.
     * Params: applicationName - the base name of the log files.
     *******************************************************************************************/
    public static Logger CreateInstance(string applicationName)
    {
      // Always replaces the current instance, closing its file first so that the new one can open
      // the same file. This overload opens the file at once and writes the start line.
      lock (_synchObject)
      {
        if (_instance != null)
          _instance.CloseLogFile();
        _instance = new Logger(applicationName);
        return _instance;
      }
    }

    /********************************************************************************************
     * Description: Create a simple new instance of Logger and return.
     *              Same as 'get' of instance.
     *******************************************************************************************/
    public static Logger CreateInstance()
    {
      // Always replaces the current instance, closing its file first. The file opens on the first
      // log call.
      lock (_synchObject)
      {
        if (_instance != null)
          _instance.CloseLogFile();
        _instance = new Logger();
        return _instance;
      }
    }

    /********************************************************************************************
     * Description: Return an actual instance of the logger, if not exists - create it.
     *******************************************************************************************/
    public static Logger Instance
    {
      get 
      {
        lock (_synchObject)
        {
          // Created without opening a file; the first log call opens it.
          if (_instance == null)
          {
            _instance = new Logger();
          }
          return _instance;
        }
      }
    }

    public SevirityLevelEnum SevirityLevel
    {
      get { return _sevirityLevel; }
      set { _sevirityLevel = value; }
    }

    /********************************************************************************************
     * Description: Log file in Level 'Fatal' level (1)
     * Params: params object[] data - values to log.
     *******************************************************************************************/
    public void LogFatal(params object[] data)
    {
      // Frame 1 is the method that called this one, recorded as FullTypeName:MethodName.
      System.Diagnostics.StackFrame frame = new System.Diagnostics.StackFrame(1);
      System.Reflection.MethodBase method = frame.GetMethod();
      string callerInfo = string.Format("{0}:{1}", method.DeclaringType.FullName, method.Name);

      LogToFile(SevirityLevelEnum.Fatal, callerInfo, data);
    }

    /********************************************************************************************
     * Description: Log file in Level 'Error' level (2)
     * Params: params object[] data - values to log.
     *******************************************************************************************/
    public void LogError(params object[] data)
    {
      System.Diagnostics.StackFrame frame = new System.Diagnostics.StackFrame(1);
      System.Reflection.MethodBase method = frame.GetMethod();
      string callerInfo = string.Format("{0}:{1}", method.DeclaringType.FullName, method.Name);

      LogToFile(SevirityLevelEnum.Error, callerInfo, data);
    }


    /********************************************************************************************
     * Description: Log file in Level 'Warning' level (3)
     * Params: params object[] data - values to log.
     *******************************************************************************************/
    public void LogWarning(params object[] data)
    {
      System.Diagnostics.StackFrame frame = new System.Diagnostics.StackFrame(1);
      System.Reflection.MethodBase method = frame.GetMethod();
      string callerInfo = string.Format("{0}:{1}", method.DeclaringType.FullName, method.Name);

      LogToFile(SevirityLevelEnum.Warning, callerInfo, data);
    }

    /********************************************************************************************
     * Description: Log file in Level 'Info' level (4)
     * Params: params object[] data - values to log.
     *******************************************************************************************/
    public void LogInfo(params object[] data)
    {
      // For the start line, the caller recorded is Utils.Logger:Init.
      System.Diagnostics.StackFrame frame = new System.Diagnostics.StackFrame(1);
      System.Reflection.MethodBase method = frame.GetMethod();
      string callerInfo = string.Format("{0}:{1}", method.DeclaringType.FullName, method.Name);

      LogToFile(SevirityLevelEnum.Info, callerInfo, data);
    }

    /********************************************************************************************
     * Description: Log file in Level 'Debug' level (5)
     * Params: params object[] data - values to log.
     *******************************************************************************************/
    public void LogDebug(params object[] data)
    {
      System.Diagnostics.StackFrame frame = new System.Diagnostics.StackFrame(1);
      System.Reflection.MethodBase method = frame.GetMethod();
      string callerInfo = string.Format("{0}:{1}", method.DeclaringType.FullName, method.Name);

      LogToFile(SevirityLevelEnum.Debug, callerInfo, data);
    }


    /********************************************************************************************
     * Description: 
     *  Logs certain message according to the rule given. If < then Log severity, logs it.
     * Params:
     *  SevirityLevelEnum level - istype of the SevirityLevelEnum enumeration.
     *  params object[] data - values to log.
     *******************************************************************************************/
    private void LogToFile(SevirityLevelEnum level, string callerInfo, params object[] data)
    {
      // One thread at a time, so lines from several threads do not mix in the writer.
      lock (_synchObject)
      {
        try
        {
          // The file is opened before the level check, so even a filtered call creates it.
          if (!IsOpen())
          {
            OpenLogFile();
          }

          // check if the passed log level is greater then the actual log level. if so, exit
          if (level > _sevirityLevel)
          {
            return;
          }

          int dataLength = data.Length;
          string levelStr = level.ToString().ToUpper();
          string stringToLog = "[" + DateTime.Now.ToString() + "]";
          stringToLog += " [" + levelStr + "] ";
          stringToLog += " [" + callerInfo + "]";
          stringToLog += " | ";
        
          // Items are joined with no separator. A null item throws from ToString, and the exception
          // reaches the caller.
          for (int i = 0; i < dataLength; i++)
          {
            stringToLog += data[i].ToString();
          }
          _fileObject.WriteLine(stringToLog);
          // Flushed per line so entries reach disk even if the writer is never closed.
          _fileObject.Flush();
        }
        catch (Exception)
        {
          throw;
        }
      }
    }

    public bool IsOpen()
    {
      return !(_fileObject == null);
    }
  }
}
