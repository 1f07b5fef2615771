// Stand-in for the maker's framework class Lanlavik.IO.Ionic.Zip.ZipFile: the framework's wrapper of DotNetZip.
namespace Lanlavik.IO.Ionic.Zip
{
    public class ZipFile : System.IDisposable
    {
        private readonly global::Ionic.Zip.ZipFile _zip;

        /// <summary>A zip archive saved to that path.</summary>
        public ZipFile(string fileName)
        {
            _zip = new global::Ionic.Zip.ZipFile(fileName);
        }

        /// <summary>Adds the file under that folder of the archive ("" for the root).</summary>
        public void AddFile(string fileName, string directoryPathInArchive)
        {
            _zip.AddFile(fileName, directoryPathInArchive);
        }

        public void Save()
        {
            _zip.Save();
        }

        public void Dispose()
        {
            _zip.Dispose();
        }
    }
}
