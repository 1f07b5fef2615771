/*
 * A plain list of soil kind lookup entries that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.SoilKind
{
    public class LookupSoilKindCollection : List<LookupSoilKind>
    {
    }
}
