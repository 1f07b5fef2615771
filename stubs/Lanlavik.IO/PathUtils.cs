// Stand-in for the maker's framework class Lanlavik.IO.PathUtils: paths of the running program.
using System.IO;

namespace Lanlavik.IO
{
    public static class PathUtils
    {
        /// <summary>The folder the program's assemblies are loaded from.</summary>
        public static string GetCurrentAssemblyPath()
        {
            return Path.GetDirectoryName(typeof(PathUtils).Assembly.Location);
        }
    }
}
