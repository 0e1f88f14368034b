/*
 * Downloads content over HTTPS and checks each response against its Content-Length and the
 * X-Dsa-Hash header. There are two modes: in-memory byte arrays, optionally revalidated against
 * DownloadCacheController with If-Modified-Since, and streaming to a file. The constructor sets
 * process-wide ServicePointManager TLS settings and then builds two HttpClients: one without
 * credentials and one with default network credentials for the proxy. Every download tries the
 * clients in that order and returns the first success. When all fail, the last exception is
 * rethrown, or wrapped as NoInternetException when it matches IsNoInternetException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Intel.DSA.CommonCore.Controllers.Network;
using Intel.DSA.CommonCore.Controllers.Computer;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using DSAServiceCore.Models;
using System.Net.Http.Headers;

namespace DSAServiceCore.Controllers.Network
{
    public class DownloadController : IDisposable
    {
        /// <summary>
        /// Milliseconds, so each client times out after 100 seconds.
        /// </summary>
        public const int RESPONSE_TIMEOUT = 100000;
        /// <summary>
        /// Capacity of the in-memory buffer that collects streamed chunks before they are written
        /// to the file, 8 MiB.
        /// </summary>
        private const int DOWNLOAD_CACHE_SIZE = 8388608;
        private const int DOWNLOAD_BUFFER_SIZE = 4096;
        private string _dsaUserAgent;
        private readonly DownloadCacheController _downloadCache;
        /// <summary>
        /// Checks the target file before the request is sent. SaveUriContentsToFile checks it again
        /// before opening the file.
        /// </summary>
        private IFileSystemSafety FileSystemSafety { get; } = new FileSystemSafetyController(
            new FileSystemController()
            );
        /// <summary>
        /// Holds at most two clients. A client whose creation throws is logged and left out.
        /// </summary>
        private List<HttpClient> HttpClients { get; } = new List<HttpClient>();
        public string DsaUserAgent
        {
            get => _dsaUserAgent;
            // Replaces the DSA product token of every client, so only the latest value is sent.
            set
            {
                // The field keeps "DSA " plus the value, while the header is sent as a separate
                // product token named DSA with the value as its version.
                _dsaUserAgent = $"DSA {value}";
                foreach (HttpClient httpClient in HttpClients)
                {
                    // Clear removes every User-Agent entry, including any product the client had
                    // added.
                    httpClient.DefaultRequestHeaders.UserAgent.Clear();
                    // this approach adds a separate DSA header to the useragent string - this avoids parsing it on the server side
                    httpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("DSA", value));
                }
            }
        }

        public DownloadController(DownloadCacheController downloadCache)
        {
            // The security settings must be in place before the clients are created and used.
            InitializeSecurity();
            InitializeHttpClients();
            // May be null. Every use below goes through ?., so downloads then work without
            // caching.
            _downloadCache = downloadCache;
        }

        public async Task<byte[]> DownloadBinary(Uri contentUri)
        {
            DownloadWrapper download = await DownloadAsBytes(contentUri);
            return download.Contents;
        }

        /// <summary>
        /// Always fetches in full without If-Modified-Since, then stores the result. A
        /// NoInternetException passes through unchanged, and any other failure is wrapped in
        /// DownloadBinaryException.
        /// </summary>
        public async Task<byte[]> DownloadBinarySaveToCache(Uri contentUri)
        {
            try
            {
                DownloadWrapper download = await DownloadAsBytes(contentUri);
                _downloadCache?.UpdateCache(contentUri, download.Contents, download.LastModified);
                return download.Contents;
            }
            catch (Exception ex)
            {
                if (ex is NoInternetException)
                {
                    throw;
                }
                throw new DownloadBinaryException($"Failed to load {contentUri}", ex);
            }
        }

        /// <summary>
        /// With a cached entry, the request carries its LastModified. A 304 response refreshes
        /// LastRetrieved and returns the cached bytes marked FromCache. Any other success falls
        /// through and replaces the cache entry with the new body.
        /// </summary>
        public async Task<DownloadWrapper> DownloadBinaryUsingCache(Uri contentUri)
        {
            try
            {
                DownloadWrapper download = null;
                DownloadCache cache = _downloadCache?.GetBytes(contentUri);
                if (cache != null)
                {
                    download = await DownloadAsBytes(contentUri, cache.LastModified);
                    if (download.Status == HttpStatusCode.NotModified)
                    {
                        _downloadCache?.UpdateCacheLastRetrieved(contentUri);
                        download.Contents = cache.Contents;
                        download.FromCache = true;
                        return download;
                    }
                }
                else
                {
                    download = await DownloadAsBytes(contentUri);
                }
                // Reached on a fresh download, or when a conditional request returned new content.
                _downloadCache?.UpdateCache(contentUri, download.Contents, download.LastModified);
                return download;
            }
            catch (Exception ex)
            {
                if (ex is NoInternetException)
                {
                    throw;
                }
                throw new DownloadBinaryException($"Failed to load {contentUri}", ex);
            }
        }

        /// <summary>
        /// Validation failures throw before any client is tried. Cancellation inside
        /// SaveUriContentsToFile returns normally, so this method also returns without trying the
        /// next client.
        /// </summary>
        public async Task DownloadToFile(Uri uri, string filename, CancellationToken cancellationToken)
        {
            if (!SecurityController.ValidateUri(uri))
            {
                throw new Exception($"Invalid URL: {uri}");
            }
            if(FileSystemSafety.IsFileSafe(filename) != PathSafetyEnum.SafeFile)
            {
                throw new Exception($"{filename} is not safe");
            }
            Exception exception = null;
            foreach (HttpClient httpClient in HttpClients)
            {
                try
                {
                    await SaveUriContentsToFile(httpClient, uri, filename, cancellationToken).ConfigureAwait(false);
                    return;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            }
            // Only the last client's exception is examined and rethrown. Earlier ones are dropped.
            if (IsNoInternetException(exception))
            {
                throw new NoInternetException(uri.ToString(), exception);
            }
            throw exception;
        }

        public void Dispose()
        {
            foreach (HttpClient httpClient in HttpClients)
            {
                try
                {
                    httpClient.Dispose();
                }
                catch (Exception ex)
                {
                    Logging.TraceError(ex, GetType(), nameof(Dispose));
                }
            }
            HttpClients.Clear();
        }

        /// <summary>
        /// When lastModified is set, ReadUriAsBytes accepts a 304 response, and the result then has
        /// a null Contents.
        /// </summary>
        private async Task<DownloadWrapper> DownloadAsBytes(Uri uri, DateTimeOffset? lastModified = null)
        {
            if (!SecurityController.ValidateUri(uri))
            {
                throw new Exception($"Invalid URL: {uri}");
            }
            Exception exception = null;
            foreach (HttpClient httpClient in HttpClients)
            {
                try
                {
                    return await ReadUriAsBytes(httpClient, uri, lastModified);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            }
            if (IsNoInternetException(exception))
            {
                throw new NoInternetException(uri.ToString(), exception);
            }
            throw exception;
        }

        private void InitializeSecurity()
        {
            ServicePointManager.ServerCertificateValidationCallback = RemoteServerCertificateValidationCallback;
            // ServicePointManager is static, so both settings affect the whole process, not just
            // this instance.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        private void InitializeHttpClients()
        {
            // Order matters: the client without credentials is tried first, and the one with
            // default network credentials only after it fails.
            CreateAndAddHttpClient(null);
            CreateAndAddHttpClient(CredentialCache.DefaultNetworkCredentials);
        }

        private void CreateAndAddHttpClient(ICredentials credentials)
        {
            try
            {
                // https://docs.microsoft.com/en-us/dotnet/framework/network-programming/proxy-configuration
                var httpClientHandler = new HttpClientHandler
                {
                    AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
                };
                // Without a default proxy, neither client gets credentials, so the two behave the
                // same.
                var defaultProxy = WebRequest.DefaultWebProxy;
                if (defaultProxy != null)
                {
                    // The proxy itself always gets default credentials. The handler credentials
                    // are set only for the second client.
                    defaultProxy.Credentials = CredentialCache.DefaultCredentials;
                    httpClientHandler.Proxy = defaultProxy;
                    httpClientHandler.UseProxy = true;
                    if (credentials != null)
                    {
                        httpClientHandler.Credentials = credentials;
                    }
                }
                var httpClient = new HttpClient(httpClientHandler)
                {
                    Timeout = TimeSpan.FromMilliseconds(RESPONSE_TIMEOUT)
                };
                HttpClients.Add(httpClient);
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType(), nameof(CreateAndAddHttpClient));
            }
        }

        private static async Task SaveUriContentsToFile(HttpClient httpClient, Uri uri, string filename, CancellationToken cancellationToken)
        {
            NetworkLogging.TraceInformation($"Url: {uri} Verb: GET", typeof(DownloadController), nameof(SaveUriContentsToFile));
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri))
            {
                // ResponseHeadersRead returns once the headers arrive, so the length and hash
                // checks happen before any of the body is read.
                using (HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception($"Request failed: {response.StatusCode} {response.ReasonPhrase}");
                    }
                    if (!response.Content.Headers.ContentLength.HasValue)
                    {
                        throw new Exception("Request doesn't have content length");
                    }
                    long expectedFileSize = response.Content.Headers.ContentLength.Value;
                    // The hash header must be present and non-blank before a byte is written.
                    if (response.Headers.GetValues("X-Dsa-Hash").FirstOrDefault() == null)
                    {
                        throw new Exception($"Request doesn't have hash");
                    }
                    string expectedHash = response.Headers.GetValues("X-Dsa-Hash").FirstOrDefault();
                    if(string.IsNullOrWhiteSpace(expectedHash))
                    {
                        throw new Exception("The expected hash value is invalid");
                    }
                    FileSystemSafetyController fileHelper = new FileSystemSafetyController(new FileSystemController());
                    if(fileHelper.IsFileSafe(filename) != PathSafetyEnum.SafeFile)
                    {
                        throw new Exception($"{filename} is not safe");
                    }
                    bool isCancelled = false;
                    using (MemoryStream fileCache = new MemoryStream(DOWNLOAD_CACHE_SIZE))
                    using (Stream contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        int fileCachePointer = 0;
                        byte[] buffer = new byte[DOWNLOAD_BUFFER_SIZE];
                        long bytesReceived = 0;
                        do
                        {
                            // A read of zero means the server closed the connection; the size
                            // check below then fails the download.
                            int readCount = contentStream.Read(buffer, 0, buffer.Length);
                            if (readCount == 0)
                            {
                                break;
                            }
                            // Flushes before the buffer would overflow. With 4096-byte reads, the
                            // pointer reaches 8388608 after 2048 reads. The next read would make
                            // it 8392704, which is over the limit, so the 8388608 buffered bytes
                            // are written and the pointer resets to 0.
                            if (readCount + fileCachePointer > DOWNLOAD_CACHE_SIZE)
                            {
                                // The stream was rewound to 0 and the pointer counts the bytes
                                // written since then, so writing pointer bytes from the array's
                                // start writes only the current chunk.
                                fileStream.Write(fileCache.ToArray(), 0, fileCachePointer);
                                fileCache.Seek(0, SeekOrigin.Begin);
                                fileCachePointer = 0;
                            }
                            fileCache.Write(buffer, 0, readCount);
                            fileCachePointer += readCount;
                            bytesReceived += readCount;
                            Array.Clear(buffer, 0, buffer.Length);
                            if (cancellationToken.IsCancellationRequested)
                            {
                                isCancelled = true;
                                break;
                            }
                        } while (expectedFileSize > bytesReceived);
                        // Writes whatever remains in the buffer, so the file holds every received
                        // byte before it is closed.
                        if (fileCachePointer != 0)
                        {
                            fileStream.Write(fileCache.ToArray(), 0, fileCachePointer);
                            fileCache.Seek(0, SeekOrigin.Begin);
                        }
                        // flush and close the file
                        fileStream.Close();
                        // if there was a cancel request, delete the file, exit the function, transfers are not complete.
                        if (isCancelled)
                        {
                            try
                            {
                                fileHelper.SafeFileDelete(filename);
                            }
                            catch
                            {
                                // nothing to do here
                            }
                            return;
                        }
                        if (expectedFileSize != bytesReceived)
                        {
                            try
                            {
                                fileHelper.SafeFileDelete(filename);
                            }
                            catch
                            {
                                // nothing to do here
                            }
                            throw new Exception($"Sizes don't match: Content-Length {expectedFileSize} != bytes downloaded {bytesReceived}");
                        }
                        // The hash is computed from the file on disk after it is closed. On a
                        // mismatch the file is deleted before throwing.
                        if (SecurityController.CalculateDsaFileHash(filename) != expectedHash)
                        {
                            try
                            {
                                fileHelper.SafeFileDelete(filename);
                            }
                            catch
                            {
                                // nothing to do here
                            }
                            throw new Exception($"The download hash value is invalid");
                        }
                    }
                }
            }
        }

        private async Task<DownloadWrapper> ReadUriAsBytes(HttpClient httpClient, Uri uri, DateTimeOffset? lastModified)
        {
            DownloadWrapper download = new DownloadWrapper();
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri))
            {
                if (lastModified != null)
                {
                    // Makes the request conditional, so the server may answer 304 without a body.
                    request.Headers.IfModifiedSince = lastModified;
                }
                using (HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead)) 
                {
                    string logMessage = $"Url: {uri};Verb: GET;If-Modified-Since: {lastModified};Last-Modified: {response.Content?.Headers?.LastModified}";
                    string logData = ((int)response.StatusCode).ToString();
                    try
                    {
                        // Without lastModified, any non-success status throws. With it, every
                        // non-success status except 304 throws.
                        if ((lastModified == null) || ((lastModified != null) && (response.StatusCode != HttpStatusCode.NotModified)))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                throw new Exception($"Request failed: {response.StatusCode} {response.ReasonPhrase}");
                            }
                        }

                        if (response.StatusCode != HttpStatusCode.NotModified)
                        {

                            // These checks apply only to responses with a body. They mirror the
                            // file path: the length must equal Content-Length, then the hash must
                            // equal X-Dsa-Hash.
                            if (response.Content == null)
                            {
                                throw new Exception($"Failed to read contents of {uri}.");
                            }
                            long? contentLengthHeader = response.Content.Headers.ContentLength;
                            if (!contentLengthHeader.HasValue)
                            {
                                throw new Exception("Request doesn't have content length");
                            }
                            long expectedContentLength = contentLengthHeader.Value;
                            if ((response.Headers.GetValues("X-Dsa-Hash")).FirstOrDefault() == null)
                            {
                                throw new Exception($"Request doesn't have hash");
                            }
                            string expectedHash = response.Headers.GetValues("X-Dsa-Hash").FirstOrDefault();
                            if (string.IsNullOrWhiteSpace(expectedHash))
                            {
                                throw new Exception("The expected hash value is invalid");
                            }
                            byte[] contents = await response.Content.ReadAsByteArrayAsync();
                            if (contents.Length != expectedContentLength)
                            {
                                throw new Exception($"Sizes don't match: Content-Length {expectedContentLength} != bytes downloaded {contents.Length}");
                            }
                            if (SecurityController.CalculateDsaHash(contents) != expectedHash)
                            {
                                throw new Exception($"The download hash value is invalid");
                            }
                            download.Contents = contents;
                        }
                        // Falls back to the local current time when the server sends no
                        // Last-Modified. That value then becomes the next If-Modified-Since for
                        // this URI.
                        download.LastModified = response.Content.Headers?.LastModified ?? DateTimeOffset.Now;
                        download.Status = response.StatusCode;
                    }
                    finally
                    {
                        NetworkLogging.TraceInformation(logMessage, logData, GetType(), nameof(ReadUriAsBytes));
                        Logging.TraceInformation(logMessage, logData, GetType(), nameof(ReadUriAsBytes));
                    }
                }
            }
            return download;
        }
        /// <summary>
        /// Accepts a certificate only when there are no SSL policy errors. Otherwise it logs a
        /// warning with the host taken from the sender, or an empty host for other sender types,
        /// and rejects it.
        /// </summary>
        private static bool RemoteServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            bool retVal = false;

            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                retVal = true;
            }

            if (retVal == false)
            {
                string hostname = String.Empty;
                if (sender is string senderString)
                {
                    hostname = senderString;
                }
                else if (sender is HttpWebRequest senderRequest)
                {
                    hostname = senderRequest.RequestUri.Host;
                }
                Logging.TraceWarning("Server certificate validation failed for " + hostname, typeof(DownloadController), nameof(RemoteServerCertificateValidationCallback));
            }
            return retVal;
        }
        /// <summary>
        /// Treats an HttpRequestException that wraps a WebException as no connectivity. A null
        /// exception returns false.
        /// </summary>
        private static bool IsNoInternetException(Exception ex)
        {
            return ex is HttpRequestException && ex.InnerException is WebException;
        }
    }
}
