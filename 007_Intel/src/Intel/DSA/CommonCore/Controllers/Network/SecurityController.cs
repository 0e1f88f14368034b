using Intel.DSA.CommonCore.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Intel.DSA.CommonCore.Controllers.Network
{
    /// <summary>
    /// Basic security functions. Used by modules that are not yet fully security hardened.
    /// </summary>
    public static class SecurityController
    {
        /// <summary>
        /// Test-environment hosts. Anchors plus Singleline make the whole host match exactly, so a
        /// suffix such as x.cloudfront.net.evil.com is rejected.
        /// </summary>
        private static readonly List<Regex> _testPacakgeDownloadHostPatterns = new List<Regex>()
        {
            new Regex(@"^downloadmirror\.intel\.com$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline),
            new Regex(@"^[a-z0-9]+\.cloudfront\.net$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline)
        };
        private const string PRODUCTION_PACKAGE_DOWNLOAD_HOST = "downloadmirror.intel.com";

        /// <summary>
        /// Verify that the destination Uri is safe. Do not use for update checks because it would prevent us from even telling the client there is an update.
        /// </summary>
        public static bool ValidateUri(Uri uri)
        {
            // Limit the DSA process to talking to Intel
            if (!uri.Host.EndsWith(".intel.com", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            //Verify HTTPS protocol is being used
            if (!uri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Verify that a URL to download a file is valid
        /// </summary>
        public static bool VerifyDownloadUrl(string downloadUrl, SourceEnvironment sourceEnvironment)
        {
            try
            {
                // Relative or malformed URLs throw here, and the catch turns that into false.
                Uri uri = new Uri(downloadUrl, UriKind.Absolute);

                if (!uri.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                if (sourceEnvironment == SourceEnvironment.Production)
                {
                    // must be https://downloadmirror.intel.com/...
                    return uri.Host.Equals(PRODUCTION_PACKAGE_DOWNLOAD_HOST, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    // must be https://<random sub-domain>.cloudfront.net...
                    foreach (Regex testPatcakgeDownloadHostPattern in _testPacakgeDownloadHostPatterns)
                    {
                        if (testPatcakgeDownloadHostPattern.IsMatch(uri.Host))
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Calculate the specific hash format required by the internal Intel Download Center in the file name of downloads
        /// </summary>
        public static string CalculateDownloadCenterFileHash(string fileToHashFullPath)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hashBytes = CalculateFileHash(fileToHashFullPath, sha1);
                // Lowercase hex ("x2"): 20 SHA-1 bytes give 40 characters. The DSA hashes below
                // use uppercase "X2".
                return ConvertByteArrayToString(hashBytes, "x2");
            }
        }

        /// <summary>
        /// Calculate the specific hash format assocated DSA's internal telemetry use
        /// </summary>
        public static string CalculateDsaHash(byte[] contents)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] contentHashBytes = sha1.ComputeHash(contents);
                return ConvertByteArrayToString(contentHashBytes, "X2");
            }
        }

        /// <summary>
        /// Calculate the specific hash format assocated DSA's internal telemetry use
        /// </summary>
        public static string CalculateDsaFileHash(string fileToHashFullPath)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hashBytes = CalculateFileHash(fileToHashFullPath, sha1);
                return ConvertByteArrayToString(hashBytes, "X2");
            }
        }

        private static byte[] CalculateFileHash(string fileToHashFullPath, HashAlgorithm hashAlgorithm)
        {
            using (FileStream stream = File.OpenRead(fileToHashFullPath))
            {
                return hashAlgorithm.ComputeHash(stream);
            }
        }

        /// <summary>
        /// Calculate the hash to be sent with telemetry data
        /// </summary>
        public static string CalculateTelemetryHash(string stringToHash)
        {
            using (SHA512 hasher = SHA512.Create())
            {
                // UTF-8 bytes hashed with SHA-512 give 64 bytes, or 128 lowercase hex characters.
                // A null input throws.
                byte[] hashBytes = hasher.ComputeHash(Encoding.UTF8.GetBytes(stringToHash));
                return ConvertByteArrayToString(hashBytes, "x2");
            }
        }

        private static string ConvertByteArrayToString(byte[] bytes, string format)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (byte b in bytes)
            {
                stringBuilder.Append(b.ToString(format));
            }

            return stringBuilder.ToString();
        }
    }
}
