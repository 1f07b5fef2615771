namespace Lanlavik.PV.Common.Import
{
    /// <summary>Settings of the file transport: the full path of the file, the date it was last written (shown by the
    /// import wizard), the folder an export writes its files in, and the model file whose column names the import settings
    /// screen reads to make the import's variables.</summary>
    public class FileTransportParameters : TransportParametersBase
    {
        public string FilePath { get; set; }

        public string FileDate { get; set; }

        public string ExportDirectory { get; set; }

        /// <summary>The model file the column names are read from (a DBF one kept without its extension).</summary>
        public string ModelFilePath { get; set; }
    }
}
