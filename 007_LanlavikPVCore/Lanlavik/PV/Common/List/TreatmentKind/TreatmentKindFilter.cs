/*
 * An empty filter for treatment kinds, whose criteria all come from FilterBase.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.List.TreatmentKind
{
    public class TreatmentKindFilter : FilterBase
    {
    }
}
