namespace Lanlavik.PV.Sync
{
    /// <summary>Which way a synchronisation task carries its data: the client's changes to the server, the server's to
    /// the client, or both (numbers chosen: the first commit names ToClient only).</summary>
    public enum SyncDirection
    {
        Both = 0,
        ToServer = 1,
        ToClient = 2
    }
}
