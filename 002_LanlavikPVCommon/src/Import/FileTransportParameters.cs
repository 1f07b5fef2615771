namespace Lanlavik.PV.Common.Import
{
    /// <summary>Settings of the file transport: the full path of the file.</summary>
    public class FileTransportParameters : TransportParametersBase
    {
        public string FilePath { get; set; }
    }
}
