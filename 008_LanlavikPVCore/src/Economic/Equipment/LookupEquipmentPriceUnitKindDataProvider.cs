/*
 * Builds a fixed list of two equipment price unit kinds: an hour unit, whose symbol is a localized
 * resource string, and an area unit, whose symbol comes from the unit set in the silo surface-unit
 * settings. Query results are cached per session, and the base class's equality check decides when
 * a cached query can be reused.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Equipment;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings;
using System.Collections.Generic;
using System.Text;

namespace Lanlavik.PV.Core.Economic.Equipment
{
    /// <summary>
    /// Provides the <see cref="LookupEquipmentPriceUnitKind"/> entities.
    /// </summary>
    public class LookupEquipmentPriceUnitKindDataProvider : PV.Common.DataProvider.QueryPVDataProviderBase<LookupEquipmentPriceUnitKindDataProvider, short, LookupEquipmentPriceUnitKind, LookupEquipmentPriceUnitKindFilter>
    {
        static LookupEquipmentPriceUnitKindDataProvider()
        {
            // The cache lives for the session, so a settings change made during that session may
            // not reach cached results.
            Description.QueryCacheDescription = new QueryCacheDescription<short, LookupEquipmentPriceUnitKind, LookupEquipmentPriceUnitKindFilter>(Lanlavik.ComponentModel.ObjectScope.Session);
            // Routes the cache's equality test to the base class comparison.
            Description.QueryCacheDescription.AreEqualsEvent += QueryCacheDescription_AreEqualsEvent;
        }

        protected override IEnumerable<LookupEquipmentPriceUnitKind> LoadData(LookupEquipmentPriceUnitKindFilter query, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // The settings are read on every load, so the area symbol follows whichever surface
            // unit is configured at that time.
            PlotKindSurfaceUnit plotKindSurfaceUnit = SettingsManager.GetPlotKindSurfaceUnitSettings(PlotKindSurfaceUnitType.Silo).Value;

            return new List<LookupEquipmentPriceUnitKind>()
            {
                new LookupEquipmentPriceUnitKind()
                {
                    // Ids are keyword values cast to short, the provider's key type.
                    Id = (short)LookupEquipmentPriceUnitKindKeyword.Hour,
                    UnitSymbol = ApplicationResources.Instance.GetString("Core.Economic.Equipment.InputEquipmentPriceForm.HourUnit"),
                },
                new LookupEquipmentPriceUnitKind()
                {
                    Id = (short)LookupEquipmentPriceUnitKindKeyword.Area,
                    UnitSymbol = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(plotKindSurfaceUnit.UnitId).Symbol
                },
            };
        }

        private static bool QueryCacheDescription_AreEqualsEvent(LookupEquipmentPriceUnitKindFilter publicQuery, LookupEquipmentPriceUnitKindFilter cachedQuery)
        {
            return AreEqualsEvent(publicQuery, cachedQuery);
        }
    }
}
