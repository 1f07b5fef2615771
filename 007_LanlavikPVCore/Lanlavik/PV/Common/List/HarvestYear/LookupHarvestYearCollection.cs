/*
 * A plain list of harvest year lookup entries that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.HarvestYear
{
    public class LookupHarvestYearCollection : List<LookupHarvestYear>
    {
    }
}
