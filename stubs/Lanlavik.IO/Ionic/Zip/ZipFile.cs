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

        /// <summary>When the archive is written in the Zip64 format (for entries or archives beyond the classic size limits).</summary>
        public Zip64Option UseZip64WhenSaving
        {
            get { return (Zip64Option)(int)_zip.UseZip64WhenSaving; }
            set { _zip.UseZip64WhenSaving = (global::Ionic.Zip.Zip64Option)(int)value; }
        }

        /// <summary>Writes the archive; a failure of the zip library is given as a BadStateException.</summary>
        public void Save()
        {
            try
            {
                _zip.Save();
            }
            catch (global::Ionic.Zip.ZipException e)
            {
                throw new BadStateException(e.Message, e);
            }
        }

        public void Dispose()
        {
            _zip.Dispose();
        }
    }
}
