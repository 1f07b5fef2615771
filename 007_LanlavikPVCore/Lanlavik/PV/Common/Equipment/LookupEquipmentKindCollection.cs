/*
 * A plain list of equipment kind lookup entries that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    public class LookupEquipmentKindCollection : List<LookupEquipmentKind>
    {
    }
}
