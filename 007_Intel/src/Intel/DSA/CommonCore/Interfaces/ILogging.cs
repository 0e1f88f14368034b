/*
 * Declares a disposable logging service that is set up through Initialize with a log directory.
 * Its trace methods cover information, warning and error levels, and each takes the source type
 * plus, optionally, extra data or an exception. It also saves whole files to the log area and
 * writes to the event log, and IsActive reports its state.
 */
using System;
using System.Runtime.CompilerServices;

namespace Intel.DSA.CommonCore.Interfaces {
    public interface ILogging : IDisposable {
        /// <summary>
        /// Only logDirectory is required; by default fileName is null, sharedLog is false and
        /// rollingLogs is true.
        /// </summary>
        void Initialize(string logDirectory, string fileName = null, bool sharedLog = false, bool rollingLogs = true);
        bool IsActive { get; }

        /// <summary>
        /// CallerMemberName makes the compiler pass the calling member's name when the argument is
        /// left out, so callers normally give only the message and type.
        /// </summary>
        void TraceInformation(string message, Type type, [CallerMemberName] string callingMemberName = "");
        void TraceInformation(string message, string data, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceWarning(string message, Type type, [CallerMemberName] string callingMemberName = "");
        void TraceWarning(string message, string data, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceWarning(Exception ex, Type type, [CallerMemberName] string callingMemberName = "");
        void TraceWarning(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceWarning(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceError(string message, Type type, [CallerMemberName] string callingMemberName = "");
        void TraceError(string message, string data, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceError(Exception ex, Type type, [CallerMemberName] string callingMemberName = "");
        void TraceError(Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceError(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "");

        void TraceError(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "");

        void SaveLogFile(string contents, string fileName);
        void SaveLogFile(System.Xml.XmlDocument xmlDocument, string fileName);
        void SaveLogFileNoBackup(string contents, string fileName);
        void WriteErrorToEventLog(string errorMessage);
        void WriteWarningToEventLog(string warningMessage);
        void WriteInfoToEventLog(string infoMessage);
    }
}
