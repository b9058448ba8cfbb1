/*
 * Wraps the static event log writes so that failures come back as a false return rather than an
 * exception. Each silent overload first clears LastRaisedException, then passes its arguments to
 * the matching static EventLog method. On any exception it stores that exception and returns
 * false, so after a true return the property is null. Because the writes are static calls, the
 * log, machine and source given to the constructors play no part in them.
 */
using System;

using System.Diagnostics;

namespace Utils
{
    /*************************************************
    * In order to make the EventLogManager work better, you have to create the source first, for example:
    * EventLog.CreateEventSource("Service 'Source'", "Application");
    * *************************************************/
    public class EventLogManager : EventLog
    {
        /// <summary>
        /// Shared by every write method. It holds the exception from the most recent call only, and
        /// the next call overwrites it.
        /// </summary>
        private Exception _lastRaisedException;

        // default ctor
        public EventLogManager()
            : base()
        {
        }

        public EventLogManager(string logName)
            : base (logName)
        {
        }

        public EventLogManager(string logName, string machineName)
            : base(logName, machineName)
        {
        }

        public EventLogManager(string logName, string machineName, string source)
            : base(logName, machineName, source)
        {
        }

        /// <summary>
        /// Read this after a false return to learn why the write failed; the public setter also
        /// lets callers clear it.
        /// </summary>
        public Exception LastRaisedException
        {
            get { return _lastRaisedException; }
            set { _lastRaisedException = value; }
        }

        public bool WriteEntrySilent(string source, string message)
        {
            try
            {
                // Cleared first so that a stale exception from an earlier failed call is not
                // reported after this call succeeds.
                _lastRaisedException = null;
                EventLog.WriteEntry(source, message);
            }
            catch (Exception ex)
            {
                // Every exception type is caught here, so the caller only ever sees false and has
                // to look at LastRaisedException for the cause.
                _lastRaisedException = ex;
                return false;
            }

            return true;
        }


        public bool WriteEntrySilent(string source, string message, EventLogEntryType type)
        {
            try
            {
                _lastRaisedException = null;
                EventLog.WriteEntry(source, message, type);
            }
            catch (Exception ex)
            {
                _lastRaisedException = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// eventID is passed on unchecked; a value outside 0 to 65535 makes the static call throw,
        /// and that ends here as false.
        /// </summary>
        public bool WriteEntrySilent(string source, string message, EventLogEntryType type, int eventID)
        {
            try
            {
                _lastRaisedException = null;
                EventLog.WriteEntry(source, message, type, eventID);
            }
            catch (Exception ex)
            {
                _lastRaisedException = ex;
                return false;
            }
            return true;
        }

        public bool WriteEntrySilent(string source, string message, EventLogEntryType type, int eventID, short category)
        {
            try
            {
                _lastRaisedException = null;
                EventLog.WriteEntry(source, message, type, eventID, category);
            }
            catch (Exception ex)
            {
                _lastRaisedException = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// rawData is stored with the entry as its binary data, next to the message.
        /// </summary>
        public bool WriteEntrySilent(string source, string message, EventLogEntryType type, int eventID, short category, byte[] rawData)
        {
            try
            {
                _lastRaisedException = null;
                EventLog.WriteEntry(source, message, type, eventID, category, rawData);
            }
            catch (Exception ex)
            {
                _lastRaisedException = ex;
                return false;
            }
            return true;
        }


        /// <summary>
        /// The instance supplies the event id, category and entry type, and values fill the
        /// message's insertion strings.
        /// </summary>
        public bool WriteEventSilent(string source, EventInstance instance, params object[] values)
        {
            try
            {
                _lastRaisedException = null;
                EventLog.WriteEvent(source, instance, values);
            }
            catch (Exception ex)
            {
                _lastRaisedException = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same as the overload above, with data stored as the entry's binary data.
        /// </summary>
        public bool WriteEventSilent(string source, EventInstance instance, byte[] data, params object[] values)
        {
            try
            {
                _lastRaisedException = null;
                EventLog.WriteEvent(source, instance, data, values);
            }
            catch (Exception ex)
            {
                _lastRaisedException = ex;
                return false;
            }
            return true;
        }
    }
}
