/*
 * Exposes a ZIP archive read from a stream as a set of named files. The constructor opens the
 * archive in read mode and turns format or argument errors into plain exceptions with a message.
 * GetFileNames lists entry paths, and GetFile opens one entry by path. Update.SelfUpdate builds it
 * over a MemoryStream of cached configuration bytes.
 */
using DSAServiceCore.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace DSAServiceCore.Controllers
{
    public class ZipController : IDataFileSource
    {
        private readonly ZipArchive _zipArchive;

        public ZipController(Stream zipDataStream)
        {
            try
            {
                // Without leaveOpen the archive owns the stream, so Dispose below also disposes
                // the stream that was passed in.
                _zipArchive = new ZipArchive(zipDataStream, ZipArchiveMode.Read);
            }
            catch (InvalidDataException idx)
            {
                throw new Exception($"Stream does not contain ZIP data", idx);
            }
            catch (Exception x) when (x is ArgumentException || x is ArgumentNullException)
            {
                throw new Exception($"Invalid stream", x);
            }
        }

        public List<string> GetFileNames()
        {
            return _zipArchive.Entries.Select(e => e.FullName).ToList();
        }

        public Stream GetFile(string filename)
        {
            if (filename == null)
                throw new ArgumentNullException(nameof(filename));
            if (filename == string.Empty)
                throw new ArgumentException(null, nameof(filename));

            ZipArchiveEntry zae = null;
            try
            {
                foreach (var entry in _zipArchive.Entries)
                {
                    // Matching is ordinal and case-insensitive on the full entry path, and the
                    // first match wins, so "Data/a.json" finds "data/A.json".
                    if (String.Compare(entry.FullName, filename, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        zae = entry;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Cannot get {filename}", ex);
            }

            // An absent entry raises a plain Exception instead of returning null, so callers
            // probing for an optional file must catch it.
            if (zae == null)
            {
                throw new Exception($"{filename} does not exist");
            }

            try
            {
                return zae.Open();
            }
            catch (Exception ex)
            {
                throw new Exception($"Error reading {filename}", ex);
            }
        }

        public void Dispose()
        {
            _zipArchive?.Dispose();
        }
    }
}
