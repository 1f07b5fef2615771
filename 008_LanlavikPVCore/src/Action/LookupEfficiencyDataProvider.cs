using System;
using System.Collections.Generic;

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DataProvider;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Provides access to <see cref="LookupEfficiency"/>
    /// </summary>
    public class LookupEfficiencyDataProvider : DataProviderBase<int, LookupEfficiency, LookupEfficiencyFilter>
    {
        #region Public Fields

        /// <summary>
        /// Description of <see cref="LookupEfficiencyDataProvider"/> for application instances
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupEfficiencyDataProvider> Description
            = new BusinessDataProviderDescription<LookupEfficiencyDataProvider>(ObjectScope.AppInstance);

        #endregion Public Fields

        #region Protected (override) Methods

        /// <summary>
        /// Loads the <see cref="LookupEfficiency"/> collection from database
        /// </summary>
        /// <param name="parameters">The filter</param>
        /// <param name="loadingKind">Indicates the mode of loading</param>
        /// <returns></returns>
        protected override BusinessResult<IEnumerable<LookupEfficiency>> LoadEntities(LookupEfficiencyFilter parameters, LoadingKind loadingKind)
        {
            // This method calls the service on every load, and the filter is passed through
            // unchanged.
            BusinessResult<IEnumerable<LookupEfficiency>> result = new BusinessResult<IEnumerable<LookupEfficiency>>();

            BusinessResult<LookupEfficiencyCollection> loadEffResult = ServiceProviderHelper<ILoadActionService>.Instance.LoadEfficiencies(parameters);
            // The service violations are merged before the value is copied, so callers see both.
            result.Merge(loadEffResult);
            result.Value = loadEffResult.Value;

            return result;
        }

        #endregion Protected (override) Methods
    }
}
