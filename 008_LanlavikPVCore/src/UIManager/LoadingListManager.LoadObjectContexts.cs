/*
 * A static delegate stored in a field walks a list of lookup loading entries and fills data
 * provider caches from them. For each entry it compares the entry's Type against a fixed set of
 * entity types. On a match it turns the entry's Entities into a typed list through
 * LoadingListManagerHelper<T>.GetEntities. It then hands that list, keyed by the entry's Filter,
 * to the provider that module.InstanceFor returns for that type's Description. Entries are
 * processed one after another in list order, and an entry whose Type matches no branch is passed
 * over without any effect.
 */
using Lanlavik.Collections;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot.Cuaderno;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.PV.Common.Third.Farm.PLVH;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.Cuaderno;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.Cuaderno;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.Cuaderno;
using Lanlavik.PV.Core.Third.Farm.PLVH;
using Lanlavik.PV.Core.List.Operation.Cuaderno;
using Lanlavik.PV.Core.List.Operation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.UIManager
{
    /// <summary>
    /// Loads the lists of references
    /// </summary>
    public partial class LoadingListManager
    {
        #region Attributes

        /// <summary>
        /// Loads object contexs from its types and filters
        /// </summary>
        static Action<IObjectProvider, List<LookupLoadingEntity>> loadObjectContexts = (module, lookupEntities) =>
        {
            // An indexed loop over the caller's list: an empty list caches nothing, and a null
            // list throws on Count before any entry is read.
            for (int pos = 0; pos < lookupEntities.Count; pos++)
            {
                // The filter is read once per entry and kept untyped. Each branch casts it to its
                // own filter type with an explicit cast, so a Filter of another type throws
                // InvalidCastException, and the entries after it in the list are not processed.
                var filter = lookupEntities[pos].Filter;

                // Matching uses exact Type equality, so an entry whose Type is a subclass of a
                // listed type matches none of these branches and is skipped. Because every branch
                // tests a different type, at most one branch runs for an entry, and the order of
                // the tests does not change the result.
                if (lookupEntities[pos].Type == typeof(LookupCoverKind))
                {
                    // GetEntities may give back null, and the check below treats that as nothing
                    // to cache for this entry. A non-null but empty list still goes to AddToCache.
                    List<LookupCoverKind> coverKinds = LoadingListManagerHelper<LookupCoverKind>.GetEntities(lookupEntities[pos].Entities);

                    if (coverKinds != null)
                    {
                        // The provider is looked up through InstanceFor with its Description key
                        // on every matching entry. Two entries of the same type with different
                        // filters therefore each add their own list to the same provider.
                        module.InstanceFor<LookupCoverKindDataProvider>(LookupCoverKindDataProvider.Description).AddToCache((LookupCoverKindFilter)filter, coverKinds);
                    }
                }
                else if (lookupEntities[pos].Type == typeof(LookupWaterOrigin))
                {
                    // Same pattern as the branch above: convert the raw Entities to typed objects,
                    // then cache them only when the conversion yields a list.
                    List<LookupWaterOrigin> waterOrigins = LoadingListManagerHelper<LookupWaterOrigin>.GetEntities(lookupEntities[pos].Entities);

                    if (waterOrigins != null)
                    {
                        // The cached list is stored against the cast filter, so later reads made
                        // with an equal filter can be served from this cache entry.
                        module.InstanceFor<LookupWaterOriginDataProvider>(LookupWaterOriginDataProvider.Description).AddToCache((LookupWaterOriginFilter)filter, waterOrigins);
                    }
                }
                else if (lookupEntities[pos].Type == typeof(LookupRenewableEnergy))
                {
                    List<LookupRenewableEnergy> renewableEnergies = LoadingListManagerHelper<LookupRenewableEnergy>.GetEntities(lookupEntities[pos].Entities);

                    if (renewableEnergies != null)
                    {
                        // Each provider is fetched with its own type as the InstanceFor type
                        // argument, so a list is only cached in the provider that matches the
                        // entry's Type.
                        module.InstanceFor<LookupRenewableEnergyDataProvider>(LookupRenewableEnergyDataProvider.Description).AddToCache((LookupRenewableEnergyFilter)filter, renewableEnergies);
                    }
                }
                else if (lookupEntities[pos].Type == typeof(LookupAutonomousCommunity))
                {
                    List<LookupAutonomousCommunity> autonomousCommunities = LoadingListManagerHelper<LookupAutonomousCommunity>.GetEntities(lookupEntities[pos].Entities);

                    if (autonomousCommunities != null)
                    {
                        // Like every branch here, nothing is cached when GetEntities returns null,
                        // and no exception or log marks the skip.
                        module.InstanceFor<LookupAutonomousCommunityDataProvider>(LookupAutonomousCommunityDataProvider.Description).AddToCache((LookupAutonomousCommunityFilter)filter, autonomousCommunities);
                    }
                }
                else if (lookupEntities[pos].Type == typeof(LookupMileosTechnician))
                {
                    List<LookupMileosTechnician> mileosTechnicians = LoadingListManagerHelper<LookupMileosTechnician>.GetEntities(lookupEntities[pos].Entities);

                    if (mileosTechnicians != null)
                    {
                        // The generic argument of LoadingListManagerHelper must match the list
                        // type declared here. A mismatch would not compile, which keeps each
                        // branch's helper, list and provider types in step.
                        module.InstanceFor<LookupMileosTechnicianDataProvider>(LookupMileosTechnicianDataProvider.Description).AddToCache((LookupMileosTechnicianFilter)filter, mileosTechnicians);
                    }
                }
                else if (lookupEntities[pos].Type == typeof(LookupEquipment))
                {
                    List<LookupEquipment> equipments = LoadingListManagerHelper<LookupEquipment>.GetEntities(lookupEntities[pos].Entities);

                    if (equipments != null)
                    {
                        // The provider instance and its cache come from the module passed in, so
                        // which cache receives the list depends on the caller's module.
                        module.InstanceFor<LookupEquipmentDataProvider>(LookupEquipmentDataProvider.Description).AddToCache((LookupEquipmentFilter)filter, equipments);
                    }
                }
                else if (lookupEntities[pos].Type == typeof(LookupHarvestFinality))
                {
                    List<LookupHarvestFinality> harvestFinalities = LoadingListManagerHelper<LookupHarvestFinality>.GetEntities(lookupEntities[pos].Entities);

                    if (harvestFinalities != null)
                    {
                        // The filter cast comes after GetEntities and the null check, so a filter
                        // of the wrong type only throws when the entity list is non-null.
                        module.InstanceFor<LookupHarvestFinalityDataProvider>(LookupHarvestFinalityDataProvider.Description).AddToCache((LookupHarvestFinalityFilter)filter, harvestFinalities);
                    }
                }
                else if (lookupEntities[pos].Type == typeof(LookupCommunity))
                {
                    List<LookupCommunity> communities = LoadingListManagerHelper<LookupCommunity>.GetEntities(lookupEntities[pos].Entities);

                    if (communities != null)
                    {
                        // Each branch ends after its AddToCache call, and control returns to the
                        // loop for the next entry.
                        module.InstanceFor<LookupCommunityDataProvider>(LookupCommunityDataProvider.Description).AddToCache((LookupCommunityFilter)filter, communities);
                    }
                }
                else if (lookupEntities[pos].Type == typeof(LookupFarmMode))
                {
                    List<LookupFarmMode> farmModes = LoadingListManagerHelper<LookupFarmMode>.GetEntities(lookupEntities[pos].Entities);

                    if (farmModes != null)
                    {
                        // The list is passed straight to AddToCache, and the filter is the same
                        // object read from the entry.
                        module.InstanceFor<LookupFarmModeDataProvider>(LookupFarmModeDataProvider.Description).AddToCache((LookupFarmModeFilter)filter, farmModes);
                    }
                }
                else if (lookupEntities[pos].Type == typeof(LookupRegionKind))
                {
                    List<LookupRegionKind> regionKinds = LoadingListManagerHelper<LookupRegionKind>.GetEntities(lookupEntities[pos].Entities);

                    if (regionKinds != null)
                    {
                        // Same convert, check and cache sequence as the other lookup branches.
                        module.InstanceFor<LookupRegionKindDataProvider>(LookupRegionKindDataProvider.Description).AddToCache((LookupRegionKindFilter)filter, regionKinds);
                    }
                }
                else if (lookupEntities[pos].Type == typeof(CityPV))
                {
                    // CityPV is the only type here that is not cached in a provider taken straight
                    // from the module.
                    List<CityPV> cities = LoadingListManagerHelper<CityPV>.GetEntities(lookupEntities[pos].Entities);

                    if (cities != null)
                    {
                        // The city provider is reached in two steps. First the
                        // LocationDataProvider is taken from the module by its AppDescription key,
                        // then the CityDataProvider is taken from that provider by its Description
                        // key. The cities are cached in that nested provider.
                        module.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).InstanceFor<CityDataProvider>(CityDataProvider.Description).AddToCache((CityFilter)filter, cities);
                    }
                }
                else if (lookupEntities[pos].Type == typeof(LookupCadastralPlot))
                {
                    List<LookupCadastralPlot> cadastralPlots = LoadingListManagerHelper<LookupCadastralPlot>.GetEntities(lookupEntities[pos].Entities);

                    if (cadastralPlots != null)
                    {
                        // Cached in the provider for this type under the entry's filter.
                        module.InstanceFor<LookupCadastralPlotDataProvider>(LookupCadastralPlotDataProvider.Description).AddToCache((LookupCadastralPlotFilter)filter, cadastralPlots);
                    }
                }
                else if (lookupEntities[pos].Type == typeof(LookupThirdUser))
                {
                    List<LookupThirdUser> thirdUsers = LoadingListManagerHelper<LookupThirdUser>.GetEntities(lookupEntities[pos].Entities);

                    if (thirdUsers != null)
                    {
                        // Like LookupThird below, this branch needs an exact type match, so
                        // entries of this type go here and are never cached by the LookupThird
                        // branch.
                        module.InstanceFor<LookupThirdUserDataProvider>(LookupThirdUserDataProvider.Description).AddToCache((LookupThirdUserFilter)filter, thirdUsers);
                    }
                }
                else if (lookupEntities[pos].Type == typeof(Role))
                {
                    List<Role> roles = LoadingListManagerHelper<Role>.GetEntities(lookupEntities[pos].Entities);

                    if (roles != null)
                    {
                        // This AddToCache call passes a third argument, default(AddToCacheMode),
                        // while most branches use the two-argument call.
                        module.InstanceFor<UserRoleDataProvider>(UserRoleDataProvider.Description).AddToCache((UserRoleFilter)filter, roles, default(AddToCacheMode));
                    }
                }
                else if (lookupEntities[pos].Type == typeof(LookupServiceProvider))
                {
                    List<LookupServiceProvider> serviceproviders = LoadingListManagerHelper<LookupServiceProvider>.GetEntities(lookupEntities[pos].Entities);

                    if (serviceproviders != null)
                    {
                        // Same handling as the other lookup branches.
                        module.InstanceFor<LookupServiceProviderDataProvider>(LookupServiceProviderDataProvider.Description).AddToCache((LookupServiceProviderFilter)filter, serviceproviders);
                    }
                }
                else if (lookupEntities[pos].Type == typeof(LookupExternalThird))
                {
                    List<LookupExternalThird> externalthirds = LoadingListManagerHelper<LookupExternalThird>.GetEntities(lookupEntities[pos].Entities);

                    if (externalthirds != null)
                    {
                        // The entry's Entities are converted and cached under the cast filter. A
                        // null conversion result skips the call.
                        module.InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description).AddToCache((LookupExternalThirdFilter)filter, externalthirds);
                    }
                }
                else if (lookupEntities[pos].Type == typeof(LookupFarmGroup))
                {
                    List<LookupFarmGroup> farmgroups = LoadingListManagerHelper<LookupFarmGroup>.GetEntities(lookupEntities[pos].Entities);

                    if (farmgroups != null)
                    {
                        // Like the Role branch, this call passes default(AddToCacheMode) as an
                        // explicit third argument.
                        module.InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).AddToCache((LookupFarmGroupFilter)filter, farmgroups, default(AddToCacheMode));
                    }
                }
                else if (lookupEntities[pos].Type == typeof(LookupThird))
                {
                    // This is the last type tested. An entry that fails this check matches no
                    // branch and leaves every cache unchanged.
                    List<LookupThird> thirds = LoadingListManagerHelper<LookupThird>.GetEntities(lookupEntities[pos].Entities);

                    if (thirds != null)
                    {
                        // After this call the loop moves on to the next entry. The delegate
                        // returns nothing, so callers cannot tell which entries were cached and
                        // which were skipped.
                        module.InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).AddToCache((LookupThirdFilter)filter, thirds);
                    }
                }
            }
        };
        #endregion Attributes
    }
}
