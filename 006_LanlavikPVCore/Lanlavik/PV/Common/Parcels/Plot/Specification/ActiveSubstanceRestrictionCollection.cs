using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    /// <summary>The active substance restrictions of a specification.</summary>
    public class ActiveSubstanceRestrictionCollection : List<ActiveSubstanceRestriction>
    {
    }
}
