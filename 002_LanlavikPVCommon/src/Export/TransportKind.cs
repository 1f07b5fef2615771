namespace Lanlavik.PV.Common.Export
{
    /// <summary>How import/export files travel.</summary>
    public enum TransportKind
    {
        None = 0,
        File = 1,
        FTP = 2,
        HTTP = 3,
        SFTP = 4
    }
}
