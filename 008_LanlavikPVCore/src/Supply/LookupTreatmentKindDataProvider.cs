/*
 * Supplies treatment kinds to lookups by passing every load to the supply loading service. The
 * base provider decides when LoadEntities runs, and callers reach one instance per service scope
 * through ContextDescription.
 */
using System;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.PV.Core.Supply;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Core.List;

namespace Lanlavik.PV.Core.Supply
{
    public class LookupTreatmentKindDataProvider : DataProviderBase<Guid, LookupTreatmentKind, LookupTreatmentKindFilter>
    {        
        public static readonly BusinessDataProviderDescription<LookupTreatmentKindDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupTreatmentKindDataProvider>(ObjectScope.Service);

        /// <summary>
        /// The loading kind is ignored. The filter goes to the service unchanged, and the service's
        /// business result is handed back to the caller.
        /// </summary>
        protected override IEnumerable<LookupTreatmentKind> LoadEntities(LookupTreatmentKindFilter parameters, Common.LoadingKind loadingKind, out BusinessResult businessResult)
        {
            return ServiceProviderHelper<ILoadSupplyService>.Instance.LoadTreatmentKinds(parameters, out businessResult);
        }
    }
}
