/*
 * A plain list of rootstock lookup entries that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Rootstock
{
    public class LookupRootstockCollection : List<LookupRootstock>
    {
    }
}
