/*
 * Implements ILogging and IDisposable with members that accept their arguments and do nothing, so
 * code that needs a logger can run without writing files or event log entries. Deriving from
 * MarshalByRefObject lets an instance be used by reference across application domain boundaries.
 */
using Intel.DSA.CommonCore.Interfaces;
using System;
using System.Xml;

namespace Intel.DSA.CommonCore.Controllers
{
    // Logging controller that doesn't actually do anything.
    public class NoLogging : MarshalByRefObject, ILogging, IDisposable
    {
        /// <summary>
        /// Initialize does no directory or file checks, so any path, including null, is accepted.
        /// </summary>
        public void Initialize(string logDirectory, string fileName = null, bool sharedLog = false, bool rollingLogs = true) { }

        /// <summary>
        /// Reports true even though nothing is written, so callers that check IsActive before
        /// tracing still make their calls, and those calls are then discarded.
        /// </summary>
        public bool IsActive { get { return true; } }
        public void TraceInformation(string message, Type type, string callingMemberName){ }
        public void TraceInformation(string message, string data, Type type, string callingMemberName) { }
        public void TraceWarning(string message, Type type, string callingMemberName) { }
        public void TraceWarning(string message, string data, Type type, string callingMemberName) { }
        public void TraceWarning(Exception ex, Type type, string callingMemberName) { }
        public void TraceWarning(string message, Exception ex, Type type, string callingMemberName) { }
        public void TraceWarning(string message, Exception ex, string data, Type type, string callingMemberName) { }
        public void TraceError(string message, Type type, string callingMemberName) { }
        public void TraceError(string message, string data, Type type, string callingMemberName) { }
        public void TraceError(Exception ex, Type type, string callingMemberName) { }
        public void TraceError(Exception ex, string data, Type type, string callingMemberName) { }
        public void TraceError(string message, Exception ex, Type type, string callingMemberName) { }
        public void TraceError(string message, Exception ex, string data, Type type, string callingMemberName) { }
        /// <summary>
        /// The save methods ignore the contents and the file name, and no file is created or
        /// overwritten.
        /// </summary>
        public void SaveLogFile(string contents, string fileName) { }
        public void SaveLogFile(XmlDocument xmlDocument, string fileName) { }
        public void SaveLogFileNoBackup(string contents, string fileName) { }
        public void WriteErrorToEventLog(string errorMessage) { }
        public void WriteWarningToEventLog(string warningMessage) { }
        public void WriteInfoToEventLog(string infoMessage) { }
        /// <summary>
        /// Holds no resources to release and may be called any number of times.
        /// </summary>
        public void Dispose() { }
    }
}
