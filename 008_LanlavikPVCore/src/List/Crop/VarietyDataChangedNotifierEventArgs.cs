using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// DataChanged event args for the Variety module.
    /// </summary>
    public class VarietyDataChangedNotifierEventArgs : DataChangedNotifierEventArgs
    {
    }
}
