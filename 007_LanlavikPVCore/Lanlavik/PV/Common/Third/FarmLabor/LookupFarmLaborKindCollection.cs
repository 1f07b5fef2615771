/*
 * A List of LookupFarmLaborKind entries with no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.FarmLabor
{
    public class LookupFarmLaborKindCollection : List<LookupFarmLaborKind>
    {
    }
}
