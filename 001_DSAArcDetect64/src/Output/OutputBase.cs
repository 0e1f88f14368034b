/*
 * Shared base for the console output modes, holding the data URI, the OEM name and the Config that
 * LoadConfig fills. LoadConfig tries the download cache for DataUri first, then Rebar.json in the
 * working directory. It throws when neither source yields a Config. Subclasses must call it before
 * reading Config.
 */
using DSAArcDetect64.Models;
using DSAServiceCore;
using DSAServiceCore.Controllers;
using DSAServiceCore.Controllers.Configuration;
using DSAServiceCore.Interfaces;
using DSAServiceCore.Models;
using System;
using System.IO;
using System.Text;

namespace DSAArcDetect64.Output
{
    public abstract class OutputBase
    {
        private const string REBAR_CONFIG_FILENAME = "Rebar.json";

        protected Config Config;

        protected Uri DataUri { get; }

        protected string OemName { get; }

        public virtual void RunDetection()
        {
        }

        protected OutputBase(Uri dataUri, string oemName)
        {
            DataUri = dataUri;
            OemName = oemName;
        }

        protected void LoadConfig()
        {
            // Load configuration data
            if (LoadConfigFromCache())
            {
                return;
            }

            if (LoadConfigFromFile())
            {
                return;
            }

            throw new Exception("Error reading 'Rebar.json' configuration file.");
        }

        protected bool LoadConfigFromCache()
        {
            if (null != DataUri)
            {
                // The cached download is opened as a zip. Its Rebar.json entry is read as text and
                // re-encoded to UTF-8 for the JSON loader.
                var cachedDownload = DsaApp.DownloadCache.GetBytes(DataUri);
                if (null != cachedDownload)
                {
                    IConfigurationDataSource configDataSource = new ConfigurationDataSourceController(
                        new ZipController(new MemoryStream(cachedDownload.Contents)),
                        DataUri);

                    var configFileContent = configDataSource.GetFile(REBAR_CONFIG_FILENAME);

                    Config = Config.LoadFromJsonStream(new MemoryStream(Encoding.UTF8.GetBytes(configFileContent)));
                    return null != Config;
                }
            }

            return false;
        }

        protected bool LoadConfigFromFile()
        {
            // A missing file makes OpenRead throw, so that exception reaches the caller instead of
            // the one raised in LoadConfig.
            using (var streamReader = File.OpenRead($".\\{REBAR_CONFIG_FILENAME}"))
            {
                Config = Config.LoadFromJsonStream(streamReader);
            }

            return null != Config;
        }

    }
}
