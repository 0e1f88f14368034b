/*
 * Keeps downloaded binaries in two places: an in-memory ConcurrentDictionary keyed by URI string,
 * and a JSON file in the data directory that stores each body as Base64 with its Last-Modified and
 * last-retrieved times. The dictionary is filled from the file once, in the constructor. After
 * that, every update or removal changes the dictionary and rewrites the whole file. File rewrites
 * read the current file, edit the list and save it, all under a static lock shared by every
 * instance in the process. Records not retrieved within the last seven days are dropped from the
 * file the next time an entry is written.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using static Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Controllers.Computer;
using DSAServiceCore.Models;
using Newtonsoft.Json;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Helpers;

namespace DSAServiceCore.Controllers.Network
{
    public class DownloadCacheController
    {
        /// <summary>
        /// Filled once at construction and changed afterwards only by UpdateCache,
        /// UpdateCacheLastRetrieved and RemoveEntry. Stale records loaded from the file stay here
        /// until replaced or removed.
        /// </summary>
        private ConcurrentDictionary<string, DownloadCache> _downloadCache;
        private readonly ISettingsRead _readOnlySettings;
        /// <summary>
        /// The only content type kept. Records of any other type are skipped on load and pruned on
        /// the next write.
        /// </summary>
        private const string BINARY_TYPE = "BASE64";
        private const string _cacheFileName = "download-cache.json";
        /// <summary>
        /// Static, so every instance in the process serializes its read, modify and write cycles on
        /// the file through this one lock.
        /// </summary>
        private static readonly object _persistentCacheFileLock = new object();
        /// <summary>
        /// Passed to AddDays, so an entry becomes stale when its last retrieval is more than seven
        /// days before Time.UtcNow.
        /// </summary>
        private const double CUTOFF_THRESHOLD = -7;
        public DownloadCacheController()
        {
            // Uses the concrete settings and clock. The internal constructor lets both be supplied
            // instead.
            _readOnlySettings = new Intel.DSA.CommonCore.Controllers.Computer.SettingsReadController();
            _downloadCache = LoadFromPersistentDownloadCache();
            Time = new Intel.DSA.CommonCore.Controllers.Computer.Time();
        }

        internal DownloadCacheController(ISettingsRead readOnlySettings, ITime time)
        {
            _readOnlySettings = readOnlySettings;
            // Loading needs only the settings, so it can run before Time is assigned.
            _downloadCache = LoadFromPersistentDownloadCache();
            Time = time;
        }

        /// <summary>
        /// Returns the stored object itself rather than a copy, or null when the URI is absent. A
        /// null uri throws on ToString, and that exception is logged and turned into null.
        /// </summary>
        private DownloadCache GetDownloadFromCache(Uri uri)
        {
            try
            {
                string uriString = uri.ToString();
                if(_downloadCache.ContainsKey(uriString))
                {
                    return _downloadCache[uriString];
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, this.GetType(), nameof(GetDownloadFromCache));
            }
            return null;
        }

        private ConcurrentDictionary<string, DownloadCache> LoadFromPersistentDownloadCache()
        {
            List<PersistentDownloadCacheItem> persistentDownloadCacheItems = GetPersistentDownloadCacheFromFile();
            ConcurrentDictionary<string, DownloadCache> cache = new ConcurrentDictionary<string, DownloadCache>();
            foreach (PersistentDownloadCacheItem persistentDownloadCacheItem in persistentDownloadCacheItems)
            {
                // Records with a missing URI, type or body are skipped without logging.
                if (string.IsNullOrEmpty(persistentDownloadCacheItem.Uri) || string.IsNullOrEmpty(persistentDownloadCacheItem.ContentType) || string.IsNullOrEmpty(persistentDownloadCacheItem.Content))
                {
                    continue;
                }
                try
                {
                    // A body that is not valid Base64 throws here. That record alone is logged and
                    // skipped, and loading carries on.
                    if (persistentDownloadCacheItem.ContentType == BINARY_TYPE)
                    {
                        DownloadCache downloadCache = new DownloadCache
                        {
                            LastModified = persistentDownloadCacheItem.LastModified,
                            LastRetrieved = persistentDownloadCacheItem.LastRetrieved,
                            Contents = Convert.FromBase64String(persistentDownloadCacheItem.Content)
                        };
                        // Uses the indexer, so if the file holds the same URI twice, the later
                        // record wins.
                        cache[persistentDownloadCacheItem.Uri] = downloadCache;
                    }
                }
                catch (Exception ex)
                {
                    Common.SafeLogError(ex, this.GetType());
                }
            }
            return cache;
        }

        private List<PersistentDownloadCacheItem> GetPersistentDownloadCacheFromFile()
        {
            try
            {
                string cachePath = Path.Combine(_readOnlySettings.GetDsaDataDirectory(), _cacheFileName);
                FileSystemSafetyController filesafety = new FileSystemSafetyController(new FileSystemController());
                // A missing file and a file that fails the safety check both load as an empty
                // cache. So does any exception.
                if (File.Exists(cachePath) && filesafety.IsFileSafe(cachePath) == Intel.DSA.CommonCore.Models.PathSafetyEnum.SafeFile)
                {
                    using (StreamReader streamReader = new StreamReader(cachePath))
                    {
                        string items = streamReader.ReadToEnd();
                        // An empty file or the literal null deserializes to null: an empty cache.
                        return JsonConvert.DeserializeObject<List<PersistentDownloadCacheItem>>(items) ?? new List<PersistentDownloadCacheItem>();
                    }
                }
                else
                {
                    return new List<PersistentDownloadCacheItem>();
                }
            }
            catch (Exception ex)
            {
                Common.SafeLogError(ex, this.GetType());
                return new List<PersistentDownloadCacheItem>();
            }
        }

        private void SavePersistentDownloadCacheToFile(List<PersistentDownloadCacheItem> persistentDownloadCache)
        {
            try
            {
                FileSystemSafetyController filesafety = new FileSystemSafetyController(new FileSystemController());
                string dataDir = _readOnlySettings.GetDsaDataDirectory();
                // Three checks run in order before writing: the directory must be safe, it must
                // exist or be creatable, and the target file must be safe. Any failure logs and
                // returns with the file left as it was.
                if(filesafety.IsDirectorySafe(dataDir) != Intel.DSA.CommonCore.Models.PathSafetyEnum.SafeDirectory)
                {
                    Logging.TraceError("Failed to save download cache because data directory is not safe", this.GetType(), nameof(SavePersistentDownloadCacheToFile));
                    return;
                }
                if(!Directory.Exists(dataDir) && !filesafety.CreateOrVerifyDsaDirectoriesAndFiles(_readOnlySettings))
                {
                    Logging.TraceError("Failed to save download cache because data directory does not exist and cannot be created", this.GetType(), nameof(SavePersistentDownloadCacheToFile));
                    return;
                }
                string cachePath = Path.Combine(dataDir, _cacheFileName);
                if(filesafety.IsFileSafe(cachePath) != Intel.DSA.CommonCore.Models.PathSafetyEnum.SafeFile)
                {
                    Logging.TraceError("Failed to save download cache because file is not safe", this.GetType(), nameof(SavePersistentDownloadCacheToFile));
                    return;
                }
                // StreamWriter with a path truncates the file, so the whole list replaces the
                // previous contents.
                using (StreamWriter streamWriter = new StreamWriter(cachePath))
                {
                    string items = JsonConvert.SerializeObject(persistentDownloadCache, Formatting.Indented);
                    streamWriter.Write(items);
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, this.GetType(), nameof(SavePersistentDownloadCacheToFile));
            }
        }

        /// <summary>
        /// Read, modify, write on the whole file: it loads the file, drops non-binary and stale
        /// records and any old record for this URI, then appends the new one. The file lock keeps
        /// two callers from overwriting each other's changes.
        /// </summary>
        private void UpdatePersistentCacheEntry(string uri, string contentType, string content, DateTimeOffset lastModified, DateTimeOffset lastRetrieved)
        {
            try
            {
                PersistentDownloadCacheItem item = new PersistentDownloadCacheItem
                {
                    Uri = uri,
                    ContentType = contentType,
                    Content = content,
                    LastModified = lastModified,
                    LastRetrieved = lastRetrieved
                };
                lock (_persistentCacheFileLock)
                {
                    // Reads the file again inside the lock instead of using the dictionary, so
                    // records written by other instances since construction are kept.
                    List<PersistentDownloadCacheItem> persistentDownloadCacheItems = GetPersistentDownloadCacheFromFile();
                    RemoveUnusedContentTypes(persistentDownloadCacheItems);
                    // Pruning happens only here. For example, a record last retrieved eight days
                    // ago is removed even though it may still be in memory.
                    RemoveOldEntries(persistentDownloadCacheItems);
                    // remove old entry for this uri
                    for (int i = persistentDownloadCacheItems.Count - 1; i >= 0; i--)
                    {
                        if (persistentDownloadCacheItems[i].Uri == uri)
                        {
                            persistentDownloadCacheItems.RemoveAt(i);
                        }
                    }
                    // add this entry to the cache
                    persistentDownloadCacheItems.Add(item);
                    // Saving happens inside the lock. Without it, a second writer could read the
                    // file before this save and then overwrite this record.
                    SavePersistentDownloadCacheToFile(persistentDownloadCacheItems);
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, this.GetType(), nameof(UpdatePersistentCacheEntry));
            }
        }

        internal static void RemoveUnusedContentTypes(List<PersistentDownloadCacheItem> persistentDownloadCacheItems)
        {
            // Walks backwards so that RemoveAt does not shift an unvisited item into the index
            // just checked.
            for (int i = persistentDownloadCacheItems.Count - 1; i >= 0; i--)
            {
                if (persistentDownloadCacheItems[i].ContentType != BINARY_TYPE)
                {
                    persistentDownloadCacheItems.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// The clock used only by IsEntryStale. UpdateCache stamps LastRetrieved with
        /// DateTimeOffset.UtcNow directly.
        /// </summary>
        internal Intel.DSA.CommonCore.Interfaces.ITime Time { private get; set; }

        /// <summary>
        /// Instance method because IsEntryStale needs Time. It walks backwards for the same reason
        /// as RemoveUnusedContentTypes.
        /// </summary>
        internal void RemoveOldEntries(List<PersistentDownloadCacheItem> persistentDownloadCacheItems)
        {
            for (int i = persistentDownloadCacheItems.Count - 1; i >= 0; i--)
            {
                if (IsEntryStale(persistentDownloadCacheItems[i].Uri, persistentDownloadCacheItems[i].LastRetrieved))
                {
                    persistentDownloadCacheItems.RemoveAt(i);
                }
            }
        }

        internal void RemoveEntry(Uri uri)
        {
            if (uri == null)
            {
                return;
            }
            RemoveEntry(uri.ToString());
        }

        /// <summary>
        /// The file is updated first. If the URI is then not in memory, the thrown exception is
        /// caught and logged as an error, but the file removal stays in place and the success
        /// message is not written.
        /// </summary>
        internal void RemoveEntry(string uriString)
        {
            try
            {
                // remove old entry for this uri
                lock (_persistentCacheFileLock)
                {
                    List<PersistentDownloadCacheItem> persistentDownloadCacheItems = GetPersistentDownloadCacheFromFile();
                    persistentDownloadCacheItems.RemoveAll(x => x.Uri == uriString);
                    SavePersistentDownloadCacheToFile(persistentDownloadCacheItems);
                }

                if (!_downloadCache.TryRemove(uriString, out _))
                {
                    throw new Exception("Failed to remove from in-memory cache");
                }
                Logging.TraceInformation($"Removed {uriString} from cache", this.GetType(), nameof(RemoveEntry));
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, this.GetType(), nameof(RemoveEntry));
            }
        }

        /// <summary>
        /// The comparison is strict. With now at day 10 the cutoff is day 3, so a retrieval on day
        /// 2 is stale and one exactly at the cutoff is not. Any exception is logged and the entry
        /// counts as fresh.
        /// </summary>
        public bool IsEntryStale(string uri, DateTimeOffset lastRetrieved)
        {
            try
            {
                DateTimeOffset lastRetrievedCutoff = new DateTimeOffset(Time.UtcNow.AddDays(CUTOFF_THRESHOLD));
                if (lastRetrieved < lastRetrievedCutoff)
                {
                    Logging.TraceInformation($"{uri} is stale. {lastRetrieved} < {lastRetrievedCutoff}", this.GetType(), nameof(IsEntryStale));
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, this.GetType(), nameof(IsEntryStale));
            }
            return false;
        }

        public DownloadCache GetBytes(Uri uri)
        {
            try
            {
                return GetDownloadFromCache(uri);
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType(), nameof(GetBytes));
            }
            return null;
        }

        /// <summary>
        /// Stores a new object, replacing any existing one, with LastRetrieved set to the current
        /// UTC time. It then writes the same times and the Base64 body to the file. Errors,
        /// including a null uri, are logged and swallowed.
        /// </summary>
        public void UpdateCache(Uri uri, byte[] binaryContent, DateTimeOffset lastModified)
        {
            try
            {
                string uriString = uri.ToString();
                DownloadCache cache = new DownloadCache
                {
                    LastModified = lastModified,
                    LastRetrieved = DateTimeOffset.UtcNow,
                    Contents = binaryContent
                };
                _downloadCache.AddOrUpdate(uriString, cache,
                    (k, v) =>
                    {
                        return cache;
                    });
                string encodedBinaryContent = Convert.ToBase64String(binaryContent);
                UpdatePersistentCacheEntry(uriString, BINARY_TYPE, encodedBinaryContent, lastModified, cache.LastRetrieved);
                Logging.TraceInformation($"Cached item: {uriString}, LastModified: {lastModified}", GetType(), nameof(UpdateCache));
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, this.GetType(), nameof(UpdateCache));
            }
        }

        /// <summary>
        /// Does nothing when the URI is not in memory. Otherwise it changes LastRetrieved on the
        /// stored object in place, so callers holding that object see the new time. It then
        /// rewrites the full record, body included, to the file.
        /// </summary>
        public void UpdateCacheLastRetrieved(Uri uri)
        {
            try
            {
                string uriString = uri.ToString();
                bool found = _downloadCache.TryGetValue(uriString, out DownloadCache cache);
                if (found)
                {
                    cache.LastRetrieved = DateTimeOffset.UtcNow;
                    _downloadCache.AddOrUpdate(uriString, cache,
                    (k, v) =>
                    {
                        return cache;
                    });
                    string encodedBinaryContent = Convert.ToBase64String(cache.Contents);
                    UpdatePersistentCacheEntry(uriString, BINARY_TYPE, encodedBinaryContent, cache.LastModified, cache.LastRetrieved);
                    Logging.TraceInformation($"Cached item: {uriString}, LastRetrieved: {cache.LastRetrieved}", GetType(), nameof(UpdateCacheLastRetrieved));
                }
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, this.GetType(), nameof(UpdateCacheLastRetrieved));
            }
        }
    }
}
