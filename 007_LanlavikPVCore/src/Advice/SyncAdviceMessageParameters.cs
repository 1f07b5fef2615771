using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Advice
{
    /// <summary>
    /// Sync message parameters specific to advice
    /// </summary>
    public class SyncAdviceMessageParameters : SyncMessageParameters
    {
    }
}
