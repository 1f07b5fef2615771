/*
 * A plain list of target kind lookup entries that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    public class LookupTargetKindCollection : List<LookupTargetKind>
    {
    }
}
