using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using Serilog;
using Serilog.Configuration;
using Serilog.Events;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// Logging controller
    /// </summary>
    public class LoggingController : LoggingBaseClass, ILogging, IDisposable
    {
        // Output template guide: https://github.com/serilog/serilog/wiki/Formatting-Output#output-templates
        private const string OUTPUT_TEMPLATE = "{Timestamp}\t{ProcessId}:{ThreadId}\t{Level}\t{Message}\t{Properties}{NewLine}";
        private const string DEFAULT_LOG_FILENAME = "Service.log";
        private const string FAILED_LOG_FILENAME = "LogFailure.log";
        /// <summary>
        /// 10 MiB (10 * 1024 * 1024) per log file before Serilog stops writing or rolls to a new
        /// file.
        /// </summary>
        private const int MAX_LOG_FILESIZE = 10485760;
        private Serilog.Core.Logger _logger;
        private readonly IFileSystemSafety _fileSystemSafety;
        private string _logFilename;
        private string _logDirectory;
        private bool _isSecure;

        // Check whether logging is enabled
        public bool IsActive
        {
            get
            {
                // The logger is null until Initialize succeeds and again after DisposeLogger, so
                // IsActive is false in both states.
                return _logger != null;
            }
        }

        public ISettingsRead ReadOnlySettings { private get; set; }

        public LoggingController(bool isSecure)
        {
            _isSecure = isSecure;
            _fileSystemSafety = new FileSystemSafetyController(new FileSystemController());
            ReadOnlySettings = new SettingsReadController();
        }

        /// <summary>
        /// Safe to call again: any earlier logger is disposed first. On failure the logger stays
        /// null and the error goes to the fallback log; the event log is written only when that
        /// fallback write succeeded.
        /// </summary>
        public void Initialize(string logDirectory, string fileName = null, bool sharedLog = false, bool rollingLogs = true)
        {
            try
            {
                // Disposing before the safety checks means a failed re-initialize leaves logging
                // inactive rather than still writing to the old file.
                DisposeLogger();

                _logDirectory = logDirectory;

                // verify the log directory is safe
                PathSafetyEnum directorySafety = _fileSystemSafety.IsDirectorySafe(_logDirectory);
                if (directorySafety != PathSafetyEnum.SafeDirectory)
                {
                    throw new Exception(string.Format("{0} is not safe: {1}", _logDirectory, directorySafety));
                }

                // A null file name falls back to Service.log; an empty string is not replaced.
                _logFilename = fileName ?? DEFAULT_LOG_FILENAME;
                string logFilePath = Path.Combine(_logDirectory, _logFilename);

                // verify log file and rolling log files are safe
                PathSafetyEnum filesSafety = CheckLogFilesSafety(logFilePath);
                if (filesSafety != PathSafetyEnum.SafeFile)
                {
                    throw new Exception(string.Format("{0} is not a safe log file: {1}", logFilePath, filesSafety));
                }

                _logger = new LoggerConfiguration()
                    .Enrich.WithThreadId()
                    .Enrich.WithProcessId()
                    .WriteTo.Async(s => s.File(
                                logFilePath, 
                                outputTemplate: OUTPUT_TEMPLATE, 
                                fileSizeLimitBytes: MAX_LOG_FILESIZE, 
                                shared: sharedLog,
                                rollingInterval: rollingLogs ? RollingInterval.Day : RollingInterval.Infinite,
                                rollOnFileSizeLimit: rollingLogs,
                                retainedFileCountLimit: 7 // only used with rolling logs, keeps the last 7 log files
                            ))
                    .CreateLogger();
            }
            catch (Exception ex)
            {
                // Passing no failure reason writes only the message line to the fallback log.
                if (LogFailedLogMessage(FormatMessage(string.Format("Initialize logging failed: {0}", ex), GetType(), "", ""), Severities.Error))
                {
                    WriteErrorToEventLog(string.Format("Initialize logging failed: {0}", ex));
                }
            }
        }

        /// <summary>
        /// Logs an info message
        /// </summary>
        public void TraceInformation(string message, Type type, [CallerMemberName] string callingMemberName = "")
        {
            TraceInformationInternal(message, type, "", callingMemberName);
        }

        /// <summary>
        /// Logs an info message
        /// </summary>
        public void TraceInformation(string message, string data, Type type, [CallerMemberName] string callingMemberName = "")
        {
            TraceInformationInternal(message, type, data, callingMemberName);
        }

        private void TraceInformationInternal(string message, Type type, string data, string callingMemberName)
        {
            string logMessage = FormatMessage(message, type, data, callingMemberName);
            try
            {
                // If Initialize failed, _logger is null and this throws; the catch sends the
                // message to the fallback log instead.
                _logger.Information(logMessage);
            }
            catch (Exception ex)
            {
                LogFailedLogMessage(logMessage, Severities.Information, ex.ToString());
            }
        }

        /// <summary>
        /// Logs a warning message
        /// </summary>
        public void TraceWarning(string message, Type type, [CallerMemberName] string callingMemberName = "")
        {
            TraceWarningInternal(message, type, "", callingMemberName);
        }

        /// <summary>
        /// Logs a warning message
        /// </summary>
        public void TraceWarning(string message, string data, Type type, [CallerMemberName] string callingMemberName = "")
        {
            TraceWarningInternal(message, type, data, callingMemberName);
        }

        private void TraceWarningInternal(string message, Type type, string data, string callingMemberName)
        {
            string logMessage = FormatMessage(message, type, data, callingMemberName);

            try
            {
                _logger.Warning(logMessage);
            }
            catch (Exception ex)
            {
                LogFailedLogMessage(logMessage, Severities.Warning, ex.ToString());
            }
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        /// <param name="ex">The exception to log; is logged using its ToString() function.</param>
        public void TraceWarning(Exception ex, Type type, [CallerMemberName] string callingMemberName = "")
        {
            TraceWarningInternal(ex, type, "", callingMemberName);
        }

        private void TraceWarningInternal(Exception ex, Type type, string data, string callingMemberName)
        {
            string logMessage = FormatMessage(ex.ToString(), type, data, callingMemberName);

            try
            {
                _logger.Warning(logMessage);
            }
            catch (Exception exception)
            {
                LogFailedLogMessage(logMessage, Severities.Warning, exception.ToString());
            }
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        /// <param name="ex">The exception to log; is logged using its ToString() function.</param>
        public void TraceWarning(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "")
        {
            TraceWarningInternal(message, ex, type, "", callingMemberName);
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        /// <param name="ex">The exception to log; is logged using its ToString() function.</param>
        /// <param name="data">Extra information used for debugging; is put in parentheses.</param>
        public void TraceWarning(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "")
        {
            TraceWarningInternal(message, ex, type, data, callingMemberName);
        }

        public void TraceWarningInternal(string message, Exception ex, Type type, string data, string callingMemberName)
        {
            // Combines the message and the exception's ToString() as "message: exception" before
            // tab and newline sanitising.
            string logMessage = FormatMessage(string.Format("{0}: {1}", message, ex), type, data, callingMemberName);

            try
            {
                _logger.Warning(logMessage);
            }
            catch (Exception exception)
            {
                LogFailedLogMessage(logMessage, Severities.Warning, exception.ToString());
            }
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        public void TraceError(string message, Type type, [CallerMemberName] string callingMemberName = "")
        {
            TraceErrorInternal(message, type, "", callingMemberName);
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="data">Extra information used for debugging; is put in parentheses.</param>
        public void TraceError(string message, string data, Type type, [CallerMemberName] string callingMemberName = "")
        {
            TraceErrorInternal(message, type, data, callingMemberName);
        }

        private void TraceErrorInternal(string message, Type type, string data, string callingMemberName)
        {
            string logMessage = FormatMessage(message, type, data, callingMemberName);
            try
            {
                _logger.Error(logMessage);
            }
            catch (Exception ex)
            {
                LogFailedLogMessage(logMessage, Severities.Error, ex.ToString());
            }
        }

        /// <summary>
        /// Logs an error message
        /// </summary>
        /// <param name="ex">The exception to log; is logged using its ToString() function.</param>
        public void TraceError(Exception ex, Type type, [CallerMemberName] string callingMemberName = "")
        {
            TraceErrorInternal(ex, type, "", callingMemberName);
        }

        /// <summary>
        /// Logs an error message
        /// </summary>
        /// <param name="ex">The exception to log; is logged using its ToString() function.</param>
        /// <param name="data">Extra information used for debugging; is put in parentheses.</param>
        public void TraceError(Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "")
        {
            TraceErrorInternal(ex, type, data, callingMemberName);
        }

        private void TraceErrorInternal(Exception ex, Type type, string data, string callingMemberName)
        {
            string logMessage = FormatMessage(ex.ToString(), type, data, callingMemberName);

            try
            {
                _logger.Error(logMessage);
            }
            catch (Exception exception)
            {
                LogFailedLogMessage(logMessage, Severities.Error, exception.ToString());
            }
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="ex">The exception to log; is logged using its ToString() function.</param>
        public void TraceError(string message, Exception ex, Type type, [CallerMemberName] string callingMemberName = "")
        {
            TraceErrorInternal(message, ex, type, "", callingMemberName);
        }

        /// <summary>
        /// Logs an error message.
        /// </summary>
        /// <param name="ex">The exception to log; is logged using its ToString() function.</param>
        /// <param name="data">Extra information used for debugging; is put in parentheses.</param>
        public void TraceError(string message, Exception ex, string data, Type type, [CallerMemberName] string callingMemberName = "")
        {
            TraceErrorInternal(message, ex, type, data, callingMemberName);
        }

        private void TraceErrorInternal(string message, Exception ex, Type type, string data, string callingMemberName)
        {
            string logMessage = FormatMessage(string.Format("{0}: {1}", message, ex), type, data, callingMemberName);

            try
            {
                _logger.Error(logMessage);
            }
            catch (Exception exception)
            {
                LogFailedLogMessage(logMessage, Severities.Error, exception.ToString());
            }
        }

        /// <summary>
        /// Saves the contents to the log directory; overwrites any exisitng file with the same file name without backing it up.
        /// </summary>
        public void SaveLogFileNoBackup(string contents, string fileName)
        {
            SaveLogFile(contents, fileName, true);
        }

        /// <summary>
        /// Saves the contents to a file in the DSA log directory; overwrites any exisitng file with the same file name after the file is backed up.
        /// </summary>
        public void SaveLogFile(string contents, string fileName)
        {
            SaveLogFile(contents, fileName, false);
        }

        /// <summary>
        /// Always writes under the service or local log directory from settings, chosen by
        /// _isSecure, not under the directory passed to Initialize.
        /// </summary>
        private void SaveLogFile(string contents, string fileName, bool noBackup = false)
        {
            TraceMethodStart("contents: <contents>, fileName: " + fileName);

            string logDirectory = _isSecure ? ReadOnlySettings.GetDsaServiceLogDirectory() : ReadOnlySettings.GetDsaLocalLogDirectory();
            if (_fileSystemSafety.IsDirectorySafe(logDirectory) != PathSafetyEnum.SafeDirectory)
            {
                TraceMethodEnd("Log directory is not a safe directory");
                return;
            }

            // Creation is only attempted when the directory is missing; if creation fails the file
            // is not written.
            if (!Directory.Exists(logDirectory) && !_fileSystemSafety.CreateOrVerifyDsaDirectoriesAndFiles(ReadOnlySettings))
            {
                TraceMethodEnd("Failed to save " + fileName + " because log directory does not exist and cannot be created");
                return;
            }

            string filePath = Path.Combine(logDirectory, fileName);
            if (_fileSystemSafety.IsFileSafe(filePath) != PathSafetyEnum.SafeFile)
            {
                TraceMethodEnd(filePath + " is not a safe file");
                return;
            }

            // With backup enabled, at most one .bak is kept. The old backup is removed first so
            // File.Move, which fails when the target exists, can succeed.
            if (!noBackup)
            {
                // delete old backup
                string backupFilePath = Path.Combine(logDirectory, fileName + ".bak");
                try
                {
                    if (_fileSystemSafety.SafeFileDelete(backupFilePath))
                    {
                        TraceInformation("Deleted " + backupFilePath, GetType());
                    }
                }
                catch (Exception ex)
                {
                    TraceError("Failed to delete " + backupFilePath, ex, GetType());
                }

                // backup old file
                try
                {
                    // The move is skipped when no current file exists or the .bak path is unsafe;
                    // the write below still overwrites in place.
                    if (File.Exists(filePath) && _fileSystemSafety.IsFileSafe(backupFilePath) == PathSafetyEnum.SafeFile)
                    {
                        File.Move(filePath, backupFilePath);
                        TraceInformation("Moved " + filePath + " to " + backupFilePath, GetType());

                        // check the file to be safe just in case it was tampered with during the move
                        if (_fileSystemSafety.IsFileSafe(filePath) != PathSafetyEnum.SafeFile)
                        {
                            TraceMethodEnd(filePath + " is not a safe file");
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    TraceError("Failed to backup " + filePath, ex, GetType());
                }
            }

            try
            {
                // Failures here and in the backup steps are logged, not thrown, so callers never
                // see a save error.
                File.WriteAllText(filePath, contents);
            }
            catch (Exception ex)
            {
                TraceError("Failed to write contents to file", ex, GetType());
            }

            TraceMethodEnd();
        }

        /// <summary>
        /// Saves the contents to a file in the DSA log directory; overwrites any exisitng file with the same file name.
        /// </summary>
        public void SaveLogFile(XmlDocument document, string fileName)
        {
            try
            {
                using (StringWriter sw = new StringWriter())
                using (XmlTextWriter tx = new XmlTextWriter(sw))
                {
                    document.WriteTo(tx);
                    // The XML is serialized with default XmlTextWriter settings, and the save goes
                    // through the backup path.
                    SaveLogFile(sw.ToString(), fileName);
                }
            }
            catch (Exception ex)
            {
                TraceError("Failed to write xml to " + fileName, ex, GetType());
            }
        }

        /// <summary>
        /// Write an error to the windows event log as DSAService.
        /// </summary>
        /// <param name="errorMessage">Text contained in the error.</param>
        public void WriteErrorToEventLog(string errorMessage)
        {
            try
            {
                // The event source name needs to be registered at install (an admin action) in order to write logs to the event log.
                string source = Global.EventLogSource ?? "DSAService";

                using (EventLog logger = new EventLog() { Source = source })
                {
                    // The entry is prefixed with the entry assembly's file name. Event id 1003 is
                    // shared by all three severities. Any failure, including an unregistered
                    // source, is swallowed.
                    logger.WriteEntry(SanitizeValue(Path.GetFileName(Assembly.GetEntryAssembly().Location) + ":" + errorMessage), EventLogEntryType.Error, 1003);
                }
            }
            catch { }
        }

        /// <summary>
        /// Write an warning to the windows event log as DSAService.
        /// </summary>
        /// <param name="warningMessage">Text contained in the warning.</param>
        public void WriteWarningToEventLog(string warningMessage)
        {
            try
            {
                // The event source name needs to be registered at install (an admin action) in order to write logs to the event log.
                string source = Global.EventLogSource ?? "DSAService";

                using (EventLog logger = new EventLog() { Source = source })
                {
                    logger.WriteEntry(SanitizeValue(Path.GetFileName(Assembly.GetEntryAssembly().Location) + ":" + warningMessage), EventLogEntryType.Warning, 1003);
                }
            }
            catch { }
        }

        /// <summary>
        /// Write information to the windows event log as DSAService.
        /// </summary>
        /// <param name="infoMessage">Text contained in the information entry.</param>
        public void WriteInfoToEventLog(string infoMessage)
        {
            try
            {
                // The event source name needs to be registered at install (an admin action) in order to write logs to the event log.
                string source = Global.EventLogSource ?? "DSAService";

                using (EventLog logger = new EventLog() { Source = source })
                {
                    logger.WriteEntry(SanitizeValue(Path.GetFileName(Assembly.GetEntryAssembly().Location) + ":" + infoMessage), EventLogEntryType.Information, 1003);
                }
            }
            catch { }
        }

        /// <summary>
        /// Dispose the logger.
        /// </summary>
        public void Dispose()
        {
            DisposeLogger();
        }

        private void DisposeLogger()
        {
            if (_logger != null)
            {
                try
                {
                    _logger.Dispose();
                }
                catch { }
                // Set to null even if Dispose threw, so IsActive reports false afterwards.
                _logger = null;
            }
        }

        private static string FormatMessage(string message, Type type, string data, string callingMemberName)
        {
            // Output has four tab-separated fields: type, member, (data), message. Type and member
            // are not sanitised; a null type leaves the first field empty.
            return type?.FullName + "\t" + callingMemberName + "\t" + "(" + SanitizeValue(data) + ")" + "\t" + SanitizeValue(message);
        }

        private static string SanitizeValue(string value)
        {
            // Since we are using a tab-delimited format, we cannot have tabs or new lines in the data.
            return value?.Replace("\t", "|").Replace("\n", "|").Replace("\r", "|");
        }

        private PathSafetyEnum CheckLogFilesSafety(string logFilePath)
        {
            string directory = Path.GetDirectoryName(logFilePath);
            string fileName = Path.GetFileName(logFilePath);
            // For example, Service.log becomes the pattern Service*.log, which also covers
            // Serilog's rolled names such as Service20240101.log.
            string logFileWithRollingSuffixSearch = Path.GetFileNameWithoutExtension(fileName) + "*" + Path.GetExtension(fileName);

            foreach (var file in Directory.GetFiles(directory, logFileWithRollingSuffixSearch))
            {
                PathSafetyEnum fileSafety = _fileSystemSafety.IsFileSafe(file);
                if (fileSafety != PathSafetyEnum.SafeFile)
                {
                    return fileSafety;
                }
            }

            return PathSafetyEnum.SafeFile;
        }

        /// <summary>
        /// Returns true only when the fallback file was written. Error severity falls back to the
        /// event log otherwise, and lower severities are dropped.
        /// </summary>
        private bool LogFailedLogMessage(string message, string severity, string logFailureMessage = null)
        {
            StringBuilder sb = new StringBuilder();

            // Only include whatever failed to get logged next to the error that it failed to be logged
            // Lets us know the problem failed to be logged as well as why the problem failed from the second line beneath it
            if (logFailureMessage != null)
            {
                // When a reason is given, three lines are written: a header, the failure reason,
                // then the message that could not be logged.
                sb.AppendLine(string.Format("{0}\tError\t{1}", DateTime.Now, FormatMessage("Failed logging (next line: log failure reason, 2nd line: message that failed to get written)", GetType(), "", "")));
                sb.AppendLine(string.Format("{0}\tError\t{1}", DateTime.Now, FormatMessage(logFailureMessage, GetType(), "", "")));
            }

            sb.AppendLine(string.Format("{0}\t{1}\t{2}", DateTime.Now, severity, (message)));
            try
            {
                string logDirectory = _isSecure ? ReadOnlySettings.GetDsaServiceLogDirectory() : ReadOnlySettings.GetDsaLocalLogDirectory();
                string logPath = Path.Combine(logDirectory, FAILED_LOG_FILENAME);
                if (_fileSystemSafety.IsFileSafe(logPath) == PathSafetyEnum.SafeFile)
                {
                    File.AppendAllText(logPath, sb.ToString());
                    return true;
                }
            }
            catch { }
            if (severity == Severities.Error)
            {
                WriteErrorToEventLog(sb.ToString());
            }
            return false;
        }
    }
}
