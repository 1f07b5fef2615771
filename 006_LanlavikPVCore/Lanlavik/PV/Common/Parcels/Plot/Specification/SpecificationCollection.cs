using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    public class SpecificationCollection : List<Specification>
    {
    }
}
