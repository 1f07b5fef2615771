using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Map.ZDH
{
    /// <summary>
    /// Parameters of the messages raised while synchronizing ZDH entities.
    /// </summary>
    public class SyncZDHMessageParameters : SyncMessageParameters
    {
    }
}
