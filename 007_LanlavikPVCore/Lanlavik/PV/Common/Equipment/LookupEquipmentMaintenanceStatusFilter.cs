/*
 * An int-keyed lookup filter for maintenance statuses that adds nothing to LookupFilterBase.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    public class LookupEquipmentMaintenanceStatusFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
