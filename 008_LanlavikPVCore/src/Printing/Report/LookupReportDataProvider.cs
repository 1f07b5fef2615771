/*
 * Supplies lookup report entries through a session-scoped data provider. Both LoadEntities
 * overloads fetch the lookup reports from the list service, ignoring the filter and loading kind.
 * GetDisplayableEntities then drops reports whose ids appear in the filter's AffectedIds and sorts
 * the rest by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.PV.Core.List;
using Lanlavik.ServiceModel;
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Printing.Report
{
    internal class LookupReportDataProvider : DataProviderBase<Guid, LookupReport, LookupReportFilter>
    {
        /// <summary>
        /// Provider instances are scoped to the session; LookupReportModule obtains them through
        /// InstanceFor with this description.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupReportDataProvider> Description
            = new BusinessDataProviderDescription<LookupReportDataProvider>(ObjectScope.Session);

        protected override BusinessResult<IEnumerable<LookupReport>> LoadEntities(
            LookupReportFilter parameters, LoadingKind loadingKind)
        {
            BusinessResult<IEnumerable<LookupReport>> br = new BusinessResult<IEnumerable<LookupReport>>();

            BusinessResult<LookupReportCollection> brResults = ServiceProviderHelper<ILoadListService>.Instance
                .LoadReports();
            br.Merge(brResults);
            // The service result is merged for its messages and its value assigned separately;
            // neither argument of this method reaches the service.
            br.Value = brResults.Value;

            return br;
        }

        protected override IEnumerable<LookupReport> LoadEntities(
            LookupReportFilter parameters, LoadingKind loadingKind,
            out BusinessResult businessResult)
        {
            BusinessResult<IEnumerable<LookupReport>> brAll = LoadEntities(parameters, loadingKind);
            // The out parameter receives the typed result itself, so callers see the same result
            // the service produced.
            businessResult = brAll;
            return brAll.Value;
        }

        protected override IEnumerable<LookupReport> GetDisplayableEntities(
            IEnumerable<LookupReport> values, LookupReportFilter parameters)
        {
            List<LookupReport> lookupReports = new List<LookupReport>();

            foreach (LookupReport lookupReport in values)
            {
                // A null or empty AffectedIds keeps every report; otherwise listed ids are
                // excluded. Example: with AffectedIds {A} and reports A and B, only B is returned.
                if (parameters.AffectedIds == null || parameters.AffectedIds.Any() == false
                    || parameters.AffectedIds.Contains(lookupReport.Id) == false)
                {
                    lookupReports.Add(lookupReport);
                }
            }

            return lookupReports.OrderBy(supply => supply.Name);
        }
    }
}
