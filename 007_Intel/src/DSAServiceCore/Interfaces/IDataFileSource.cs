/*
 * Declares a source that lists data file names and opens each one by name as a stream.
 */
namespace DSAServiceCore.Interfaces
{
    using System.Collections.Generic;
    using System.IO;

    public interface IDataFileSource
    {
        List<string> GetFileNames();

        Stream GetFile(string filename);
    }
}
