/*
 * Supplies the technician lookup with data: entries are fetched through the ILoadMileosService
 * loader and cached with a domain object scope. Whether a cached query can be reused is decided by
 * the base AreEqualsEvent comparison. The displayable list keeps visible technicians plus any
 * already selected ones, sorted by last name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Mileos
{
    public class LookupMileosTechnicianDataProvider : QueryPVDataProviderBase<LookupMileosTechnicianDataProvider, Guid,
                                           LookupMileosTechnician,
                                           LookupMileosTechnicianFilter>
    {
        static LookupMileosTechnicianDataProvider()
        {
            Description.QueryCacheDescription = new QueryCacheDescription<Guid, LookupMileosTechnician, LookupMileosTechnicianFilter>(Lanlavik.ComponentModel.ObjectScope.Domain);
            // The cache calls this handler to decide whether an incoming filter matches a cached
            // one, and so whether the stored result can be reused instead of reloading.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupMileosTechnicianFilter publicQuery, LookupMileosTechnicianFilter cachedQuery)
        {
            return AreEqualsEvent(publicQuery, cachedQuery);
        }

        protected override IEnumerable<LookupMileosTechnician> LoadData(LookupMileosTechnicianFilter query, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // Violations from the service are merged so callers see them. result.Value is returned
            // even when the call failed.
            BusinessResult<LookupMileosTechnicianCollection> result = ServiceProviderHelper<ILoadMileosService>.Instance.LoadMileosTechnicians(query);
            businessResult.Merge(result);

            return result.Value;
        }

        protected override IEnumerable<LookupMileosTechnician> GetDisplayableEntities(IEnumerable<LookupMileosTechnician> values, LookupMileosTechnicianFilter parameters)
        {
            var list = new List<LookupMileosTechnician>();
            if (values != null)
            {
                foreach (LookupMileosTechnician item in values)
                {
                    // A hidden technician still appears when its Id is in SelectedKeys. For
                    // example, a technician whose IsVisible is false but who was chosen earlier is
                    // kept, so the current choice can still be shown.
                    if (item.IsVisible || (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(item.Id)))
                        list.Add(item);
                }
            }

            // Null input yields an empty sequence rather than null.
            return list.OrderBy(item => item.LastName);
        }
    }
}
