/*
 * Provides botanical species lookup entries keyed by Guid, loading them through the fertilizing
 * service and then keeping those whose code is requested, sorted by name.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.ServiceModel;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing
{
    public class LookupFertiBotanicalSpeciesDataProvider : DataProviderBase<System.Guid, LookupFertiBotanicalSpecies, LookupFertiBotanicalSpeciesFilter>
    {

        protected override IEnumerable<LookupFertiBotanicalSpecies> LoadEntities(LookupFertiBotanicalSpeciesFilter parameters,
      LoadingKind loadingKind,
      out Lanlavik.Data.BusinessResult businessResult)
        {
            // The filter goes to the service as is, and the service's business result is passed
            // straight out.
            return ServiceProviderHelper<ILoadFertilizingService>.Instance.LoadFertiBotanicalSpecies(parameters, out businessResult);
        }

        protected override IEnumerable<LookupFertiBotanicalSpecies> GetDisplayableEntities(IEnumerable<LookupFertiBotanicalSpecies> values, LookupFertiBotanicalSpeciesFilter parameters)
        {
            var list = new List<LookupFertiBotanicalSpecies>();
            // A null input gives an empty result instead of failing.
            if (values != null)
            {
                foreach (var value in values)
                {
                    // Null Codes means no filter: with Codes {A, B}, an entry coded C is dropped.
                    if ((parameters.Codes == null) || parameters.Codes.Contains(value.Code))
                        list.Add(value);
                }
            }
            // OrderBy is stable, so entries with the same name keep their loaded order.
            return list.OrderBy(item => item.Name);
        }

        public static readonly Lanlavik.Data.BusinessDataProviderDescription<LookupFertiBotanicalSpeciesDataProvider> ContextDescription = new Lanlavik.Data.BusinessDataProviderDescription<LookupFertiBotanicalSpeciesDataProvider>(Lanlavik.ComponentModel.ObjectScope.PerCascade);
    }
}
