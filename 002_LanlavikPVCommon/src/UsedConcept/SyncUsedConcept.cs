using System;

namespace Lanlavik.PV.Common.UsedConcept
{
    /// <summary>The kinds of used concepts a device asks the synchronisation for; they combine.</summary>
    [Flags]
    public enum SyncUsedConcept
    {
        None = 0,
        Operations = 1,
        Crops = 2,
        Harvests = 4,
        Supplies = 8
    }
}
