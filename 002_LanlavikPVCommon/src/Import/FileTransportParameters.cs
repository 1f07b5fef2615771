namespace Lanlavik.PV.Common.Import
{
    /// <summary>Settings of the file transport: the full path of the file, the date it was last written (shown by the
    /// import wizard) and the folder an export writes its files in.</summary>
    public class FileTransportParameters : TransportParametersBase
    {
        public string FilePath { get; set; }

        public string FileDate { get; set; }

        public string ExportDirectory { get; set; }
    }
}
