namespace DSARestService
{
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using ClientModels;
    using DSAServiceCore;
    using DSAServiceCore.Controllers;
    using DSAServiceCore.Controllers.Configuration;
    using DSAServiceCore.Controllers.SelfUpdate;
    using DSAServiceCore.Controllers.Session;
    using Intel.DSA.CommonCore;
    using Intel.DSA.CommonCore.Controllers.Computer;
    using Intel.DSA.CommonCore.Helpers;
    using Intel.DSA.CommonCore.Interfaces;
    using Intel.DSA.CommonCore.Models;

    /// <summary>
    /// Starts and cancels downloads of available updates.
    /// </summary>
    public class Download
    {
        public Task Start(List<int> recordIds, bool fromIntegrationBridge)
        {
            return PersistentSession.GetInstance().StartDownloads(recordIds, fromIntegrationBridge);
        }

        /// <summary>
        /// A null id cancels every download.
        /// </summary>
        public Task Cancel(int? recordId)
        {
            return PersistentSession.GetInstance().CancelDownloads(recordId);
        }
    }

    /// <summary>
    /// Starts and cancels installs of downloaded updates.
    /// </summary>
    public class Install
    {
        public Task Start(List<int> recordIds, InstallMode installMode, bool fromIntegrationBridge)
        {
            return PersistentSession.GetInstance().StartInstalls(recordIds, installMode, fromIntegrationBridge);
        }

        public Task Cancel(int? recordId)
        {
            return PersistentSession.GetInstance().CancelInstalls(recordId);
        }
    }

    /// <summary>
    /// Whether the running assistant is the latest version named by the configuration data.
    /// </summary>
    public class SelfUpdate
    {
        /// <summary>
        /// The cached configuration data is used first, then the network; without a latest
        /// version the assistant counts as up to date, as DsaVersionController decides.
        /// </summary>
        public async Task<IsLatestResult> IsLatest()
        {
            ISettingsRead settings = new SettingsReadController();
            UserLanguage language = Global.Localization.GetUserLanguageFromLanguageSetting(settings.GetLanguageSetting(), settings.GetSystemDefaultLanguage());
            var dataUri = ConfigurationDataSourceController.GetConfigurationDataUri(settings.GetSourceEnvironment(), language);

            System.Version latest = null;
            try
            {
                byte[] contents = DsaApp.DownloadCache.GetBytes(dataUri)?.Contents ?? (await DsaApp.Download.DownloadBinaryUsingCache(dataUri)).Contents;
                latest = await new ConfigurationDataSourceController(new ZipController(new MemoryStream(contents)), dataUri).GetCurrentDsaClientVersion();
            }
            catch (System.Exception ex)
            {
                Common.SafeLogWarning("The latest version is not known", ex, GetType());
            }

            return new IsLatestResult
            {
                IsLatest = DsaVersionController.IsUpToDate(latest, Common.DsaVersion, settings),
                InstalledVersion = Common.DsaVersionString
            };
        }
    }
}
