/*
 * Sends telemetry by two routes. WriteEvent adds an information entry to the Windows event log
 * under source "DSAService", using the event id enum value as the entry id. WriteSnapshot saves
 * text to dsa-snapshot.xml in LocalApplicationData\Intel\SUR\IDSA, building the path one level at
 * a time and checking each parent with the file system safety controller before creating the
 * child. Both methods ignore null input and swallow every failure, so callers get no signal of
 * success.
 */
using Intel.DSA.CommonCore.Interfaces;
using System.IO;
using System.Diagnostics;
using System;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Models.Telemetry;
using Intel.DSA.CommonCore.Interop;
using Intel.DSA.CommonCore.Models;

namespace Intel.DSA.CommonCore.Controllers.Telemetry
{
    public class DcaTelemetry : ITelemetryWriter
    {
        // Telemetry for Intel Driver & Support Assistant
        public void WriteEvent(string eventData, TelemetryEventIds telemetryEventId)
        {
            if (eventData == null)
            {
                return;
            }

            try
            {
                // Do not attach custom data to any DSA events because then we will not be able to
                // filter out the DSA events in DCA, where the event log source is the same.
                using (EventLog logger = new EventLog() { Source = "DSAService" })
                {
                    // The event id is the enum's integer value, and a failure such as an
                    // unregistered source is swallowed by the empty catch.
                    logger.WriteEntry(eventData, EventLogEntryType.Information, (int)telemetryEventId);
                }
            }
            catch { }
        }


        // Writes data files to DCA so that DCA can collect the data.
        private static readonly string[] _dcaDataDirectories = new string[] { "Intel", "SUR", "IDSA" };
        public void WriteSnapshot(string snapshot, bool secureDirectory)
        {
            if (snapshot == null)
            {
                return;
            }

            // oldValue receives the redirection state that the revert call needs. If disabling
            // fails, nothing is written.
            IntPtr oldValue = IntPtr.Zero;
            // Need to disable WOW64 file system redirection because the process could be 32-bit
            if (Kernel32Wrapper.Wow64DisableWow64FsRedirection(ref oldValue))
            {
                try
                {
                    IFileSystemSafety fileSystemSafety = new FileSystemSafetyController(new FileSystemController());

                    // Create the directories
                    string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                    // Each pass checks the current path, creates the next level and then descends:
                    // LocalApplicationData, then ...\Intel, ...\Intel\SUR and ...\Intel\SUR\IDSA.
                    foreach (var directory in _dcaDataDirectories)
                    {
                        if (fileSystemSafety.IsDirectorySafe(path) != PathSafetyEnum.SafeDirectory)
                        {
                            throw new Exception(path + " is not a safe directory");
                        }

                        // secureDirectory selects a local-system directory rather than an
                        // all-access one, and the choice applies to all three levels.
                        if (secureDirectory)
                        {
                            if (!fileSystemSafety.CreateLocalSystemDirectory(path, directory))
                            {
                                throw new Exception("Could not create " + Path.Combine(path, directory));
                            }
                        }
                        else
                        {
                            if (!fileSystemSafety.CreateAllAccessDirectory(path, directory))
                            {
                                throw new Exception("Could not create " + Path.Combine(path, directory));
                            }
                        }
                        path = Path.Combine(path, directory);
                    }

                    // The loop checks only parents, so the innermost IDSA directory is checked
                    // here.
                    if (fileSystemSafety.IsDirectorySafe(path) != PathSafetyEnum.SafeDirectory)
                    {
                        throw new Exception(path + " is not a safe directory");
                    }

                    // Write the snapshot file
                    string filePath = Path.Combine(path, "dsa-snapshot.xml");
                    if (fileSystemSafety.IsFileSafe(filePath) != PathSafetyEnum.SafeFile)
                    {
                        throw new Exception(filePath + " is not a safe file");
                    }
                    // Overwrites any earlier snapshot.
                    System.IO.File.WriteAllText(filePath, snapshot);
                }
                catch { }

                // Sits after the catch, so redirection is restored whether or not the write threw.
                Kernel32Wrapper.Wow64RevertWow64FsRedirection(ref oldValue);
            }
        }
    }
}
