/*
 * Builds a new grouped-plot entity for the filter's info level, seeds it with the values the
 * selected plots share, preloads the lookup entries those values point to, and wires the lookup
 * Initialize handlers for each form section. LoadData fills CurrentEntity from GroupedPlotFilter
 * and then calls InitializeLookups, which reads those fields to decide what to fetch. Only after
 * that does it start editing CurrentItem and copy the crop's yield units onto it.
 * InitializeLookups queues several lookup filters on one LoadingListManager and loads them in a
 * single call. InitializeAllLookups subscribes per-section handlers, such as the OAD phyto handler
 * that limits the kinds offered to external organisations.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Analysis.IrrigationWater;
using Lanlavik.PV.Core.Analysis.Leaf;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.SoilKind;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Represents a module that enables to manage groups of plots information.
    /// </summary>
    public partial class InputGroupedPlotModule : UIItemModule<GroupedPlot, GroupedPlotView>
    {
        /// <summary>
        /// Loads the current entity.
        /// </summary>
        public void LoadData()
        {
            // Current entity
            CurrentEntity = new GroupedPlot();
            // The yield history is created for every info level, unlike the PER, PAC,
            // specification and Mileos sections below, which are created only for their own level.
            CurrentEntity.YieldHistory = new PlotYieldHistory();

            // PER
            if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Per)
            {
                CurrentEntity.PlotPER = new PlotPER();
                // Seeding the common OFAG crop here lets InitializeLookups preload that crop when
                // the PER lookups are built.
                CurrentEntity.PlotPER.OFAGCropId = GroupedPlotFilter.CommonOFAGCropId;
            }

            // PAC
            if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Pac)
            {
                CurrentEntity.PlotPAC = new PlotPAC();
                // These nullable flags and MAEC targets are set to null after construction, so
                // they start unset whatever PlotPAC's constructor assigns.
                CurrentEntity.PlotPAC.IsSeedDestination = null;
                CurrentEntity.PlotPAC.IsOrganicFarmingManaged = null;
                CurrentEntity.PlotPAC.IsOrganicMarketManaged = null;
                CurrentEntity.PlotPAC.IsAnnualCropsManaged = null;
                CurrentEntity.PlotPAC.MAECTarget1 = null;
                CurrentEntity.PlotPAC.MAECTarget2 = null;
                CurrentEntity.PlotPAC.MAECTarget3 = null;

                // The islet is preset only when the filter holds exactly one islet. With a null
                // list, zero islets or several islets, IsletId stays unset and InitializeLookups
                // skips the islet request.
                if (GroupedPlotFilter.IsletIds != null && GroupedPlotFilter.IsletIds.Count == 1)
                {
                    CurrentEntity.IsletId = GroupedPlotFilter.IsletIds.First();
                }

                CurrentEntity.PlotPAC.PACCropId = GroupedPlotFilter.CommonPACCropId;
            }

            // Specifications
            if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Specifications)
            {
                CurrentEntity.Specifications = new List<PlotSpecification>();
            }

            if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Mileos)
            {
                CurrentEntity.PlotMileos = new PlotMileos();
            }

            // Turns the filter's harvest-year id into its YearId through the harvest-year lookup
            // provider; the result of GetEntity is used directly.
            CurrentHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(GroupedPlotFilter.HarvestYearId).YearId;
            CurrentEntity.CropId = GroupedPlotFilter.CommonCropId;
            CurrentEntity.NextCropId = GroupedPlotFilter.CommonNextCropId;
            CurrentEntity.AttachmentKind = GroupedPlotFilter.AttachmentKind;
            // Starts as an empty list rather than null, so later code can add phyto kind ids
            // straight away.
            CurrentEntity.OADPhytoKindIds = new List<int>();

            // This call must come after the fields above are set, because InitializeLookups reads
            // CropId, NextCropId, IsletId, PlotPAC and PlotPER to choose which entries to load.
            InitializeLookups();
            CurrentItem.BeginEdit();

            // start edit brothers entities
            if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Per)
            {
                // The PER section is put into edit mode separately from CurrentItem, and
                // IsLandToBuild is cleared only after its edit has begun.
                CurrentItem.PlotPER.BeginEdit();
                CurrentItem.PlotPER.IsLandToBuild = null;
            }

            // When a common crop exists, its units become the defaults; if the crop lookup returns
            // null, the units are left as they are.
            if (CurrentEntity.CropId.HasValue)
            {
                LookupCrop crop = InstanceFor<LookupCropDataProvider>(LookupCropDataProvider.Description).GetEntity(CurrentEntity.CropId.Value);
                if (crop != null)
                {
                    InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(crop.YieldUnitId);
                    // Both the expected and the realized yield take the crop's single yield unit.
                    CurrentItem.YieldUnitId = crop.YieldUnitId;
                    CurrentItem.RealizedYieldUnitId = crop.YieldUnitId;
                    InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(crop.ResidueYieldUnitId);
                    CurrentItem.ResidueYieldUnitId = crop.ResidueYieldUnitId;
                }
            }

            // Runs last, once the entity, the lookups and the units are in place.
            UpdateGrasslandRelocalized(CurrentItem);
        }

        /// <summary>
        /// Initializes the lookups.
        /// </summary>
        private void InitializeLookups()
        {
            // The loader only collects filters; nothing is fetched until LoadEntities is called at
            // the end of this method.
            LoadingListManager loader = new LoadingListManager(this);

            // A set removes duplicates: if CropId and NextCropId are the same id, that crop is
            // requested once.
            HashSet<Guid> cropIdsToLoad = new HashSet<Guid>();
            if (CurrentEntity.CropId.HasValue)
            {
                cropIdsToLoad.Add(CurrentEntity.CropId.Value);
            }
            if (CurrentEntity.NextCropId.HasValue)
            {
                cropIdsToLoad.Add(CurrentEntity.NextCropId.Value);
            }
            // When neither crop is set, no crop request is queued at all.
            if (cropIdsToLoad.Any())
            {
                // Cultures
                LookupCropFilter cropFilter = new LookupCropFilter();
                cropFilter.IdsToLoad = cropIdsToLoad;
                cropFilter.DataKinds = DataKinds.AvailableData;
                cropFilter.LoadingLevel = PV.Common.LoadingLevel.Light;
                // Light loading with no extra crop info levels is enough here, since only the
                // preset crops' entries are needed.
                cropFilter.CropInfoLevels = LookupCropInfoLevels.None;
                loader.GetEntities(cropFilter);
            }

            // Ilots
            if (!GuidHelper.IsNullOrEmpty(CurrentEntity.IsletId))
            {
                LookupIsletFilter isletFilter = new LookupIsletFilter();
                // IsletId can only be set here by the single-islet case in LoadData.
                isletFilter.IdsToLoad = new HashSet<Guid>() { CurrentEntity.IsletId.Value };
                isletFilter.LoadingLevel = PV.Common.LoadingLevel.Light;
                loader.GetEntities(isletFilter);
            }

            // PAC
            if (CurrentEntity.PlotPAC != null)
            {
                // Culture PAC
                if (CurrentEntity.PlotPAC.PACCropId.HasValue)
                {
                    // The PAC crop is requested only when the PAC section exists and has a common
                    // PAC crop.
                    LookupPACCropFilter filter = new LookupPACCropFilter();
                    filter.IdsToLoad = new HashSet<Guid>() { CurrentEntity.PlotPAC.PACCropId.Value };
                    filter.DataKinds = DataKinds.AvailableData;
                    filter.LoadingLevel = PV.Common.LoadingLevel.Light;
                    loader.GetEntities(filter);
                }
            }

            {
                // OAD IAE kind
                LookupIAEKindFilter iaeKindFilter = new LookupIAEKindFilter();
                // The IAE kind list is queued every time, with no id restriction, using
                // referential loading.
                iaeKindFilter.LoadingLevel = PV.Common.LoadingLevel.Referential;
                loader.GetEntities(iaeKindFilter);
            }

            // PER
            if (CurrentEntity.PlotPER != null)
            {
                // Culture PER
                if (!GuidHelper.IsNullOrEmpty(CurrentEntity.PlotPER.OFAGCropId))
                {
                    // The OFAG crop request depends on LoadData having created PlotPER at the Per
                    // info level.
                    LookupOFAGCropFilter filterOFAG = new LookupOFAGCropFilter();
                    filterOFAG.IdsToLoad = new HashSet<Guid>() { CurrentEntity.PlotPER.OFAGCropId.Value };
                    filterOFAG.DataKinds = DataKinds.AvailableData;
                    filterOFAG.LoadingLevel = PV.Common.LoadingLevel.Light;
                    loader.GetEntities(filterOFAG);
                }
            }

            // All queued requests are loaded in one call, and the business result goes to
            // CheckBusinessResult.
            CheckBusinessResult(loader.LoadEntities(this));
        }

        /// <summary>
        /// Initialize all lookups.
        /// </summary>
        private void InitializeAllLookups()
        {
            // Each section method adds handlers with +=, keyed by the view property the lookup
            // serves.
            InitializeDescriptionLookups();
            InitializeSoilLookups();
            InitializeCommonLookups();
            InitializeMainOrSecondaryCropLookups();
            InitializeUndersownCropLookups();
            InitializePACLookups();
            InitializePERLookups();
            InitializeSpecificationLookups();
        }

        /// <summary>
        /// Initializes lookups from per section.
        /// </summary>
        private void InitializePERLookups()
        {
            // Culture PER
            LookupOFAGCropModule.LookupEvents[PlotPERView.OFAGCropIdProperty].Initialize += LookupOFAGCrop_Initialize;
            // The same OFAG crop lookup module serves two properties, and each one gets its own
            // handler, so the current crop and the previous or undersown crop can be set up
            // differently.
            LookupOFAGCropModule.LookupEvents[PlotPERView.PreviousOrUndersownCropIdProperty].Initialize += LookupOFAGCrop_PreviousOrUndersownCropId_Initialize;

            // Culture norm PER
            LookupNormCropModule.LookupEvents[PlotPERView.NormCropIdProperty].Initialize += LookupNormCrop_Initialize;

            // The sowing-kind lookup is likewise split between the OFAG crop and the previous or
            // undersown crop.
            LookupSowingKindModule.LookupEvents[PlotPERView.OFAGCropSowingKindIdProperty].Initialize += LookupSowingKindModule_Initialize;
            LookupSowingKindModule.LookupEvents[PlotPERView.PreviousOrUndersownCropSowingKindIdProperty].Initialize += LookupSowingKindModule_PreviousOrUndersownCropSowingKindId_Initialize;
        }

        /// <summary>
        /// Initialize lookups from description section.
        /// </summary>
        private void InitializeDescriptionLookups()
        {
            // Description-section handlers: one for the islet and one for the OAD phyto kinds.
            LookupIsletModule.LookupEvents[GroupedPlotView.IsletIdProperty].Initialize += LookupIslet_Initialize;
            LookupOADPhytoModule.LookupEvents[GroupedPlotView.OADPhytoKindIdsProperty].Initialize += LookupOADPhyto_Initialize;
        }

        /// <summary>
        /// Method appelée au Initialize du lookup LookupOADPhyto
        /// </summary>
        /// <param name="sender">Object qui envoit l'évènement</param>
        /// <param name="e">Paramètres de l'évènement</param>
        private void LookupOADPhyto_Initialize(object sender, InitializeLookupModuleEventArgs<LookupOADPhytoFilter> e)
        {
            // Only external organisations get a fixed list of phyto kinds; for others, the
            // filter's parameters are left as received.
            if (FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance))
            {
                // For example, an external organisation without the Mileos right sees two kinds,
                // spot treatments and the Esco phyto kind; with the right, PSE Mileos is added for
                // three.
                e.Params.IdsToLoad = new HashSet<int>() { (int)OADPhytoKind.SpotTreatments, (int)OADPhytoKind.PSEscoPhyto };
                if (InputPlotSettingsModule.HasOADMileosRightType)
                {
                    e.Params.IdsToLoad.Add((int)OADPhytoKind.PSEMileos);
                }
            }
        }

        /// <summary>
        /// Initialize lookups from soil section.
        /// </summary>
        private void InitializeSoilLookups()
        {
            // Texture
            LookupSoilKindModule.LookupEvents[GroupedPlotView.SoilKindIdProperty].Initialize += LookupSoilKind_Initialize;

            // Analyse de sol
            LookupSoilAnalysisModule.LookupEvents[GroupedPlotView.SoilAnalysisIdProperty].Initialize += LookupSoilAnalysis_Initialize;

            // Analyse foliaire
            LookupLeafAnalysisModule.LookupEvents[GroupedPlotView.LeafAnalysisIdProperty].Initialize += LookupLeafAnalysis_Initialize;

            // Analyse eau
            LookupIrrigationWaterAnalysisModule.LookupEvents[GroupedPlotView.IrrigationWaterAnalysisIdProperty].Initialize += LookupIrrigationWaterAnalysis_Initialize;

            // The OAD fertilizing lookup sits with the soil and analysis lookups of this section.
            LookupOADFertilizingModule.LookupEvents[GroupedPlotView.OADFertilizingIdProperty].Initialize += LookupOADFertilizing_Initialize;

        }

        /// <summary>
        /// Wires the crop and variety lookups that every info level uses.
        /// </summary>
        private void InitializeCommonLookups()
        {
            // Culture
            LookupCropModule.LookupEvents[GroupedPlotView.CropIdProperty].Initialize += LookupCrop_Initialize;

            // Variété
            LookupVarietyModule.LookupEvents[GroupedPlotView.VarietyIdProperty].Initialize += LookupVariety_Initialize;

        }

        /// <summary>
        /// Initialize lookups from main crop and secondary crop section.
        /// </summary>
        private void InitializeMainOrSecondaryCropLookups()
        {
            // The unit lookup module serves both the yield unit and the residue yield unit, each
            // with its own handler.
            LookupUnitModule.LookupEvents[GroupedPlotView.YieldUnitIdProperty].Initialize += LookupUnit_Initialize;
            LookupCropDestinationModule.LookupEvents[GroupedPlotView.DestinationIdProperty].Initialize += LookupCropDestination_Initialize;
            // Residues and regrowth each get their own Initialize handler within the main or
            // secondary crop section.
            LookupResiduesModule.LookupEvents[GroupedPlotView.ResiduesIdProperty].Initialize += LookupResidues_Initialize;
            LookupRegrowthModule.LookupEvents[GroupedPlotView.RegrowthIdProperty].Initialize += LookupRegrowth_Initialize;
            LookupUnitModule.LookupEvents[GroupedPlotView.ResidueYieldUnitIdProperty].Initialize += LookupResidueYieldUnit_Initialize;
        }
    }
}
