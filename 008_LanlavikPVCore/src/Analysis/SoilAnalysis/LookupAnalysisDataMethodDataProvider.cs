/*
 * Loads analysis data methods through the analysis service and narrows the displayed set to
 * methods that apply to the filter's soil analysis data id. The loading step wraps the service's
 * collection result in a result typed as an enumerable. The description used to obtain the
 * provider is created once and then reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Core.Analysis;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    public class LookupAnalysisDataMethodDataProvider : DataProviderBase<int, LookupAnalysisDataMethod, LookupAnalysisDataMethodFilter>
    {
        protected override BusinessResult<IEnumerable<LookupAnalysisDataMethod>> LoadEntities(LookupAnalysisDataMethodFilter parameters, LoadingKind loadingKind)
        {
            BusinessResult<LookupAnalysisDataMethodCollection> businessResult = this.InstanceOf<ILoadAnalysisService>().LoadAnalysisDataMethods(parameters);
            BusinessResult<IEnumerable<LookupAnalysisDataMethod>> returnResult = new BusinessResult<IEnumerable<LookupAnalysisDataMethod>>();

            // The service result is merged into the new result and its value is taken as the
            // enumerable, so callers get one result object with the service's outcome and data.
            returnResult.Merge(businessResult);
            returnResult.Value = businessResult.Value;

            return returnResult;
        }

        protected override IEnumerable<LookupAnalysisDataMethod> GetDisplayableEntities(IEnumerable<LookupAnalysisDataMethod> values, LookupAnalysisDataMethodFilter parameters)
        {
            // A method is kept when its AnalysisDataIds contain SoilAnalysisDataId; methods with
            // no ids are never displayed.
            return values.Where(v => v.AnalysisDataIds.Contains(parameters.SoilAnalysisDataId));
        }

        private static BusinessDataProviderDescription<LookupAnalysisDataMethodDataProvider> _contextDescription;
        public static BusinessDataProviderDescription<LookupAnalysisDataMethodDataProvider> ContextDescription
        {
            // Created on first read and returned unchanged on every later read.
            get { return _contextDescription ?? (_contextDescription = new BusinessDataProviderDescription<LookupAnalysisDataMethodDataProvider>(ObjectScope.Dynamic)); }
        }
    } 
}
