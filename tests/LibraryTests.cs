/*
 * Exercises the shared helper libraries: grid column sizing, the character-case helpers, two
 * separate loggers, the event log wrapper and the observer classes. Both loggers write into
 * LogFolder, the application base folder, because UnitFolder's static constructor makes that the
 * working folder before either logger is first used. Log files are read through ReadShared with
 * FileShare.ReadWrite, so reading succeeds even while a logger has the file open for writing. Both
 * logger tests end with the same check, which floods the logger from eight threads at once.
 */
extern alias LoggerLib;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Utils;
using Utils.MTPatterns;
using Xunit;

/// <summary>Utils and Logger.</summary>
public class LibraryTests : IDisposable
{
    private readonly UnitFolder _folder = new UnitFolder();

    private static string Today
    {
        get { return DateTime.Now.ToString("yyyyMMdd"); }
    }

    /// <summary>The loggers' folder: the working folder of their first use (see UnitFolder).</summary>
    private static string LogFolder
    {
        // The trailing slash is trimmed so the paths built below get a single separator.
        get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'); }
    }

    private static string ReadShared(string path)
    {
        using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            return reader.ReadToEnd();
    }

    /// <summary>
    /// Eight threads log 3000 numbered lines each at once into the file at path: none may throw,
    /// and every line must reach the file whole.
    /// </summary>
    private static void AssertLinesStayWholeWhenThreadsLogAtOnce(Action<string> log, string path)
    {
        // A fresh tag on each call keeps lines left by earlier runs in the same file out of the
        // count.
        string tag = Guid.NewGuid().ToString("N") + "-";
        int thrown = 0;
        // Every thread blocks on this event until all of them have started, so their writes
        // overlap as much as possible.
        ManualResetEvent start = new ManualResetEvent(false);
        Thread[] threads = Enumerable.Range(0, 8).Select(t => new Thread(() =>
        {
            start.WaitOne();
            try
            {
                for (int i = 0; i < 3000; i++)
                    log(tag + t + "-" + i + ".");
            }
            catch (Exception)
            {
                // Exceptions are counted instead of escaping, because an unhandled exception on a
                // worker thread ends the process rather than failing the test.
                Interlocked.Increment(ref thrown);
            }
        })).ToArray();
        foreach (Thread thread in threads)
            thread.Start();
        start.Set();
        foreach (Thread thread in threads)
            thread.Join();

        Assert.Equal(0, thrown);
        // 8 threads × 3000 lines gives 24000. A line counts only if the tag and numbers come
        // straight after the "] | " separator and end the line, with an optional \r, so any line
        // cut or mixed by another thread fails to match.
        Assert.Equal(24000, ReadShared(path).Split('\n').Count(line => Regex.IsMatch(line, @"\] \| " + tag + @"\d-\d+\.\r?$")));
    }

    [Fact]
    public void LastVisibleColumnEndsAtTheGridsRightEdge()
    {
        DataGridView grid = new DataGridView { Width = 300 };
        grid.Columns.Add("first", "first");
        grid.Columns.Add("last", "last");
        grid.Columns.Add("hidden", "hidden");
        grid.Columns[0].Width = 50;
        grid.Columns[1].Width = 40;
        grid.Columns[2].Width = 70;
        grid.Columns[2].Visible = false;

        // Column 2 is hidden, so column 1 is the last visible column and gets stretched. Its new
        // width is 300 minus 2, the row header width and column 0's 50, while hidden column 2
        // keeps its 70. A null grid returns false instead of throwing.
        Assert.True(ControlsHelper.ResizeLastColumnToEnd(grid));
        Assert.Equal(300 - 2 - grid.RowHeadersWidth - 50, grid.Columns[1].Width);
        Assert.Equal(70, grid.Columns[2].Width);
        Assert.False(ControlsHelper.ResizeLastColumnToEnd(null));
    }

    [Fact]
    public void StringFormaterUppercasesOddOrEvenPositions()
    {
        // Positions count from zero: "odd" uppercases indexes 1 and 3, and "even" uppercases
        // indexes 0, 2 and 4. An index past the end throws a plain Exception. CharToUpper passes
        // null through, while EvenCharToUpper throws on it.
        Assert.Equal("aBcD", StringFormater.OddCharToUpper("abcd"));
        Assert.Equal("AbCdE", StringFormater.EvenCharToUpper("abcde"));
        Assert.Equal("aBc", StringFormater.CharToUpper("abc", 1));
        Assert.Equal("", StringFormater.OddCharToUpper(""));
        Assert.Null(StringFormater.CharToUpper(null, 0));
        Assert.Throws<Exception>(() => StringFormater.CharToUpper("abc", 3));
        Assert.Throws<NullReferenceException>(() => StringFormater.EvenCharToUpper(null));
    }

