/*
 * A plain list of burrying delay lookup entries that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Burrying
{
    public class LookupBurryingDelayCollection : List<LookupBurryingDelay>
    {
    }
}
