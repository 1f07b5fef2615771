using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Settings;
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
    
        /// <summary>
        /// Gives a new SIE the values of its kind (the kind, its default IAE kind, its object business kind) and of the
        /// default filter (the harvest year, and the farm when the filter names one farm alone).
        /// </summary>
        public static void InitializeDefaultValues(Common.Map.SIE.SIE sie, DefaultFilterSettings defaultFilter, LookupSIEKind sieKind)
        {
            sie.SIEKindId = sieKind.Id;
            sie.IAEKindId = sieKind.DefaultIAEKindId;
            sie.ObjectBusinessKindId = sieKind.ObjectBusinessKindId;

            if (defaultFilter != null)
            {
                sie.HarvestYearId = defaultFilter.HarvestYearId;
                if (defaultFilter.FarmIds != null && defaultFilter.FarmIds.Count == 1)
                {
                    sie.FarmId = defaultFilter.FarmIds[0];
                }
            }
        }

        /// <summary>
        /// Checks an SIE before it is kept: it needs a kind (its coefficient gives its value), and one drawn as a surface
        /// (a zone or a building) needs its surface, which the value is computed from.
        /// </summary>
        public static void CheckSIE(Common.Map.SIE.SIE sie, ObjectBusinessKind objectBusinessKind, BusinessResult businessResult)
        {
            if (sie.SIEKindId == 0)
            {
                businessResult.AddError(() => sie.SIEKindId, BusinessErrorKinds.FieldRef.Required, "Core.Map.SIE.Message.RequiredSIEKind");
            }

            if (objectBusinessKind != null && SIEHelper.IsPolygon(objectBusinessKind) && !sie.InputSurface.HasValue)
            {
                businessResult.AddError(() => sie.InputSurface, BusinessErrorKinds.FieldRef.Required, "Core.Map.SIE.Message.RequiredSIESurface");
            }
        }
    }
}
