/*
 * One record of the download cache file. Content holds the Base64 body when ContentType is
 * "BASE64".
 */
using System;

namespace DSAServiceCore.Controllers.Network
{
    public class PersistentDownloadCacheItem
    {
        public string Uri { get; set; }
        public string ContentType { get; set; }
        public DateTimeOffset LastModified { get; set; }
        public DateTimeOffset LastRetrieved { get; set; }
        public string Content { get; set; }
    }
}
