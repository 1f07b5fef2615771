/*
 * Supplies the lookup entries for OAD phyto kinds. It loads them through ILoadParcelsService and
 * caches query results at application scope. Before display it trims them according to the user's
 * rights and the plot settings. The static constructor registers the cache equality callback.
 * LoadData fetches the raw entries, and GetDisplayableEntities removes duplicates, drops kinds the
 * user may not use unless the filter already selects them, and keeps only kinds that plot settings
 * allow or that are selected.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.PV.Common.Right;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Loads the OAD Phyto data for lookup.
    /// Use : Every time when a LookupOADPhytoModule will be used.
    /// </summary>
    public class LookupOADPhytoDataProvider : QueryPVDataProviderBase<LookupOADPhytoDataProvider, int, LookupOADPhyto, LookupOADPhytoFilter>
    {
        #region Static part

        static LookupOADPhytoDataProvider()
        {
            // First parameter must be the same as the type provided in ObjectCacheManager attribute
            Description.QueryCacheDescription = new QueryCacheDescription<int, LookupOADPhyto, LookupOADPhytoFilter>(ObjectScope.Application);
            // The cache uses this callback to decide whether a new filter can reuse a cached
            // result.
            Description.QueryCacheDescription.AreEqualsEvent += new QueryEqualsDelegate<LookupOADPhytoFilter>(QueryCacheDescriptionAreEqualsEvent);
        }

        #endregion Static part

        #region Methods

        #region QueryCacheDescription part

        protected static bool QueryCacheDescriptionAreEqualsEvent(LookupOADPhytoFilter publicQuery, LookupOADPhytoFilter cachedQuery)
        {
            // Only the base comparison is applied, so no field specific to LookupOADPhytoFilter
            // decides whether a cached result is reused.
            return QueryPVDataProviderBase<LookupOADPhytoDataProvider, int, LookupOADPhyto, LookupOADPhytoFilter>.AreEqualsEvent(publicQuery, cachedQuery);
        }

        #endregion QueryCacheDescription part

        protected override IEnumerable<LookupOADPhyto> GetDisplayableEntities(IEnumerable<LookupOADPhyto> values, LookupOADPhytoFilter parameters)
        {
            // Use HashSet to remove duplicates.
            HashSet<LookupOADPhyto> listLookup = new HashSet<LookupOADPhyto>(values);
            // This list is the set of kinds the plot settings allow to be shown, and the final
            // filter below checks entries against it.
            List<OADPhytoKind> availableOADPhytos = SettingsManager.GetSettings<PlotSettings>().OADPhytoKinds;
            bool isAMPWithOADMileosRight = OADPhytoRule.IsAMPWithOADMileosRight(FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance), InputPlotSettingsModule.HasOADMileosRightType);

            if (isAMPWithOADMileosRight)
            {
                // When the AMP rule grants the Mileos right, OADMileos becomes displayable even if
                // plot settings do not list it.
                availableOADPhytos.Add(OADPhytoKind.OADMileos);
            }

            // The filter category narrows each right. If the category is OADPrevilis, the OADPhyto
            // right is treated as absent. If it is OADPhyto, the Previlis, Rimpro and Mileos
            // rights are treated as absent, so those entries are removed even for a user who holds
            // every right.
            bool hasOADPhytoRight = InputPlotSettingsModule.HasOADPhytoRightType && parameters.OADPhytoCategory != OADPhytoCategory.OADPrevilis;
            bool hasOADPrevilisRight = InputPlotSettingsModule.HasOADPrevilisRightType && parameters.OADPhytoCategory != OADPhytoCategory.OADPhyto;
            bool hasOADRimproRight = InputPlotSettingsModule.HasOADRimproRightType && parameters.OADPhytoCategory != OADPhytoCategory.OADPhyto;
            bool hasOADMileosRight = InputPlotSettingsModule.HasOADMileosRightType && parameters.OADPhytoCategory != OADPhytoCategory.OADPhyto;

            #region Remove values according to OADPhyto category.
            if (!hasOADPhytoRight) // Remove OADPhyto values if user has no right on OADPhyto.
            {
                // Only Full and Light entries whose own category is OADPhyto are removed. An entry
                // whose Id is in SelectedKeys survives, so a value that is already chosen still
                // resolves and displays.
                listLookup.RemoveWhere(item => (item.Id == (int)OADPhytoKind.OADPhytoFull || item.Id == (int)OADPhytoKind.OADPhytoLight) && item.OADPhytoCategory == OADPhytoCategory.OADPhyto
                                                && (parameters.SelectedKeys == null || !parameters.SelectedKeys.Contains(item.Id)));
            }
            if (!hasOADPrevilisRight) // Remove OADPrevilis values if user has no right on OADPrevilis.
            {
                listLookup.RemoveWhere(item => item.Id == (int)OADPhytoKind.OADPrevilis
                                                && (parameters.SelectedKeys == null || !parameters.SelectedKeys.Contains(item.Id)));
            }
            if (!hasOADRimproRight) // Remove OADRimpro values if user has no right on OADRimpro.
            {
                listLookup.RemoveWhere(item => item.Id == (int)OADPhytoKind.OADRimPro
                                                && (parameters.SelectedKeys == null || !parameters.SelectedKeys.Contains(item.Id)));
            }
            if (!hasOADMileosRight) // Remove OADMileos values if user has no right on OADMileos.
            {
                listLookup.RemoveWhere(item => item.Id == (int)OADPhytoKind.OADMileos
                                                && (parameters.SelectedKeys == null || !parameters.SelectedKeys.Contains(item.Id)));
            }

            #endregion Remove values according to OADPhyto category.

            // An entry is kept when its kind is allowed by settings or its key is selected. For
            // example, a Previlis entry that is selected but absent from the settings list is
            // still shown.
            IEnumerable<LookupOADPhyto> result = listLookup.Where(item => availableOADPhytos.Contains((OADPhytoKind)item.Id)
                                                                          || (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(item.Id)));

            return result;
        }

        protected override IEnumerable<LookupOADPhyto> LoadData(LookupOADPhytoFilter query, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // The service receives the whole filter. Its messages are merged into a fresh
            // BusinessResult, which reaches the caller through the out parameter.
            BusinessResult<LookupOADPhytoCollection> brOADPhytos = this.InstanceOf<ILoadParcelsService>().LoadOADPhyto(query);
            businessResult.Merge(brOADPhytos);
            return brOADPhytos.Value;
        }

        #endregion Methods
    }
}
