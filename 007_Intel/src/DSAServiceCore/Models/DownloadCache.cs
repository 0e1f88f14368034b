/*
 * Cached download body with its timestamps; Update.SelfUpdate wraps Contents in a MemoryStream for
 * ZipController.
 */
using System;

namespace DSAServiceCore.Models
{
    public class DownloadCache
    {
        public DateTimeOffset LastModified { get; set; }
        public DateTimeOffset LastRetrieved { get; set; }
        public byte[] Contents { get; set; }
    }
}
