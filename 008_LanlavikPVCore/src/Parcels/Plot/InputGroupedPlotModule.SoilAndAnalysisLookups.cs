/*
 * Wires up and implements the handlers that fill the Initialize parameters of the grouped-plot
 * form's lookups, before each lookup queries its data. The Initialize* methods subscribe handlers
 * to each lookup module's event for a specific view property. The handlers follow a shared
 * pattern: they preselect the key already stored on CurrentItem, pick a LoadingLevel depending on
 * whether the user typed filter criteria or the lookup was just loaded, and scope the query with
 * values from GroupedPlotFilter. GroupedPlotFilter is read without null checks by the islet, soil
 * and analysis handlers, so it must be set before those lookups initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Common.Analysis.Leaf;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.PACList;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Contracts;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputSpecification;
using Lanlavik.PV.Engine.Entities;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using Lanlavik.Data.Query;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Formulaire de création / modification d'une parcelle groupée.
    /// </summary>
    public partial class InputGroupedPlotModule : UIItemModule<GroupedPlot, GroupedPlotView>
    {
        #region Proprietes

        /// <summary>
        /// Supplies the harvest year, farms, farm groups and cities that scope the islet, soil kind
        /// and analysis lookups.
        /// </summary>
        public GroupedPlotFilter GroupedPlotFilter { get; set; }

        #endregion Proprietes

        #region Lookups

        #region Méthodes d'initialisation des lookups

        /// <summary>
        /// Each subscription is keyed by the view property, so a lookup module serving several
        /// fields runs only the handler registered for that field.
        /// </summary>
        private void InitializeUndersownCropLookups()
        {
            LookupCropModule.LookupEvents[GroupedPlotView.NextCropIdProperty].Initialize +=
                LookupNextCrop_Initialize;

            LookupDestructionModeModule.LookupEvents[GroupedPlotView.DestructionModeIdProperty].Initialize +=
                LookupDestructionMode_Initialize;
        }


        private void InitializePACLookups()
        {
            // The same LookupPacCrop_Initialize handler is attached to the main, three
            // interplanting and secondary PAC crop properties, so any change to it affects all
            // five fields.
            LookupPACCropModule.LookupEvents[PlotPACView.PACCropIdProperty].Initialize += LookupPacCrop_Initialize;
            LookupIAEKindModule.LookupEvents[PlotPACView.IAEKindIdProperty].Initialize += LookupIaeKind_Initialize;
            LookupPACSpecificationModule.LookupEvents[PlotPACView.PACSpecificationIdProperty].Initialize +=
                LookupPacSpecification_Initialize;
            LookupPACCropModule.LookupEvents[PlotPACView.InterplantingPACCrop1IdProperty].Initialize +=
                LookupPacCrop_Initialize;
            LookupPACCropModule.LookupEvents[PlotPACView.InterplantingPACCrop2IdProperty].Initialize +=
                LookupPacCrop_Initialize;
            LookupPACCropModule.LookupEvents[PlotPACView.InterplantingPACCrop3IdProperty].Initialize +=
                LookupPacCrop_Initialize;
            LookupPACAssociatedPlotSpecificationModule.LookupEvents[PlotPACView.PACAssociatedPlotSpecificationIdProperty].Initialize +=
                LookupPACAssociatedPlotSpecification_Initialize;
            LookupPACCropModule.LookupEvents[PlotPACView.SecondaryPACCropIdProperty].Initialize +=
                LookupPacCrop_Initialize;
            LookupOrchardPlantingDateModule.LookupEvents[PlotPACView.OrchardPlantingDateIdProperty].Initialize +=
                LookupOrchardPlantingDateInitialize;
            LookupHempCultivationDestinationModule.LookupEvents[PlotPACView.HempCultivationDestinationIdProperty]
                .Initialize += LookupHempCultivationDestinationInitialize;
            LookupInterplantingCoverModule.LookupEvents[PlotPACView.InterplantingCoverIdProperty].Initialize +=
                LookupInterplantingCover_Initialize;
            LookupPloughingPeriodModule.LookupEvents[PlotPACView.PloughingPeriodIdProperty].Initialize +=
                LookupPloughingPeriod_Initialize;
        }


        /// <summary>
        /// Only the SpecificationId property of the specification view gets a handler here.
        /// </summary>
        private void InitializeSpecificationLookups()
        {
            LookupSpecificationModule.LookupEvents[PlotSpecificationView.SpecificationIdProperty].Initialize +=
                LookupSpecification_Initialize;
        }

        #endregion

        #endregion

        #region Lookups

        #region Methodes

        /// <summary>
        /// Récupère les cultures de la PAC présentes dans la PAC sur la parcelle
        /// </summary>
        private void LookupOFAGCrop_Initialize(
            object sender,
            InitializeLookupModuleEventArgs<LookupOFAGCropFilter> e)
        {
            // The null-conditional chain leaves SelectedKeys untouched when there is no current
            // item, no PlotPER or no crop chosen yet.
            if (CurrentItem?.PlotPER?.OFAGCropId != null)
            {
                e.Params.SelectedKeys = new HashSet<Guid> {CurrentItem.PlotPER.OFAGCropId.Value};
            }

            // FilterParams being non-null means the user typed search criteria, so the lookup is
            // searched by that text rather than restricted to a key.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FewColumns;
                // The criteria object is passed on as its string form; for example, a typed
                // criteria becomes the FilterValue matched by the lookup query.
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Loaded)
            { 
                // On the Loaded trigger without criteria, only the PrimaryKey level is requested;
                // combined with SelectedKeys this loads just the row already stored on the plot.
                // Other triggers leave LoadingLevel as it was.
                e.Params.LoadingLevel = LoadingLevel.PrimaryKey;
            }
        }

        /// <summary>
        /// Same logic as LookupOFAGCrop_Initialize, but preselects
        /// PlotPER.PreviousOrUndersownCropId, so the previous/undersown crop field shows its own
        /// stored value.
        /// </summary>
        private void LookupOFAGCrop_PreviousOrUndersownCropId_Initialize(
            object sender,
            InitializeLookupModuleEventArgs<LookupOFAGCropFilter> e)
        {
            if (CurrentItem?.PlotPER?.PreviousOrUndersownCropId != null)
            {
                e.Params.SelectedKeys = new HashSet<Guid>()
                    {CurrentItem.PlotPER.PreviousOrUndersownCropId.Value};
            }

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FewColumns;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Loaded)
            { 
                e.Params.LoadingLevel = LoadingLevel.PrimaryKey;
            }
        }

        /// <summary>
        /// Récupère les cultures du référentiel présentes dans la PAC sur la parcelle
        /// </summary>
        private void LookupNormCrop_Initialize(
            object sender,
            InitializeLookupModuleEventArgs<LookupNormCropFilter> e)
        {
            // Unlike the OFAG crop handlers, this one ignores FilterParams and the trigger.
            if (CurrentItem?.PlotPER?.NormCropId != null)
            {
                e.Params.SelectedKeys = new HashSet<Guid> {CurrentItem.PlotPER.NormCropId.Value};
            }

            // PrimaryKey is set on every trigger, even when no key was preselected.
            e.Params.LoadingLevel = LoadingLevel.PrimaryKey;
        }

        /// <summary>
        /// Charge par défaut les modes de semis de la PAC présents sur la parcelle
        /// </summary>
        private void LookupSowingKindModule_Initialize(
            object sender,
            InitializeLookupModuleEventArgs<LookupSowingKindFilter> e)
        {
            // Sowing kind keys are integers, so this set is a HashSet of int rather than Guid.
            if (CurrentItem?.PlotPER?.OFAGCropSowingKindId != null)
            {
                e.Params.SelectedKeys = new HashSet<int>()
                    {CurrentItem.PlotPER.OFAGCropSowingKindId.Value};
            }

            e.Params.LoadingLevel = LoadingLevel.PrimaryKey;
        }

        /// <summary>
        /// Charge par défaut les modes de semis de la PAC présents sur la parcelle
        /// </summary>
        private void LookupSowingKindModule_PreviousOrUndersownCropSowingKindId_Initialize(
            object sender,
            InitializeLookupModuleEventArgs<LookupSowingKindFilter> e)
        {
            // Mirrors the previous handler for the previous/undersown crop's sowing kind, again
            // setting PrimaryKey on every call.
            if (CurrentItem?.PlotPER?.PreviousOrUndersownCropSowingKindId != null)
            {
                e.Params.SelectedKeys = new HashSet<int>()
                    {CurrentItem.PlotPER.PreviousOrUndersownCropSowingKindId.Value};
            }

            e.Params.LoadingLevel = LoadingLevel.PrimaryKey;
        }

        // Lookup sur les ilôts
        private void LookupIslet_Initialize(
            object sender,
            InitializeLookupModuleEventArgs<LookupIsletQuery> e)
        {
            // Islets are not restricted to used ones.
            e.Params.UsedPlotOnly = false;

            e.Params.HarvestYearId = GroupedPlotFilter.HarvestYearId;
            // Only the first farm id of the filter scopes the islet search, even when the filter
            // holds several farms.
            e.Params.FarmIds = GroupedPlotFilter.FarmIds.FirstOrDefault().Yield().ToList();
            // Takes the first city id; with an empty CityIds this is the default value.
            e.Params.PlotCityId = GroupedPlotFilter.CityIds.FirstOrDefault();
            // Whether the user may add an islet from the lookup comes from FunctionManager's
            // creation-right check for this function code.
            e.Params.CanUserAddIslet = FunctionManagerClientHelper.IsRightTypeCreation(
                FunctionManager.Instance,
                "24");

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FewColumns;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                // A minimum length of 1 lets a single typed character start the islet search.
                e.Params.FilterValueMinLength = 1;
            }
            else
            {
                // Without criteria, PrimaryKey is used on any trigger here, not only on Loaded as
                // in the analysis lookups.
                e.Params.LoadingLevel = LoadingLevel.PrimaryKey;
                if (CurrentItem != null)
                {
                    if (CurrentItem.IsletId.HasValue)
                    {
                        // évite de recharger la ligne d'un bordure en cours de saisie.
                        e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItem.IsletId.Value };
                    }
                }
            }
        }

        private void LookupSoilKind_Initialize(
            object sender,
            InitializeLookupModuleEventArgs<LookupSoilKindFilter> e)
        {
            // Set to true as soon as one filter city matches PlotRule.IsDomTom; it never goes back
            // to false.
            bool containsCityInDom = false;

            // With no city ids the loop is skipped and the flag stays false, giving the Fulfilled
            // right type below.
            if (!GroupedPlotFilter.CityIds.IsNullOrEmpty())
            {
                foreach (string cityId in GroupedPlotFilter.CityIds)
                {
                    // The provider and query are rebuilt for each city id; each GetCity call
                    // fetches one city, so the cost grows with the number of cities.
                    var locationProvider =
                        InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription);
                    var locationQuery = new Progiciel.Data.PostalAddress.LocationFilter()
                    {
                        CityId = cityId,
                        CustomFilter = new LocationPVFilter()
                        {
                            DataKinds = DataKinds.PV
                        }
                    };

                    // CheckBusinessResult runs after every GetCity call, before the city is
                    // tested.
                    var city = locationProvider.GetCity(locationQuery, out BusinessResult result);
                    CheckBusinessResult(result);

                    if (PlotRule.IsDomTom(city))
                    {
                        containsCityInDom = true;
                    }
                }

            }

            // If any filter city matches PlotRule.IsDomTom, the EDI soil kind right becomes
            // Impossible; otherwise Fulfilled. For example, cities A and B with only B matching
            // still give Impossible.
            e.Params.EDISoilKindRightType = containsCityInDom ? RightType.Impossible : RightType.Fulfilled;
            e.Params.LoadingLevel = LoadingLevel.ManyColumns;
            e.Params.DataKinds = DataKinds.PVPER;
            // Copies the _soilKinds ids into a new set, so the lookup loads only those soil kinds
            // with ManyColumns and PVPER data kinds.
            e.Params.IdsToLoad = new HashSet<Guid>(_soilKinds);
        }

        private void LookupSoilAnalysis_Initialize(
            object sender,
            InitializeLookupModuleEventArgs<LookupSoilAnalysisFilter> e)
        {
            // Soil analyses are scoped to the first farm group and the current harvest year of the
            // filter.
            e.Params.FarmGroupId = GroupedPlotFilter.FarmGroupIds.FirstOrDefault();
            e.Params.CurrentHarvestYearId = GroupedPlotFilter.HarvestYearId;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FewColumns;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Loaded)
            {
                e.Params.LoadingLevel = LoadingLevel.PrimaryKey;
                // On load, the stored soil analysis id is preselected so only that row is fetched
                // at PrimaryKey level.
                if (CurrentItem.SoilAnalysisId.HasValue)
                {
                    // évite de recharger la ligne d'un bordure en cours de saisie.
                    e.Params.SelectedKeys = new HashSet<Guid>() { CurrentItem.SoilAnalysisId.Value };
                }
            }
        }

        private void LookupLeafAnalysis_Initialize(
            object sender,
            InitializeLookupModuleEventArgs<LookupLeafAnalysisFilter> e)
        {
            // Leaf analyses use every farm group of the filter, not just the first as the soil
            // analysis lookup does.
            e.Params.FarmGroupIds = GroupedPlotFilter.FarmGroupIds.ToList();

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FewColumns;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Loaded)
            {
                e.Params.LoadingLevel = LoadingLevel.PrimaryKey;
            }
        }

        private void LookupIrrigationWaterAnalysis_Initialize(
            object sender,
            InitializeLookupModuleEventArgs<LookupIrrigationWaterAnalysisFilter> e)
        {
            // ShowHidden is false, and the farm groups scope the irrigation water analyses as for
            // leaf analyses.
            e.Params.ShowHidden = false;
            e.Params.FarmGroupIds = GroupedPlotFilter.FarmGroupIds.ToList();

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FewColumns;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Loaded)
            {
                e.Params.LoadingLevel = LoadingLevel.PrimaryKey;
            }
        }

        private void LookupOADFertilizing_Initialize(
            object sender,
            InitializeLookupModuleEventArgs<LookupOADFertilizingFilter> e)
        {
            // With no typed criteria, PrimaryKey is used on every trigger.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FewColumns;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.PrimaryKey;
            }
        }
        #endregion Methodes

        #endregion Lookups
    }
}
