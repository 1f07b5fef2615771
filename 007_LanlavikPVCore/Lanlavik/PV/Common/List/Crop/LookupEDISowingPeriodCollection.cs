/*
 * A plain list of EDI sowing period entries that adds no members of its own.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Crop
{
    public class LookupEDISowingPeriodCollection : List<LookupEDISowingPeriod>
    {
    }
}
