/*
 * Nested context classes that each take one loaded entry from a list of LookupLoadingEntity
 * results and push its entities into the cache of the matching lookup data provider. Every context
 * carries pos, the index of its entry in that list. FillCache reads lookupEntities[pos].Entities
 * and converts it to a typed list with LoadingListManagerHelper<T>.GetEntities. When that list is
 * not null, FillCache resolves the provider from the IObjectProvider by its Description and calls
 * AddToCache with a filter and the list. Contexts with a filter field pass that field as it
 * stands, so pos and filter must be assigned before FillCache runs; the others cast the entry's
 * own Filter to their filter type instead.
 */
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.UIManager
{
    public partial class LoadingListManager
    {
        /// <summary>
        /// Mise en cache des variétés Farmstar chargées
        /// </summary>
        private sealed partial class FarmstarVarietyCacheContext
        {
            /// <summary>
            /// Relies on this context's pos and filter members, which must already hold a valid
            /// index into lookupEntities and the filter to pass on. A pos outside 0..Count-1 makes
            /// the List indexer throw ArgumentOutOfRangeException, and a null lookupEntities throws
            /// before anything is cached.
            /// </summary>
            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // Only the index decides which entry is read: with pos = 2 the third element is
                // converted, and nothing here checks that it really holds farmstar varieties. The
                // order in which entries were loaded and the pos values given to contexts must
                // therefore agree.
                List<Lanlavik.PV.Common.List.Crop.LookupFarmstarVariety> varieties = LoadingListManagerHelper<Lanlavik.PV.Common.List.Crop.LookupFarmstarVariety>.GetEntities(lookupEntities[pos].Entities);
                // Only a null result skips the provider. An empty list is still handed to
                // AddToCache, so an empty load is passed on just like a full one.
                if (varieties != null)
                {
                    // The provider is resolved on every call through module using its Description.
                    // AddToCache receives the filter as it is at call time, paired with the
                    // converted list.
                    module.InstanceFor<Lanlavik.PV.Core.List.Crop.LookupFarmstarVarietyDataProvider>(Lanlavik.PV.Core.List.Crop.LookupFarmstarVarietyDataProvider.Description).AddToCache(filter, varieties);
                }
            }
        }

        /// <summary>
        /// Mise en cache des casiers de variétés chargés
        /// </summary>
        private sealed class VarietyOutletCacheContext
        {
            /// <summary>
            /// Index of this context's entry in the list given to FillCache. It is read without a
            /// bounds check and defaults to 0 if never assigned, which would silently read the
            /// first entry.
            /// </summary>
            public int pos;
            /// <summary>
            /// Filter passed to AddToCache with the outlets. FillCache ignores the entry's own
            /// Filter, so this field must be set to the filter the results belong with.
            /// </summary>
            public Lanlavik.PV.Common.List.Crop.LookupVarietyOutletFilter filter;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // The element type given to the helper decides how Entities is read, so it has to
                // match what was loaded at pos.
                List<Lanlavik.PV.Common.List.Crop.LookupVarietyOutlet> outlets = LoadingListManagerHelper<Lanlavik.PV.Common.List.Crop.LookupVarietyOutlet>.GetEntities(lookupEntities[pos].Entities);
                if (outlets != null)
                {
                    // Skipped entirely when outlets is null, leaving the provider untouched for
                    // this filter.
                    module.InstanceFor<Lanlavik.PV.Core.List.Crop.LookupVarietyOutletDataProvider>(Lanlavik.PV.Core.List.Crop.LookupVarietyOutletDataProvider.Description).AddToCache(filter, outlets);
                }
            }
        }

        /// <summary>
        /// Mise en cache des zones de densité chargées
        /// </summary>
        private sealed class ZDHDensityCacheContext
        {
            /// <summary>
            /// Same rules as every pos field here: a valid index set before FillCache, defaulting
            /// to 0.
            /// </summary>
            public int pos;
            /// <summary>
            /// Supplied by the caller rather than taken from the loaded entry.
            /// </summary>
            public Lanlavik.PV.Common.Map.ZDH.LookupZDHDensityFilter filter;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // A wrong pos here hands density results the contents of another entry, since only
                // the index links the two.
                List<Lanlavik.PV.Common.Map.ZDH.LookupZDHDensity> densities = LoadingListManagerHelper<Lanlavik.PV.Common.Map.ZDH.LookupZDHDensity>.GetEntities(lookupEntities[pos].Entities);
                if (densities != null)
                {
                    // The density provider lives under Map.ZDH like its entity and filter types.
                    module.InstanceFor<Lanlavik.PV.Core.Map.ZDH.LookupZDHDensityDataProvider>(Lanlavik.PV.Core.Map.ZDH.LookupZDHDensityDataProvider.Description).AddToCache(filter, densities);
                }
            }
        }

        /// <summary>
        /// Mise en cache des types de commandes OAD chargés
        /// </summary>
        private sealed class OADCommandKindCacheContext
        {
            /// <summary>
            /// Index into lookupEntities; must be in range when FillCache runs.
            /// </summary>
            public int pos;
            /// <summary>
            /// Value passed unchanged to AddToCache; an unassigned field passes its default.
            /// </summary>
            public Lanlavik.PV.Common.Fertilizing.LookupOADCommandKindFilter filter;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // Conversion is typed to LookupOADCommandKind, so the entry at pos must hold
                // command kinds.
                List<Lanlavik.PV.Common.Fertilizing.LookupOADCommandKind> commandKinds = LoadingListManagerHelper<Lanlavik.PV.Common.Fertilizing.LookupOADCommandKind>.GetEntities(lookupEntities[pos].Entities);
                if (commandKinds != null)
                {
                    // Only reached when commandKinds is not null; an empty list still gets
                    // through.
                    module.InstanceFor<Lanlavik.PV.Core.Fertilizing.LookupOADCommandKindDataProvider>(Lanlavik.PV.Core.Fertilizing.LookupOADCommandKindDataProvider.Description).AddToCache(filter, commandKinds);
                }
            }
        }

        /// <summary>
        /// Mise en cache des quotas chargés
        /// </summary>
        private sealed class ClaimCacheContext
        {
            /// <summary>
            /// Entry position for the claims result; not validated here.
            /// </summary>
            public int pos;
            public Lanlavik.PV.Common.List.Claim.LookupClaimFilter filter;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // Converts the claims entry; the null check that follows is the only guard before
                // caching.
                List<Lanlavik.PV.Common.List.Claim.LookupClaim> claims = LoadingListManagerHelper<Lanlavik.PV.Common.List.Claim.LookupClaim>.GetEntities(lookupEntities[pos].Entities);
                if (claims != null)
                {
                    // The claim provider receives the caller-set filter, not the filter stored on
                    // the loaded entry.
                    module.InstanceFor<Lanlavik.PV.Core.List.Claim.LookupClaimDataProvider>(Lanlavik.PV.Core.List.Claim.LookupClaimDataProvider.Description).AddToCache(filter, claims);
                }
            }
        }

        /// <summary>
        /// Mise en cache des partenaires OAD chargés
        /// </summary>
        private sealed class OADPartnerCacheContext
        {
            /// <summary>
            /// No filter field in this context: the filter comes from the loaded entry itself.
            /// </summary>
            public int pos;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // Explicit cast of the entry's Filter. A Filter of another type throws
                // InvalidCastException, while a null Filter passes through as null. The cast runs
                // before the null check on partners, so a wrong filter type fails even when there
                // is nothing to cache.
                Lanlavik.PV.Common.OAD.LookupOADPartnerFilter partnerFilter = (Lanlavik.PV.Common.OAD.LookupOADPartnerFilter)lookupEntities[pos].Filter;
                List<Lanlavik.PV.Common.OAD.LookupOADPartner> partners = LoadingListManagerHelper<Lanlavik.PV.Common.OAD.LookupOADPartner>.GetEntities(lookupEntities[pos].Entities);
                if (partners != null)
                {
                    // Uses the filter taken from the same entry as the partners, so the two always
                    // come from one loaded result.
                    module.InstanceFor<Lanlavik.PV.Core.OAD.LookupOADPartnerDataProvider>(Lanlavik.PV.Core.OAD.LookupOADPartnerDataProvider.Description).AddToCache(partnerFilter, partners);
                }
            }
        }

        /// <summary>
        /// Mise en cache des types d'objets métier chargés
        /// </summary>
        private sealed class ObjectBusinessKindCacheContext
        {
            /// <summary>
            /// Position of the business-kind entry; defaults to 0 until assigned.
            /// </summary>
            public int pos;
            /// <summary>
            /// Must be assigned before FillCache, as it is passed to AddToCache unchanged.
            /// </summary>
            public Lanlavik.PV.Common.Map.LookupObjectBusinessKindFilter filter;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                List<Lanlavik.PV.Common.Map.LookupObjectBusinessKind> businessKinds = LoadingListManagerHelper<Lanlavik.PV.Common.Map.LookupObjectBusinessKind>.GetEntities(lookupEntities[pos].Entities);
                if (businessKinds != null)
                {
                    // Provider resolved from module by its Description on each call; nothing is
                    // kept between calls.
                    module.InstanceFor<Lanlavik.PV.Core.Map.LookupObjectBusinessKindDataProvider>(Lanlavik.PV.Core.Map.LookupObjectBusinessKindDataProvider.Description).AddToCache(filter, businessKinds);
                }
            }
        }

        /// <summary>
        /// Mise en cache des unités d'épandage chargées
        /// </summary>
        private sealed class SpreadingUnitCacheContext
        {
            /// <summary>
            /// Index of the spreading-unit entry in lookupEntities.
            /// </summary>
            public int pos;
            public Lanlavik.PV.Common.Map.Spreading.LookupSpreadingUnitFilter filter;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // Entities at pos are converted to LookupSpreadingUnit; a null result stops here.
                List<Lanlavik.PV.Common.Map.Spreading.LookupSpreadingUnit> units = LoadingListManagerHelper<Lanlavik.PV.Common.Map.Spreading.LookupSpreadingUnit>.GetEntities(lookupEntities[pos].Entities);
                if (units != null)
                {
                    // AddToCache receives the caller-set filter with the units.
                    module.InstanceFor<Lanlavik.PV.Core.Map.Spreading.LookupSpreadingUnitDataProvider>(Lanlavik.PV.Core.Map.Spreading.LookupSpreadingUnitDataProvider.Description).AddToCache(filter, units);
                }
            }
        }

        /// <summary>
        /// Mise en cache des bénéfices de ferme chargés
        /// </summary>
        private sealed class FarmBenefitKindCacheContext
        {
            /// <summary>
            /// Filter comes from the entry, so only the index needs setting.
            /// </summary>
            public int pos;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // Same cast rule as the partner context: a mismatched Filter type throws even if
                // the entity list turns out null.
                Lanlavik.PV.Common.Third.Farm.LookupFarmBenefitKindFilter benefitKindFilter = (Lanlavik.PV.Common.Third.Farm.LookupFarmBenefitKindFilter)lookupEntities[pos].Filter;
                List<Lanlavik.PV.Common.Third.Farm.LookupFarmBenefitKind> benefitKinds = LoadingListManagerHelper<Lanlavik.PV.Common.Third.Farm.LookupFarmBenefitKind>.GetEntities(lookupEntities[pos].Entities);
                if (benefitKinds != null)
                {
                    // Filter and list both come from entry pos, keeping them matched.
                    module.InstanceFor<Lanlavik.PV.Core.Third.Farm.LookupFarmBenefitKindDataProvider>(Lanlavik.PV.Core.Third.Farm.LookupFarmBenefitKindDataProvider.Description).AddToCache(benefitKindFilter, benefitKinds);
                }
            }
        }

        /// <summary>
        /// Mise en cache des dates de plantation de vergers chargées
        /// </summary>
        private sealed class OrchardPlantingDateCacheContext
        {
            /// <summary>
            /// Entry position for orchard planting dates.
            /// </summary>
            public int pos;
            /// <summary>
            /// Caller-supplied filter; the entry's own Filter is not consulted here.
            /// </summary>
            public Lanlavik.PV.Common.Parcels.Plot.LookupOrchardPlantingDateFilter filter;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                List<Lanlavik.PV.Common.Parcels.Plot.LookupOrchardPlantingDate> plantingDates = LoadingListManagerHelper<Lanlavik.PV.Common.Parcels.Plot.LookupOrchardPlantingDate>.GetEntities(lookupEntities[pos].Entities);
                if (plantingDates != null)
                {
                    // Skipped when plantingDates is null; an empty list is still added.
                    module.InstanceFor<Lanlavik.PV.Core.Parcels.Plot.LookupOrchardPlantingDateDataProvider>(Lanlavik.PV.Core.Parcels.Plot.LookupOrchardPlantingDateDataProvider.Description).AddToCache(filter, plantingDates);
                }
            }
        }

        /// <summary>
        /// Mise en cache des destinations de culture du chanvre chargées
        /// </summary>
        private sealed class HempCultivationDestinationCacheContext
        {
            /// <summary>
            /// Index of the hemp destination entry; unchecked here.
            /// </summary>
            public int pos;
            public Lanlavik.PV.Common.Parcels.Plot.LookupHempCultivationDestinationFilter filter;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // Conversion typed to LookupHempCultivationDestination from the Parcels.Plot
                // namespace.
                List<Lanlavik.PV.Common.Parcels.Plot.LookupHempCultivationDestination> destinations = LoadingListManagerHelper<Lanlavik.PV.Common.Parcels.Plot.LookupHempCultivationDestination>.GetEntities(lookupEntities[pos].Entities);
                if (destinations != null)
                {
                    // Passes the filter field as it stands at call time.
                    module.InstanceFor<Lanlavik.PV.Core.Parcels.Plot.LookupHempCultivationDestinationDataProvider>(Lanlavik.PV.Core.Parcels.Plot.LookupHempCultivationDestinationDataProvider.Description).AddToCache(filter, destinations);
                }
            }
        }

        /// <summary>
        /// Mise en cache des contrats OAD chargés
        /// </summary>
        private sealed class OADContractCacheContext
        {
            /// <summary>
            /// Only pos is needed; the filter is read from the entry.
            /// </summary>
            public int pos;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // Cast happens first, so a Filter of the wrong type throws InvalidCastException
                // before the contracts are examined.
                Lanlavik.PV.Common.OAD.LookupOADContractFilter contractFilter = (Lanlavik.PV.Common.OAD.LookupOADContractFilter)lookupEntities[pos].Filter;
                List<Lanlavik.PV.Common.OAD.LookupOADContract> contracts = LoadingListManagerHelper<Lanlavik.PV.Common.OAD.LookupOADContract>.GetEntities(lookupEntities[pos].Entities);
                if (contracts != null)
                {
                    // Contracts and their filter both come from entry pos.
                    module.InstanceFor<Lanlavik.PV.Core.OAD.LookupOADContractDataProvider>(Lanlavik.PV.Core.OAD.LookupOADContractDataProvider.Description).AddToCache(contractFilter, contracts);
                }
            }
        }

        /// <summary>
        /// Mise en cache des couverts d'interculture chargés
        /// </summary>
        private sealed class InterplantingCoverCacheContext
        {
            /// <summary>
            /// Index of the interplanting cover entry.
            /// </summary>
            public int pos;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // Filter and entity types come from the List.PACList namespace, while the provider
                // below sits under Parcels.Plot. Moving any of these types means updating both
                // lines.
                Lanlavik.PV.Common.List.PACList.LookupInterplantingCoverFilter coverFilter = (Lanlavik.PV.Common.List.PACList.LookupInterplantingCoverFilter)lookupEntities[pos].Filter;
                List<Lanlavik.PV.Common.List.PACList.LookupInterplantingCover> covers = LoadingListManagerHelper<Lanlavik.PV.Common.List.PACList.LookupInterplantingCover>.GetEntities(lookupEntities[pos].Entities);
                if (covers != null)
                {
                    // Reached only when covers is not null.
                    module.InstanceFor<Lanlavik.PV.Core.Parcels.Plot.LookupInterplantingCoverDataProvider>(Lanlavik.PV.Core.Parcels.Plot.LookupInterplantingCoverDataProvider.Description).AddToCache(coverFilter, covers);
                }
            }
        }

        /// <summary>
        /// Mise en cache des périodes de labour chargées
        /// </summary>
        private sealed class PloughingPeriodCacheContext
        {
            /// <summary>
            /// Filter comes from the entry; set pos before FillCache.
            /// </summary>
            public int pos;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // Cast of the entry's Filter; a null Filter is forwarded as null to AddToCache.
                Lanlavik.PV.Common.Parcels.Plot.LookupPloughingPeriodFilter periodFilter = (Lanlavik.PV.Common.Parcels.Plot.LookupPloughingPeriodFilter)lookupEntities[pos].Filter;
                List<Lanlavik.PV.Common.Parcels.Plot.LookupPloughingPeriod> periods = LoadingListManagerHelper<Lanlavik.PV.Common.Parcels.Plot.LookupPloughingPeriod>.GetEntities(lookupEntities[pos].Entities);
                if (periods != null)
                {
                    // Periods and periodFilter both originate from entry pos.
                    module.InstanceFor<Lanlavik.PV.Core.Parcels.Plot.LookupPloughingPeriodDataProvider>(Lanlavik.PV.Core.Parcels.Plot.LookupPloughingPeriodDataProvider.Description).AddToCache(periodFilter, periods);
                }
            }
        }

        /// <summary>
        /// Mise en cache des mesures préventives chargées
        /// </summary>
        private sealed class PreventiveMeasureCacheContext
        {
            /// <summary>
            /// Index into lookupEntities for preventive measures.
            /// </summary>
            public int pos;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // A Filter of another type throws here, before the measures are converted.
                Lanlavik.PV.Common.Third.Farm.Cuaderno.LookupPreventiveMeasureFilter measureFilter = (Lanlavik.PV.Common.Third.Farm.Cuaderno.LookupPreventiveMeasureFilter)lookupEntities[pos].Filter;
                List<Lanlavik.PV.Common.Third.Farm.Cuaderno.LookupPreventiveMeasure> measures = LoadingListManagerHelper<Lanlavik.PV.Common.Third.Farm.Cuaderno.LookupPreventiveMeasure>.GetEntities(lookupEntities[pos].Entities);
                if (measures != null)
                {
                    // Provider from the Third.Farm.Cuaderno namespace, matching the entity and
                    // filter types.
                    module.InstanceFor<Lanlavik.PV.Core.Third.Farm.Cuaderno.LookupPreventiveMeasureDataProvider>(Lanlavik.PV.Core.Third.Farm.Cuaderno.LookupPreventiveMeasureDataProvider.Description).AddToCache(measureFilter, measures);
                }
            }
        }

        /// <summary>
        /// Mise en cache des efficacités de mesures chargées
        /// </summary>
        private sealed class MeasureEfficiencyCacheContext
        {
            /// <summary>
            /// Index of the measure efficiency entry.
            /// </summary>
            public int pos;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // Same cast-first order as the other entry-filter contexts.
                Lanlavik.PV.Common.Third.Farm.Cuaderno.LookupMeasureEfficiencyFilter efficiencyFilter = (Lanlavik.PV.Common.Third.Farm.Cuaderno.LookupMeasureEfficiencyFilter)lookupEntities[pos].Filter;
                List<Lanlavik.PV.Common.Third.Farm.Cuaderno.LookupMeasureEfficiency> efficiencies = LoadingListManagerHelper<Lanlavik.PV.Common.Third.Farm.Cuaderno.LookupMeasureEfficiency>.GetEntities(lookupEntities[pos].Entities);
                if (efficiencies != null)
                {
                    // Cache is left unchanged when efficiencies is null.
                    module.InstanceFor<Lanlavik.PV.Core.Third.Farm.Cuaderno.LookupMeasureEfficiencyDataProvider>(Lanlavik.PV.Core.Third.Farm.Cuaderno.LookupMeasureEfficiencyDataProvider.Description).AddToCache(efficiencyFilter, efficiencies);
                }
            }
        }

        /// <summary>
        /// Mise en cache des détails d'activité agricole chargés
        /// </summary>
        private sealed class AgriculturalActivityDetailCacheContext
        {
            /// <summary>
            /// Index of the activity detail entry; unchecked here.
            /// </summary>
            public int pos;

            internal void FillCache(IObjectProvider module, List<LookupLoadingEntity> lookupEntities)
            {
                // Cast of the entry's Filter to the detail filter type; a mismatch throws
                // InvalidCastException.
                Lanlavik.PV.Common.Parcels.Plot.LookupAgriculturalActivityDetailFilter detailFilter = (Lanlavik.PV.Common.Parcels.Plot.LookupAgriculturalActivityDetailFilter)lookupEntities[pos].Filter;
                List<Lanlavik.PV.Common.Parcels.Plot.LookupAgriculturalActivityDetail> details = LoadingListManagerHelper<Lanlavik.PV.Common.Parcels.Plot.LookupAgriculturalActivityDetail>.GetEntities(lookupEntities[pos].Entities);
                if (details != null)
                {
                    // Detail filter and list come from the same entry pos.
                    module.InstanceFor<Lanlavik.PV.Core.Parcels.Plot.LookupAgriculturalActivityDetailDataProvider>(Lanlavik.PV.Core.Parcels.Plot.LookupAgriculturalActivityDetailDataProvider.Description).AddToCache(detailFilter, details);
                }
            }
        }

        private sealed partial class PendingLookupCacheContext
        {
            /// <summary>
            /// As an int field it defaults to 0 until assigned, so an unset context points at the
            /// first entry of any list it is used with.
            /// </summary>
            public int pos;
        }
    }
}
