/*
 * An empty filter for equipment kinds, whose criteria all come from FilterBase.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    public class EquipmentKindFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
    }
}
