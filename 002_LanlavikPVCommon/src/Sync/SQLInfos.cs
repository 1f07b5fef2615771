namespace Lanlavik.PV.Common.Sync
{
    /// <summary>The SQL Server information a synchronisation loads to log (the sync services hand it on; no caller reads a member).</summary>
    public class SQLInfos
    {
    }
}
