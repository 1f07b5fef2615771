/*
 * A List of LookupFarmingKind entries with no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    public class LookupFarmingKindCollection : List<LookupFarmingKind>
    {
    }
}
