namespace Lanlavik.PV.Common.Export
{
    /// <summary>How import/export and task files travel (stored as TransportKindId: 007 reads FTP as 2 and SFTP as 4, 008 takes 1 as the default).</summary>
    public enum TransportKind
    {
        None = 0,
        File = 1,
        FTP = 2,
        HTTP = 3,
        SFTP = 4,
        /// <summary>Through the platform's API (003 PlatformRuleService); no stored number seen, the next free one.</summary>
        Api = 5,
        DEMesh = 6,
        IEMesh = 7
    }
}
