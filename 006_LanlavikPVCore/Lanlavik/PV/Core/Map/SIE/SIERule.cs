using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Map.SIE
{
    /// <summary>Rules of the SIE (ecological focus areas).</summary>
    public static class SIERule
    {
        /// <summary>
        /// Clears the IAE kind of the SIE whose kind is hidden in the domain (a copied or generated SIE keeps only the
        /// visible kinds).
        /// </summary>
        public static void ClearHiddenIaeKind(IEnumerable<Common.Map.SIE.SIE> sies, IDictionary<int, LookupIAEKind> hiddenIaeKindById)
        {
            foreach (Common.Map.SIE.SIE sie in sies)
            {
                if (sie.IAEKindId.HasValue && hiddenIaeKindById.ContainsKey(sie.IAEKindId.Value))
                {
                    sie.IAEKindId = null;
                }
            }
        }
    }
}