    [Fact]
    public void UtilsLoggerNamesItsFileByDayAndFiltersByLevel()
    {
        string dated = LogFolder + "\\UtilsLoggerTest_" + Today + ".log";
        Logger logger = Logger.CreateInstance("UtilsLoggerTest");
        // With the filter at Warning the info line is dropped and the error is kept. LogError
        // appends its extra argument, giving error-42, and the line names the calling class and
        // method.
        logger.SevirityLevel = Logger.SevirityLevelEnum.Warning;
        logger.LogInfo("info-filtered");
        logger.LogError("error-", 42);

        Assert.Equal(dated, logger.LogFileName);
        string text = ReadShared(dated);
        Assert.Contains("[ERROR]  [LibraryTests:UtilsLoggerNamesItsFileByDayAndFiltersByLevel] | error-42", text);
        Assert.DoesNotContain("info-filtered", text);

        // A new instance takes over the day's file from the one before it.
        Logger.CreateInstance("UtilsLoggerTest").LogError("error-again");
        Assert.Contains("| error-again", ReadShared(dated));
        // The argument is evaluated before any line is logged, so Logger.Instance inside the
        // lambda is already the UtilsLoggerThreads instance whose file is checked.
        AssertLinesStayWholeWhenThreadsLogAtOnce(line => Logger.Instance.LogError(line), Logger.CreateInstance("UtilsLoggerThreads").LogFileName);

        // A day's file at the size limit makes the next one carry the time as well.
        File.WriteAllBytes(LogFolder + "/UtilsLoggerFull_" + Today + ".log", new byte[5 * 1024 * 1024]);
        Assert.Matches(@"\\UtilsLoggerFull_" + Today + @"_\d{6}\.log$", Logger.CreateInstance("UtilsLoggerFull").LogFileName);
    }

    [Fact]
    public void LoggerLibraryWritesEachLevelUpToItsFilter()
    {
        // The second library, reached through the LoggerLib alias, is a singleton. With its filter
        // at Error it keeps Fatal and Error and drops Warning, Info and Debug.
        LoggerLib::Logger.Logger logger = LoggerLib::Logger.Logger.Instance;
        logger.SevirityLevel = LoggerLib::Logger.Logger.SevirityLevelEnum.Error;
        logger.LogFatal("fatal-kept");
        // The null middle argument adds nothing, so the message reads error-kept.
        logger.LogError("error-", null, "kept");
        logger.LogWarning("warning-filtered");
        logger.LogInfo("info-filtered");
        logger.LogDebug("debug-filtered");

        // The day's file, or the one with the time as well once the day's is full.
        string file = Directory.GetFiles(LogFolder, "ResxImportExport_" + Today + "*.log").OrderBy(File.GetLastWriteTimeUtc).Last();
        string text = ReadShared(file);
        Assert.Contains("[FATAL]  [LibraryTests:LoggerLibraryWritesEachLevelUpToItsFilter] | fatal-kept", text);
        Assert.Contains("| error-kept", text);
        Assert.DoesNotContain("-filtered", text);
        AssertLinesStayWholeWhenThreadsLogAtOnce(line => logger.LogFatal(line), file);
    }

    [Fact]
    public void EventLogManagerWritesEntriesThatReadBack()
    {
        // Points Mono's event log at a folder inside this test's UnitFolder, so the entries land
        // in files that are deleted along with it.
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(_folder.Path, "eventlog"));
        EventLogManager manager = new EventLogManager();

        // With an empty source, the silent write returns false and keeps the ArgumentException
        // instead of throwing. The next successful write resets LastRaisedException to null.
        Assert.False(manager.WriteEntrySilent("", "no source"));
        Assert.IsType<ArgumentException>(manager.LastRaisedException);
        Assert.True(manager.WriteEntrySilent("SoltaVioTests", "entry text", EventLogEntryType.Warning));
        Assert.Null(manager.LastRaisedException);
        Assert.True(manager.WriteEventSilent("SoltaVioTests", new EventInstance(5, 0), "event text"));

        // Entries read back in the order they were written: the warning entry first, then the
        // event with instance id 5.
        EventLogEntry[] entries = new EventLog(EventLog.LogNameFromSourceName("SoltaVioTests", ".")).Entries.Cast<EventLogEntry>().ToArray();
        Assert.Equal(new[] { "entry text", "event text" }, entries.Select(e => e.Message));
        Assert.Equal(EventLogEntryType.Warning, entries[0].EntryType);
        Assert.Equal(5, entries[1].InstanceId);
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
    }

    [Fact]
    public void SubjectNotifiesEachObserverOncePerAttach()
    {
        // Attaching the same observer twice notifies it twice per Notify, and one Detach removes
        // only one of those attachments. So "twice" counts 2 then 1, for 3, and "once" counts 1
        // then 1, for 2.
        DataSetSubject subject = new DataSetSubject();
        DataSetObserver twice = new DataSetObserver(subject, "twice");
        DataSetObserver once = new DataSetObserver(subject, "once");
        int twiceCount = 0, onceCount = 0;
        twice.UpdateControlsEvent += (sender, e) => twiceCount++;
        once.UpdateControlsEvent += (sender, e) => { onceCount++; Assert.Same(subject, ((DataSetSubjectEventArgs)e).Data); };
        subject.Attach(twice);
        subject.Attach(twice);
        subject.Attach(once);

        subject.Notify();
        subject.Detach(twice);
        subject.Notify();

        Assert.Equal(3, twiceCount);
        Assert.Equal(2, onceCount);
    }

    public void Dispose()
    {
        _folder.Dispose();
    }
}
