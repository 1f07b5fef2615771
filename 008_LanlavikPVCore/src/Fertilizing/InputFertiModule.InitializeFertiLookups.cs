/*
 * Loads the reference data (lookups) that the fertilization records of this module need before
 * they are displayed or edited. InitializeFertiLookups collects the distinct ids referenced by the
 * records, hands one filter per reference kind to a single LoadingListManager, and calls
 * LoadEntities once at the end, whose business result it returns. InitializeLookupUnitDataprovider
 * does the same for units alone. Initialize_CurrentFertiList picks nested list and group kinds
 * from flags, has them loaded either on a caller's manager or on its own, and records them in
 * _loadedFertiListDataKinds and _loadedFertiGroupKinds. GetFertiListDataKinds derives the list
 * kinds from the current item's N and CaO method codes and, on request, drops kinds already
 * recorded.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Farm;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Location;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Module de saisie de l'implantation des fertilisants
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        /// <summary>
        /// Charge les lookups liés aux enregistrements de fertilisation 
        /// </summary>
        /// <param name="fertiPlots">Collection de fertilisation</param>
        /// <returns>Résultat métier</returns>
        private BusinessResult InitializeFertiLookups(FertiPlotCollection fertiPlots)
        {
            // Every lookup of this method is handed to this one manager through GetEntities; the
            // LoadEntities call at the end fills the business result that the method returns.
            LoadingListManager loadingListManager = new LoadingListManager(this);

            //Chargement des unités:
            loadingListManager.GetEntities(new LookupUnitFilter { UnitUsageKinds = UnitUsageKinds.All, UnitVisibility = UnitVisibilityKind.Default, UnitKinds = UnitKinds.All, LoadingLevel = PV.Common.LoadingLevel.NationalLevel }); 
            //Chargement des residus
            loadingListManager.GetEntities(new LookupResiduesFilter() { LoadingLevel = PV.Common.LoadingLevel.NationalLevel });
            //Chargement des residus OAD
            loadingListManager.GetEntities(new LookupOADFertilizingFilter() { LoadingLevel = PV.Common.LoadingLevel.NationalLevel });
            //Chargement des cultures
            HashSet<Guid> cropsIds = new HashSet<Guid>(fertiPlots.SelectMany(item => FertilizingHelper.GetCropsIds(item.FertiPlotDescription, PlotCropInfoLevels.All)));
            // Crop ids come from every record through FertilizingHelper.GetCropsIds at all crop
            // info levels, and the HashSet keeps one id when several plots share a crop; the
            // filter is built only when at least one id exists, as for the other id-based lookups
            // below.
            if (cropsIds.Any())
            {
                LookupCropFilter lookupCropFilter = new LookupCropFilter();
                lookupCropFilter.IdsToLoad = cropsIds;
                lookupCropFilter.DataKinds = DataKinds.Simplified;
                lookupCropFilter.LoadingLevel = PV.Common.LoadingLevel.OneLevel;
                // Crops are loaded in simplified form, one level deep, with only their legal
                // reference info.
                lookupCropFilter.CropInfoLevels = LookupCropInfoLevels.LegalReference;
                loadingListManager.GetEntities(lookupCropFilter);
            }

            //Chargement des types de sol
            HashSet<Guid> soilKindIds = new HashSet<Guid>(fertiPlots.Where(item => !GuidHelper.IsNullOrEmpty(item.FertiPlotDescription.SoilKindId)).Select(fertiPlot => fertiPlot.FertiPlotDescription.SoilKindId.Value));
            // Records whose SoilKindId is null or empty are filtered out first, so reading .Value
            // on the nullable id cannot fail here.
            if (soilKindIds.Any())
            {
                LookupSoilKindFilter lookupSoilKindFilter = new LookupSoilKindFilter();
                lookupSoilKindFilter.IdsToLoad = soilKindIds;
                lookupSoilKindFilter.LoadingLevel = PV.Common.LoadingLevel.OneLevel;
                // DataKinds is a flag set: soil kinds come back with their name and branded state
                // only.
                lookupSoilKindFilter.DataKinds = DataKinds.Name | DataKinds.IsBranded;
                loadingListManager.GetEntities(lookupSoilKindFilter);
            }

            //Chargement du soil analysis
            HashSet<Guid> soilAnalysisIds = new HashSet<Guid>(fertiPlots.Where(item => !GuidHelper.IsNullOrEmpty(item.FertiPlotDescription.SoilAnalysisId)).Select(fP => fP.FertiPlotDescription.SoilAnalysisId.Value));
            // Same pattern as soil kinds: only non-empty soil analysis ids, deduplicated, loaded
            // one level deep.
            if (soilAnalysisIds.Any())
            {
                LookupSoilAnalysisFilter lookupSoilAnalysisFilter = new LookupSoilAnalysisFilter();
                lookupSoilAnalysisFilter.IdsToLoad = soilAnalysisIds;
                lookupSoilAnalysisFilter.LoadingLevel = PV.Common.LoadingLevel.OneLevel;
                loadingListManager.GetEntities(lookupSoilAnalysisFilter);
            }

            //Chargement des îlots
            HashSet<Guid> isletIds = new HashSet<Guid>(fertiPlots.Where(item => !GuidHelper.IsNullOrEmpty(item.FertiPlotDescription.IsletId)).Select(fP => fP.FertiPlotDescription.IsletId.Value));
            // Islets are restricted to the harvest year of the default filter settings and to a
            // set of farms.
            if (isletIds.Any())
            {
                LookupIsletFilter lookupIsletFilter = new LookupIsletFilter();
                lookupIsletFilter.IdsToLoad = isletIds;
                lookupIsletFilter.LoadingLevel = PV.Common.LoadingLevel.OneLevel;
                lookupIsletFilter.HarvestYearId = this.FertiPlotFilter.DefaultFilterSettings.HarvestYearId;
                // The farm ids of the default settings win when present; otherwise the FarmId of
                // each record is used, taken from all records (not only those with an islet) and
                // kept in a list, so repeated farms are not merged.
                lookupIsletFilter.FarmIds = !this.FertiPlotFilter.DefaultFilterSettings.FarmIds.IsNullOrEmpty() ? this.FertiPlotFilter.DefaultFilterSettings.FarmIds : fertiPlots.Select(item => item.FertiPlotDescription.FarmId).ToList();
                loadingListManager.GetEntities(lookupIsletFilter);
            }

            //Chargement des villes
            HashSet<Guid> cityIds = new HashSet<Guid>(fertiPlots.Where(item => !StringHelper.IsNullOrEmpty(item.FertiPlotDescription.CityId)).Select(fP => new Guid(fP.FertiPlotDescription.CityId)));
            // City ids are held as strings and turned into Guids with new Guid, which throws a
            // FormatException for a non-empty string not in Guid format.
            if (cityIds.Any())
            {
                CityFilter cityFilter = new CityFilter();
                cityFilter.IdsToLoad = cityIds;
                cityFilter.DataKinds = DataKinds.Simplified;
                cityFilter.LoadingLevel = PV.Common.LoadingLevel.OneLevel;
                loadingListManager.GetEntities(cityFilter);
            }

            //Chargement des variétés
            HashSet<Guid> varietyIds = new HashSet<Guid>(fertiPlots.Where(item => !GuidHelper.IsNullOrEmpty(item.FertiPlotDescription.VarietyId)).Select(fP => fP.FertiPlotDescription.VarietyId.Value));
            // Both the description VarietyId and the PlotVarietyId go into the same set, so one
            // filter loads both and an id used in both places is requested once.
            varietyIds.UnionWith(fertiPlots.Where(item => !GuidHelper.IsNullOrEmpty(item.FertiPlotDescription.PlotVarietyId)).Select(fP => fP.FertiPlotDescription.PlotVarietyId.Value));
            if (varietyIds.Any())
            {
                LookupVarietyFilter lookupVarietyFilter = new LookupVarietyFilter();
                lookupVarietyFilter.IdsToLoad = varietyIds;
                lookupVarietyFilter.LoadingLevel = PV.Common.LoadingLevel.OneLevel;
                lookupVarietyFilter.DataKinds = DataKinds.Simplified;
                loadingListManager.GetEntities(lookupVarietyFilter);
            }

            //Chargement des engrais associés aux précédents
            HashSet<Guid> fertilizerIds = new HashSet<Guid>(fertiPlots.Where(item => item.PreviousInputDescription != null && item.PreviousInputDescription.PreviousInputFertilizers != null).SelectMany(fP => fP.PreviousInputDescription.PreviousInputFertilizers).Select(pIF => pIF.FertilizerId));
            // Records without a previous input description or without its fertilizer list are
            // skipped; the fertilizer ids are read from every previous input fertilizer of the
            // others.
            if (fertilizerIds.Any())
            {
                LookupSupplyFilter lookupSupplyFilter = new LookupSupplyFilter();
                lookupSupplyFilter.IdsToLoad = fertilizerIds;
                lookupSupplyFilter.LoadingLevel = PV.Common.LoadingLevel.OneLevel;
                lookupSupplyFilter.DataKinds = DataKinds.Name;
                // Only the three fertilizer supply kinds are searched, loaded with their name
                // only.
                lookupSupplyFilter.SupplyKinds = SupplyKinds.Fertilizer | SupplyKinds.FertilizerOAD | SupplyKinds.FertilizerOADAuto;
                loadingListManager.GetEntities(lookupSupplyFilter);
            }

            //Chargement des Spécifications
            HashSet<Guid> specificationsIds = new HashSet<Guid>(fertiPlots.Where(i => i.PlotSpecifications != null && i.PlotSpecifications.Count > 0).SelectMany(item => item.PlotSpecifications.Select(itemSpecification => itemSpecification.SpecificationId)));
            // Unlike the other id-based lookups here, the specification filter is registered
            // without checking whether the set is empty.
            loadingListManager.GetEntities(new LookupSpecificationFilter() { IdsToLoad = specificationsIds });

            //Chargement des variété D2E
            HashSet<int> farmStarVarietyIds = new HashSet<int>(fertiPlots.Where(item => item.OADDescription != null && item.OADDescription.OADFarmstarVariety != null).Select(fP => fP.OADDescription.OADFarmstarVariety.Value));
            // Farmstar variety ids are nullable ints; only records with an OAD description and a
            // set value contribute.
            if (farmStarVarietyIds.Any())
            {
                LookupFarmstarVarietyFilter lookupFarmstarVarietyFilter = new LookupFarmstarVarietyFilter();
                lookupFarmstarVarietyFilter.IdsToLoad = farmStarVarietyIds;
                lookupFarmstarVarietyFilter.LoadingLevel = PV.Common.LoadingLevel.OneLevel;
                loadingListManager.GetEntities(lookupFarmstarVarietyFilter);
            }

            //Chargement des LookupOADCommandKindFilter
            loadingListManager.GetEntities(new LookupOADCommandKindFilter() { LoadingLevel = PV.Common.LoadingLevel.NationalLevel });

            //Chargement des variété débouché
            HashSet<int> varietyOutletIds = new HashSet<int>(fertiPlots.Where(item => item.OADDescription != null && item.OADDescription.OADVarietyOutletId != null).Select(fP => fP.OADDescription.OADVarietyOutletId.Value));
            // Variety outlet ids follow the same rule as Farmstar varieties: int ids from OAD
            // descriptions where the value is set.
            if (varietyOutletIds.Any())
            {
                LookupVarietyOutletFilter lookupVarietyOutletFilter = new LookupVarietyOutletFilter();
                lookupVarietyOutletFilter.IdsToLoad = varietyOutletIds;
                lookupVarietyOutletFilter.LoadingLevel = PV.Common.LoadingLevel.OneLevel;
                loadingListManager.GetEntities(lookupVarietyOutletFilter);
            }

            // Analysis data methods are loaded at national level for the country code returned by
            // FunctionManagerClientHelper.GetSolutionCountryCode.
            loadingListManager.GetEntities(new LookupAnalysisDataMethodFilter() { LoadingLevel = PV.Common.LoadingLevel.NationalLevel, CountryCode = FunctionManagerClientHelper.GetSolutionCountryCode() });

            loadingListManager.GetEntities(new LookupThemeFilter { LoadingLevel = PV.Common.LoadingLevel.NationalLevel });

            BusinessResult currentBusinessResult;

            // All lookups registered above are loaded in this single call; any violations arrive
            // in currentBusinessResult.
            loadingListManager.LoadEntities(this, out currentBusinessResult);

            return currentBusinessResult;
        }

        /// <summary>
        /// Charge les unités pour le dataprovider
        /// </summary>
        /// <returns>Résultat du traitement</returns>
        private BusinessResult InitializeLookupUnitDataprovider()
        {
            // Loads only units, with the same unit filter as InitializeFertiLookups, on a manager
            // of its own.
            LoadingListManager loadingListManager = new LoadingListManager(this);
            //Chargement des unités:
            loadingListManager.GetEntities(new LookupUnitFilter { UnitUsageKinds = UnitUsageKinds.All, UnitVisibility = UnitVisibilityKind.Default, UnitKinds = UnitKinds.All, LoadingLevel = PV.Common.LoadingLevel.NationalLevel });
            BusinessResult result;
            loadingListManager.LoadEntities(this, out result);
            return result;
        }

        /// <summary>
        /// Initialise la/les listes(s) emboitée(s) spécifiée(s)
        /// </summary>
        /// <param name="fertiListKinds">Flag des listes emboitées à initialiser</param>
        /// <param name="loadingManager">Manager de chargement</param>
        /// <param name="onlyUnloadKinds">Indique si l'on ne doit charger que les listes emboitées mais non encore chargéess</param>
        /// <param name="businessResult">Résultat métier, dans le cas d'un chargement de lookups effectué par la méthode</param>
        private void Initialize_CurrentFertiList(FertiListKinds fertiListKinds, LoadingListManager<FertiPlot> loadingManager, bool onlyUnloadKinds, BusinessResult businessResult)
        {
            LookupFertiListDataFilter lookupFertiListDataFilter;
            LookupFertiGroupFilter lookupFertiGroupFilter;
            List<FertiListDataKind> fertiListDataKinds = null;
            List<FertiGroupKind> fertiGroupKinds = null;
            bool loadingLookups = false;

            // FertiListKinds is tested bit by bit, so one call can ask for list data, groups, or
            // both.
            if ((fertiListKinds & FertiListKinds.ListData) == FertiListKinds.ListData)
            {
                fertiListDataKinds = GetFertiListDataKinds(onlyUnloadKinds);
            }

            if ((fertiListKinds & FertiListKinds.Group) == FertiListKinds.Group)
            {
                fertiGroupKinds = GetFertiGroupKinds(onlyUnloadKinds);
            }

            // When neither list holds a kind, the method does nothing: no manager is created and
            // the loaded-kind lists stay as they are.
            if ((fertiListDataKinds != null && fertiListDataKinds.Any()) || (fertiGroupKinds != null && fertiGroupKinds.Any()))
            {
                // Only a manager created here is loaded here; filters added to a caller's manager
                // wait for that caller to load them.
                if (loadingManager == null)
                {
                    loadingManager = new LoadingListManager<FertiPlot>();
                    loadingLookups = true;
                }

                if (fertiListDataKinds != null && fertiListDataKinds.Any())
                {
                    lookupFertiListDataFilter = new LookupFertiListDataFilter();
                    lookupFertiListDataFilter.LoadingLevel = PV.Common.LoadingLevel.NationalLevel;
                    lookupFertiListDataFilter.FertiListDataKinds = fertiListDataKinds;
                    loadingManager.GetEntities(lookupFertiListDataFilter);
                }

                if (fertiGroupKinds != null && fertiGroupKinds.Any())
                {
                    lookupFertiGroupFilter = new LookupFertiGroupFilter(){LoadingLevel = PV.Common.LoadingLevel.NationalLevel, FertiGroupKinds = fertiGroupKinds };
                    loadingManager.GetEntities(lookupFertiGroupFilter);
                }


                if (loadingLookups)
                {
                    BusinessResult loadBusinessResult;
                    loadingManager.LoadEntities(this, out loadBusinessResult);
                    // The load result is merged into the caller's businessResult, which must
                    // therefore be non-null whenever there is something to load, as it is also
                    // read below.
                    businessResult.Merge(loadBusinessResult);
                }

                // Kinds are recorded as loaded only when businessResult has no violations; with a
                // caller's manager they are recorded here even though LoadEntities has not yet run
                // for them.
                if (!businessResult.HasViolations())
                {
                    if (fertiListDataKinds != null)
                    {
                        // Appending relies on the tracking list existing; GetFertiListDataKinds
                        // creates it when called with onlyUnloadKinds set to true.
                        this._loadedFertiListDataKinds.AddRange(fertiListDataKinds);
                    }
                    if (fertiGroupKinds != null)
                    {
                        this._loadedFertiGroupKinds.AddRange(fertiGroupKinds);
                    }
                }
            }
        }

        /// <summary>
        /// Retourne la liste des kinds de listemboitées data à charger pour la vue
        /// </summary>
        /// <param name="onlyUnloadKinds">Indique si l'on ne doit charger que les listes emboitées mais non encore chargées</param>
        /// <returns>Liste de kind</returns>
        private List<FertiListDataKind> GetFertiListDataKinds(bool onlyUnloadKinds)
        {
            List<FertiListDataKind> fertiListDataKinds = null;

            // Without a current item there is no method code to read, so null is returned and the
            // caller loads no list data.
            if (CurrentItems.CurrentItem == null)
            {
                return fertiListDataKinds;
            }

            //Détermination des kind de coefficients en fonction de la méthode N sélectionnée
            fertiListDataKinds = FertilizingHelper.GetFertiListDataKindsForNMethod(CurrentItems.CurrentItem.FertiPlotDescription?.FertiPlotNResult?.MethodCode);

            // For an Arvalis CaO method the efficiency inhibitor list is added, plus one grazing
            // intake frequency list if none of the three is already present.
            if (FertiMethodRule.IsArvalisCaOMethod(CurrentItems.CurrentItem?.FertiPlotDescription?.FertiPlotCaOResult?.MethodCode))
            {
                // Capacity is set on the list returned by GetFertiListDataKindsForNMethod, so that
                // list must not be null; the two extra slots cover the at most two additions
                // below.
                fertiListDataKinds.Capacity += 2;
                fertiListDataKinds.Add(FertiListDataKind.EfficiencyInhibitor);
                List<FertiListDataKind> organicIntakeFreqs = new List<FertiListDataKind>(3) { FertiListDataKind.LimeOrganicIntakeFreqGrazingPigs, FertiListDataKind.LimeOrganicIntakeFreqGrazingOvines, FertiListDataKind.LimeOrganicIntakeFreqGrazingBovines };
                // Example: if the N method already asked for LimeOrganicIntakeFreqGrazingOvines,
                // only EfficiencyInhibitor is added; if it asked for none of the three, the pig
                // frequency is added as well.
                if (!fertiListDataKinds.Exists(item => organicIntakeFreqs.Contains(item)))
                {
                    fertiListDataKinds.Add(FertiListDataKind.LimeOrganicIntakeFreqGrazingPigs);
                }
            }

            // An empty list becomes null so that callers can treat null as nothing to load.
            if (fertiListDataKinds.Count == 0)
            {
                fertiListDataKinds = null;
            }

            // With onlyUnloadKinds, the first call only creates the empty tracking list and
            // returns every kind; later calls drop kinds already recorded, e.g. needed A and B
            // with A recorded returns only B.
            if (onlyUnloadKinds)
            {
                if (this._loadedFertiListDataKinds == null)
                {
                    this._loadedFertiListDataKinds = new List<FertiListDataKind>();
                }
                else if (fertiListDataKinds != null)
                {
                    // RemoveAll can leave an empty list rather than null;
                    // Initialize_CurrentFertiList still skips it through its Any checks.
                    fertiListDataKinds.RemoveAll(item => this._loadedFertiListDataKinds.Contains(item));
                }
            }
            return fertiListDataKinds;
        }

    }
}
