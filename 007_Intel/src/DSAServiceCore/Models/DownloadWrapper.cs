/*
 * Carries downloaded bytes, last-modified time and HTTP status, with a flag telling whether they
 * came from cache.
 */
using System;
using System.Net;

namespace DSAServiceCore.Models
{
    public class DownloadWrapper
    {
        public Byte[] Contents { get; set; }

        public DateTimeOffset LastModified { get; set; }

        public HttpStatusCode Status { get; set; }

        public bool FromCache { get; set; }
    }
}
