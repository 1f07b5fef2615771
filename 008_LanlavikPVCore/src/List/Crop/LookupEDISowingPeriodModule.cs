/*
 * Feeds a lookup with EDI sowing periods. LoadEntities fetches the whole list from the load-list
 * service and raises any business violations, and each period is displayed by its Name. A static
 * session-scoped cache description is handed to the base constructor.
 */
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// See help on class <see cref="Lanlavik.PV.Core.List.Crop.LookupEDISowingPeriodModule"/>
    /// </summary>
    public class LookupEDISowingPeriodModule : UILookupModuleOnePass<LookupEDISowingPeriodModule, LookupEDISowingPeriod, string>
    {
        #region Fields

        /// <summary>
        /// This field is static, so every instance of the module passes the same description to the
        /// base, with ObjectScope.Session as its scope.
        /// </summary>
        public static readonly CacheDescription<string, LookupEDISowingPeriod> LookupEDISowingPeriodCacheDescription = new CacheDescription<string, LookupEDISowingPeriod>(ObjectScope.Session);

        #endregion Fields



        #region Constructors

        /// <summary>
        /// See help on class <see cref="LookupEDISowingPeriodModule"/>
        /// </summary>
        public LookupEDISowingPeriodModule()
            : base(LookupEDISowingPeriodCacheDescription)
        {
            //nothing to do
        }

        #endregion Constructors

        #region Public Event Handlers

        protected override string ViewToText(EntityViewBase<LookupEDISowingPeriod> view)
        {
            return view.Entity.Name;
        }

        protected override IEnumerable<LookupEDISowingPeriod> LoadEntities()
        {
            Data.BusinessResult businessResult;
            // No filter is sent, so the service returns the full list.
            LookupEDISowingPeriodCollection list = ServiceProviderHelper<ILoadListService>.Instance.LoadEDISowingPeriods(out businessResult);
            // Violations are thrown before the list is returned, so a failed load never reaches
            // the lookup as data.
            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }
            return list;
        }

        #endregion Public Event Handlers
    }
}
