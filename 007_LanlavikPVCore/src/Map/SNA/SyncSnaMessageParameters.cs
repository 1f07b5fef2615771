using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Map.SNA 
{
    /// <inheritdoc />
    public class SyncSnaMessageParameters : SyncMessageParameters
    {
    }
}
