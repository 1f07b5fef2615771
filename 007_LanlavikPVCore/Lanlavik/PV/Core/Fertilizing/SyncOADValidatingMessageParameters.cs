using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>Sync message parameters specific to the validations of decision tools.</summary>
    public class SyncOADValidatingMessageParameters : SyncMessageParameters
    {
    }
}
