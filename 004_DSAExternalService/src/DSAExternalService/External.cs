/*
 * Serves the WCF contracts by passing each call either to the session singleton or to newly
 * created Download, Install and SelfUpdate workers, blocking on their tasks. Detection copies the
 * session's UI data into Device records, each pairing a component with its pending update, and
 * reports failures inside the result rather than throwing. Progress calls copy the session's
 * id-keyed status maps into client lists. The remaining calls let failures reach the caller, most
 * of them after a telemetry record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.ServiceModel;
using Intel.DSA.CommonCore.Controllers;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;
using DSAServiceCore.Controllers.Computer;
using DSAServiceCore.Controllers.Session;
using DSAServiceCore.Models;
using DSARestService.ClientModels;

namespace DSAExternalService
{
    /// <summary>
    /// Implements each sub-contract directly as well as IExternal, which already inherits them all,
    /// so one instance serves every operation.
    /// </summary>
    public class External : LoggingBaseClass, IExternal, IDetection, IDownload, IInstall, ISelfUpdate
    {
        /// <summary>
        /// Gives the same result as GetProductsAndDownloads; both contract operations share one
        /// implementation.
        /// </summary>
        public DetectionResult GetDownloads(string language, string country)
        {
            return GetProductsAndDownloads(language, country);
        }

        /// <summary>
        /// Builds one Device per component that has an update id, skipping components whose
        /// UpdateId is 0. When no update in uiData.Updates matches, the device is still listed,
        /// with an UpdatedDriver carrying only the id, IsUpdate false and Is4Id true.
        /// </summary>
        private List<ClientModels.Device> PopulateDevices(UiData uiData)
        {
            List<ClientModels.Device> retList = new List<ClientModels.Device>();
            foreach (DeviceComponent component in uiData.DeviceComponents)
            {
                if (component.UpdateId != 0)
                {
                    // FirstOrDefault yields null when the id is absent from Updates, which selects
                    // the else branch below.
                    DSAServiceCore.Models.Update update = uiData.Updates.FirstOrDefault(u => u.Id == component.UpdateId);
                    // The attribute name comes from the resources query and is then matched
                    // against the component's DriverDetails attributes.
                    string driverVersionAttribName = SystemGatherController.ExecuteResourcesQuery("DriverVersion");
                    // currVer is null when no matching attribute exists; both current-version
                    // fields then stay null.
                    string currVer = component.Attributes.FirstOrDefault(i => i.Category == "DriverDetails" && i.Name == driverVersionAttribName)?.Value;
                    // Id is the component's UpdateId cast to uint, so the device and its
                    // UpdatedDriver carry the same Id.
                    ClientModels.Device device = new ClientModels.Device()
                    {
                        CurrentDriverVersion = currVer,
                        UnmodifiedCurrentDriverVersion = currVer,
                        Category = component.Category,
                        Id = (uint)component.UpdateId,
                        Name = component.Name,
                        UpdatedDriver = new ClientModels.AvailableUpdate()
                        {
                            Id = (uint)component.UpdateId
                        }
                    };

                    if (update != null)
                    {
                        device.UpdatedDriver.Name = update.Name;
                        device.UpdatedDriver.Description = update.Description;
                        device.UpdatedDriver.ExtendedDescription = update.ExtendedDetails;
                        device.UpdatedDriver.Version = update.Version;
                        device.UpdatedDriver.FileSize = update.Size;
                        device.UpdatedDriver.IsUpdate = true;
                        // Allowed only when neither flag is set: IsBlocked false with
                        // ShowGraphicsOptIn true gives false here and true for Is4Id below.
                        device.UpdatedDriver.UpdateAllowed = !update.IsBlocked && !update.ShowGraphicsOptIn;
                        device.UpdatedDriver.ReleaseDate = update.ReleaseDate;
                        device.UpdatedDriver.Is4Id = update.ShowGraphicsOptIn;
                        device.UpdatedDriver.IsBlockedByDependency = update.IsBlocked;
                        device.UpdatedDriver.PreviouslyDownloaded = update.IsDownloaded;
                        device.UpdatedDriver.LearnMoreRecordId = (uint)update.Id;
                        device.UpdatedDriver.DownloadUrl = update.DownloadUrl;
                        device.UpdatedDriver.DcRecordUrl = $"https://downloadcenter.example/download/{update.Id}";
                        device.UpdatedDriver.UnmodifiedVersion = update.VersionNoMask;
                        device.UpdatedDriver.ShowMessagePreInstall = update.ShowMessagePreInstall;
                        device.UpdatedDriver.PreInstallMessage = update.PreInstallMessage;
                        device.UpdatedDriver.RequirePreInstallOptIn = update.RequirePreInstallOptIn;
                    }
                    else
                    {
                        // With no matching update there is nothing to offer, so the record is
                        // marked as not an update.
                        device.UpdatedDriver.IsUpdate = false;
                        device.UpdatedDriver.Is4Id = true;
                    }

                    retList.Add(device);
                }
            }
            return retList;
        }

        /// <summary>
        /// Sets the thread culture, fetches results from the session singleton and maps them to
        /// devices. Failures never propagate: both catches return a DetectionResult with Success
        /// false and the exception detail, so callers must check Success.
        /// </summary>
        public DetectionResult GetProductsAndDownloads(string language, string country)
        {
            try
            {
                var userLang = Localization.GetUserLanguageFromUriPath(language, country);
                // Set before the session call, so culture-sensitive work on this thread uses the
                // user's culture.
                Localization.SetThreadCulture(userLang);

                // GetAwaiter().GetResult() rethrows the failure itself, so the
                // HttpRequestException catch below sees network failures.
                var uiData = PersistentSession.GetInstance().GetResults(userLang, false).GetAwaiter().GetResult();
                // SessionId is fixed at 1 and no inventory is sent; clients receive only the
                // device list.
                var results = new DetectionResult
                {
                    SessionId = 1,
                    Inventory = null
                };

                results.Devices = PopulateDevices(uiData);

                Logging.TraceInformation("Sending the following data to WCF client:", GetType(), nameof(GetProductsAndDownloads));
                // Each device is logged twice, once for its device fields and once for its update
                // fields, keyed by the update id.
                foreach (var device in results.Devices)
                {
                    Logging.TraceInformation($"Record {device.UpdatedDriver.Id} device data: Device Name {device.Name}, Category: {device.Category}, Unmodified Current Driver Version: {device.UnmodifiedCurrentDriverVersion}, Current Driver Version: {device.CurrentDriverVersion}", GetType(), nameof(GetProductsAndDownloads));
                    Logging.TraceInformation($"Record {device.UpdatedDriver.Id} update data: Version {device.UpdatedDriver.Version}, UnmodifiedVersion {device.UpdatedDriver.UnmodifiedVersion}, Release Date: {device.UpdatedDriver.ReleaseDate}, File Size: {device.UpdatedDriver.FileSize}, File Url: {device.UpdatedDriver.DownloadUrl} IsUpdate: {device.UpdatedDriver.IsUpdate}, UpdateAllowed: {device.UpdatedDriver.UpdateAllowed}, Description: {device.UpdatedDriver.Description}", GetType(), nameof(GetProductsAndDownloads));
                }
                results.Success = true;
                return results;
            }
            catch (HttpRequestException exception)
            {
                // Telemetry records a NoInternetException in place of the HTTP error, while the
                // response still carries the original exception's detail. This catch has to come
                // before the general one, since C# rejects a specific catch placed after it.
                Telemetry.RecordException(new NoInternetException(), GetType(), false, "GetProductsAndDownloads");
                return new DetectionResult
                {
                    Success = false,
                    Exception = new ExceptionDetail(exception)
                };
            }
            catch (Exception exception)
            {
                // Any other failure is recorded as is and returned in the response instead of
                // thrown.
                Telemetry.RecordException(exception, GetType(), false, "GetProductsAndDownloads");
                return new DetectionResult
                {
                    Success = false,
                    Exception = new ExceptionDetail(exception)
                };
            }
        }

        /// <summary>
        /// Converts the record ids to int and blocks until the download start task completes;
        /// failures are rethrown to the caller.
        /// </summary>
        public void StartDownload(ulong sessionId, List<uint> recordIds)
        {
            try
            {
                var dl = new DSARestService.Download();
                var convertedIds = new List<int>();

                foreach (uint id in recordIds)
                {
                    // Unchecked cast: ids above int.MaxValue wrap to negative, so 4294967295
                    // becomes -1.
                    convertedIds.Add((int)id);
                }

                dl.Start(convertedIds, false).Wait();
            }
            catch (ArgumentException exception)
            {
                // Only an argument error naming recordIds is logged, as
                // InvalidDownloadRecordIdException; other ArgumentExceptions are rethrown without
                // telemetry. Either way the original exception propagates.
                if (exception.ParamName == "recordIds")
                {
                    Telemetry.RecordException(new InvalidDownloadRecordIdException(), GetType(), false, "StartDownload");
                }
                throw;
            }
            catch (Exception exception)
            {
                Telemetry.RecordException(exception, GetType(), false, "StartDownload");
                throw;
            }
        }

        /// <summary>
        /// Returns one status per id in the session's download progress map, or an empty list when
        /// the map is null.
        /// </summary>
        public List<DSARestService.ClientModels.DownloadStatus> DownloadProgress(ulong sessionId)
        {
            List<DSARestService.ClientModels.DownloadStatus> ret;
            try
            {
                ret = new List<DSARestService.ClientModels.DownloadStatus>();

                var progress = PersistentSession.GetInstance().GetDownloadProgressExternalApi().Result;

                if (progress != null)
                {
                    foreach (int id in progress.Keys)
                    {
                        DSARestService.ClientModels.DownloadStatus download = new DSARestService.ClientModels.DownloadStatus
                        {
                            Id = (uint)id
                        };
                        DSAServiceCore.Models.DownloadStatus modelStatus = progress[id];
                        download.Size = modelStatus.Size;
                        download.BytesDownloaded = modelStatus.BytesDownloaded;
                        // The model's status enum is sent as its integer value.
                        download.Status = (int)modelStatus.Status;

                        ret.Add(download);
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception whose exact type is ArgumentException, not a subclass, is rewrapped
                // as a plain Exception with the same message and skips telemetry; anything else is
                // recorded and rethrown.
                if (exception.GetType() == typeof(ArgumentException))
                {
                    throw new Exception(exception.Message, exception);
                }
                else
                {
                    Telemetry.RecordException(exception, GetType(), false, "DownloadProgress");
                    throw;
                }
            }


            return ret;
        }

        /// <summary>
        /// Blocks until cancellation completes; a null recordId stays null through the cast and is
        /// handed to Cancel unchanged.
        /// </summary>
        public void CancelDownload(ulong sessionId, uint? recordId)
        {
            try
            {
                var dl = new DSARestService.Download();
                dl.Cancel((int?)recordId).Wait();
            }
            catch (ArgumentException exception)
            {
                // Same rule as StartDownload, but keyed on the parameter name recordId.
                if (exception.ParamName == "recordId")
                {
                    Telemetry.RecordException(new InvalidDownloadRecordIdException(), GetType(), false, "CancelDownload");
                }
                throw;
            }
            catch (Exception exception)
            {
                Telemetry.RecordException(exception, GetType(), false, "CancelDownload");
                throw;
            }
        }

        /// <summary>
        /// No error handling here: a faulted task makes Result throw an AggregateException straight
        /// to the caller.
        /// </summary>
        public IsLatestResult IsLatest()
        {
            var self = new DSARestService.SelfUpdate();
            return self.IsLatest().Result;
        }

        /// <summary>
        /// Mirrors StartDownload, with the same unchecked uint to int conversion, but hands the ids
        /// to Install.
        /// </summary>
        public void StartInstall(ulong sessionId, List<uint> recordIds)
        {
            try
            {
                var install = new DSARestService.Install();
                var convertedIds = new List<int>();
                foreach (uint id in recordIds)
                {
                    convertedIds.Add((int)id);
                }

                // Installs run in InstallMode.Default.
                install.Start(convertedIds, InstallMode.Default, false).Wait();
            }
            catch (ArgumentException exception)
            {
                if (exception.ParamName == "recordIds")
                {
                    // Install errors are recorded with the same InvalidDownloadRecordIdException
                    // type the download methods use.
                    Telemetry.RecordException(new InvalidDownloadRecordIdException(), GetType(), false, "StartInstall");
                }
                throw;
            }
            catch (Exception exception)
            {
                Telemetry.RecordException(exception, GetType(), false, "StartInstall");
                throw;
            }
        }

        /// <summary>
        /// Like DownloadProgress, but each entry carries only the id and the status as an int.
        /// </summary>
        public List<DSARestService.ClientModels.InstallStatus> InstallProgress(ulong sessionId)
        {
            try
            {
                List<DSARestService.ClientModels.InstallStatus> ret = new List<DSARestService.ClientModels.InstallStatus>();

                var progress = PersistentSession.GetInstance().GetInstallProgressExternalApi().Result;

                if (progress != null)
                {
                    foreach (int id in progress.Keys)
                    {
                        DSARestService.ClientModels.InstallStatus install = new DSARestService.ClientModels.InstallStatus
                        {
                            Id = (uint)id
                        };
                        DSAServiceCore.Models.InstallStatus modelStatus = progress[id];
                        install.Status = (int)modelStatus.Status;

                        ret.Add(install);
                    }
                }

                return ret;
            }
            catch (Exception exception)
            {
                // Same rewrap-or-record rule as DownloadProgress.
                if (exception.GetType() == typeof(ArgumentException))
                {
                    throw new Exception(exception.Message, exception);
                }
                else
                {
                    Telemetry.RecordException(exception, GetType(), false, "InstallProgress");
                    throw;
                }
            }
        }

        /// <summary>
        /// Mirrors CancelDownload against Install; a null recordId passes through unchanged.
        /// </summary>
        public void CancelInstall(ulong sessionId, uint? recordId)
        {
            try
            {
                var install = new DSARestService.Install();
                install.Cancel((int?)recordId).Wait();
            }
            catch (ArgumentException exception)
            {
                if (exception.ParamName == "recordId")
                {
                    Telemetry.RecordException(new InvalidDownloadRecordIdException(), GetType(), false, "CancelInstall");
                }
                throw;
            }
            catch (Exception exception)
            {
                Telemetry.RecordException(exception, GetType(), false, "CancelInstall");
                throw;
            }
        }
    }
}
