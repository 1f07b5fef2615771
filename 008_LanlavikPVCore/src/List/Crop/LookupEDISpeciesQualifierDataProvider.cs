/*
 * Data provider for EDI species qualifiers. It forwards the filter to the load-list service and
 * sorts the result by name for display. Lookup modules reach it through the static
 * ContextDescription.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.Crop
{
    public class LookupEDISpeciesQualifierDataProvider : DataProviderBase<string, LookupEDISpeciesQualifier, LookupEDISpeciesQualifierFilter>
    {
        #region Fields

        /// <summary>
        /// Session-scoped description that callers pass to InstanceFor to obtain this provider.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupEDISpeciesQualifierDataProvider> ContextDescription
            = new BusinessDataProviderDescription<LookupEDISpeciesQualifierDataProvider>(ObjectScope.Session);

        #endregion Fields

        #region Protected Methods

        protected override IEnumerable<LookupEDISpeciesQualifier> LoadEntities(
            LookupEDISpeciesQualifierFilter parameters, LoadingKind loadingKind, out Data.BusinessResult businessResult)
        {
            // Any business result from the service is handed straight back through the out
            // parameter.
            return ServiceProviderHelper<ILoadListService>.Instance.LoadEDISpeciesQualifiers(
                parameters, out businessResult);
        }

        protected override IEnumerable<LookupEDISpeciesQualifier> GetDisplayableEntities(IEnumerable<LookupEDISpeciesQualifier> values, 
            LookupEDISpeciesQualifierFilter parameters)
        {
            // OrderBy is stable, so qualifiers with equal names keep the order the service
            // returned them in.
            return values.OrderBy(item => item.Name);
        }

        #endregion Protected Methods
    }
}
