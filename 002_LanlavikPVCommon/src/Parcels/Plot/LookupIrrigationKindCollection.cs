/*
 * A named List of LookupIrrigationKind with only the implicit parameterless constructor.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class LookupIrrigationKindCollection : List<LookupIrrigationKind>
    {
    }
}
