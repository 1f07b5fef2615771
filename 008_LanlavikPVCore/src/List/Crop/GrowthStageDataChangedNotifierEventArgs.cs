using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// DataChanged event args for the growth stages (the growth stage lookups drop their cached queries when notified).
    /// </summary>
    public class GrowthStageDataChangedNotifierEventArgs : DataChangedNotifierEventArgs
    {
    }
}
