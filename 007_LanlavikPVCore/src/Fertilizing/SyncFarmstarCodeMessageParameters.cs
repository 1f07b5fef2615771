using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Class SyncFarmstarCodeMessageParameters.
    /// </summary>
    public class SyncFarmstarCodeMessageParameters : SyncMessageParameters
    {
    }
}
