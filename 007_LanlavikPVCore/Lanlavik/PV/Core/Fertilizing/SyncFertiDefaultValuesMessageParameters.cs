using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>Sync message parameters specific to the default values of the fertilization.</summary>
    public class SyncFertiDefaultValuesMessageParameters : SyncMessageParameters
    {
    }
}
