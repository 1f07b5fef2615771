/*
 * A plain list of EDI soil kind entries that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.SoilKind
{
    public class LookupEDISoilKindCollection : List<LookupEDISoilKind>
    {
    }
}
