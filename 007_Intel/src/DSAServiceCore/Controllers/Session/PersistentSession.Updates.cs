using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DSAServiceCore.Models;
using DSAServiceCore.WcfModels;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.Network;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;

namespace DSAServiceCore.Controllers.Session
{
    /// <summary>
    /// Downloads and installs of the available updates, by update id. A download goes into the
    /// downloads folder; an install starts the downloaded file with the update's install options.
    /// </summary>
    public partial class PersistentSession
    {
        private const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;
        private const int ERROR_SUCCESS_REBOOT_INITIATED = 1641;
        private const int ERROR_INSTALL_USEREXIT = 1602;

        private readonly ConcurrentDictionary<int, DownloadStatus> _downloads = new ConcurrentDictionary<int, DownloadStatus>();
        private readonly ConcurrentDictionary<int, CancellationTokenSource> _downloadCancellations = new ConcurrentDictionary<int, CancellationTokenSource>();
        private readonly ConcurrentDictionary<int, bool> _fromIntegrationBridge = new ConcurrentDictionary<int, bool>();
        private readonly ConcurrentDictionary<int, InstallStatus> _installs = new ConcurrentDictionary<int, InstallStatus>();
        private readonly ConcurrentDictionary<int, Process> _installProcesses = new ConcurrentDictionary<int, Process>();

