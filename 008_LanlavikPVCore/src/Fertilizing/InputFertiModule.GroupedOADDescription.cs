/*
 * Copies settings into an OADDescription when a plot is grouped under a service, keeps dependent
 * view fields in step when certain fields change, and pushes computed plot content back into the
 * plot views. InitGroupedFarmstarOADDescription sets fixed defaults first. It then walks a chain
 * of lookups: variety, national variety, Farmstar variety, crop, ferti crop, variety outlet. Any
 * failed or empty step returns at once, so fields set earlier are kept and later ones stay as they
 * were. UpdateFertiPlots copies each plot into its view inside a FertiComputeReentrancy scope,
 * then refreshes the map and legend and reports the errors it gathered.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Module Ferti
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        #region Methods

        /// <summary>
        /// Initialization of the fields on the OAD tab if the culture is Farmstar
        /// </summary>
        /// <param name="oadDescription">OAD tab</param>
        /// <param name="cropId">FertiPlot crop id</param>
        /// <param name="varietyId">Variety id</param>
        /// <param name="fertiPlotCropCode">FertiPlot crop code</param>
        private void InitGroupedFarmstarOADDescription(OADDescription oadDescription, Guid? cropId, Guid? varietyId, string fertiPlotCropCode)
        {
            // Crop codes that are null, empty or not in _farmstarCropCodes return before any field
            // is touched, so the description keeps its current values.
            if (fertiPlotCropCode.IsNullOrEmpty() || !_farmstarCropCodes.Contains(fertiPlotCropCode))
            {
                return;
            }

            // These defaults are written before any lookup, so they hold even when a later lookup
            // fails and the method returns early.
            oadDescription.IsFarmstarEco = false;
            oadDescription.OADPlowing = false;
            oadDescription.OADSpaceBetweenRanks = 0;
            oadDescription.OADFertilizingWidth = 24;

            // Only the COLZH code also resets the organic input frequency result to 0.
            if (fertiPlotCropCode == "COLZH")
            {
                oadDescription.OADOrganicInputFrequencyNResult = 0;
            }

            // Without a variety no Farmstar variety can be resolved, so OADFarmstarVariety and
            // OADVarietyOutletId keep their current values.
            if (varietyId == null)
            {
                return;
            }

            // Get LookupVariety
            LookupVarietyFilter varietyFilter = new LookupVarietyFilter
            {
                LoadingLevel = LoadingLevel.Levels_0_1,
                DataKinds = DataKinds.Essential,
                IdsToLoad = new HashSet<Guid>
                {
                    varietyId.Value
                }
            };

            // CheckBusinessResult gates each lookup in this chain; when it reports failure, the
            // method stops there.
            var varietyBusinessResult = LookupVarietyDataProvider.GetEntities(varietyFilter);
            if (!CheckBusinessResult(varietyBusinessResult))
            {
                return;
            }

            // The variety's NationalVarietyId is the key used to match Farmstar varieties, so a
            // variety without one ends the chain.
            LookupVariety? lookupVariety = varietyBusinessResult.Value.Find(item => item.Id == varietyId.Value);
            if (lookupVariety == null || lookupVariety.NationalVarietyId == null)
            {
                return;
            }
            // Search the FarmstarVariety
            var lookupFarmstarVarietyBusinessResult = LookupFarmstarVarietyDataProvider.GetEntities(new LookupFarmstarVarietyFilter
            {
                LoadingLevel = LoadingLevel.All
            });
            // All Farmstar varieties are loaded with no id filter and searched in memory below.
            if (!CheckBusinessResult(lookupFarmstarVarietyBusinessResult) || lookupFarmstarVarietyBusinessResult.Value.IsNullOrEmpty())
            {
                return;
            }

            // Takes the first entry whose VarietyId equals the national variety id and whose Zone
            // is zero or more, so entries with a negative Zone never match; when several qualify,
            // list order decides.
            LookupFarmstarVariety? lookupFarmstarVariety = lookupFarmstarVarietyBusinessResult.Value.FirstOrDefault(item => item.VarietyId.HasValue && item.VarietyId.Value == lookupVariety.NationalVarietyId.Value && item.Zone >= 0);
            if (lookupFarmstarVariety == null)
            {
                return;
            }

            // Written before the crop checks, so this value stays even when the ferti crop turns
            // out not to be BTAH.
            oadDescription.OADFarmstarVariety = lookupFarmstarVariety.Id;

            // If the FertiCrop of the FertiPlot is BTAH
            // Select a Lin oil specific crop option
            if (!cropId.HasValue)
            {
                return;
            }

            // The crop only supplies FertiCropId, whose ferti crop code decides whether the outlet
            // default applies.
            LookupCropFilter cropFilter = new LookupCropFilter
            {
                LoadingLevel = LoadingLevel.Levels_0_1,
                IdsToLoad = new HashSet<Guid>
                {
                    cropId.Value
                },
                DataKinds = DataKinds.Essential,
                CropInfoLevels = LookupCropInfoLevels.Level_0
            };

            var cropBusinessResult = LookupCropDataProvider.GetEntities(cropFilter);
            if (!CheckBusinessResult(cropBusinessResult) || cropBusinessResult.Value.IsNullOrEmpty())
            {
                return;
            }

            LookupCrop? lookupCrop = cropBusinessResult.Value.FirstOrDefault(item => item.Id == cropId.Value);
            if (lookupCrop == null)
            {
                return;
            }

            var lookupFerticropBusinessResult = LookupFertiCropDataProvider.GetEntities(new LookupFertiCropFilter
            {
                LoadingLevel = LoadingLevel.Levels_0_1,
                DataKinds = DataKinds.Culture,
                IdsToLoad = new HashSet<Guid>() { lookupCrop.FertiCropId }
            });

            if (!CheckBusinessResult(lookupFerticropBusinessResult) || lookupFerticropBusinessResult.Value.IsNullOrEmpty())
            {
                return;
            }

            // Only the first returned ferti crop is checked; the filter asks for the single
            // FertiCropId of the crop.
            LookupFertiCrop firstFerticrop = lookupFerticropBusinessResult.Value.First();
            if (firstFerticrop == null || firstFerticrop.Code != "BTAH")
            {
                return;
            }

            var lookupVarietyOutletBusinessResult = LookupVarietyOutletDataProvider.GetEntities(new LookupVarietyOutletFilter
            {
                LoadingLevel = LoadingLevel.All,
                FarmstarVarietyId = lookupFarmstarVariety.Id
            });

            // The outlet id is set to 4 only when the lookup succeeds and returns exactly one
            // outlet whose Id is 4; in every other case OADVarietyOutletId is left untouched.
            if (CheckBusinessResult(lookupVarietyOutletBusinessResult) && lookupVarietyOutletBusinessResult.Value.Count() == 1 && lookupVarietyOutletBusinessResult.Value.First().Id == 4)
            {
                oadDescription.OADVarietyOutletId = 4;
            }
        }

        /// <summary>
        /// Always clears the modulation file and command kind, even without a crop. OADAbelioOption
        /// becomes Abelio only when the crop's BotanicalSpeciesId is in the fixed list below;
        /// otherwise it keeps its value.
        /// </summary>
        private void InitGroupedAbelioOADDescription(OADDescription oadDescription, Guid? cropId)
        {
            oadDescription.OADModulationFile = false;
            oadDescription.OADCommandKindId = null;

            if (!cropId.HasValue)
            {
                return;
            }

            var cropBusinessResult = LookupCropDataProvider.GetEntities(new LookupCropFilter
            {
                LoadingLevel = LoadingLevel.Levels_0_1,
                IdsToLoad = new HashSet<Guid>
                {
                    cropId.Value
                },
                DataKinds = DataKinds.Essential,
                CropInfoLevels = LookupCropInfoLevels.Level_0
            });

            // The result is reported, but the flow does not stop on failure; the
            // IsSuccessAndNotNull test that follows guards the use of Value.
            CheckBusinessResult(cropBusinessResult);

            if (cropBusinessResult.IsSuccessAndNotNull)
            {
                var lookupCrop = cropBusinessResult.Value.FirstOrDefault(item => item.Id == cropId);

                if (lookupCrop != null)
                {
                    List<Int32> abelioValues = new List<Int32>() { 52, 53, 287, 405 };

                    if (abelioValues.Contains(lookupCrop.BotanicalSpeciesId))
                    {
                        oadDescription.OADAbelioOption = AbelioOptions.Abelio;
                    }
                }
            }
        }

        /// <summary>
        /// Static because it writes only the two fields. The command kind is set to 1 here, while
        /// the Abelio path sets it to null.
        /// </summary>
        private static void InitGroupedAirinovOADDescription(OADDescription oadDescription)
        {
            oadDescription.OADModulationFile = false;
            oadDescription.OADCommandKindId = 1;
        }

        /// <summary>
        /// Recomputes the view's OADVarietyOutletId after OADFarmstarVariety changes. One outlet
        /// for the new variety gives that outlet's Id, and zero or several give null. When the
        /// current plot has no CropId, the outlet is left as it is.
        /// </summary>
        private void OADFarmstarVarietyProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<OADDescription, OADDescriptionView, int?> e)
        {
            if (!CurrentItems.CurrentItem.FertiPlotDescription.CropId.IsNullOrEmpty())
            {
                // A crop id that resolves to no crop clears the outlet rather than keeping a value
                // that may no longer fit.
                if (LookupCropDataProvider.GetEntity(CurrentItems.CurrentItem.FertiPlotDescription.CropId.Value) != null)
                {
                    var lookupVarietyOutletBusinessResult = LookupVarietyOutletDataProvider.GetEntities(new LookupVarietyOutletFilter
                    {
                        LoadingLevel = LoadingLevel.All,
                        FarmstarVarietyId = e.CurrentValue
                    });
                    // IsSuccess is read directly instead of going through CheckBusinessResult, so
                    // a failed lookup clears the outlet without being reported.
                    if (lookupVarietyOutletBusinessResult.IsSuccess && lookupVarietyOutletBusinessResult.Value.Count() == 1)
                    {
                        e.EntityView.OADVarietyOutletId = lookupVarietyOutletBusinessResult.Value.First().Id;
                    }
                    else
                    {
                        e.EntityView.OADVarietyOutletId = null;
                    }
                }
                else
                {
                    e.EntityView.OADVarietyOutletId = null;
                }
            }
        }

        private void OADFarmstarCropAssociatedIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<OADDescription, OADDescriptionView, FarmstarCropAssociated> e)
        {
            // Choosing No forces the recovery estimate to NorP; any other choice leaves the
            // estimate unchanged.
            if (e.CurrentValue == FarmstarCropAssociated.No)
            {
                e.EntityView.OADFarmstarRecoveryEstimateId = FarmstarRecoveryEstimate.NorP;
            }
        }

        /// <summary>
        /// Update the fertilization plan plots in the map
        /// </summary>
        /// <param name="fertiPlots">Fertilization plan plots</param>
        /// <param name="serviceLevel">ServiceLevel level</param>
        private void UpdateFertiPlots(FertiPlotCollection fertiPlots, ServiceLevel serviceLevel = ServiceLevel.Normal)
        {
            // A null or empty collection returns before the map and legend refresh, so nothing on
            // screen changes.
            if (fertiPlots.IsNullOrEmpty())
            {
                return;
            }

            // The reentrancy scope spans the whole loop and the refresh calls after it, and is
            // disposed only when they finish.
            using (new FertiComputeReentrancy())
            {
                // One result is shared by every reload of the current ferti list and checked once
                // at the end, so errors from several plots are reported together.
                BusinessResult listBusinessResult = new BusinessResult();
                FertiPlotView? fertiPlotView;

                foreach (var fertiPlot in fertiPlots)
                {
                    // Look for View associated to the plot
                    fertiPlotView = CurrentItems.FirstOrDefault(item => item.Id == fertiPlot.Id);
                    // Plots with no matching view in CurrentItems are skipped.
                    if (fertiPlotView == null)
                    {
                        continue;
                    }

                    // Start edition if necessary to keep or create the original values for the objects contained in the service     
                    fertiPlotView.BeginEdit();
                    fertiPlotView.FertiPlotDescription.BeginEdit();
                    fertiPlotView.OADDescription.BeginEdit();

                    // --- UPDATES THE FERTI PLOT VIEWS FROM FERTI PLOT CONTENT ---    

                    UpdateFertiPlotResultViews(fertiPlot, fertiPlotView);

                    // If it is the current plot on which the rules triggers the computation
                    if (fertiPlotView.Id == CurrentItems.CurrentItem.Id)
                    {
                        // Reload the fertilization plan content list
                        Initialize_CurrentFertiList(FertiListKinds.All, null, true, listBusinessResult);
                    }

                    // The stored previous-input values are copied into the view, silently, only at
                    // the Recommendation and Order levels. At Normal level only the view update
                    // below runs.
                    if (serviceLevel == ServiceLevel.Recommendation || serviceLevel == ServiceLevel.Order)
                    {
                        // --- SETS THE FERTI PLOT VIEWS FROM FERTI PLOT CONTENT (part 1) ---

                        // Set the PreviousInputDescription object
                        fertiPlotView.PreviousInputDescription.SetValues(fertiPlot.PreviousInputDescription, silent: true);
                    }
                    // Runs at every service level, after the optional silent copy, so it works on
                    // whichever values the view now holds.
                    UpdatePreviousInputDescriptionView(fertiPlot.PreviousInputDescription, fertiPlotView.PreviousInputDescription);

                    // Set the MeadowFarmingModes object
                    UpdateMeadowFarmingModeViews(fertiPlot.FertiPlotDescription.MeadowFarmingModes, fertiPlotView.FertiPlotDescription, serviceLevel);

                    // --- SETS THE FERTI PLOT VIEWS FROM FERTI PLOT CONTENT (part 2) ---

                    // Set the FertiPlotDescription object (must be after the setting of MeadowFarmingModes)
                    UpdateFertiPlotDescriptionView(fertiPlot.FertiPlotDescription, fertiPlotView.FertiPlotDescription, serviceLevel);

                    // Set the FertiPlotPluvio object
                    UpdateFertiPlotPluvioView(fertiPlot.FertiPlotDescription.FertiPlotPluvio, fertiPlotView.FertiPlotDescription.FertiPlotPluvio);

                    // Set the OADDescription object
                    UpdateOADDescriptionView(fertiPlot.OADDescription, fertiPlotView.OADDescription);
                }

                // Update the map to RefreshMapAfterSave
                RefreshMapAfterSave();

                // Update current legend in case it depends on some ferti rules computation
                RefreshLegend();

                // Errors gathered from the list reloads are reported only after the map and legend
                // have been refreshed.
                CheckBusinessResult(listBusinessResult);
            }
        }
        #endregion Methods
    }
}
