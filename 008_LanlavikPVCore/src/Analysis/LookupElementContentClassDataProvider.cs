/*
 * Loads element content classes, keyed by int, for lookups. The entities come from
 * ILoadAnalysisService, and the provider itself is reached through an Application-scoped
 * description that is created on first use.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.ServiceModel;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Analysis
{
    public class LookupElementContentClassDataProvider : DataProviderBase<int, LookupElementContentClass, LookupElementContentClassFilter>
    {
        private static BusinessDataProviderDescription<LookupElementContentClassDataProvider> _contextDescription;

        /// <summary>
        /// Gets the description for getting an object providing services for <see cref="LookupElementContentClassDataProvider"/>.
        /// </summary>
        public static BusinessDataProviderDescription<LookupElementContentClassDataProvider> ContextDescription
        {
            get { return _contextDescription ??= new BusinessDataProviderDescription<LookupElementContentClassDataProvider>( ObjectScope.Application ); }
        }
        /// <summary>
        /// The service result is merged into a fresh result typed on IEnumerable, and then its
        /// value is copied in, so callers get the service's outcome together with the entities.
        /// </summary>
        protected override BusinessResult<IEnumerable<LookupElementContentClass>> LoadEntities( LookupElementContentClassFilter parameters, LoadingKind loadingKind )
        {
            var res = this.InstanceOf<ILoadAnalysisService>().LoadElementContentClasses( parameters );
            var result = new BusinessResult<IEnumerable<LookupElementContentClass>>();
            result.Merge( res );
            result.Value = res.Value;
            return result;
        }

        /// <summary>
        /// Every loaded class is shown as it is, and the filter is not applied a second time here.
        /// </summary>
        protected override IEnumerable<LookupElementContentClass> GetDisplayableEntities( IEnumerable<LookupElementContentClass> values, LookupElementContentClassFilter parameters )
        {
            return values;
        }
    }
}
