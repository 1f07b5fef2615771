using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Fertilizing.Methanation;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// DataProvider : Kind d'unit OFAG Méthanisation
    /// </summary>
    public class LookupOFAGMethanationKindDataProvider : DataProviderBase<int, LookupOFAGMethanationKind, LookupOFAGMethanationKindFilter>
    {
        /// <summary>
        /// Registered with application scope, so one provider instance is shared across the
        /// application.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupOFAGMethanationKindDataProvider> Description = new BusinessDataProviderDescription<LookupOFAGMethanationKindDataProvider>(Lanlavik.ComponentModel.ObjectScope.Application);

        protected override IEnumerable<LookupOFAGMethanationKind> LoadEntities(LookupOFAGMethanationKindFilter parameters, Common.LoadingKind loadingKind, out BusinessResult businessResult)
        {
            var result = ILoadFertilizingServiceProvider.Instance.LoadOFAGMethanationKinds(parameters);

            businessResult = new BusinessResult();
            // The service result is merged so its errors reach the caller. The value is returned
            // even when it is null.
            businessResult.Merge(result);

            return result.Value;
        }

        protected override IEnumerable<LookupOFAGMethanationKind> GetDisplayableEntities(IEnumerable<LookupOFAGMethanationKind> values, LookupOFAGMethanationKindFilter parameters)
        {
            LookupOFAGMethanationKindCollection enumerable = new LookupOFAGMethanationKindCollection();

            // When IdsToLoad is set, only those ids are returned and the used-id exclusion is
            // skipped. This keeps kinds that are already in use resolvable.
            if (parameters.IdsToLoad != null)
            {
                return values.Where(x => parameters.IdsToLoad.Contains(x.Id));
            }

            foreach (var item in values)
            {
                // Without explicit ids, kinds already used elsewhere are hidden. A null used list
                // hides nothing.
                if (parameters.UsedOFAGMethanationKindIds == null ||
                    !parameters.UsedOFAGMethanationKindIds.Contains(item.Id))
                {
                    enumerable.Add(item);
                }
            }

            return enumerable;
        }
    }
}
