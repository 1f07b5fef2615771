// Stand-in for the maker's framework class Lanlavik.IO.DirectoryHelper: folder helpers.
using System;
using System.IO;

namespace Lanlavik.IO
{
    public static class DirectoryHelper
    {
        /// <summary>Creates a new folder of a unique name under the temporary folder and returns its full path.</summary>
        public static string CreateUniqueTempDirectory()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
