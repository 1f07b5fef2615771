using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// DataChanged event args for the crops (the crop lookups drop their cached queries when notified).
    /// </summary>
    public class CropDataChangedNotifierEventArgs : DataChangedNotifierEventArgs
    {
    }
}
