/*
 * A plain list of target kinds that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Target
{
    public class TargetKindCollection : List<TargetKind>
    {
    }
}
