/*
 * Keeps an application-scoped cache of lookup companies and rebuilds it when company data changes.
 * The constructor subscribes to the company data-change notifier. On a relevant notification, the
 * handler captures the ids already in the cache, clears the cache and reinitializes it with a
 * minimum-level filter. It then drops and reloads the default filter settings. Loading always asks
 * the third-party loading service for carrier companies, and display filtering narrows and
 * optionally sorts that list.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel.Streaming;

namespace Lanlavik.PV.Core.Third.Company
{
    public class LookupCompanyDataProvider : DataProviderBase<Guid, LookupCompany, LookupCompanyFilter>
    {
        /// <summary>
        /// Shared description that LookupCompanyModule uses to obtain this provider at application
        /// scope.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupCompanyDataProvider> ApplicationDescription = new BusinessDataProviderDescription<LookupCompanyDataProvider>(ObjectScope.Application);

        public LookupCompanyDataProvider()
        {
            InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.CompanyDataNotifierChangedDescription).Notified += LookupCompanyDataProvider_Notified;
        }

        void LookupCompanyDataProvider_Notified(object sender, DataChangedNotifierEventArgs e)
        {
            // Null arguments and actions of none or user level are ignored, so only other change
            // levels trigger a reload.
            if (e != null && e.Action != StateContextInfoLevel.none && e.Action != StateContextInfoLevel.user)
            {
                // The cache is read before Clear, so its ids survive the reset.
                var currentCache = base.GetCacheValues();
                LookupCompanyFilter parameters = new LookupCompanyFilter();
                parameters.LoadingLevel = LoadingLevel.Minimum;
                BusinessResult businessResult;
                if (EnumerableHelper.IsNotNullOrEmpty(currentCache))
                {
                    // The HashSet removes duplicate ids gathered from the cache.
                    parameters.IdsToLoad = new HashSet<Guid>(currentCache.Select(c => c.Id));
                }

                // Clear must run before InitEntities so the reload starts from an empty cache.
                base.Clear();
                base.InitEntities(parameters, out businessResult);


                // The settings are nulled first so the new module's LoadData fills them again
                // after the company list has changed.
                PVContextManager.DefaultFilterSettings = null;
                var filterModule = new Settings.InputDefaultFilterSettingsModule(null);
                filterModule.LoadData();
            }
        }

        protected override IEnumerable<LookupCompany> LoadEntities(LookupCompanyFilter parameters, LoadingKind loadingKind, out Data.BusinessResult businessResult)
        {
            return ServiceProviderHelper<ILoadThirdService>.Instance.LoadCompanies(CompanyKind.CarrierCompany, out businessResult);
        }

        protected override IEnumerable<LookupCompany> GetDisplayableEntities(IEnumerable<LookupCompany> values, LookupCompanyFilter parameters)
        {

            List<LookupCompany> result = values.ToList();

            if (parameters != null)
            {
                if (parameters.SelectedKeys != null)
                {
                    // Keeps only ids listed in SelectedKeys; an empty set removes every item.
                    result.RemoveAll(item => !parameters.SelectedKeys.Contains(item.Id));
                }

                if (!parameters.ShowOrganization)
                {
                    // When organizations are hidden, every item of the carrier company kind is
                    // removed.
                    result.RemoveAll(item => item.CompanyKind == CompanyKind.CarrierCompany);
                }

                if (!string.IsNullOrEmpty(parameters.FilterValue))
                {
                    // Results are sorted by name only when filter text is present; otherwise they
                    // keep the order in which they were loaded.
                    return result.OrderBy(item => item.Name);
                }
            }

            return result;
        }
    }
}