        /// <summary>
        /// Throws ArgumentException (recordIds) when an id is not an available update; an update
        /// that is already queued or downloading is left as it is.
        /// </summary>
        public Task StartDownloads(List<int> recordIds, bool fromIntegrationBridge)
        {
            List<Update> updates = recordIds.Select(id => GetUpdate(id, nameof(recordIds))).ToList();
            foreach (Update update in updates)
            {
                if (_downloads.TryGetValue(update.Id, out DownloadStatus running)
                    && (running.Status == DownloadState.Queued || running.Status == DownloadState.Downloading))
                {
                    continue;
                }
                var status = new DownloadStatus { Status = DownloadState.Queued, Size = (ulong)update.Size };
                var cancellation = new CancellationTokenSource();
                _downloads[update.Id] = status;
                _downloadCancellations[update.Id] = cancellation;
                _fromIntegrationBridge[update.Id] = fromIntegrationBridge;
                Task.Run(() => Download(update, status, cancellation.Token));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Cancels one download, or all when the id is null; an id never started throws
        /// ArgumentException (recordId).
        /// </summary>
        public Task CancelDownloads(int? recordId)
        {
            foreach (int id in GetStartedIds(_downloads, recordId))
            {
                if (_downloadCancellations.TryGetValue(id, out CancellationTokenSource cancellation))
                {
                    cancellation.Cancel();
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The progress of every download started in this session; a running download reports
        /// the bytes already on disk.
        /// </summary>
        public Task<Dictionary<int, DownloadStatus>> GetDownloadProgressExternalApi()
        {
            var progress = new Dictionary<int, DownloadStatus>();
            foreach (var download in _downloads)
            {
                DownloadStatus status = download.Value;
                if (status.Status == DownloadState.Downloading && _results?.Updates.FirstOrDefault(u => u.Id == download.Key) is Update update)
                {
                    var file = new FileInfo(GetDownloadFilename(update));
                    status.BytesDownloaded = file.Exists ? (ulong)file.Length : 0;
                }
                progress[download.Key] = new DownloadStatus { Status = status.Status, Size = status.Size, BytesDownloaded = status.BytesDownloaded };
            }
            return Task.FromResult(progress);
        }

        /// <summary>
        /// Throws ArgumentException (recordIds) when an id has not been downloaded.
        /// </summary>
        public Task StartInstalls(List<int> recordIds, InstallMode installMode, bool fromIntegrationBridge)
        {
            List<Update> updates = recordIds.Select(id => GetUpdate(id, nameof(recordIds))).ToList();
            if (updates.FirstOrDefault(u => !IsDownloaded(u.Id)) is Update missing)
            {
                throw new ArgumentException($"Update {missing.Id} is not downloaded", nameof(recordIds));
            }
            foreach (Update update in updates)
            {
                var status = new InstallStatus { Status = InstallationStatus.Unstarted };
                _installs[update.Id] = status;
                _logging.TraceInformation($"Installing {update.Id} ({installMode}, from integration bridge: {fromIntegrationBridge})", GetType());
                Task.Run(() => Install(update, status));
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops one install, or all when the id is null; an id never started throws
        /// ArgumentException (recordId).
        /// </summary>
        public Task CancelInstalls(int? recordId)
        {
            foreach (int id in GetStartedIds(_installs, recordId))
            {
                if (_installs[id].Status == InstallationStatus.Unstarted || _installs[id].Status == InstallationStatus.Installing)
                {
                    _installs[id].Status = InstallationStatus.Canceled;
                    if (_installProcesses.TryGetValue(id, out Process process))
                    {
                        process.Kill();
                    }
                }
            }
            return Task.CompletedTask;
        }

        public Task<Dictionary<int, InstallStatus>> GetInstallProgressExternalApi()
        {
            return Task.FromResult(_installs.ToDictionary(i => i.Key, i => new InstallStatus { Status = i.Value.Status }));
        }

        /// <summary>
        /// Throws ArgumentException (recordId) for an update that has not been downloaded.
        /// </summary>
        public InstallDetail GetInstallDetail(int recordId)
        {
            Update update = GetUpdate(recordId, nameof(recordId));
            string filename = GetDownloadFilename(update);
            if (!IsDownloaded(recordId) || !File.Exists(filename))
            {
                throw new ArgumentException($"Update {recordId} is not downloaded", nameof(recordId));
            }
            return new InstallDetail
            {
                FileHash = update.FileHash,
                FileHashSha1 = SecurityController.CalculateDsaFileHash(filename),
                FileName = filename,
                FileSize = new FileInfo(filename).Length,
                FileUrl = update.DownloadUrl,
                FirstHardwareId = update.FirstHardwareId,
                InstallOptions = update.InstallOptions,
                FromIntegrationBridge = _fromIntegrationBridge.TryGetValue(recordId, out bool bridge) && bridge
            };
        }

        private async Task Download(Update update, DownloadStatus status, CancellationToken cancellationToken)
        {
            string filename = null;
            try
            {
                filename = GetDownloadFilename(update);
                ISettingsRead read = new SettingsReadController();
                if (!SecurityController.VerifyDownloadUrl(update.DownloadUrl, read.GetSourceEnvironment()))
                {
                    throw new Exception($"{update.DownloadUrl} is not a download location");
                }
                status.Status = DownloadState.Downloading;
                await DsaApp.Download.DownloadToFile(new Uri(update.DownloadUrl), filename, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                status.BytesDownloaded = (ulong)new FileInfo(filename).Length;
                status.Size = status.BytesDownloaded;
                status.Status = DownloadState.Downloaded;
                update.IsDownloaded = true;
            }
            catch (Exception ex)
            {
                bool cancelled = cancellationToken.IsCancellationRequested;
                status.Status = cancelled ? DownloadState.Cancelled : DownloadState.Failed;
                if (filename != null)
                {
                    new FileSystemSafetyController(new FileSystemController()).SafeFileDelete(filename);
                }
                if (!cancelled)
                {
                    _logging.TraceError($"Download of {update.Id} failed", ex, GetType());
                }
            }
        }

        private void Install(Update update, InstallStatus status)
        {
            try
            {
                string filename = GetDownloadFilename(update);
                var start = new ProcessStartInfo(filename, update.InstallOptions ?? string.Empty)
                {
                    UseShellExecute = false,
                    WorkingDirectory = Path.GetDirectoryName(filename)
                };
                using (Process process = Process.Start(start))
                {
                    _installProcesses[update.Id] = process;
                    status.Status = status.Status == InstallationStatus.Canceled ? status.Status : InstallationStatus.Installing;
                    process.WaitForExit();
                    if (status.Status != InstallationStatus.Canceled)
                    {
                        status.Status = GetInstallationStatus(process.ExitCode);
                    }
                    _logging.TraceInformation($"Install of {update.Id} ended with {process.ExitCode}: {status.Status}", GetType());
                }
            }
            catch (Exception ex)
            {
                status.Status = status.Status == InstallationStatus.Canceled ? status.Status : InstallationStatus.Failed;
                _logging.TraceError($"Install of {update.Id} failed", ex, GetType());
            }
            finally
            {
                _installProcesses.TryRemove(update.Id, out _);
            }

            if (status.Status == InstallationStatus.AwaitingReboot && _results != null)
            {
                _results.IsWaitingForReboot = true;
            }
        }

        private static InstallationStatus GetInstallationStatus(int exitCode)
        {
            switch (exitCode)
            {
                case 0: return InstallationStatus.Success;
                case ERROR_SUCCESS_REBOOT_REQUIRED: return InstallationStatus.AwaitingReboot;
                case ERROR_SUCCESS_REBOOT_INITIATED: return InstallationStatus.ImmediateReboot;
                case ERROR_INSTALL_USEREXIT: return InstallationStatus.Canceled;
                default: return InstallationStatus.Failed;
            }
        }

        private Update GetUpdate(int id, string parameterName)
        {
            return _results?.Updates.FirstOrDefault(u => u.Id == id) ?? throw new ArgumentException($"{id} is not an available update", parameterName);
        }

        private bool IsDownloaded(int id)
        {
            return _downloads.TryGetValue(id, out DownloadStatus status) && status.Status == DownloadState.Downloaded;
        }

        private static IEnumerable<int> GetStartedIds<T>(ConcurrentDictionary<int, T> started, int? recordId)
        {
            if (recordId == null)
            {
                return started.Keys.ToList();
            }
            if (!started.ContainsKey(recordId.Value))
            {
                throw new ArgumentException($"{recordId} was not started", nameof(recordId));
            }
            return new[] { recordId.Value };
        }

        /// <summary>
        /// The download keeps the file name of its URL, under its update id.
        /// </summary>
        private static string GetDownloadFilename(Update update)
        {
            string name = Path.GetFileName(new Uri(update.DownloadUrl).LocalPath);
            return Path.Combine(new SettingsReadController().GetDsaDownloadDirectory(), $"{update.Id}_{name}");
        }

        /// <summary>
        /// A new session starts without the downloads and installs of an earlier one.
        /// </summary>
        private void ClearDownloadsAndInstalls()
        {
            StopDownloadsAndInstalls();
            _downloads.Clear();
            _downloadCancellations.Clear();
            _fromIntegrationBridge.Clear();
            _installs.Clear();
        }

        private void StopDownloadsAndInstalls()
        {
            foreach (CancellationTokenSource cancellation in _downloadCancellations.Values)
            {
                cancellation.Cancel();
            }
            foreach (Process process in _installProcesses.Values)
            {
                try
                {
                    process.Kill();
                }
                catch (InvalidOperationException)
                {
                    // It has already ended.
                }
            }
        }
    }
}
