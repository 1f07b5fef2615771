// Stand-in for the maker's framework file sets (Lanlavik.IO: IFileSetWriter, FileSetHelper, FileSetMode,
// FileSetCompressionLevel): a set of files written as one zip archive with a comment, through DotNetZip as the
// framework's own zip wrapper (Lanlavik.IO.Ionic.Zip) does.
using System;
using System.Text;

namespace Lanlavik.IO
{
    /// <summary>How the file set is opened.</summary>
    public enum FileSetMode
    {
        /// <summary>A new file set, replacing any file of that name when saved.</summary>
        Create = 0
    }

    /// <summary>How hard the files of the set are compressed.</summary>
    public enum FileSetCompressionLevel
    {
        /// <summary>The fastest compression.</summary>
        UltraFast = 0
    }

    /// <summary>A file set being written: files added under their name in the set, a comment, then saved.</summary>
    public interface IFileSetWriter : IDisposable
    {
        FileSetCompressionLevel CompressionLevel { get; set; }

        string Comment { get; set; }

        /// <summary>Adds the file at that path under that name in the set.</summary>
        void AddFile(string entryName, string filePath);

        void Save();
    }

    public static class FileSetHelper
    {
        /// <summary>A writer of a file set at that path, its names and comment written in that encoding.</summary>
        public static IFileSetWriter CreateFileSetWriter(string path, FileSetMode mode, Encoding encoding)
        {
            return new ZipFileSetWriter(path, encoding);
        }

        private sealed class ZipFileSetWriter : IFileSetWriter
        {
            private readonly global::Ionic.Zip.ZipFile _zip;
            private FileSetCompressionLevel _compressionLevel;

            public ZipFileSetWriter(string path, Encoding encoding)
            {
                _zip = new global::Ionic.Zip.ZipFile(path);
                if (encoding != null)
                {
                    _zip.AlternateEncoding = encoding;
                    _zip.AlternateEncodingUsage = global::Ionic.Zip.ZipOption.AsNecessary;
                }
            }

            public FileSetCompressionLevel CompressionLevel
            {
                get { return _compressionLevel; }
                set
                {
                    _compressionLevel = value;
                    _zip.CompressionLevel = global::Ionic.Zlib.CompressionLevel.BestSpeed;
                }
            }

            public string Comment
            {
                get { return _zip.Comment; }
                set { _zip.Comment = value; }
            }

            public void AddFile(string entryName, string filePath)
            {
                global::Ionic.Zip.ZipEntry entry = _zip.AddFile(filePath, string.Empty);
                entry.FileName = entryName;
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
}
