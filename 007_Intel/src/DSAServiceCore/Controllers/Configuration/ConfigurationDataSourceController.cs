/*
 * Reads configuration files through an injected IDataFileSource and returns them in three forms:
 * JSON files (meta.json and client-version.json) are deserialized with System.Text.Json, and any
 * other named file comes back as UTF-8 text or raw bytes. Each read opens its own stream and
 * disposes it before returning, so the controller holds no state besides the source and SourceUri.
 * Static helpers build the HTTPS URIs for configuration data and installers, choosing the host
 * from the source environment.
 */
using DSAServiceCore.Interfaces;
using DSAServiceCore.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Models;
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace DSAServiceCore.Controllers.Configuration
{
    public class ConfigurationDataSourceController : IConfigurationDataSource
    {
        private readonly IDataFileSource _dataFileSource;
        /// <summary>
        /// The only DataVersion that DoesClientSupportDataVersion accepts. The comparison is exact
        /// string equality, so a value such as "1.00" is rejected.
        /// </summary>
        private readonly string _clientSupportedDataVersion = "1.0";

        /// <summary>
        /// SourceUri is only stored here; none of the reads in this class use it.
        /// </summary>
        public ConfigurationDataSourceController(IDataFileSource dataFileSource, Uri sourceUri)
        {
            this._dataFileSource = dataFileSource;
            this.SourceUri = sourceUri;
        }

        public Uri SourceUri { get; private set; }

        /// <summary>
        /// Any failure counts as unsupported, whether meta.json is missing, holds invalid JSON or
        /// deserializes to null. In the null case the property access throws and the catch returns
        /// false.
        /// </summary>
        public async Task<bool> DoesClientSupportDataVersion()
        {
            try
            {
                ConfigurationMetadata cfgMetadata = await GetConfigurationMetadata();
                return cfgMetadata.DataVersion == _clientSupportedDataVersion;
            }
            catch
            {
                return false;
            }
        }

        public async Task<Version> GetCurrentDsaClientVersion()
        {
            using (Stream s = _dataFileSource.GetFile("client-version.json"))
            {
                ClientVersion clientVersion = await ParseJson<ClientVersion>(s);
                // The Version constructor throws on a null or malformed string such as "abc", and
                // that exception reaches the caller unhandled.
                return new Version(clientVersion.LatestClientVersion);
            }
        }

        public async Task<ConfigurationMetadata> GetConfigurationMetadata()
        {
            using (Stream s = _dataFileSource.GetFile("meta.json"))
            {
                // A file holding the JSON literal null returns null rather than throwing.
                return await ParseJson<ConfigurationMetadata>(s);
            }
        }

        public string GetFile(string filename)
        {
            using (Stream s = _dataFileSource.GetFile(filename))
            {
                // The whole stream is buffered first and then decoded as UTF-8 in a single call.
                byte[] contentBytes = ConvertStreamToBytes(s);
                return ConvertBytesToString(contentBytes);
            }
        }

        public byte[] GetFileAsBytes(string filename)
        {
            using (Stream s = _dataFileSource.GetFile(filename))
            {
                return ConvertStreamToBytes(s);
            }
        }

        /// <summary>
        /// Qa and Qa2 share one host and Staging has its own; every other environment keeps the
        /// default host. The path is "/data/" followed by the language string from
        /// LocalizationController.
        /// </summary>
        public static Uri GetConfigurationDataUri(SourceEnvironment env, UserLanguage lang)
        {
            string uri = "config.example";
            switch (env)
            {
                case SourceEnvironment.Qa:
                case SourceEnvironment.Qa2:
                    uri = "config-qa.example";
                    break;
                case SourceEnvironment.Staging:
                    uri = "config-preprod.example";
                    break;
            }
            string langValue = LocalizationController.GetLanguageString(lang);
            return new Uri("https://" + uri + "/data/" + langValue);
        }

        public static Uri GetConfigurationInstallerUri(SourceEnvironment env, Version currentVersion)
        {
            return GetConfigurationInstallerUri(env, currentVersion.ToString());
        }

        /// <summary>
        /// Uses the same host choice as GetConfigurationDataUri with an "/installer/" path. For
        /// example, Version 1.2.3 becomes the segment "1.2.3" from Version.ToString.
        /// </summary>
        internal static Uri GetConfigurationInstallerUri(SourceEnvironment env, string currentVersion)
        {
            string uri = "config.example";
            switch (env)
            {
                case SourceEnvironment.Qa:
                case SourceEnvironment.Qa2:
                    uri = "config-qa.example";
                    break;
                case SourceEnvironment.Staging:
                    uri = "config-preprod.example";
                    break;
            }
            return new Uri("https://" + uri + "/installer/" + currentVersion);
        }

        private static byte[] ConvertStreamToBytes(Stream stream)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Copies from the stream's current position to its end.
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        private static string ConvertBytesToString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        private static async ValueTask<T> ParseJson<T>(Stream json)
        {
            // Default serializer options apply, so JSON property names must match the model's
            // property names case-sensitively.
            return await JsonSerializer.DeserializeAsync<T>(json);
        }
    }
}
