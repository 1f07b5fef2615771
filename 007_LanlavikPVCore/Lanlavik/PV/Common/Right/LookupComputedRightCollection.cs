/*
 * A List of LookupComputedRight entries with no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Right
{
    public class LookupComputedRightCollection : List<LookupComputedRight>
    {
    }
}
