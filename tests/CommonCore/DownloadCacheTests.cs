/*
 * Tests that the download cache persists entries to Data/download-cache.json under the test DSA
 * directory. A fresh controller reads back what an earlier one wrote. The tests cover reading
 * back, the staleness age, pruning on the next write, cache files holding empty text or the
 * literal null, and removal.
 */
using System;
using System.IO;
using DSAServiceCore.Controllers.Network;
using Intel.DSA.CommonCore.Controllers.Computer;
using Xunit;

namespace Tests.CommonCore
{
    public class DownloadCacheTests : TestEnvironment
    {
        private static readonly Uri First = new Uri("https://config.intel.com/data/en-us");
        private static readonly Uri Second = new Uri("https://config.intel.com/data/fr-fr");

        [Fact]
        public void EntriesLastAcrossInstancesInTheDataDirectory()
        {
            // A fixed UTC time makes the LastModified round trip an exact comparison.
            var modified = new DateTimeOffset(2026, 5, 1, 0, 0, 0, TimeSpan.Zero);
            new DownloadCacheController().UpdateCache(First, new byte[] { 1, 2, 3 }, modified);

            Assert.True(File.Exists(Path.Combine(DsaDirectory, "Data", "download-cache.json")));
            var cached = new DownloadCacheController().GetBytes(First);
            Assert.Equal(new byte[] { 1, 2, 3 }, cached.Contents);
            Assert.Equal(modified, cached.LastModified);
            // An address that was never cached gives null rather than throwing.
            Assert.Null(new DownloadCacheController().GetBytes(Second));
        }

        [Fact]
        public void StaleEntriesArePrunedOnTheNextWrite()
        {
            // An injected Time lets the test move the cache's clock eight days ahead without
            // waiting.
            var time = new Time();
            var cache = new DownloadCacheController(new SettingsReadController(), time);
            cache.UpdateCache(First, new byte[] { 1 }, DateTimeOffset.UtcNow);

            // An entry 6 days old is fresh and one 8 days old is stale, so the cut-off lies
            // between those ages.
            Assert.False(cache.IsEntryStale(First.ToString(), DateTimeOffset.UtcNow.AddDays(-6)));
            Assert.True(cache.IsEntryStale(First.ToString(), DateTimeOffset.UtcNow.AddDays(-8)));

            time.SetDateTime(DateTime.UtcNow.AddDays(8));
            // Pruning happens as part of this write. The reload below shows the stale First entry
            // gone from the file and only Second kept.
            cache.UpdateCache(Second, new byte[] { 2 }, DateTimeOffset.UtcNow);

            var reloaded = new DownloadCacheController();
            Assert.Null(reloaded.GetBytes(First));
            Assert.Equal(new byte[] { 2 }, reloaded.GetBytes(Second).Contents);
        }

        [Fact]
        public void AnEmptyOrNullCacheFileIsAnEmptyCache()
        {
            string file = Path.Combine(DsaDirectory, "Data", "download-cache.json");
            // Both an empty file and the JSON literal null must load as an empty cache, and the
            // next write must replace them with a readable cache.
            foreach (string content in new[] { "", "null" })
            {
                File.WriteAllText(file, content);
                var cache = new DownloadCacheController();
                Assert.Null(cache.GetBytes(First));
                cache.UpdateCache(First, new byte[] { 1 }, DateTimeOffset.UtcNow);
                Assert.Equal(new byte[] { 1 }, new DownloadCacheController().GetBytes(First).Contents);
            }
        }

        [Fact]
        public void RemovedEntriesAreGoneFromMemoryAndFile()
        {
            var cache = new DownloadCacheController();
            cache.UpdateCache(First, new byte[] { 1 }, DateTimeOffset.UtcNow);
            // Removal is saved to the file as well, which the fresh instance below checks.
            cache.RemoveEntry(First);

            Assert.Null(cache.GetBytes(First));
            Assert.Null(new DownloadCacheController().GetBytes(First));
        }
    }
}
