/*
 * Console walk through Utils.dll. In order, it covers Logger, StringFormater, ControlsHelper,
 * IOSecurity, EventLogManager and then the MTPatterns subject and observer. Each section builds
 * its own input, calls its helpers and prints what comes back. The sections share no state, except
 * that the Users group name read in the IOSecurity section is reused as the permission target.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Utils;
using Utils.MTPatterns;

namespace UtilsExample
{
    /// <summary>
    /// Calls each part of Utils.dll on input it makes and prints what comes back. The grid needs an
    /// X display (Xvfb); the event log goes where MONO_EVENTLOG_TYPE points.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            Console.WriteLine("== Logger");
            Logger logger = Logger.CreateInstance("UtilsExample");
            logger.SevirityLevel = Logger.SevirityLevelEnum.Warning;
            logger.LogInfo("info, filtered out: the level is Warning");
            logger.LogError("error, kept");
            Console.WriteLine(logger.LogFileName + ":");
            // FileShare.ReadWrite lets the log be read while the logger may still hold it open for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(logger.LogFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Console.Write(reader.ReadToEnd());

            Console.WriteLine("== StringFormater");
            Console.WriteLine("CharToUpper(\"example\", 2) = " + StringFormater.CharToUpper("example", 2));
            Console.WriteLine("OddCharToUpper(\"example\") = " + StringFormater.OddCharToUpper("example"));
            Console.WriteLine("EvenCharToUpper(\"example\") = " + StringFormater.EvenCharToUpper("example"));

            Console.WriteLine("== ControlsHelper");
            // Width gives the last-column resize a fixed total to fill, and the printed widths
            // show how that total was split.
            DataGridView grid = new DataGridView { Width = 400 };
            grid.Columns.Add("name", "Name");
            grid.Columns.Add("value", "Value");
            bool resized = ControlsHelper.ResizeLastColumnToEnd(grid);
            Console.WriteLine(string.Format("ResizeLastColumnToEnd: {0}; grid {1} wide, row headers {2}, columns {3} and {4}", resized, grid.Width, grid.RowHeadersWidth, grid.Columns[0].Width, grid.Columns[1].Width));

            Console.WriteLine("== IOSecurity");
            string users = IOSecurity.GetLocalMachineUsersGroup;
            Console.WriteLine("Administrators group: " + IOSecurity.GetLocalMachineAdministratosGroup);
            Console.WriteLine("Users group: " + users);
            // The Mono.Runtime check only appends a note to the printed line; the permission call
            // runs either way.
            Console.WriteLine("AllowFolderPermission(working folder, Users): " + IOSecurity.AllowFolderPermission(Environment.CurrentDirectory, users)
                + (Type.GetType("Mono.Runtime") != null ? " (Mono on Linux has no folder ACLs)" : ""));

            Console.WriteLine("== EventLogManager");
            EventLogManager eventLog = new EventLogManager();
            Console.WriteLine("WriteEntrySilent: " + eventLog.WriteEntrySilent("UtilsExample", "an entry", EventLogEntryType.Information));
            Console.WriteLine("WriteEventSilent: " + eventLog.WriteEventSilent("UtilsExample", new EventInstance(7, 0, EventLogEntryType.Warning), "an event"));
            // The message is read from LastRaisedException right after the call, so this line
            // expects that call to record an exception rather than throw one.
            Console.WriteLine("WriteEntrySilent without a source: " + eventLog.WriteEntrySilent("", "lost") + " (" + eventLog.LastRaisedException.Message + ")");
            // The entries are read back from the log that owns the UtilsExample source, so they
            // show whatever the writes above stored there.
            foreach (EventLogEntry entry in new EventLog(EventLog.LogNameFromSourceName("UtilsExample", ".")).Entries)
                Console.WriteLine(string.Format("read back: {0} {1} {2} \"{3}\"", entry.Source, entry.EntryType, entry.InstanceId, entry.Message));

            Console.WriteLine("== MTPatterns");
            // The subject is handed to the observer's constructor and the observer is also
            // attached explicitly. Notify then fires UpdateControlsEvent, whose handler counts the
            // tables: one after the Add below.
            DataSetSubject subject = new DataSetSubject();
            DataSetObserver observer = new DataSetObserver(subject, "grid");
            observer.UpdateControlsEvent += (sender, e) =>
                Console.WriteLine(string.Format("observer {0} updated: {1} table(s)", ((DataSetObserver)sender).Name, ((DataSetSubjectEventArgs)e).Data.Data.Tables.Count));
            subject.Attach(observer);
            subject.Data = new DataSet();
            subject.Data.Tables.Add("units");
            subject.Notify();
        }
    }
}
