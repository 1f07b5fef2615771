/*
 * Handles property-change events for the fertilizing plot editor: soil and residue analysis source
 * kinds, meadow farming mode rows, residue NO3/NH4 horizons, the canola N balance start
 * development and the OAD fertilizing data choice. Several handlers make dependent writes inside a
 * FertiComputeReentrancy scope, then, outside it, apply default values or request a computation,
 * and finally forward to FertiPlotProperty_Changed or ResiduAnalysisDataProperty_Changed. When
 * CommonStates.GroupedInputState is active, defaults and computation requests are skipped. In that
 * state, OAD data is built locally from the current item instead of by IFertiService. The lookup
 * and location providers exposed here are the sources these handlers query.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Model;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Engine.Economic.Price;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Input Fertilizing module
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        #region properties D2 belles-plantes

        /// <summary>
        /// List of N balance start developments
        /// </summary>
        [Output]
        public NBalanceStartDevelopmentCollection NBalanceStartDevelopments { get; }

        /// <summary>
        /// Selected N balance start development
        /// </summary>
        [Input(Nullable = true)]
        [Output(Nullable = true)]
        public NBalanceStartDevelopment NBalanceStartDevelopment { get; set; }

        /// <summary>
        /// A new list is built on every read. MeadowFarmingModeAppCoeffUseIdProperty_Changed checks
        /// a mode's lookup code against it: only PASTURE or PACAGE rows keep their days and
        /// livestock unit values.
        /// </summary>
        [Output]
        public List<string> PasturedMeadowFarmingModeCodes => new List<string>
        {
            FertilizingConstants.PASTURE,
            FertilizingConstants.PACAGE
        };

        /// <summary>
        /// List of grouped ferti plots
        /// </summary>
        [Output(Nullable = true)]
        public FertiPlotCollection GroupedFertiPlots { get; set; }

        /// <summary>
        /// Lookup list of Crops (for OAD Fertilizing Data search)
        /// </summary>
        [Output]
        public LookupCropDataProvider LookupCropDataProvider
        {
            // Resolves the plot's CropId in OADFertilizingIdProperty_Changed, giving the botanical
            // species and the FertiCropId used for the grouped OAD description.
            get;
        }


        /// <summary>
        /// Lookup list of FertiCrops
        /// </summary>
        [Output]
        public LookupFertiCropDataProvider LookupFertiCropDataProvider
        {
            // Used only in grouped input to turn the crop's FertiCropId into a ferti crop code,
            // loaded with theoretical data at small loading level.
            get;
        }

        /// <summary>
        /// Lookup list of ferti list data
        /// </summary>
        [Output]
        public LookupFertiListDataDataProvider LookupFertiListDataDataProvider
        {
            // Maps a meadow farming mode's AppCoeffUseId to its lookup entity so the entity's Code
            // can be compared with the pastured codes.
            get;
        }

        /// <summary>
        /// Lookup list of Farmstar varieties
        /// </summary>
        [Output]
        public LookupFarmstarVarietyDataProvider LookupFarmstarVarietyDataProvider
        {
            // Loaded with the crop's botanical species at large loading level when the OAD
            // fertilizing id changes.
            get;
        }

        [Output]
        public LocationDataProvider LocationDataProvider
        {
            // In grouped input, each grouped plot's city is fetched here to get the region level 2
            // code for the calculated-remains check.
            get;
        }

        #endregion properties D2 belles-plantes

        #region Soil/File Analysis events management

        /// <summary>
        /// Handle changes (or value retrieval) of the source kind for remaining soil nitrogen
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The property changed event arguments</param>
        private void SoilAnalysisDataSourceKindProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, FertiDataSourceKind> e)
        {
            // Clearing SoilAnalysisId happens inside a FertiComputeReentrancy scope, the same type
            // whose static CanCompute flag gates the warning in
            // RemainsDataSourceKindProperty_Changed.
            using (new FertiComputeReentrancy())
            {
                // in Measurement kind, set SoilAnalysisId to null
                if (e.CurrentValue == FertiDataSourceKind.Measurement)
                {
                    // The view is put in edit mode before the assignment, so the cleared id is
                    // recorded as an edit of the view.
                    e.EntityView.BeginEdit();
                    e.EntityView.SoilAnalysisId = null;
                }
            }

            // In grouped input only the id reset above applies; no default values are set on the
            // shared description.
            if (States.IsActive(CommonStates.GroupedInputState))
            {
                return;
            }

            // set default values except if object is coming from database or has already Soil Analysis defined
            if (e.CurrentValue == FertiDataSourceKind.Analysis
                && e.EntityView.SoilAnalysisId.IsNullOrEmpty())
            {
                e.EntityView.BeginEdit();
                // set business rules and default values
                SetDependencyVariableDefaultValues("SoilAnalysisDataSourceKind");
            }
            else if (e.CurrentValue == FertiDataSourceKind.Measurement)
            {
                SetDependencyVariableDefaultValues("SoilAnalysisDataSourceKind");
            }
        }

        /// <summary>
        /// Handle changes (or value retrieval) of the source kind for residual Nitrogen
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The property changed event arguments</param>
        private void RemainsDataSourceKindProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, FertiDataSourceKind> e)
        {
            // Any change of the remains source kind clears NO3 and NH4 on every residue analysis
            // row of the current item, inside the reentrancy scope.
            using (new FertiComputeReentrancy())
            {
                // reset residue analysis values
                if (CurrentItems?.CurrentItem?.FertiPlotDescription?.ResiduAnalysisDatas != null)
                    foreach (var residuAnalysis in CurrentItems.CurrentItem.FertiPlotDescription.ResiduAnalysisDatas)
                    {
                        residuAnalysis.BeginEdit();
                        residuAnalysis.NO3 = null;
                        residuAnalysis.NH4 = null;
                    }
            }

            // Default values and compute requests apply only outside grouped input.
            if (!States.IsActive(CommonStates.GroupedInputState))
            {
                // set business rules and default values
                SetDependencyVariableDefaultValues("RemainsDataSourceKind");

                // A computation is requested only when neither the old nor the new kind is
                // Default, and the change is not Measurement to Calculated or Calculated to
                // Measurement. Example: Default to Measurement, or Measurement to Calculated, sets
                // defaults but does not compute.
                if (e.OldValue != FertiDataSourceKind.Default &&
                    e.CurrentValue != FertiDataSourceKind.Default &&
                    (e.OldValue != FertiDataSourceKind.Measurement ||
                     e.CurrentValue != FertiDataSourceKind.Calculated) &&
                    (e.OldValue != FertiDataSourceKind.Calculated ||
                     e.CurrentValue != FertiDataSourceKind.Measurement))
                {
                    ActionComputeRequest();
                }
            }

            // For Calculated, each (method code, region level 2 code) pair is collected. In
            // grouped input there is one pair per grouped plot, with the region read from its
            // city. Otherwise the single pair comes from the edited view.
            if (e.CurrentValue == FertiDataSourceKind.Calculated)
            {
                List<Tuple<string, string>> tuples = new List<Tuple<string, string>>();
                if (States.IsActive(CommonStates.GroupedInputState))
                {
                    foreach (FertiPlot groupedFertiPlot in GroupedFertiPlots)
                    {
                        var cityFilter = new LocationFilter { CityId = groupedFertiPlot.FertiPlotDescription.CityId };

                        var cityResult = LocationDataProvider.GetCity(cityFilter);
                        // The city result is checked before its Value is read for the region code.
                        CheckBusinessResult(cityResult);

                        tuples.Add(new Tuple<string, string>(groupedFertiPlot.FertiPlotDescription.FertiPlotNResult.MethodCode,
                            cityResult.Value.RegionLevel2Code));
                    }
                }
                else
                {
                    tuples.Add(new Tuple<string, string>(e.EntityView.FertiPlotNResult.MethodCode, e.EntityView.RegionLevel2Code));
                }

                // The warning shows only when computation is allowed and FertiMethodRule flags the
                // collected pairs. In grouped input, one dialog covers all plots.
                if (FertiComputeReentrancy.CanCompute && FertiMethodRule.NeedsShowUnrecognizedMessage(tuples))
                {
                    DialogBox.Warning("Core.Fertilizing.Message.CalculatedRemainsError", MessageBoxButton.OK);
                }
            }

            // Forwarding happens in every case, including grouped input, so the general plot
            // handler always sees the change.
            FertiPlotProperty_Changed(sender, e);
        }

        /// <summary>
        /// Prevent adding more than three meadow farming modes
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The preview add item event arguments</param>
        private void MeadowFarmingModesProperty_PreviewAddItem(object sender, PreviewAddItemEventArgs<MeadowFarmingModeView> e)
        {
            // Setting Handled cancels the add. With three rows present a fourth is rejected, so
            // the list holds at most three modes.
            if (e.ListView.Count == 3)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Update values when a meadow farming mode is deleted
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MeadowFarmingModesProperty_DeleteItems(object sender, DeleteItemsEventArgs<MeadowFarmingModeView> e)
        {
            UpdateMeadowFarmingModes();
        }

        /// <summary>
        /// Update values when a meadow farming mode yield is modified
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MeadowFarmingModeYieldProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MeadowFarmingMode, MeadowFarmingModeView, decimal?> e)
        {
            // Missing current item, description or list ends the handler without changes.
            var meadowFarmingModes = CurrentItems?.CurrentItem?.FertiPlotDescription?.MeadowFarmingModes;

            if (meadowFarmingModes == null)
            {
                return;
            }

            // Yield redistribution needs at least two modes; with zero or one row nothing is
            // updated.
            if (meadowFarmingModes.Count <= 1)
            {
                return;
            }

            // If either of the first two rows is flagged DoNotCheckValue, the update is skipped,
            // so values being set programmatically are not recomputed.
            if (meadowFarmingModes[0].DoNotCheckValue || meadowFarmingModes[1].DoNotCheckValue)
            {
                return;
            }

            // update each grazing mode
            foreach (var meadowFarmingModeView in meadowFarmingModes)
            {
                // Rows without an AppCoeffUseId are skipped; only pastured rows get their yield
                // recalculated.
                if (meadowFarmingModeView.MeadowFarmingModeAppCoeffUseId != null)
                {
                    if (IsPasturedMeadowFarmingMode(meadowFarmingModeView.MeadowFarmingModeAppCoeffUseId.Value))
                    {
                        UpdatePasturedMeadowFarmingModeYield(meadowFarmingModeView);
                    }
                }
            }
        }

        /// <summary>
        /// Update values when farming modes id is modified
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MeadowFarmingModeAppCoeffUseIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MeadowFarmingMode, MeadowFarmingModeView, Guid?> e)
        {
            // A cleared id, or an id whose lookup code is neither PASTURE nor PACAGE, removes the
            // meadow days and livestock unit, which apply only to grazed modes. All modes are then
            // recomputed.
            if (e.CurrentValue == null || !PasturedMeadowFarmingModeCodes.Contains(
                    LookupFertiListDataDataProvider.GetEntity(e.CurrentValue.Value).Code))
            {
                e.EntityView.MeadowDaysFarmingMode = null;
                e.EntityView.LivestockUnit = null;
            }

            UpdateMeadowFarmingModes();
        }

        /// <summary>
        /// Update values when farming selected modes is modified
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MeadowFarmingModeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MeadowFarmingMode, MeadowFarmingModeView, decimal?> e)
        {
            // Rows flagged DoNotCheckValue do not trigger a recompute, which keeps programmatic
            // writes from cascading.
            if (!e.EntityView.DoNotCheckValue)
            {
                UpdateMeadowFarmingModes();
            }
        }

        /// <summary>
        /// Update residue NO3 values when the values are modified
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NO3Property_Changed(object sender, UpdatablePropertyChangedEventArgs<ResiduAnalysisData, ResiduAnalysisDataView, decimal?> e)
        {
            using (new FertiComputeReentrancy())
            {
                // The first four residue rows are copied, in order, to NO3 horizons 1 to 4, so the
                // list must hold at least four rows. Both the item and its description enter edit
                // mode before the writes.
                if (CurrentItems.CurrentItem != null &&
                    CurrentItems.CurrentItem.FertiPlotDescription.ResiduAnalysisDatas != null)
                {
                    CurrentItems.CurrentItem.BeginEdit();
                    CurrentItems.CurrentItem.FertiPlotDescription.BeginEdit();

                    CurrentItems.CurrentItem.FertiPlotDescription.InputRemainsNO3Horizon1 = CurrentItems
                        .CurrentItem.FertiPlotDescription.ResiduAnalysisDatas[0].NO3;
                    CurrentItems.CurrentItem.FertiPlotDescription.InputRemainsNO3Horizon2 = CurrentItems
                        .CurrentItem.FertiPlotDescription.ResiduAnalysisDatas[1].NO3;
                    CurrentItems.CurrentItem.FertiPlotDescription.InputRemainsNO3Horizon3 = CurrentItems
                        .CurrentItem.FertiPlotDescription.ResiduAnalysisDatas[2].NO3;
                    CurrentItems.CurrentItem.FertiPlotDescription.InputRemainsNO3Horizon4 = CurrentItems
                        .CurrentItem.FertiPlotDescription.ResiduAnalysisDatas[3].NO3;
                }
            }
            // Forwarded after the reentrancy scope ends, so the common residue handler runs with
            // the horizon values already updated.
            ResiduAnalysisDataProperty_Changed(sender, e);
        }

        /// <summary>
        /// Update residue NH4 values when the values are modified
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NH4Property_Changed(object sender, UpdatablePropertyChangedEventArgs<ResiduAnalysisData, ResiduAnalysisDataView, decimal?> e)
        {
            // Unlike NO3, only the first two residue rows feed NH4 horizons 1 and 2, so two rows
            // are enough here.
            using (new FertiComputeReentrancy())
            {
                if (CurrentItems.CurrentItem != null &&
                    CurrentItems.CurrentItem.FertiPlotDescription.ResiduAnalysisDatas != null)
                {
                    CurrentItems.CurrentItem.BeginEdit();
                    CurrentItems.CurrentItem.FertiPlotDescription.BeginEdit();

                    CurrentItems.CurrentItem.FertiPlotDescription.InputRemainsNH4Horizon1 = CurrentItems
                        .CurrentItem.FertiPlotDescription.ResiduAnalysisDatas[0].NH4;
                    CurrentItems.CurrentItem.FertiPlotDescription.InputRemainsNH4Horizon2 = CurrentItems
                        .CurrentItem.FertiPlotDescription.ResiduAnalysisDatas[1].NH4;
                }
            }
            ResiduAnalysisDataProperty_Changed(sender, e);
        }

        #endregion

        #region D2 belles-plantes

        /// <summary>
        /// Update NBalance when a start development is updated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NBalanceStartDevelopmentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, int?> e)
        {
            // The selected id must exist in NBalanceStartDevelopments, since First throws when no
            // item matches. Its Development value, cast to decimal, becomes NAbsorbedCanola. A
            // cleared selection clears NAbsorbedCanola.
            using (new FertiComputeReentrancy())
            {
                if (e.CurrentValue != null)
                {
                    var nbalanceStartDevelopment = NBalanceStartDevelopments.First(development =>
                        development.Id == e.CurrentValue.Value);
                    e.EntityView.NAbsorbedCanola = (decimal)nbalanceStartDevelopment.Development;
                }
                else
                {
                    e.EntityView.NAbsorbedCanola = null;
                }
            }

            // Forwarded outside the reentrancy scope so the general plot handler reacts to the new
            // absorbed nitrogen value.
            FertiPlotProperty_Changed(sender, e);
        }

        #endregion

        #region events management for OAD Fertilizing Data

        /// <summary>
        /// Reacts to a new OAD fertilizing choice. When the current item has a crop, Farmstar
        /// varieties for its botanical species are loaded. The OAD description is then rebuilt
        /// locally in grouped input or by IFertiService otherwise, and its values are reported onto
        /// the edited view.
        /// </summary>
        private void OADFertilizingIdProperty_Changed(object sender,
            UpdatablePropertyChangedEventArgs<OADDescription, OADDescriptionView, Guid?> e)
        {
            LookupCrop crop = null;

            if (!CurrentItems.CurrentItem.FertiPlotDescription.CropId.IsNullOrEmpty())
            {
                crop = LookupCropDataProvider.GetEntity(CurrentItems.CurrentItem.FertiPlotDescription.CropId.Value);

                if (crop != null)
                {
                    LookupFarmstarVarietyDataProvider.GetEntities(new LookupFarmstarVarietyFilter()
                    {
                        BotanicalSpeciesId = crop.BotanicalSpeciesId,
                        LoadingLevel = LoadingLevel.Large
                    });
                }
            }

            if (States.IsActive(CommonStates.GroupedInputState))
            {
                // code stays null when there is no crop or the ferti crop lookup fails or returns
                // nothing; Farmstar initialisation then receives a null code.
                string code = null;
                if (crop != null)
                {
                    var fertiCropResult = LookupFertiCropDataProvider.GetEntities(new LookupFertiCropFilter()
                    {
                        LoadingLevel = LoadingLevel.Small,
                        DataKinds = DataKinds.Theoretical,
                        IdsToLoad = new HashSet<Guid>()
                        {
                            crop.FertiCropId
                        }
                    });
                    if (fertiCropResult.IsSuccess && fertiCropResult.Value.Any())
                    {
                        var fertiCrop = fertiCropResult.Value.First();
                        if (fertiCrop != null)
                        {
                            code = fertiCrop.Code;
                        }
                    }
                }

                // The OAD id and crop id come from the updating entity, while the variety right
                // check reads the current item's description.
                var oadFertilizingId = CurrentItems.CurrentItem.UpdatingEntity.OADDescription.OADFertilizingId;
                var fertiPlotCropId = CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.CropId;
                // A variety is passed only when the user has some right on it; RightType.None
                // yields a null variety id.
                var varietyId = CurrentItems.CurrentItem.FertiPlotDescription.VarietyRightType == RightType.None
                    ? (Guid?)null
                    : CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.VarietyId;
                var description = InitOADDescriptionGroupedEdit(oadFertilizingId, fertiPlotCropId, varietyId, code);
                e.EntityView.ReportValues(description);
            }
            else
            {
                // The service builds the OAD data from the whole updating entity. On failure
                // nothing is reported and the view keeps its previous values.
                var result =
                    this.InstanceOf<IFertiService>()
                        .InitializeOADFertilizingData(CurrentItems.CurrentItem.UpdatingEntity);

                if (result.IsSuccess)
                {
                    e.EntityView.ReportValues(result.Value.OADDescription);
                }
            }
        }

        /// <summary>
        /// Builds an OADDescription for grouped input. The OAD id is kept only when a crop is
        /// given, so a null cropId returns an empty description. Known ids, compared with Guids
        /// parsed from the OADValidateFertilizingKind string values, get Farmstar, Abelio or
        /// Airinov initialisation. Farmstar uses crop, variety and crop code, Abelio only the crop,
        /// Airinov none. Any other id keeps just the id.
        /// </summary>
        internal OADDescription InitOADDescriptionGroupedEdit(Guid? oadFertilizingId, Guid? cropId, Guid? varietyId, String fertiPlotCropCode)
        {
            OADDescription description = new OADDescription();

            if (cropId != null)
            {
                description.OADFertilizingId = oadFertilizingId;
            }

            if (description.OADFertilizingId == null)
            {
                return description;
            }

            if (description.OADFertilizingId.Value ==
                new Guid(OADValidateFertilizingKind.Farmstar.StringValueOf()))
            {
                InitGroupedFarmstarOADDescription(description, cropId, varietyId, fertiPlotCropCode);
            }
            else if (description.OADFertilizingId.Value ==
                     new Guid(OADValidateFertilizingKind.Abelio.StringValueOf()))
            {
                InitGroupedAbelioOADDescription(description, cropId);
            }
            else if (description.OADFertilizingId.Value ==
                     new Guid(OADValidateFertilizingKind.Airinov.StringValueOf()))
            {
                InitGroupedAirinovOADDescription(description);
            }

            return description;
        }

        #endregion events management for OAD Fertilizing Data
    }
}
