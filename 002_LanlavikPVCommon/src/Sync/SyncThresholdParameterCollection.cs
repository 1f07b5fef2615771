namespace Lanlavik.PV.Common.Sync
{
    /// <summary>The threshold parameters of the synchronisation (the sync services hand them on; no caller reads a member).</summary>
    public class SyncThresholdParameterCollection
    {
    }
}
