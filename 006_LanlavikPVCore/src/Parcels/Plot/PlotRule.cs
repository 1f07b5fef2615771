using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
	/// Cette classe fournit toutes les règles sur les parcelles dans l'ordre suivant :
	/// <list type="">
	/// <item>Initialisation de valeurs par défaut</item>
	/// <item>Contrôle de cohérence sur des valeurs déjà initialisées</item>
	/// <item>Calcul des dates</item>
	/// <item>Actions pour l'ajout multiple de parcelles</item>
    /// <item>Intégration des propriétés d'affichage pour le diagnostic des parcelles</item>
	/// </list>
	/// </summary>
	public class PlotRule
    {
        #region Default values initialization
        /// <summary>
        /// Initialise les valeurs par défaut pour la parcelle.
        /// </summary>
        public void InitializeDefaultValues(Common.Parcels.Plot.Plot newPlot, InitPlotParameters initPlotParameters)
        {
            if (newPlot == null)
            {
                return;
            }

            // The generated Id is written back to the parameters, so the caller can read the Id
            // the plot received.
            if (GuidHelper.IsNullOrEmpty(initPlotParameters.Id))
            {
                initPlotParameters.Id = Guid.NewGuid();
            }

            newPlot.Id = initPlotParameters.Id;

            InitializePlotDescription(newPlot, initPlotParameters);
            InitializePlotCrop(newPlot, initPlotParameters);
            InitializePlotSurfaces(newPlot, initPlotParameters);
            InitializePlotHistory(newPlot, initPlotParameters.HarvestYear);
            InitializePlotCadastralPlots(newPlot, initPlotParameters.PlotCadastralPlots);

            if (initPlotParameters.IsPACManaged)
            {
                InitializePlotPAC(newPlot);
            }

            if (initPlotParameters.IsPERManaged)
            {
                InitializePlotPER(newPlot);
            }

            if (initPlotParameters.HaveCropCyle)
            {
                newPlot.CropCycle = new CropCycle();
                // An empty country never matches Spain, so the cycle starts one month before the
                // 01/10/N-1 default. Example: harvest 2024 gives 01/09/2023.
                newPlot.CropCycle.EstimatedStartDate = PlotRule.GetDefaultSowingDate(initPlotParameters.HarvestYear, string.Empty).AddMonths(-1);
            }

            // InitializePlotCrop always sets AttachmentKind to NotVisible, so this branch runs
            // only if that value changes.
            if (newPlot.PlotCrop.AttachmentKind == AttachmentKind.Planting)
            {
                InitializePlantedGrapes(newPlot);
            }

            newPlot.PlotSpecifications = new List<PlotSpecification>();

            newPlot.PlotDescription.PlotNResult = new PlotResult();
            newPlot.PlotDescription.PlotPResult = new PlotResult();
            newPlot.PlotDescription.PlotKResult = new PlotResult();
            newPlot.PlotDescription.PlotMGResult = new PlotResult();
            newPlot.PlotDescription.PlotSResult = new PlotResult();
            newPlot.PlotDescription.PlotCaOResult = new PlotResult();
            InitializePlotFertiData(newPlot);
            InitializeManureDeposit(newPlot);
            InitializeDataCharacteristics(newPlot);

            if (initPlotParameters.IsSIEXManaged)
            {
                InitializeCuadernoInfo(newPlot);
            }

            newPlot.TracabilityValidation = new TracabilityValidation();

            newPlot.PlotPtAnalysis = new PlotPtAnalysis();
        }

        /// <summary>
        /// Initialise les valeurs par défaut pour les informations cuaderno.
        /// </summary>
        private static void InitializeCuadernoInfo(Common.Parcels.Plot.Plot newPlot)
        {
            newPlot.CuadernoPlot = new CuadernoPlot();
            newPlot.CuadernoPlot.SustainableManagement = false;
            newPlot.CuadernoPlot.CuadernoCropKind = CuadernoCropKind.None;
        }

        /// <summary>
        /// Initialise les valeurs par défaut pour le dépôt des effluents d'élevage.
        /// </summary>
        /// <param name="newPlot">La nouvelle parcelle.</param>
        public static void InitializeManureDeposit(Common.Parcels.Plot.Plot newPlot)
        {
            newPlot.ManureDeposit = new ManureDeposit();
        }

        /// <summary>
        /// Initialise les valeurs par défaut pour les caractéristiques de données.
        /// </summary>
        /// <param name="newPlot">La nouvelle parcelle.</param>
        private static void InitializeDataCharacteristics(Common.Parcels.Plot.Plot newPlot)
        {
            // Data characteristics and fertilisation data are created only for main and secondary
            // plots. Other kinds keep these properties unset.
            if ((newPlot.PlotCrop.PVPlotKindId != (int)PVPlotKinds.Main) && (newPlot.PlotCrop.PVPlotKindId != (int)PVPlotKinds.Secondary))
            {
                return;
            }

            newPlot.DataCharacteristics = new List<DataCharacteristic>();
        }

        /// <summary>
        /// Initialise les valeurs par défaut pour les données de fertilisation.
        /// </summary>
        /// <param name="newPlot">La nouvelle parcelle.</param>
        private static void InitializePlotFertiData(Common.Parcels.Plot.Plot newPlot)
        {
            if ((newPlot.PlotCrop.PVPlotKindId != (int)PVPlotKinds.Main) && (newPlot.PlotCrop.PVPlotKindId != (int)PVPlotKinds.Secondary))
            {
                return;
            }

            newPlot.PlotFertiData = new PlotFertiData();
        }

        /// <summary>
        /// Initialise les valeurs par défaut pour les données de PER.
        /// </summary>
        /// <param name="newPlot">La nouvelle parcelle.</param>
        private static void InitializePlotPER(Common.Parcels.Plot.Plot newPlot)
        {
            newPlot.PlotPER = new PlotPER();
            newPlot.PlotPER.ContractYear = (int?)null;
            newPlot.PlotPER.FruitTreeHighStalkNumber = (int?)null;
            newPlot.PlotPER.IsolatedTreeNumber = (int?)null;
            newPlot.PlotPER.IsLandToBuild = false;
            newPlot.PlotPER.OFAGCropId = (Guid?)null;
            newPlot.PlotPER.PreviousOrUndersownCropId = (Guid?)null;
            newPlot.PlotPER.OFAGCropSowingKindId = (int?)null;
            newPlot.PlotPER.PreviousOrUndersownCropSowingKindId = (int?)null;
            newPlot.PlotPER.NormCropId = (Guid?)null;
            newPlot.PlotPER.StandardYield = (int?)null;
            newPlot.PlotPER.ParcelNumber = null;
        }

        /// <summary>
        /// Initialise les valeurs par défaut de la description de la parcelle.
        /// </summary>
        /// <param name="newPlot">La nouvelle parcelle.</param>
        /// <param name="initPlotParameters">Elements pour initialiser les valeurs de la nouvelle parcelle.</param>
        private static void InitializePlotDescription(Common.Parcels.Plot.Plot newPlot, InitPlotParameters initPlotParameters)
        {
            newPlot.PlotDescription = new PlotDescription();
            newPlot.PlotDescription.Name = string.Empty;
            newPlot.PlotDescription.SupportId = Guid.NewGuid();

            if (!GuidHelper.IsNullOrEmpty(initPlotParameters.FarmId))
            {
                newPlot.PlotDescription.FarmId = initPlotParameters.FarmId.Value;
            }

            // A specific area kind is kept only for main plots, and is cleared on the caller's
            // parameters too.
            if (initPlotParameters.PVPlotKind != PVPlotKinds.Main)
            {
                initPlotParameters.SpecificAreaKind = null;
            }

            if (initPlotParameters.SpecificAreaKind != null)
            {
                newPlot.PlotDescription.SpecificAreaKindId = Convert.ToInt32(initPlotParameters.SpecificAreaKind.Value);
            }

            if (!string.IsNullOrEmpty(initPlotParameters.CityId))
            {
                newPlot.PlotDescription.CityId = initPlotParameters.CityId;
            }

            if (!GuidHelper.IsNullOrEmpty(initPlotParameters.HarvestYearId))
            {
                newPlot.PlotDescription.HarvestYearId = initPlotParameters.HarvestYearId;
            }

            if (!GuidHelper.IsNullOrEmpty(initPlotParameters.ImageId))
            {
                newPlot.PlotDescription.ImageId = initPlotParameters.ImageId;
            }

            newPlot.PlotDescription.IsDrained = initPlotParameters.IsDrained;
        }

        /// <summary>
        /// Initialiser les paramètres 'managed' du filtre des Surfaces d'Epandage standards
        /// en fonction des paramètres utilisateur
        /// </summary>
        /// <param name="lookupPlotSurfaceKindFilter">filtre des Surfaces d'Epandage</param>
        /// <param name="plotSettings">paramètres utilisateur</param>
        public static void InitSurfaceKindFilterManagedProperty(LookupPlotSurfaceKindFilter lookupPlotSurfaceKindFilter, PlotSettings plotSettings)
        {
            lookupPlotSurfaceKindFilter.IsSPELiquidManureManaged = plotSettings.IsSPELiquidManureManaged != 0;
            lookupPlotSurfaceKindFilter.IsSPEManaged = plotSettings.IsSPEManaged != 0;
            lookupPlotSurfaceKindFilter.IsSPEManureManaged = plotSettings.IsSPEManureManaged != 0;
            lookupPlotSurfaceKindFilter.IsSPEOtherManaged = plotSettings.IsSPEOtherManaged != 0;
            lookupPlotSurfaceKindFilter.IsZNTManaged = plotSettings.IsZNTManaged != 0;
        }

        /// <summary>
        /// Initialise les valeurs par défaut de la culture de la parcelle.
        /// </summary>
        /// <param name="newPlot">La nouvelle parcelle.</param>
        /// <param name="initPlotParameters">Elements pour initialiser les valeurs de la nouvelle parcelle.</param>
        private static void InitializePlotCrop(Common.Parcels.Plot.Plot newPlot, InitPlotParameters initPlotParameters)
        {
            newPlot.PlotCrop = new PlotCrop();
            newPlot.PlotCrop.PVPlotKindId = (int)initPlotParameters.PVPlotKind;
            newPlot.PlotCrop.DestructionModeId = null;
            newPlot.PlotCrop.RegrowthId = null;
            newPlot.PlotCrop.ResiduesId = null;
            newPlot.PlotCrop.CropDestinationId = null;
            newPlot.PlotCrop.ObjectiveYield = null;
            newPlot.PlotCrop.YieldUnitId = null;
            newPlot.PlotCrop.AttachmentKind = AttachmentKind.NotVisible;
            newPlot.PlotCrop.YieldHistory = new PlotYieldHistory();

            if (initPlotParameters.MainPlotId != null)
            {
                newPlot.PlotCrop.MainPlotId = initPlotParameters.MainPlotId.Value;
            }
        }

        /// <summary>
        /// Initialise les valeurs par défaut de la surface de la parcelle.
        /// </summary>
        /// <param name="newPlot">La nouvelle parcelle.</param>
        /// <param name="initPlotParameters">Elements pour initialiser les valeurs de la nouvelle parcelle.</param>
        private static void InitializePlotSurfaces(Common.Parcels.Plot.Plot newPlot, InitPlotParameters initPlotParameters)
        {
            newPlot.PlotSurfaces = new PlotSurfaces();
            newPlot.PlotSurfaces.SurfaceUnitId = initPlotParameters.SurfaceUnitId;

            // Surface Zones Epandage
            if (initPlotParameters.SPESpreadingSurfaces != null)
            {
                newPlot.PlotSurfaces.PlotSPESpreadingSurfaces = initPlotParameters.SPESpreadingSurfaces;
            }

            if (initPlotParameters.PlotZNTSpreadingSurfaces != null)
            {
                newPlot.PlotSurfaces.PlotZNTSpreadingSurfaces = initPlotParameters.PlotZNTSpreadingSurfaces;
            }

            newPlot.PlotSurfaces.ZntReductionResident = initPlotParameters.ZntReductionResident;
            newPlot.PlotSurfaces.ZntReductionAqua = initPlotParameters.ZntReductionAqua;
        }

        /// <summary>
        /// Initialise les valeurs par défaut de l'historique de la parcelle.
        /// </summary>
        /// <param name="newPlot">La nouvelle parcelle.</param>
        /// <param name="harvestYear">Moisson de l'année de la parcelle.</param>
        private static void InitializePlotHistory(Common.Parcels.Plot.Plot newPlot, Int32 harvestYear)
        {
            newPlot.PlotHistory = new PlotHistory();
            // The history refers to the year before the harvest.
            newPlot.PlotHistory.YearCode = harvestYear - 1;
        }

        /// <summary>
        /// Initialise les valeurs par défaut de la liste des identifications cadastrales de la parcelle.
        /// </summary>
        /// <param name="newPlot">La nouvelle parcelle.</param>
        /// <param name="plotCadastralPlots">Liste des identifications cadastrales de la parcelle.</param>
        private static void InitializePlotCadastralPlots(Common.Parcels.Plot.Plot newPlot, List<PlotCadastralPlot> plotCadastralPlots)
        {
            newPlot.PlotCadastralPlots = new PlotCadastralPlotCollection();

            // The caller's entries are added as they are, not copied.
            if (plotCadastralPlots?.Count > 0)
            {
                newPlot.PlotCadastralPlots.AddRange(plotCadastralPlots);
            }
        }

        /// <summary>
        /// Initialise les valeurs par défaut de PAC pour la parcelle.
        /// </summary>
        /// <param name="newPlot">La nouvelle parcelle.</param>
        private static void InitializePlotPAC(Common.Parcels.Plot.Plot newPlot)
        {
            newPlot.PlotPAC = new PlotPAC();
            newPlot.PlotPAC.IsSeedDestination = false;
            newPlot.PlotPAC.IsOrganicFarmingManaged = false;
            newPlot.PlotPAC.IsOrganicMarketManaged = false;
            newPlot.PlotPAC.IsAnnualCropsManaged = false;
            newPlot.PlotPAC.MAECTarget1 = false;
            newPlot.PlotPAC.MAECTarget2 = false;
            newPlot.PlotPAC.MAECTarget3 = false;
            newPlot.PlotPAC.SeedDestination = SeedDestination.NotDestinedForMarketing;
            newPlot.PlotPAC.SIEBorderLength = null;
            newPlot.PlotPAC.IsGrassSystemMeasureTargetArea = false;
            newPlot.PlotPAC.PRVCommitment = string.Empty;
            newPlot.PlotPAC.PPConversion = false;
            newPlot.PlotPAC.PPPlowing = false;
            newPlot.PlotPAC.IAEKindId = null;
            newPlot.PlotPAC.IsUnderCoverAllYearCultivated = false;
            newPlot.PlotPAC.IsUnderCoverPartYearCultivated = false;
            newPlot.PlotPAC.IsCertifiedSeed = false;
            newPlot.PlotPAC.IsFarmerSeed = false;
            newPlot.PlotPAC.IsUnderForestCover = false;
            newPlot.PlotPAC.IsCropForDehydratation = false;
            newPlot.PlotPAC.IsUkraineExemption = false;
            newPlot.PlotPAC.PloughingPeriodId = null;
            newPlot.PlotPAC.InterplantingCoverId = null;
            newPlot.PlotPAC.SecondaryPACCropId = null;
            newPlot.PlotPAC.OrchardPlantingDateId = null;
            newPlot.PlotPAC.HempCultivationDestinationId = null;
            newPlot.PlotPAC.MandatoryReimplantation = false;
            newPlot.PlotPAC.IsDeclaredAsIAE = false;
            newPlot.PlotPAC.NonUseOfPhyto = false;
        }

        /// <summary>
        /// Initialisation de la liste des plantations qui va servir pour sauvegarder les donnees modifiées de parcelle de l'onglet Plantation
        /// </summary>
        public static void InitializePlantedGrapes(Common.Parcels.Plot.Plot newPlot)
        {
            newPlot.PlantedGrapes = new PlantedGrapeCollection();

            var plantedGrape = new PlantedGrape();
            PlantedGrapeRule.InitializeDefaultValues(plantedGrape, newPlot);
            newPlot.PlantedGrapes.Add(plantedGrape);
        }
        #endregion

        /// <summary>
        /// Contrôle toutes les valeurs de la parcelle.
        /// </summary>
        /// <param name="plot">Parcelle.</param>
        /// <param name="functions">Fonctions PV.</param>
        /// <param name="duplicateDateError">Prise en charge des dates des interventions.</param>
        /// <returns>Résultat de la vérification.</returns>
        public BusinessResult CheckPlot(Common.Parcels.Plot.Plot plot, List<FunctionPV> functions, bool duplicateDateError)
        {
            // plot.PlotDescription is read before plot itself is checked, so a null plot throws a
            // NullReferenceException rather than the checker's error.
            ParameterHelper.CheckNullParameter(plot.PlotDescription, "plot");
            ParameterHelper.CheckNullParameter(plot, plot.ToString());
            ParameterHelper.CheckNullParameter(plot.PlotDescription, "plot.PlotDescription");
            ParameterHelper.CheckNullParameter(plot.PlotSurfaces, "plot.PlotSurfaces");
            ParameterHelper.CheckNullParameter(plot.PlotCrop, "plot.PlotSurfaces");

            BusinessResult businessResult = new BusinessResult();

            var isTracePlot = plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.ZTHA;

            // Trace plots (ZTHA) need neither a name nor a city. Name must be non-null, because
            // Trim is called on it.
            if (!isTracePlot && plot.PlotDescription.Name.Trim().IsNullOrEmpty())
            {
                businessResult.AddError(() => plot.PlotDescription.Name, BusinessErrorKinds.FieldRef.Required, "Core.Parcels.Plot.Message.PlotNameRequired");
            }

            // CityId is stored as a Guid string: an empty or all-zero Guid counts as missing. A
            // string that is not a Guid makes new Guid throw.
            if (!isTracePlot && (plot.PlotDescription.CityId.IsNullOrEmpty() || new Guid(plot.PlotDescription.CityId).IsNullOrEmpty()))
            {
                businessResult.AddError(() => plot.PlotDescription.CityId, BusinessErrorKinds.FieldRef.Required, "Core.Parcels.Plot.Message.PlotCityRequired");
            }

            if (plot.PlotDescription.FarmId.IsNullOrEmpty())
            {
                businessResult.AddError(() => plot.PlotDescription.FarmId, BusinessErrorKinds.FieldRef.Required, "Core.Parcels.Plot.Message.PlotFarmRequired");
            }

            if (plot.PlotDescription.WaterPointDistance != null)
            {
                // Distances of 10000 or more are rejected.
                if (plot.PlotDescription.WaterPointDistance.Value >= 10000)
                {
                    businessResult.AddError(() => plot.PlotDescription.WaterPointDistance, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Parcels.Plot.Message.PlotWaterPointDistanceTooHigh");
                }
            }

            // A zero surface is accepted; only a negative one is an error.
            if (plot.PlotSurfaces.Surface < 0)
            {
                businessResult.AddError(() => plot.PlotSurfaces.Surface, BusinessErrorKindsPV.FieldRef.InputFormat, "Core.Parcels.Plot.Message.PlotSurfaceRequired");
            }

            // The flag only selects which object is passed to the consistency checks (the owner,
            // or null); the same date pairs are checked either way.
            if (duplicateDateError)
            {
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotCrop.SowingDate, plot.PlotCrop.HarvestingDate, plot.PlotCrop, nameof(plot.PlotCrop.SowingDate), nameof(plot.PlotCrop.HarvestingDate), "Core.Parcels.Plot.%Activity%.Message.SowingAndHarvestingDateConsistencyError", businessResult, DateComparisonType.Default, false);
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotCrop.SowingDate, plot.PlotCrop.DestructionDate, plot.PlotCrop, nameof(plot.PlotCrop.SowingDate), nameof(plot.PlotCrop.DestructionDate), "Core.Parcels.Plot.Message.SowingAndDestructionDateConsistencyError", businessResult, DateComparisonType.Default, false);
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotCrop.HarvestingDate, plot.PlotCrop.DestructionDate, plot.PlotCrop, nameof(plot.PlotCrop.HarvestingDate), nameof(plot.PlotCrop.DestructionDate), "Core.Parcels.Plot.%Activity%.Message.HarvestingAndDestructionDateConsistencyError", businessResult, DateComparisonType.Default, false);
                if (plot.ManureDeposit != null)
                {
                    // Dépôt après le retrait
                    ConsistencyRule.CheckNullableDateConsistency(plot.ManureDeposit.DepositDate, plot.ManureDeposit.RemovalDate, plot.ManureDeposit, nameof(plot.ManureDeposit.DepositDate), nameof(plot.ManureDeposit.RemovalDate), "Core.Parcels.Plot.Message.ManureDepositAndRemovalDateConsistencyError", businessResult, DateComparisonType.AccordingToMonthAndDay, true);
                }
            }
            else
            {
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotCrop.SowingDate, plot.PlotCrop.HarvestingDate, null, nameof(plot.PlotCrop.SowingDate), nameof(plot.PlotCrop.HarvestingDate), "Core.Parcels.Plot.%Activity%.Message.SowingAndHarvestingDateConsistencyError", businessResult, DateComparisonType.Default, false);
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotCrop.SowingDate, plot.PlotCrop.DestructionDate, null, nameof(plot.PlotCrop.SowingDate), nameof(plot.PlotCrop.DestructionDate), "Core.Parcels.Plot.Message.SowingAndDestructionDateConsistencyError", businessResult, DateComparisonType.Default, false);
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotCrop.HarvestingDate, plot.PlotCrop.DestructionDate, null, nameof(plot.PlotCrop.HarvestingDate), nameof(plot.PlotCrop.DestructionDate), "Core.Parcels.Plot.%Activity%.Message.HarvestingAndDestructionDateConsistencyError", businessResult, DateComparisonType.Default, false);
                if (plot.ManureDeposit != null)
                {
                    // Dépôt après le retrait
                    ConsistencyRule.CheckNullableDateConsistency(plot.ManureDeposit.DepositDate, plot.ManureDeposit.RemovalDate, null, nameof(plot.ManureDeposit.DepositDate), nameof(plot.ManureDeposit.RemovalDate), "Core.Parcels.Plot.Message.ManureDepositAndRemovalDateConsistencyError", businessResult, DateComparisonType.AccordingToMonthAndDay, true);
                }
            }

            if (functions != null)
            {
                Rights.Function OADFonction = FunctionManagerHelper.GetFunction(functions, "183");

                // The specific area kind is required only on main plots, and only when function
                // "183" is granted with a right other than None.
                if (plot.PlotDescription.SpecificAreaKindId == null || plot.PlotDescription.SpecificAreaKindId <= 0)
                {
                    if (plot.PlotCrop.PVPlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PVPlotKinds.Main), CultureInfo.InvariantCulture) && OADFonction != null && OADFonction.RightType != RightType.None)
                    {
                        businessResult.AddError(() => plot.PlotDescription.SpecificAreaKindId, BusinessErrorKinds.FieldRef.Required, "Core.Parcels.Plot.Message.SpecificAreaKindRequired");
                    }
                }
            }

            // The warning appears only when the remains are editable: main or secondary plot, a
            // fertilisation crop set, and an N method that uses remains.
            if (IsRemainsAnalysisDateAvailable((PVPlotKinds)plot.PlotCrop.PVPlotKindId, plot?.PlotFertiData?.FertiPlotCropId, plot.PlotDescription.PlotNResult?.MainFormulaCode))
            {
                if (plot.PlotDescription.CorrectedRemains != null)
                {
                    if (plot.PlotDescription.RemainsAnalysisDate == null)
                    {
                        businessResult.AddWarning(() => plot.PlotDescription.RemainsAnalysisDate, BusinessErrorKinds.FieldRef.Required, "Core.Parcels.Plot.Message.RemainsAnalysisDateRequired");
                    }
                }
            }

            businessResult.Merge(CheckMileosValues(plot, duplicateDateError));
            return businessResult;
        }

        /// <summary>
        /// Contrôle les valeurs Mileos de la parcelle.
        /// </summary>
        /// <param name="plot">Parcelle.</param>
        /// <param name="duplicateDateError">Prise en charge des dates des interventions.</param>
        /// <returns>Résultat de la vérification.</returns>
        public static BusinessResult CheckMileosValues(Common.Parcels.Plot.Plot plot, bool duplicateDateError)
        {
            var result = new BusinessResult();

            if (plot.PlotMileos == null)
            {
                return result;
            }

            if (duplicateDateError)
            {
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotCrop.SowingDate, plot.PlotMileos.Raising30PercentDate, plot.PlotCrop, plot.PlotMileos, nameof(plot.PlotCrop.SowingDate), nameof(plot.PlotMileos.Raising30PercentDate), "Core.Parcels.Plot.Message.SowingAndRaising30PercentDateConsistencyError", result, DateComparisonType.Default, true);
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotMileos.Raising30PercentDate, plot.PlotMileos.ActiveGrowthDate, plot.PlotMileos, nameof(plot.PlotMileos.Raising30PercentDate), nameof(plot.PlotMileos.ActiveGrowthDate), "Core.Parcels.Plot.Message.Raising30PercentAndActiveGrowthDateConsistencyError", result, DateComparisonType.Default, true);
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotMileos.ActiveGrowthDate, plot.PlotMileos.StabilizedGrowthDate, plot.PlotMileos, nameof(plot.PlotMileos.ActiveGrowthDate), nameof(plot.PlotMileos.StabilizedGrowthDate), "Core.Parcels.Plot.Message.ActiveGrowthAndStabilizedGrowthDateConsistencyError", result, DateComparisonType.Default, true);
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotMileos.StabilizedGrowthDate, plot.PlotMileos.HaulmSenescenceDate, plot.PlotMileos, nameof(plot.PlotMileos.StabilizedGrowthDate), nameof(plot.PlotMileos.HaulmSenescenceDate), "Core.Parcels.Plot.Message.StabilizedGrowthAndHaulmSenescenceDateConsistencyError", result, DateComparisonType.Default, true);
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotMileos.HaulmSenescenceDate, plot.PlotMileos.HaulmStrippingDate, plot.PlotMileos, nameof(plot.PlotMileos.HaulmSenescenceDate), nameof(plot.PlotMileos.HaulmStrippingDate), "Core.Parcels.Plot.Message.HaulmSenescenceAndHaulmStrippingDateConsistencyError", result, DateComparisonType.Default, true);
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotMileos.HaulmStrippingDate, plot.PlotCrop.HarvestingDate, plot.PlotMileos, plot.PlotCrop, nameof(plot.PlotMileos.HaulmStrippingDate), nameof(plot.PlotCrop.HarvestingDate), "Core.Parcels.Plot.%Activity%.Message.HaulmStrippingAndHarvestingDateConsistencyError", result, DateComparisonType.Default, true);
            }
            else
            {
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotCrop.SowingDate, plot.PlotMileos.Raising30PercentDate, null, plot.PlotMileos, nameof(plot.PlotCrop.SowingDate), nameof(plot.PlotMileos.Raising30PercentDate), "Core.Parcels.Plot.Message.SowingAndRaising30PercentDateConsistencyError", result, DateComparisonType.Default, true);
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotMileos.Raising30PercentDate, plot.PlotMileos.ActiveGrowthDate, plot.PlotMileos, null, nameof(plot.PlotMileos.Raising30PercentDate), nameof(plot.PlotMileos.ActiveGrowthDate), "Core.Parcels.Plot.Message.Raising30PercentAndActiveGrowthDateConsistencyError", result, DateComparisonType.Default, true);
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotMileos.ActiveGrowthDate, plot.PlotMileos.StabilizedGrowthDate, plot.PlotMileos, null, nameof(plot.PlotMileos.ActiveGrowthDate), nameof(plot.PlotMileos.StabilizedGrowthDate), "Core.Parcels.Plot.Message.ActiveGrowthAndStabilizedGrowthDateConsistencyError", result, DateComparisonType.Default, true);
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotMileos.StabilizedGrowthDate, plot.PlotMileos.HaulmSenescenceDate, plot.PlotMileos, null, nameof(plot.PlotMileos.StabilizedGrowthDate), nameof(plot.PlotMileos.HaulmSenescenceDate), "Core.Parcels.Plot.Message.StabilizedGrowthAndHaulmSenescenceDateConsistencyError", result, DateComparisonType.Default, true);
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotMileos.HaulmSenescenceDate, plot.PlotMileos.HaulmStrippingDate, plot.PlotMileos, null, nameof(plot.PlotMileos.HaulmSenescenceDate), nameof(plot.PlotMileos.HaulmStrippingDate), "Core.Parcels.Plot.Message.HaulmSenescenceAndHaulmStrippingDateConsistencyError", result, DateComparisonType.Default, true);
                ConsistencyRule.CheckNullableDateConsistency(plot.PlotMileos.HaulmStrippingDate, plot.PlotCrop.HarvestingDate, plot.PlotMileos, null, nameof(plot.PlotMileos.HaulmStrippingDate), nameof(plot.PlotCrop.HarvestingDate), "Core.Parcels.Plot.%Activity%.Message.HaulmStrippingAndHarvestingDateConsistencyError", result, DateComparisonType.Default, true);
            }

            result.Merge(CheckRequiredMileosValues(plot, duplicateDateError));
            return result;
        }

        /// <summary>
        /// Contrôle les valeurs Mileos de la parcelle.
        /// </summary>
        /// <param name="plot">Parcelle.</param>
        /// <param name="checkSowingDate">Prise en charge de la date des semis.</param>
        /// <returns>Résultat de la vérification.</returns>
        public static BusinessResult CheckRequiredMileosValues(Common.Parcels.Plot.Plot plot, bool checkSowingDate)
        {
            var result = new BusinessResult();

            // Each growth stage requires every earlier one: a later date filled in makes each
            // missing earlier date an error.
            if (checkSowingDate && plot.PlotCrop.SowingDate == null)
            {
                if (plot.PlotMileos.Raising30PercentDate != null ||
                    plot.PlotMileos.ActiveGrowthDate != null ||
                    plot.PlotMileos.StabilizedGrowthDate != null ||
                    plot.PlotMileos.HaulmSenescenceDate != null ||
                    plot.PlotMileos.HaulmStrippingDate != null)
                {
                    result.AddError(() => plot.PlotCrop.SowingDate, BusinessErrorKinds.FieldRef.Required, "Core.Parcels.Plot.Message.SowingDateRequired");
                }
            }

            // This runs only once CheckMileosValues has confirmed PlotMileos is not null.
            if (plot.PlotMileos.Raising30PercentDate == null)
            {
                if (plot.PlotMileos.ActiveGrowthDate != null ||
                    plot.PlotMileos.StabilizedGrowthDate != null ||
                    plot.PlotMileos.HaulmSenescenceDate != null ||
                    plot.PlotMileos.HaulmStrippingDate != null)
                {
                    result.AddError(() => plot.PlotMileos.Raising30PercentDate, BusinessErrorKinds.FieldRef.Required, "Core.Parcels.Plot.Message.Raising30PercentDateRequired");
                }
            }

            if (plot.PlotMileos.ActiveGrowthDate == null)
            {
                if (plot.PlotMileos.StabilizedGrowthDate != null ||
                    plot.PlotMileos.HaulmSenescenceDate != null ||
                    plot.PlotMileos.HaulmStrippingDate != null)
                {
                    result.AddError(() => plot.PlotMileos.ActiveGrowthDate, BusinessErrorKinds.FieldRef.Required, "Core.Parcels.Plot.Message.ActiveGrowthDateRequired");
                }
            }

            if (plot.PlotMileos.StabilizedGrowthDate == null)
            {
                if (plot.PlotMileos.HaulmSenescenceDate != null ||
                    plot.PlotMileos.HaulmStrippingDate != null)
                {
                    result.AddError(() => plot.PlotMileos.StabilizedGrowthDate, BusinessErrorKinds.FieldRef.Required, "Core.Parcels.Plot.Message.StabilizedGrowthDateRequired");
                }
            }

            if (plot.PlotMileos.HaulmSenescenceDate == null)
            {
                if (plot.PlotMileos.HaulmStrippingDate != null)
                {
                    result.AddError(() => plot.PlotMileos.HaulmSenescenceDate, BusinessErrorKinds.FieldRef.Required, "Core.Parcels.Plot.Message.HaulmSenescenceDateRequired");
                }
            }

            return result;
        }

        /// <summary>
        /// Retourne s'il faut initialiser ou non les dates reliques pour une culture.
        /// </summary>
        /// <param name="pvPlotKind">Type de la parcelle (ParcellePrincipale, ...).</param>
        /// <param name="fertiPlotCropId">FertiPlotCropId.</param>
        /// <param name="mainFormulaNCode">Méthode.</param>
        /// <returns>True si l'initialisation est nécessaire, false dans le cas contraire.</returns>
        private static bool IsRemainsAnalysisDateAvailable(PVPlotKinds pvPlotKind, Guid? fertiPlotCropId, string mainFormulaNCode)
        {
            return GetRemainsDataRightType(pvPlotKind, fertiPlotCropId, mainFormulaNCode) == RightType.Field;
        }

        /// <summary>
        /// Retourne s'il faut initialiser ou non les dates reliques pour une culture.
        /// </summary>
        /// <param name="remainsDataRightType">droit remains.</param>
        /// <param name="pvPlotKind">Type de la parcelle (ParcellePrincipale, ...).</param>
        /// <param name="mainFormulaNCode">Méthode.</param>
        /// <returns>True si l'initialisation est nécessaire, false dans le cas contraire.</returns>
        public static bool IsRemainsAnalysisDateAvailable(RightType remainsDataRightType, PVPlotKinds pvPlotKind, string mainFormulaNCode)
        {
            // A Field right is enough by itself. Otherwise the plot kind and the N method decide,
            // including the F_X_Forfaitaire and F_X_NF methods.
            if (remainsDataRightType == RightType.Field)
            {
                return true;
            }

            /* Les données reliques ne sont éditables que pour les parcelles principales et secondaires, qui ont une méthode de calcul N qui les utilise */
            return (pvPlotKind == PVPlotKinds.Main || pvPlotKind == PVPlotKinds.Secondary) &&
                   (FertiMethodRule.IsMethodUsedRemains(mainFormulaNCode) ||
                    (mainFormulaNCode == FertiMainFormulaCode.F_X_Forfaitaire || mainFormulaNCode == FertiMainFormulaCode.F_X_NF));
        }

        /// <summary>
        /// Contrôle toutes les valeurs de la parcelle.
        /// </summary>
        /// <param name="plot">Parcelle.</param>
        /// <param name="functions">Fonctions PV.</param>
        /// <returns>Résultat de la vérification.</returns>
        public BusinessResult CheckPlot(Common.Parcels.Plot.Plot plot, List<FunctionPV> functions)
        {
            return this.CheckPlot(plot, functions, true);
        }

        /// <summary>
        /// Contrôle toutes les valeurs de la parcelle, sans fonctions PV (as the grouped-plot updates check the plots they
        /// change), the dates of the interventions included.
        /// </summary>
        /// <param name="plot">Parcelle.</param>
        /// <returns>Résultat de la vérification.</returns>
        public BusinessResult CheckPlot(Common.Parcels.Plot.Plot plot)
        {
            return this.CheckPlot(plot, null);
        }

        /// <summary>
        /// Vérifie les valeurs liées aux zones d'épandage
        /// </summary>
        /// <param name="plot">parcelle à tester</param>
        /// <param name="businessResult">résultat de la vérification</param>
        public void CheckSPEValues(Common.Parcels.Plot.Plot plot, BusinessResult businessResult)
        {
            PlotSPESpreadingSurface lotSPESpreadingSurface;
            int i = 0;

            while (i < plot.PlotSurfaces.PlotSPESpreadingSurfaces.Count)
            {
                lotSPESpreadingSurface = plot.PlotSurfaces.PlotSPESpreadingSurfaces[i];

                // Each spreading surface must not exceed the plot surface; the message receives
                // the surface kind name. The expression captures i, so it has to be read while i
                // still points at this item.
                if (lotSPESpreadingSurface.SpreadingSurface > plot.PlotSurfaces.Surface)
                {
                    businessResult.AddError(() => plot.PlotSurfaces.PlotSPESpreadingSurfaces[i].SpreadingSurface, BusinessErrorKinds.Rule.RuleBase, "Core.Parcels.Plot.Message.PlotSurfaceError", lotSPESpreadingSurface.SPEKindName);
                }

                i++;
            }
        }

        /// <summary>
        /// Vérifie que valeur de MAEC saisie respecte le pattern 
        /// </summary>
        /// <param name="mAEC">valeur du champ mAEC saisie</param>
        /// <returns>true si la valeur saisie est en erreur sinon false</returns>
        public static bool CheckMAECValue(string mAEC)
        {
            // Underscores count as empty positions in the input mask: the entry is valid when it
            // is empty or has exactly 10 characters.
            return mAEC.Replace("_", "").Length == 0 || mAEC.Replace("_", "").Length == 10;
        }

        /// <summary>
        /// Vérifie que valeur de Prv commitment saisie respecte le pattern 
        /// </summary>
        /// <param name="prvCommitment">valeur du champ Prv commitment saisie</param>
        /// <returns>true si la valeur saisie est en erreur sinon false</returns>
        public static bool CheckPRVCommitmentValue(string prvCommitment)
        {
            // valeur valide soit : XX_PRV_CA ou XX_PRV_CP où X est une lettre majuscule
            Regex regexPRVCommitment = new Regex("[A-Z]{2}_PRV_C[AP]", RegexOptions.None, TimeSpan.FromMilliseconds(100));
            return prvCommitment.Length == 0 || regexPRVCommitment.IsMatch(prvCommitment);
        }

        /// <summary>
        /// Compare le groupe d'exploitation initial d'une parcelle avec le nouveau.
        /// </summary>
        /// <param name="previousFarmGroup">Groupe d'exploitation initial.</param>
        /// <param name="newFarmGroup">Nouveau groupe d'exploitation.</param>
        /// <returns>Vrai si le groupe d'exploitation est inchangé.</returns>
        public static bool CheckFarmGroupChanged(Guid previousFarmGroup, Guid newFarmGroup)
        {
            // The method returns true when the farm group is unchanged, despite its name.
            return previousFarmGroup == newFarmGroup;
        }

        #region Date calculation
        #region Default dates
        /// <summary>
        /// Date minimum recevable par la base (01/01/1900)
        /// </summary>
        public static DateTime MinDate
        {
            get { return new DateTime(1900, 1, 1); }
        }

        /// <summary>
        /// Date maximum recevable par la base (31/12/2100)
        /// </summary>
        public static DateTime MaxDate
        {
            get { return new DateTime(2100, 12, 31); }
        }
        #endregion

        #region Utils
        /// <summary>
        /// Retourne la date de récolte par défaut pour une année donnée, quel que soit le pays.
        /// </summary>
        public static DateTime GetDefaultHarvestingDate(int year)
        {
            return new DateTime(year, 7, 31);
        }

        /// <summary>
        /// Retourne la date de semis par défaut pour une année donnée, pour un code pays donné.
        /// </summary>
        public static DateTime GetDefaultSowingDate(int year, string country)
        {
            // The country code is compared with the enum member name, so the caller must pass that
            // spelling.
            if (country.ToUpperInvariant() == TargetCountries.Spain.ToString())
            {
                return new DateTime(year, 4, 15);
            }
            else
            {
                // Outside Spain, the default sowing falls in the autumn before the harvest year.
                // Example: year 2024 gives 01/10/2023. The country comparison ignores case, but a
                // null country throws.
                return new DateTime(year - 1, 10, 1);
            }
        }

        /// <summary>
        /// Retourne les dates par défaut d'une culture pour une année donnée.
        /// </summary>
        public CropDefaultDates GetCropDefaultDates(Int32 year, string country)
        {
            CropDefaultDates defaultDates = new CropDefaultDates();

            // Year 0 is read as unset and replaced by the current year.
            if (year == 0)
            {
                year = DateTime.Now.Year;
            }

            // The harvest-year window runs from 01/07/N-1 to 31/12/N and is used to clamp the
            // estimated dates. Example: N=2024 gives 01/07/2023 to 31/12/2024.
            defaultDates.HarvestYearStartDate = new DateTime(year - 1, 7, 1);
            defaultDates.HarvestYearEndDate = new DateTime(year, 12, 31);
            defaultDates.SowingDate = GetDefaultSowingDate(year, country); // 01/10/N-1 ou 15/04/N
            defaultDates.HarvestingDate = GetDefaultHarvestingDate(year); // 31/07/N
            defaultDates.PerennialCropDestructionDate = new DateTime(year + 1, 1, 15); // 15/01/N+1
            defaultDates.MonthsDifference = 3;
            defaultDates.DaysDifference = 15;
            defaultDates.MinDate = MinDate;
            defaultDates.MaxDate = MaxDate;

            return defaultDates;
        }
        #endregion
        #region Date conversion
        /// <summary>
        /// Convertit une date
        /// </summary>
        public static DateTime ConvertDate(int year, int month, int day)
        {
            // A 29 February moved to a non-leap year becomes 1 March, because the DateTime
            // constructor would throw for that date. Example: (2023, 2, 29) gives 01/03/2023.
            if (month == 2 && day == 29 && !DateTime.IsLeapYear(year))
            {
                return new DateTime(year, 3, 1); // 1er mars
            }
            else
            {
                return new DateTime(year, month, day);
            }
        }

        /// <summary>
        /// Met à jour les données d'un champ de date pour la nouvelle année.
        /// </summary>
        public static DateTime UpdateDateWithCheckFebruary29(DateTime date, Int32 harvestYear)
        {
            return ConvertDate(harvestYear, date.Month, date.Day);
        }


        #endregion

        #region Main algorithms
        /// <summary>
        /// Calcule les dates de la parcelle en fonction de sa description, de sa culture et de l'année d'exploitation.
        /// Le calcul s'effectue avec des intervals de 3 mois, plus ou moins -15 jours.
        /// </summary>
        public void CalculatePlotDates(Common.Parcels.Plot.Plot plot, LookupCrop crop, DateTime mainFieldStartDate, DateTime firstStartDate, DateTime lastEndDate, Int32 harvestYear, string country)
        {
            DateTime? currentStartDate = null;
            DateTime? currentEndDate = null;

            PlotRule plotRule = new PlotRule();
            CropDefaultDates defaultDates = plotRule.GetCropDefaultDates(harvestYear, country);
            PVPlotKinds plotKind = (PVPlotKinds)plot.PlotCrop.PVPlotKindId;

            // Calcul des dates.
            if (plot.PlotCrop.CropId.IsNullOrEmpty())
            {
                switch (plotKind)
                {
                    // Culture de la parcelle principale basée sur la saisie des dates d'intervention.
                    case (PVPlotKinds.Main):
                        {
                            if (plot.PlotCrop.EstimatedSowingDate == null) plot.PlotCrop.EstimatedSowingDate = defaultDates.SowingDate;
                            if (plot.PlotCrop.EstimatedHarvestingDate == null) plot.PlotCrop.EstimatedHarvestingDate = defaultDates.HarvestingDate;
                            break;
                        }
                    // Parcelle secondaire.
                    case (PVPlotKinds.Secondary):
                        {
                            currentStartDate = mainFieldStartDate;
                            // A secondary crop is placed one cycle before the main crop: sowing is
                            // 3 months and 15 days earlier, and harvest 15 days before the main
                            // start. Example: main start 01/10/2023 gives sowing 16/06/2023 and
                            // harvest 16/09/2023.
                            plot.PlotCrop.EstimatedSowingDate = currentStartDate.Value.AddMonths(-defaultDates.MonthsDifference).AddDays(-defaultDates.DaysDifference);
                            plot.PlotCrop.EstimatedHarvestingDate = currentStartDate.Value.AddDays(-defaultDates.DaysDifference);

                            // If that sowing falls before the harvest-year window, the 3-month
                            // cycle is pinned to the window start. Example: 16/06/2023 becomes
                            // 01/07/2023, with harvest 01/10/2023.
                            if (plot.PlotCrop.EstimatedSowingDate < defaultDates.HarvestYearStartDate)
                            {
                                plot.PlotCrop.EstimatedSowingDate = defaultDates.HarvestYearStartDate;
                                plot.PlotCrop.EstimatedHarvestingDate = defaultDates.HarvestYearStartDate.AddMonths(defaultDates.MonthsDifference);
                            }
                            break;
                        }
                    // Culture antérieure.
                    case (PVPlotKinds.PreviousUndersown):
                        {
                            currentStartDate = firstStartDate;
                            plot.PlotCrop.EstimatedSowingDate = currentStartDate.Value.AddMonths(-defaultDates.MonthsDifference).AddDays(-defaultDates.DaysDifference);
                            // A previous undersown crop is destroyed rather than harvested, so its
                            // end date is stored as a destruction date.
                            plot.PlotCrop.EstimatedDestructionDate = currentStartDate.Value.AddDays(-defaultDates.DaysDifference);

                            if (plot.PlotCrop.EstimatedSowingDate < defaultDates.HarvestYearStartDate)
                            {
                                plot.PlotCrop.EstimatedSowingDate = defaultDates.HarvestYearStartDate;
                                plot.PlotCrop.EstimatedDestructionDate = defaultDates.HarvestYearStartDate.AddMonths(defaultDates.MonthsDifference);
                            }
                            break;
                        }
                }

                // Without a crop, only the estimates set above apply. The perennial rule at the
                // end of the method is not reached on this path.
                return;
            }
            else
            {
                DateTime? cropEstimatedSowingDate = null;
                DateTime? cropEstimatedHarvestingDate = null;
                if (crop != null)
                {
                    cropEstimatedSowingDate = crop.EstimatedSowingDate;
                    cropEstimatedHarvestingDate = crop.EstimatedHarvestDate;
                }

                // Main and secondary plots are harvested, while undersown plots are destroyed, so
                // the date type that does not apply to the kind is cleared.
                if (plotKind == PVPlotKinds.Main || plotKind == PVPlotKinds.Secondary)
                {
                    plot.PlotCrop.EstimatedDestructionDate = null;
                    plot.PlotCrop.DestructionDate = null;
                }
                if (plotKind == PVPlotKinds.PreviousUndersown || plotKind == PVPlotKinds.NextUndersown)
                {
                    plot.PlotCrop.EstimatedHarvestingDate = null;
                    plot.PlotCrop.HarvestingDate = null;
                }

                // Dates are computed only when neither the sowing date nor the harvest date is
                // locked. Otherwise only the cleanup above and the perennial rule apply.
                if (plot.PlotCrop.IsSowingDateLocked == 0 && plot.PlotCrop.IsHarvestingDateLocked == 0)
                {
                    if (plot.PlotCrop.SowingDate == null)
                    {
                        if (cropEstimatedSowingDate != null)
                        {
                            // The crop's typical day and month is moved into the harvest year. A
                            // previous undersown crop is sown the year before.
                            currentStartDate = ConvertDate(harvestYear, cropEstimatedSowingDate.Value.Month, cropEstimatedSowingDate.Value.Day);

                            if (plotKind == PVPlotKinds.PreviousUndersown)
                            {
                                currentStartDate = currentStartDate.Value.AddYears(-1);
                            }

                            plot.PlotCrop.SowingDate = currentStartDate;
                            plot.PlotCrop.EstimatedSowingDate = currentStartDate;
                        }
                        else
                        {
                            switch (plotKind)
                            {
                                case (PVPlotKinds.Main):
                                    plot.PlotCrop.EstimatedSowingDate = defaultDates.SowingDate;
                                    break;

                                case (PVPlotKinds.Secondary):
                                    currentStartDate = mainFieldStartDate;
                                    plot.PlotCrop.EstimatedSowingDate = currentStartDate.Value.AddMonths(-defaultDates.MonthsDifference).AddDays(-defaultDates.DaysDifference);
                                    if (plot.PlotCrop.EstimatedSowingDate < defaultDates.HarvestYearStartDate)
                                    {
                                        plot.PlotCrop.EstimatedSowingDate = defaultDates.HarvestYearStartDate;
                                        plot.PlotCrop.EstimatedDestructionDate = defaultDates.HarvestYearStartDate.AddMonths(defaultDates.MonthsDifference);
                                    }
                                    break;

                                case (PVPlotKinds.PreviousUndersown):
                                    currentStartDate = firstStartDate;
                                    plot.PlotCrop.EstimatedSowingDate = currentStartDate.Value.AddMonths(-defaultDates.MonthsDifference).AddDays(-defaultDates.DaysDifference);

                                    if (plot.PlotCrop.EstimatedSowingDate < defaultDates.HarvestYearStartDate)
                                    {
                                        plot.PlotCrop.EstimatedSowingDate = defaultDates.HarvestYearStartDate;
                                        plot.PlotCrop.EstimatedDestructionDate = defaultDates.HarvestYearStartDate.AddMonths(defaultDates.MonthsDifference);
                                    }
                                    break;

                                case (PVPlotKinds.NextUndersown):
                                    {
                                        currentEndDate = lastEndDate;
                                        plot.PlotCrop.EstimatedSowingDate = currentEndDate.Value.AddDays(defaultDates.DaysDifference);
                                        break;
                                    }
                            }
                        }
                    }

                    if (plot.PlotCrop.HarvestingDate == null && plot.PlotCrop.DestructionDate == null)
                    {
                        if (cropEstimatedHarvestingDate != null)
                        {
                            currentEndDate = ConvertDate(harvestYear, cropEstimatedHarvestingDate.Value.Month, cropEstimatedHarvestingDate.Value.Day);

                            if (plotKind == PVPlotKinds.PreviousUndersown)
                            {
                                currentEndDate = currentEndDate.Value.AddYears(-1);
                            }

                            // A computed end date that is not after sowing means the cycle spans
                            // two years. Undersown crops push the end date one year later;
                            // harvested crops pull sowing one year earlier.
                            if (plot.PlotCrop.SowingDate == null || plot.PlotCrop.SowingDate >= currentEndDate)
                            {
                                if (plotKind == PVPlotKinds.PreviousUndersown || plotKind == PVPlotKinds.NextUndersown)
                                {
                                    currentEndDate = currentEndDate.Value.AddYears(1);

                                    if (plot.PlotCrop.SowingDate == null)
                                    {
                                        // With no real sowing date, the estimated sowing is put 3
                                        // months before the shifted end date.
                                        plot.PlotCrop.EstimatedSowingDate = currentEndDate.Value.AddMonths(-defaultDates.MonthsDifference);
                                    }
                                }
                                else
                                {
                                    if (plot.PlotCrop.SowingDate != null)
                                    {
                                        plot.PlotCrop.SowingDate = plot.PlotCrop.SowingDate.Value.AddYears(-1);
                                        plot.PlotCrop.EstimatedSowingDate = plot.PlotCrop.SowingDate;
                                    }
                                }
                            }

                            if (plotKind == PVPlotKinds.Main || plotKind == PVPlotKinds.Secondary)
                            {
                                plot.PlotCrop.HarvestingDate = currentEndDate;
                                plot.PlotCrop.EstimatedHarvestingDate = currentEndDate;
                            }
                            else
                            {
                                plot.PlotCrop.DestructionDate = currentEndDate;
                                plot.PlotCrop.EstimatedDestructionDate = currentEndDate;
                            }
                        }
                        else
                        {
                            switch (plotKind)
                            {
                                case (PVPlotKinds.Main):
                                    plot.PlotCrop.EstimatedHarvestingDate = defaultDates.HarvestingDate;
                                    break;

                                case (PVPlotKinds.Secondary):
                                    {
                                        // A non-perennial secondary crop has no destruction date.
                                        // A perennial one gets its date at the end of the method.
                                        if (plot.PlotCrop.IsCropPerennial == 0)
                                        {
                                            plot.PlotCrop.EstimatedDestructionDate = null;
                                        }

                                        if (plot.PlotCrop.SowingDate != null)
                                        {
                                            plot.PlotCrop.EstimatedHarvestingDate = plot.PlotCrop.SowingDate.Value.AddMonths(defaultDates.MonthsDifference);
                                        }
                                        else
                                        {
                                            // This relies on EstimatedSowingDate having been set
                                            // earlier, for example by the Secondary branch above.
                                            // If it is still null, .Value throws.
                                            plot.PlotCrop.EstimatedHarvestingDate = plot.PlotCrop.EstimatedSowingDate.Value.AddMonths(defaultDates.MonthsDifference);
                                        }

                                        break;
                                    }
                                default:
                                    plot.PlotCrop.HarvestingDate = null;
                                    if (plot.PlotCrop.SowingDate != null)
                                    {
                                        plot.PlotCrop.EstimatedDestructionDate = plot.PlotCrop.SowingDate.Value.AddMonths(defaultDates.MonthsDifference);
                                    }
                                    else
                                    {
                                        plot.PlotCrop.EstimatedDestructionDate = plot.PlotCrop.EstimatedSowingDate.Value.AddMonths(defaultDates.MonthsDifference);
                                    }

                                    // If the destruction date passes 31/12/N, the 3-month cycle is
                                    // moved back so that it ends on that day. Example: N=2024
                                    // gives sowing 30/09/2024 and destruction 31/12/2024.
                                    if (plot.PlotCrop.EstimatedDestructionDate > defaultDates.HarvestYearEndDate)
                                    {
                                        plot.PlotCrop.EstimatedSowingDate = defaultDates.HarvestYearEndDate.AddMonths(-defaultDates.MonthsDifference);
                                        plot.PlotCrop.EstimatedDestructionDate = defaultDates.HarvestYearEndDate;
                                    }

                                    break;
                            }
                        }
                    }
                }
            }

            // Perennial crops always end with the estimated destruction date 15/01/N+1, whatever
            // the calculation above produced.
            if (plot.PlotCrop.IsCropPerennial == 1)
            {
                plot.PlotCrop.EstimatedDestructionDate = defaultDates.PerennialCropDestructionDate;
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Extrait le code de la culture principale à partir du code de la culture annexe
        /// </summary>
        /// <param name="code">code de la culture annexe</param>
        /// <param name="pvPlotKindId">Id du type de parcelle</param>
        /// <returns>le code de la culture printemps</returns>
        public static string GetUndersownCode(string code, Int32 pvPlotKindId)
        {
            if (pvPlotKindId == (int)PVPlotKinds.PreviousUndersown)
            {
                // Previous and next undersown crops are told apart by their suffix: "#" for
                // previous, "$" for every other kind.
                return code + "#";
            }

            return code + "$";
        }

        /// <summary>
        /// Retourne si c'est une commune des DOM TOM
        /// </summary>
        /// <returns><see langword="true"/> si DomTom; <see langword="false"/> sinon.</returns>
        public static bool IsDomTom(City city)
        {
            return city != null && IsDomTomFromCityCode(city.RegionLevel2Code);
        }

        /// <summary>
        /// Retourne si c'est une commune des DOM TOM
        /// </summary>
        /// <returns><see langword="true"/> si DomTom; <see langword="false"/> sinon.</returns>
        public static bool IsDomTomFromCityCode(string regionLevel2Code)
        {
            // Only exact region codes match, as held by the list below.
            return GetDomTomRegionLevel2Code().Contains(regionLevel2Code);
        }

        /// <summary>
        /// Retourne les départements DOM Tom
        /// </summary>
        /// <returns>List de départements DOM Tom</returns>
        public static List<string> GetDomTomRegionLevel2Code()
        {
            return new List<string>() { "971", "972", "973", "974", "976" };
        }

        /// <summary>
        /// Calcul de l'âge du pré en fonction de la date de semis
        /// </summary>
        /// <param name="sowingDate">Date de semis</param>
        /// <param name="currentDate">Dernière date de calcul du stock</param>
        /// <returns>L'âge du pré en années (entier arrondi à l'unité inférieure)</returns>
        public static int CalculatePastureAge(DateTime sowingDate, DateTime currentDate)
        {
            // Index n-1 holds the last day of month n; -1 marks February, whose length depends on
            // the leap year and is resolved below.
            int[] lastDaysByMonth = new int[] { 31, -1, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
            int currentYearCorrection = 0;
            int nextYearCorrection = 0;

            // When the sowing day of month is later than the current day, the current month is not
            // yet a full month since the sowing anniversary, so one month of correction is needed.
            if (sowingDate.Day > currentDate.Day)
            {
                // -1 dans le tableau represente février
                currentYearCorrection = lastDaysByMonth[sowingDate.Month - 1];

                if (currentYearCorrection == -1)
                {
                    // On est en fevrier, soit c'est une année bissextile
                    if (DateTime.IsLeapYear(sowingDate.Year))
                    {
                        currentYearCorrection = 29;
                    }
                    else
                    {
                        currentYearCorrection = 28;
                    }
                }
            }

            // Only the presence of a correction matters, not the month length found above: any
            // non-zero value becomes a one-month shift. Example: sown 20/05/2018, current
            // 10/05/2023 gives 5 + 1 > 5, so the age is 2023 - 2019 = 4.
            if (currentYearCorrection != 0)
            {
                currentYearCorrection = 1;
            }

            // If the shifted sowing month is after the current month, the anniversary has not yet
            // been reached this year and one year is taken off. Example: sown 15/03/2020, current
            // 20/03/2023 gives 3 > 3 false, so the age is 3.
            if (sowingDate.Month + currentYearCorrection > currentDate.Month)
            {
                nextYearCorrection = 1;
            }
            else
            {
                nextYearCorrection = 0;
            }

            // The result is rounded down to whole years, and it is negative when the current date
            // is before the sowing date.
            return currentDate.Year - (sowingDate.Year + nextYearCorrection);
        }

        /// <summary>
        /// Change la culture de la parcelle en plantation
        /// </summary>
        /// <param name="plot">parcelle en cours d'édition</param>
        public static void ChangeOtherCropDataToPlanting(Common.Parcels.Plot.Plot plot)
        {
            plot.PlotCrop.AttachmentKind = AttachmentKind.Planting;
            plot.PlotCrop.SowingDate = null;
            plot.PlotCrop.DestructionDate = null;
            plot.PlotCrop.CropDestinationId = null;
            plot.PlotCrop.IsGrazedByDairyCows = false;
            plot.PlotCrop.RegrowthId = null;
            plot.PlotCrop.ResiduesId = null;
            plot.PlotCrop.NextCropId = null;
            plot.PlotCrop.IsSowingDateLocked = 1;
        }

        /// <summary>
        /// Change la plantation en autre culture.
        /// </summary>
        /// <param name="plot">Parcelle en cours d'édition</param>
        public static void ChangePlantingDataToOtherCrop(Common.Parcels.Plot.Plot plot)
        {
            plot.PlotCrop.AttachmentKind = AttachmentKind.Other;
            plot.PlantedGrapes?.Clear();
        }

        /// <summary>
        /// Change la date avec l'année choisi en paramètre.
        /// </summary>
        /// <param name="date">la date à mettre à jour</param>
        /// <param name="newYear">la nouvelle année</param>
        /// <returns>la date avec l'année en paramètre</returns>
        public static DateTime UpdateYear(DateTime date, int newYear)
        {
            // Same 29 February to 1 March rule as ConvertDate. A 29/02 kept in its own year is
            // rebuilt unchanged.
            if ((date.Year != newYear) && date.Month == 2 && date.Day == 29 && !DateTime.IsLeapYear(newYear))
            {
                return new DateTime(newYear, 3, 1);
            }
            else
            {
                return new DateTime(newYear, date.Month, date.Day);
            }
        }

        /// <summary>
        /// Ajoute yearDelta années à la date date
        /// </summary>
        /// <param name="date">la date</param>
        /// <param name="yearDelta">le n°des années à ajouter à la date</param>
        /// <returns>la date avec les années modifiées</returns>
        public static DateTime AddYears(DateTime date, int yearDelta)
        {
            // Year arithmetic goes through UpdateYear, so 29/02/2024 plus 1 year gives 01/03/2025,
            // where DateTime.AddYears would give 28/02/2025.
            var newYear = date.Year + yearDelta;

            return UpdateYear(date, newYear);
        }

        /// <summary>
        /// Décale toutes les dates de la culture d'un intervalle
        /// </summary>
        /// <param name="plotCrop"> Culture</param>
        /// <param name="value">Le décalage en années</param>
        public static void AddYears(PlotCrop plotCrop, int value)
        {
            // Sowing dates are left in place for perennial crops and plantings; only the
            // end-of-cycle dates are shifted for them.
            if (plotCrop.IsCropPerennial == 0 && plotCrop.AttachmentKind != AttachmentKind.Planting)
            {
                if (plotCrop.SowingDate.HasValue)
                {
                    plotCrop.SowingDate = AddYears(plotCrop.SowingDate.Value, value);
                }

                if (plotCrop.EstimatedSowingDate.HasValue)
                {
                    plotCrop.EstimatedSowingDate = AddYears(plotCrop.EstimatedSowingDate.Value, value);
                }
            }

            if (plotCrop.HarvestingDate.HasValue)
            {
                plotCrop.HarvestingDate = AddYears(plotCrop.HarvestingDate.Value, value);
            }

            if (plotCrop.EstimatedHarvestingDate.HasValue)
            {
                plotCrop.EstimatedHarvestingDate = AddYears(plotCrop.EstimatedHarvestingDate.Value, value);
            }

            if (plotCrop.DestructionDate.HasValue)
            {
                plotCrop.DestructionDate = AddYears(plotCrop.DestructionDate.Value, value);
            }

            if (plotCrop.EstimatedDestructionDate.HasValue)
            {
                plotCrop.EstimatedDestructionDate = AddYears(plotCrop.EstimatedDestructionDate.Value, value);
            }
        }

        /// <summary>
        /// Calcule les dates de la culture à l'année de la parcelle courante à partir des dates de la culture à l'année source
        /// et des dates par defaut de la culture à l'année courante
        /// </summary>
        /// <param name="plotCrop">la culture</param>
        /// <param name="srcYearId">l'année source</param>
        /// <param name="dstYearId">l'année courante</param>
        /// <param name="countryCode">code pays</param>
        public static void CalculateCopiedPlotDate(PlotCrop plotCrop, int srcYearId, int dstYearId, string countryCode)
        {
            if ((plotCrop.PVPlotKindId != (int)PVPlotKinds.Main) && (plotCrop.PVPlotKindId != (int)PVPlotKinds.Secondary))
            {
                return;
            }

            // Example: copying from 2022 to 2024 gives yearDelta = 2, so 01/10/2021 becomes
            // 01/10/2023.
            var yearDelta = dstYearId - srcYearId;

            AddYears(plotCrop, yearDelta);

            // in case the plot was't calculated at the dated year
            if (!plotCrop.EstimatedSowingDate.HasValue || !plotCrop.EstimatedHarvestingDate.HasValue)
            {
                InitializeEstimatedDates(plotCrop, dstYearId, countryCode);
            }
        }

        /// <summary>
        /// Initialise les dates estimées de la culture dans le cas où elles ne sont pas renseignées
        /// </summary>
        /// <param name="plotCrop"> culture</param>
        /// <param name="dstYearId">l'année courante</param>
        /// <param name="countryCode">code pays</param>
        public static void InitializeEstimatedDates(PlotCrop plotCrop, int dstYearId, string countryCode)
        {
            if ((plotCrop.PVPlotKindId != (int)PVPlotKinds.Main) && (plotCrop.PVPlotKindId != (int)PVPlotKinds.Secondary))
            {
                return;
            }

            var defaultDates = new PlotRule().GetCropDefaultDates(dstYearId, countryCode);

            if (plotCrop.PVPlotKindId == (int)PVPlotKinds.Main)
            {
                CalculateMainPlotWithoutCropDates(plotCrop, defaultDates, dstYearId);
            }
            else
            {
                CalculateSecondaryPlotWithoutCropDates(plotCrop, defaultDates, dstYearId);
            }
        }

        private static void CalculateSecondaryPlotWithoutCropDates(PlotCrop plotCrop, CropDefaultDates defaultDates, Int32 harvestYear)
        {
            if (!plotCrop.SowingDate.HasValue)
            {
                var mainFieldStartDate = defaultDates.SowingDate;
                plotCrop.EstimatedSowingDate = mainFieldStartDate.AddMonths(-defaultDates.MonthsDifference).AddDays(-defaultDates.DaysDifference);
                plotCrop.EstimatedHarvestingDate = mainFieldStartDate.AddDays(-defaultDates.DaysDifference);

                // The comparison ignores the year: only the day and month are compared with 01/07.
                if (DateHelper.IsLessThan(plotCrop.EstimatedSowingDate, defaultDates.HarvestYearStartDate, DateComparisonType.AccordingToMonthAndDay))
                {
                    plotCrop.EstimatedSowingDate = defaultDates.HarvestYearStartDate;
                }

                // The estimate is then forced into the harvest year, with 29/02 becoming 01/03.
                plotCrop.EstimatedSowingDate = UpdateYear(plotCrop.EstimatedSowingDate.Value, harvestYear);
            }
            else
            {
                // A real sowing date requires EstimatedSowingDate to be set as well, or .Value
                // throws.
                plotCrop.EstimatedSowingDate = UpdateYear(plotCrop.EstimatedSowingDate.Value, harvestYear);
                plotCrop.SowingDate = UpdateYear(plotCrop.SowingDate.Value, harvestYear);
            }

            if (!plotCrop.HarvestingDate.HasValue)
            {
                plotCrop.EstimatedHarvestingDate = plotCrop.EstimatedSowingDate.Value.AddMonths(defaultDates.MonthsDifference);

                // AddMonths can produce 29/02 in the sowing year, and that day does not exist in a
                // non-leap harvest year. It is then moved to 01/03 of the harvest year.
                if (plotCrop.EstimatedHarvestingDate.Value.Month == 2)
                {
                    if (plotCrop.EstimatedHarvestingDate.Value.Day == 29 && !DateTime.IsLeapYear(harvestYear))
                    {
                        plotCrop.EstimatedHarvestingDate = new DateTime(harvestYear, 3, 1);
                    }
                }
            }
            else
            {
                plotCrop.EstimatedHarvestingDate = UpdateYear(plotCrop.EstimatedHarvestingDate.Value, harvestYear);
                plotCrop.HarvestingDate = UpdateYear(plotCrop.HarvestingDate.Value, harvestYear);
            }
        }

        public static void CalculateMainPlotWithoutCropDates(PlotCrop plotCrop, CropDefaultDates defaultDates, Int32 harvestYear)
        {
            if (plotCrop.SowingDate.HasValue)
            {
                plotCrop.SowingDate = UpdateYear(plotCrop.SowingDate.Value, harvestYear);
            }

            if (plotCrop.EstimatedSowingDate.HasValue)
            {
                plotCrop.EstimatedSowingDate = UpdateYear(plotCrop.EstimatedSowingDate.Value, harvestYear);
            }
            else
            {
                plotCrop.EstimatedSowingDate = defaultDates.SowingDate;
            }

            if (plotCrop.HarvestingDate.HasValue)
            {
                plotCrop.HarvestingDate = UpdateYear(plotCrop.HarvestingDate.Value, harvestYear);
            }

            if (plotCrop.EstimatedHarvestingDate.HasValue)
            {
                plotCrop.EstimatedHarvestingDate = UpdateYear(plotCrop.EstimatedHarvestingDate.Value, harvestYear);
            }
            else
            {
                plotCrop.EstimatedHarvestingDate = defaultDates.HarvestingDate;
            }
        }

        /// <summary>
        /// Convertit la surface de la parcelle de son unitée d'origine à celle de l'affichage
        /// </summary>
        /// <param name="surface">La surface à convertir</param>
        /// <param name="domainPlotUnit">L'unité du domaine</param>
        /// <param name="plotSurfaceLookupUnit">L'unité de surface de la parcelle</param>
        /// <returns>La surface convertie</returns>
        public static decimal? ConvertPlotSurface(decimal? surface, LookupUnit domainPlotUnit, LookupUnit plotSurfaceLookupUnit)
        {
            if (plotSurfaceLookupUnit == null || plotSurfaceLookupUnit.Id.IsNullOrEmpty() || surface == null)
            {
                return null;
            }

            if (domainPlotUnit.Id == plotSurfaceLookupUnit.Id)
            {
                return surface;
            }
            else
            {
                return UnitHelper.ConvertBetweenUnits(domainPlotUnit, plotSurfaceLookupUnit, surface);
            }
        }

        /// <summary>
        /// Retourner l'identifiant de la ressource d'une image au format IconeParcelle***** (Tels que IconeParcellePrincipale, IconeParcelleSuivante, etc.)
        /// </summary>
        /// <param name="pvPlotKind">genre de la parcelle</param>
        /// <returns>l'identifiant de la ressource de l'image associée à la parcelle</returns>
        public static string GetImageResouceId(PVPlotKinds pvPlotKind)
        {
            string imageResourceId;

            // Unknown kinds, ZTHA included, fall back to the main-plot icon.
            switch (pvPlotKind)
            {
                case PVPlotKinds.Main:
                default:
                    {
                        imageResourceId = "IconeParcellePrincipale";
                        break;
                    }

                case PVPlotKinds.Secondary:
                    {
                        imageResourceId = "IconeParcelleSecondaire";
                        break;
                    }

                case PVPlotKinds.PreviousUndersown:
                    {
                        imageResourceId = "IconeParcellePrecedente";
                        break;
                    }

                case PVPlotKinds.NextUndersown:
                    {
                        imageResourceId = "IconeParcelleSuivante";
                        break;
                    }
            }

            return imageResourceId;
        }

        /// <summary>
        /// Retourne la version longue du nom du type de parcelle
        /// </summary>
        /// <param name="pvPlotKind">Type de parcelle</param>
        /// <returns>Le nom du type parcelle</returns>
        public static string GetLongPVPlotKindLabel(PVPlotKinds pvPlotKind)
        {
            switch (pvPlotKind)
            {
                case PVPlotKinds.Main:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.LongMainCrop");
                case PVPlotKinds.Secondary:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.LongSecondaryCrop");
                case PVPlotKinds.PreviousUndersown:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.LongPreviousUndersownCrop");
                case PVPlotKinds.NextUndersown:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.LongNextUndersownCrop");
                case PVPlotKinds.ZTHA:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.Trace");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Retourne l'id de l'image associée au type de la parcelle
        /// </summary>
        /// <param name="images">Liste d'images</param>
        /// <param name="plotKind">Le type de la parcelle</param>
        /// <returns>L'identifiant de l'image</returns>
        public static Guid GetImageId(IEnumerable<Image> images, PVPlotKinds plotKind)
        {
            var imageResourceId = PlotRule.GetImageResouceId(plotKind);

            // First throws if no image carries the resource id for this kind.
            return images.First(item => item.IdResource == imageResourceId).Id;
        }

        /// <summary>
        /// Retourne la colonne de titre pour une colonne de diagnostic
        /// </summary>
        /// <param name="diagnosisCategory">Catégorie de diagnostic.</param>
        /// <returns>Message associé à la catégorie de diagnostic.</returns>
        public static string GetHeaderDiagnosisColumn(DiagnosisCategory diagnosisCategory)
        {
            switch (diagnosisCategory)
            {
                case DiagnosisCategory.Phyto:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PhytoDiagnosis");
                case DiagnosisCategory.Ferti:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.FertiDiagnosis");
                case DiagnosisCategory.PAC:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PACDiagnosis");
                case DiagnosisCategory.OADPhyto:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.OADPhytoDiagnosis");
                case DiagnosisCategory.Specification:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SpecificationDiagnosis");
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Retourne le message décrivant le nombre de parcelles à avertissement 
        /// </summary>
        /// <param name="diagnosisCategory">Catégorie de diagnostic</param>
        /// <param name="warningCounter">Nombre de parcelle à avertissement</param>
        /// <returns> message décrivant le nombre de parcelles à avertissement </returns>
        public static string GetDiagnosisWarningPlotsCount(DiagnosisCategory diagnosisCategory, int warningCounter)
        {
            // A count of exactly 1 uses the singular message. Any other count, 0 included, uses
            // the plural message formatted with the number.
            if (warningCounter == 1)
            {
                if (diagnosisCategory == DiagnosisCategory.PAC || diagnosisCategory == DiagnosisCategory.OADPhyto)
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.OneFieldContainsAlerts");
                }
                else if (diagnosisCategory == DiagnosisCategory.Ferti)
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.OneFieldContainsAlertsFerti");
                }
                else if (diagnosisCategory == DiagnosisCategory.Specification)
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.OneFieldContainsAlertsSpecification");
                }
                else
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.OneFieldContainsAlertsPhyto");
                }
            }
            else
            {
                if (diagnosisCategory == DiagnosisCategory.PAC || diagnosisCategory == DiagnosisCategory.OADPhyto)
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.NFieldsContainsAlerts", warningCounter);
                }
                else if (diagnosisCategory == DiagnosisCategory.Ferti)
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.NFieldsContainsAlertsFerti", warningCounter);
                }
                else if (diagnosisCategory == DiagnosisCategory.Specification)
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.NFieldsContainsAlertsSpecification", warningCounter);
                }
                else
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.NFieldsContainsAlertsPhyto", warningCounter);
                }
            }
        }

        /// <summary>
        /// Retourne s'il faut initialiser ou non les dates reliques pour une culture.
        /// </summary>
        /// <returns>True si l'initialisation est nécessaire, false dans le cas contraire.</returns>
        public static RightType GetRemainsDataRightType(PVPlotKinds pvPlotKind, Guid? fertiPlotCropId, string mainFormulaNCode)
        {
            /* Les données reliques ne sont éditables que pour les parcelles principales et secondaires, qui ont une méthode de calcul N qui les utilise */
            if ((pvPlotKind == PVPlotKinds.Main || pvPlotKind == PVPlotKinds.Secondary) &&
                !fertiPlotCropId.IsNullOrEmpty() && FertiMethodRule.IsMethodUsedRemains(mainFormulaNCode))
            {
                return RightType.Field;
            }

            return RightType.None;
        }

        /// <summary>
        /// Calcul le nombre de dose d'avant intrant corrigé
        /// </summary>
        /// <param name="advisedDoseBeforeIntake">Dose d'avant intrant logiciel</param>
        /// <param name="plannedRemains">Reliquats prévus</param>
        /// <param name="correctedRemains">Reliquats corrigés</param>
        /// <param name="appCoeffUse">Coefficient d'utilisation</param>
        /// <returns>Dose d'avant intrant corrigé.</returns>
        public static int CalcCorrectedDoseBeforeIntake(decimal? advisedDoseBeforeIntake, decimal? plannedRemains, int? correctedRemains, decimal? appCoeffUse)
        {
            if (advisedDoseBeforeIntake == null)
            {
                return 0;
            }
            if (correctedRemains == null)
            {
                // With no corrected remains, the advised dose is used, rounded and floored at 0.
                return Math.Max(0, (int)Math.Round(advisedDoseBeforeIntake.Value, 0, MidpointRounding.AwayFromZero));
            }

            decimal dose;

            if (appCoeffUse != null)
            {
                // The remains are converted into dose through the use coefficient. Example:
                // advised 100, planned 30, corrected 50, coefficient 0.5 gives 100 + 60 - 100 =
                // 60. A coefficient of 0 throws a DivideByZeroException.
                dose = advisedDoseBeforeIntake.Value + (plannedRemains ?? 0) / appCoeffUse.Value - correctedRemains.Value / appCoeffUse.Value;
            }
            else
            {
                dose = advisedDoseBeforeIntake.Value + (plannedRemains ?? 0) - correctedRemains.Value;
            }

            // Rounding is away from zero and negative doses are floored at 0. Example: 12.5 gives
            // 13, and -4 gives 0.
            return Math.Max(0, (int)Math.Round(dose, 0, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Retourne le droit sur la Dose avant intrant
        /// </summary>
        /// <param name="plot">Parcelle</param>
        /// <returns>Droit sur la Dose avant intrant</returns>
        public static RightType GetDoseBeforeIntakeRightType(Common.Parcels.Plot.Plot plot)
        {
            // The dose can be recalculated only when the fertilisation crop is the plot crop and
            // both use the same main N formula.
            if (plot.PlotCrop.CropId.IsNullOrEmpty() || plot.PlotFertiData.FertiPlotCropId.IsNullOrEmpty())
            {
                return RightType.None;
            }

            if (object.Equals(plot.PlotCrop.CropId, plot.PlotFertiData.FertiPlotCropId) &&
                string.Equals(plot.PlotDescription.PlotNResult.MainFormulaCode, plot.PlotFertiData.MainFormulaCode))
            {
                return RightType.Recalculate;
            }

            return RightType.None;
        }

        /// <summary>
        /// Contrôle les parcelles sélectionnées pour l'action nouvelle parcelle.
        /// </summary>
        /// <param name="haveDifferentFarmGroups">Les parcelles ont différents groupes d'exploration.</param>
        /// <param name="haveDifferentSurfaceUnits">Les parcelles ont différents unités de surface.</param>
        /// <returns>Résultat de la vérification.</returns>
        public static BusinessResult CheckPlotsForAddAction(bool haveDifferentFarmGroups, bool haveDifferentSurfaceUnits)
        {
            var businessResult = new BusinessResult();

            if (haveDifferentFarmGroups)
            {
                businessResult.Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, ApplicationResources.Instance.GetString("Core.Action.Message.SameFarmGroupsRequired"));
            }

            if (haveDifferentSurfaceUnits)
            {
                businessResult.Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, ApplicationResources.Instance.GetString("Core.Action.Message.SameSurfaceUnitsRequired"));
            }

            return businessResult;
        }

        /// <summary>
        /// Retourne la liste des cadastraux à mettre à jour sur toutes les parcelles secondaires,
        /// en fonction des nouveaux cadastraux savisis sur la parcelle.
        /// Si nouveauté alors ajoute cadastral à la liste à mettre à jour sur cette parcelle secondaire.
        /// Si suppression alors supprime cadastral de la liste à mettre à jour sur cette parcelle secondaire.
        /// </summary>
        /// <param name="oldPlot">Ancienne parcelle.</param>
        /// <param name="updatingPlot">Parcelle.</param>
        /// <param name="secondaryPlots">Parcelles secondaires à mettre à jour avec nouveaux cadastraux.</param>
        /// <returns>Liste de cadastraux à mettre à jour pour chaque parcelle secondaire.</returns>
        public static List<CadastralToUpdate> ListCadastralToUpdate(
            Common.Parcels.Plot.Plot oldPlot,
            Common.Parcels.Plot.Plot updatingPlot,
            PlotCollection secondaryPlots)
        {
            var cadastralsToUpdate = new List<CadastralToUpdate>();
            if (secondaryPlots?.Count > 0)
            {
                // Si l'ID de la culture secondaire est le même que l'ID de la parcelle principale, c'est qu'une culture secondaire est sauvegardée.
                // Il faut donc comparer les cadastraux de son ancienne version avec sa nouvelle version.
                if (oldPlot?.PlotCadastralPlots != null)
                {
                    // Changes are carried over only when both versions are the same plot, compared
                    // by Id.
                    if (updatingPlot?.PlotCadastralPlots != null
                        && GuidHelper.IsEqual(oldPlot.Id, updatingPlot.Id))
                    {
                        // These Where queries are deferred and run again for each secondary plot.
                        var addedPlotCadastralPlots = updatingPlot.PlotCadastralPlots.Where(item =>
                            !oldPlot.PlotCadastralPlots
                                .Select(item2 => item2.CadastralPlot.Id)
                                .Contains(item.CadastralPlot.Id));

                        var deletedCadastralPlotIds = oldPlot.PlotCadastralPlots.Where(item =>
                                !updatingPlot.PlotCadastralPlots
                                    .Select(item2 => item2.CadastralPlot.Id)
                                    .Contains(item.CadastralPlot.Id))
                            .Select(item => item.CadastralPlot.Id);

                        if (addedPlotCadastralPlots.Any() || deletedCadastralPlotIds.Any())
                        {
                            foreach (var secondaryPlot in secondaryPlots)
                            {
                                // Une culture secondaire peut étendre son cadastre au maximum sur la superficie de la principale.
                                // Besoin de connaître les cadastraux de la secondaire pour savoir combien il faut ajouter au cumul,
                                // pour le calcul de nettoyage des cadastraux supérieurs à la superficie.
                                CompleteCadastralToUpdate(cadastralsToUpdate, addedPlotCadastralPlots, deletedCadastralPlotIds, secondaryPlot);
                            }
                        }
                    }
                }
            }

            return cadastralsToUpdate;
        }

        private static void CompleteCadastralToUpdate(List<CadastralToUpdate> cadastralsToUpdate,
            IEnumerable<PlotCadastralPlot> addedPlotCadastralPlots,
            IEnumerable<Guid> deletedCadastralPlotIds,
            Common.Parcels.Plot.Plot secondaryPlot)
        {
            var cadastralToUpdate = new CadastralToUpdate()
            {
                Plot = secondaryPlot
            };

            // A deletion is recorded only for the cadastral plots this secondary plot actually
            // holds.
            foreach (var deletedCadastralPlotId in deletedCadastralPlotIds)
            {
                if (secondaryPlot.PlotCadastralPlots.Any(item => object.Equals(item.CadastralPlot.Id, deletedCadastralPlotId)))
                {
                    cadastralToUpdate.DeletedCadastralPlotIds.Add(deletedCadastralPlotId);
                }
            }

            if (addedPlotCadastralPlots.Any())
            {
                // Cadastral plots the secondary plot already holds are skipped, so no duplicates
                // are added.
                var canAddNewCadastrals = addedPlotCadastralPlots
                    .Where(item => !secondaryPlot.PlotCadastralPlots.Select(item2 => item2.CadastralPlot.Id)
                        .Contains(item.CadastralPlot.Id));

                if (canAddNewCadastrals.Any())
                {
                    // Si le cumul est dépassé, indique 0 comme superficie travaillée pour tous les nouveaux cadastraux.
                    // Il sera obligatoire de saisir une valeur supérieur à 0 sur les superficies travaillées des cadastraux de la secondaire
                    // pour enregistrer en toute cohérence avec la principale.
                    var nextCumulCadastralArea = secondaryPlot.PlotSurfaces.Surface - secondaryPlot.PlotCadastralPlots
                        .Where(item => !cadastralToUpdate.DeletedCadastralPlotIds.Contains(item.CadastralPlot.Id))
                        .Sum(item => item.WorkedArea);
                    var newCumulCadastralArea = canAddNewCadastrals.Sum(item => item.WorkedArea);

                    foreach (var cadastralPlotMainToAdd in canAddNewCadastrals)
                    {
                        // Each secondary plot receives its own copy, so worked areas set to 0 here
                        // do not change the main plot's entries.
                        var cadastralPlotSecondaryToAdd = cadastralPlotMainToAdd.DeepCopy();

                        // The test applies to the whole batch: if the added plots together exceed
                        // the free surface, every added plot gets a worked area of 0, not just the
                        // excess. Example: free 2, added 1.5 + 1 gives 0 for both.
                        if (newCumulCadastralArea > nextCumulCadastralArea)
                        {
                            cadastralPlotSecondaryToAdd.WorkedArea = 0;
                        }

                        cadastralToUpdate.AddedPlotCadastralPlots.Add(cadastralPlotSecondaryToAdd);
                    }
                }
            }

            // Secondary plots with nothing to change are left out of the result.
            if (cadastralToUpdate.AddedPlotCadastralPlots.Any() || cadastralToUpdate.DeletedCadastralPlotIds.Any())
            {
                cadastralsToUpdate.Add(cadastralToUpdate);
            }
        }

        /// <summary>
        /// Supprime les cadastraux devenus obsolètes et ajoute les nouveaux cadastraux
        /// sur les parcelles secondaires qui sont stockées dans la liste des cadastraux à mettre à jour.
        /// </summary>
        /// <param name="cadastralsToUpdate">cadastraux à mettre à jour pour chaque parcelle.</param>
        /// <returns>Les parcelles mises à jour.</returns>
        public static PlotCollection ApplyCadastralToUpdate(List<CadastralToUpdate> cadastralsToUpdate)
        {
            var updatedSecondaryPlots = new PlotCollection();
            if (cadastralsToUpdate != null)
            {
                foreach (var cadastralToUpdate in cadastralsToUpdate)
                {
                    var secondaryPlot = cadastralToUpdate.Plot;
                    if (secondaryPlot != null)
                    {
                        // Each listed plot is returned even if its update changes nothing.
                        updatedSecondaryPlots.Add(secondaryPlot);
                        // Deletions are applied before additions.
                        secondaryPlot.PlotCadastralPlots
                            .RemoveAll(item => cadastralToUpdate.DeletedCadastralPlotIds.Contains(item.CadastralPlot.Id));
                        secondaryPlot.PlotCadastralPlots.AddRange(cadastralToUpdate.AddedPlotCadastralPlots);
                    }
                }
            }

            return updatedSecondaryPlots;
        }

        /// <summary>
        /// Retourne le droit correspondant au libellé du paramètre de date.
        /// </summary>
        /// <param name="dateFilterLabel">Le libellé du paramètre de date.</param>
        /// <returns>Le droit correspodant au paramètre de date dans le code SQL des éditions.</returns>
        public static RightType GetDateFilterLabelRightType(string dateFilterLabel)
        {
            if (!string.IsNullOrEmpty(dateFilterLabel))
            {
                return RightType.Field;
            }
            return RightType.None;
        }

        /// <summary>
        /// Retourne le droit correspodant au paramètre de date dans le code SQL des éditions.
        /// </summary>
        /// <param name="dateFilterLabelRightType">Le libellé du paramètre de date.</param>
        /// <returns>Le droit à utiliser pour le paramètre de date dans le code SQL des éditions.</returns>
        public static RightType GetFilterDateRightType(RightType dateFilterLabelRightType)
        {
            // The date filter right is the inverse of the label right: it becomes Field when the
            // label has no right.
            if (dateFilterLabelRightType != RightType.Field)
            {
                return RightType.Field;
            }

            return RightType.None;
        }

        /// <summary>
        /// récupère le depot de fumier résultant de la fusion des dépôts de fumier des parcelles principales sélectionnées
        /// </summary>
        /// <param name="mergingPlots">liste des parcelles fusionnantes</param>
        /// <returns>le résultat de la fusion des deux dépôts</returns>
        public static ManureDeposit GetMergeManureDeposit(IEnumerable<Common.Parcels.Plot.Plot> mergingPlots)
        {
            var mergedManureDeposit = new ManureDeposit();

            if (mergingPlots.Any())
            {
                // Deposits are merged only when every plot is a main plot. Otherwise an empty
                // deposit is returned.
                if (mergingPlots.Count(item => item.PlotCrop.PVPlotKindId == (int)PVPlotKinds.Main) == mergingPlots.Count())
                {
                    // The merge keeps the earliest deposit date and the latest removal date.
                    mergedManureDeposit.DepositDate = mergingPlots.Where(item => item.ManureDeposit?.DepositDate != null)
                        .Select(item => item.ManureDeposit.DepositDate).OrderBy(item => item).FirstOrDefault();

                    mergedManureDeposit.RemovalDate = mergingPlots.Where(item => item.ManureDeposit?.RemovalDate != null)
                        .Select(item => item.ManureDeposit.RemovalDate).OrderBy(item => item).LastOrDefault();

                    // A plot without a ManureDeposit counts as having no effluent.
                    var effluentsToMerge = mergingPlots.Select(item => item.ManureDeposit?.Effluent).Distinct();

                    if (effluentsToMerge.Count() == 1)
                    {
                        mergedManureDeposit.Effluent = effluentsToMerge.First();
                    }
                    else
                    {
                        // Empty effluent texts are dropped, the rest are joined with spaces, and
                        // the result is cut to 100 characters.
                        mergedManureDeposit.Effluent = string.Join(" ", effluentsToMerge.Where(item => !string.IsNullOrEmpty(item)).ToArray());
                        var maxLength = 100;
                        if (mergedManureDeposit.Effluent.Length > maxLength)
                        {
                            mergedManureDeposit.Effluent = mergedManureDeposit.Effluent.Substring(0, maxLength);
                        }
                    }
                }
            }

            return mergedManureDeposit;
        }

        /// <summary>
        /// Contrôle si Mileos doit être activé à partir des données OAD et de l'espèce principale
        /// </summary>
        /// <returns><see langword="true"/> si Mileos doit être activé; <see langword="false"/> sinon.</returns>
        public static bool IsOADMileosEnabled(IList<int> oadPhytoKindIds, PVPlotKinds pvPlotKind, string botanicalSpeciesCode)
        {
            // Mileos is enabled only for main or secondary plots of species "ZDS" when phyto tool
            // kind 5 is active.
            if (oadPhytoKindIds.IsNotNullOrEmpty() && oadPhytoKindIds.Contains(5))
            {
                if (pvPlotKind == PVPlotKinds.Main || pvPlotKind == PVPlotKinds.Secondary)
                {
                    return botanicalSpeciesCode == "ZDS";
                }
            }

            return false;
        }

        /// <summary>
        /// Nettoie les types d'IAE masqués sélectionnés sur les parcelles.
        /// </summary>
        /// <param name="plots">Parcelles contrôlées.</param>
        /// <param name="iaeKinds">Types d'IAE contrôlés.</param>
        public static void ClearHiddenIaeKind(IEnumerable<Common.Parcels.Plot.Plot> plots, IReadOnlyDictionary<int, LookupIAEKind> iaeKinds)
        {
            foreach (var plotPac in plots.Select(item => item.PlotPAC).Where(item => item != null))
            {
                // An IAEKindId missing from the dictionary throws a KeyNotFoundException.
                if (plotPac.IAEKindId != null && !iaeKinds[plotPac.IAEKindId.Value].IsVisible)
                {
                    plotPac.IAEKindId = null;
                }
            }
        }

        /// <summary>
        /// Fournit le résultat du contrôle d'une correction de pluie mileos
        /// </summary>
        /// <param name="corrections">Corrections de pluie Mileos à vérifier.</param>
        /// <param name="checkIndex">Position de la correction à vérifier.</param>
        /// <returns>Résultat de la vérification.</returns>
        public static BusinessResult CheckPlotMileosRainCorrection(
            IReadOnlyList<PlotMileosRainCorrection> corrections,
            int checkIndex)
        {
            var businessResult = new BusinessResult();
            var toCheck = corrections[checkIndex];

            // Two corrections clash when they share a day and month, whatever their year. Entries
            // are compared by reference.
            if (corrections.Where(item => item != toCheck)
                .Any(item => DateHelper.ComparesDates(item.Date, toCheck.Date, DateComparisonType.AccordingToMonthAndDay) == 0))
            {
                businessResult.AddError(
                    () => toCheck.Date,
                    BusinessErrorKindsPV.FieldRef.Required,
                    "Core.Parcels.Plot.Message.RainCorrectionDateUnicity");
            }

            return businessResult;
        }

        /// <summary>
        /// Initialisation des données de la correction de pluie. Ne doit pas faire appel aux referentiels.
        /// </summary>
        /// <param name="rainCorrection">donnée à initialiser.</param>
        public static void InitializePlotMileosRainCorrection(PlotMileosRainCorrection rainCorrection)
        {
            if (rainCorrection == null)
            {
                return;
            }

            rainCorrection.Date = DateTime.Now.Date;
        }

        /// <summary>
        /// Indique si la parcelle passée en entrée est labourée ou pas
        /// </summary>
        /// <param name="plot">Parcelle</param>
        /// <returns>Si la parcelle est labourée (<c>true</c>); sinon <c>false</c></returns>
        public static bool IsPlowing(Common.Parcels.Plot.Plot plot)
        {
            if (plot.PlotDescription.FarmingPracticeId.HasValue)
            {
                return plot.PlotDescription.FarmingPracticeId.GetValueOrDefault() == FarmingPractice.Plowing;
            }

            return false;
        }

        /// <summary>
        /// Calcul de la dose apres intrant de la parcelle
        /// </summary>
        /// <param name="data">donnée de fertilisation de la parcelle</param>
        /// <param name="plotCorrectedRemains">reliquats corrigés de la parcelle</param>
        /// <returns>la dose de la parcelle après l'application des intrants</returns>
        public static decimal? CalcPlotDoseAfterIntake(PlotFertiData data, decimal? plotCorrectedRemains)
        {
            // Missing doses count as 0. The remains correction applies only when corrected remains
            // are given. Example: 150 - 40 - 60 + (30 - 50) gives 30, which can be negative.
            return data.NDoseBeforeIntake.GetValueOrDefault() - data.NRealizedOrganicIntakeDose.GetValueOrDefault()
                - data.NRealizedMineralIntakeDose.GetValueOrDefault()
                + (plotCorrectedRemains.HasValue ? data.PlannedRemains.GetValueOrDefault() - plotCorrectedRemains.Value : 0);
        }

        /// <summary>
        /// retourne si le domaine est lié a un pays où l'interface d'agriculture bio conduite est soumise
        /// à une loi
        /// </summary>
        /// <param name="countryCode">code du pays</param>
        /// <returns>si l'option organic agriculture control est fallut </returns>
        public static bool IsOrganicAgricultureConductManagedCountry(string countryCode)
        {
            var managedCountries = new HashSet<string>
            {
                "FR",
                "BE",
                "IT",
                "ES",
                "PT",
                "RO",
                "GB"
            };
            return managedCountries.Contains(countryCode);
        }
    }
}
