/*
 * A plain list of these variety lookup entries that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupFarmstarVarietyCollection : List<LookupFarmstarVariety>
    {
    }
}
