/*
 * Client-scoped data provider for the country lookup. It fetches the country list from
 * ILoadListService and returns it sorted by name. LookupCountryModule reaches it through
 * ContextDescription.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Core.List;
using Lanlavik.ServiceModel;
using System.Collections.Generic;
using System.ServiceModel;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Fournisseur de données Pays.
    /// </summary>
    public class LookupCountryDataProvider : DataProviderBase<int, LookupCountry, LookupCountryFilter>
    {
        #region Constructor

        /// <summary> Descriptif du fournisseur de données. </summary>
        public static readonly BusinessDataProviderDescription<LookupCountryDataProvider> ContextDescription =
            new BusinessDataProviderDescription<LookupCountryDataProvider>(ObjectScope.Client);

        #endregion // Constructor

        #region Protected Methods

        /// <inheritdoc/>
        protected override IEnumerable<LookupCountry> LoadEntities(LookupCountryFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            // The filter and loading kind are not passed to the service, so every load fetches the
            // whole country list. The service's business result is handed straight back to the
            // caller.
            LookupCountryCollection result = ServiceProviderHelper<ILoadListService>.Instance.LoadCountries(out businessResult);
            // Sorts in place using ordinal, case-insensitive comparison. "france" and "France"
            // tie, but accented names sort by code point, so "Équateur" (É, U+00C9) comes after
            // "Zambie".
            result.Sort(new LambdaComparer<LookupCountry>((a, b) => { return string.Compare(a.Name, b.Name, System.StringComparison.OrdinalIgnoreCase); }));
            return result;
        }

        #endregion // Protected Methods
    }
}
