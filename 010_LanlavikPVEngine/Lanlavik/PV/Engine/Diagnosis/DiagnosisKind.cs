using System;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Engine.Diagnosis
{
    /// <summary>
    /// The diagnoses, one bit each (a request combines them); the number is also the id of the kind in
    /// PV_System.DiagnosisKind, and the attribute gives the category whose service runs it. The action-level
    /// fertilizing kinds keep the numbers the fertilizing action diagnosis tests (2^18, 2^20, 2^28, 2^29), and the
    /// two Farmstar kinds fit in an int (the Farmstar diagnosis compares them as ints).
    /// </summary>
    [Flags]
    public enum DiagnosisKind : long
    {
        None = 0,

        [MasterEnumValue(DiagnosisCategory.Phyto)]
        PhytoSupplyAuthorization = 1L << 2,
        [MasterEnumValue(DiagnosisCategory.Phyto)]
        PhytoApprovalDose = 1L << 3,
        [MasterEnumValue(DiagnosisCategory.Phyto)]
        PhytoActionApplicationMaxNumber = 1L << 4,
        [MasterEnumValue(DiagnosisCategory.Phyto)]
        PhytoActionAdvisedApplicationPeriod = 1L << 5,
        [MasterEnumValue(DiagnosisCategory.Phyto)]
        PhytoReentryDelay = 1L << 6,
        [MasterEnumValue(DiagnosisCategory.Phyto)]
        PhytoActiveSubstance = 1L << 7,
        [MasterEnumValue(DiagnosisCategory.Phyto)]
        PhytoActionZnt = 1L << 8,
        [MasterEnumValue(DiagnosisCategory.Phyto)]
        PhytoTankMixture = 1L << 9,
        [MasterEnumValue(DiagnosisCategory.Phyto)]
        MileoLowVolume = 1L << 10,
        [MasterEnumValue(DiagnosisCategory.Phyto)]
        MileoMinimalDose = 1L << 11,

        [MasterEnumValue(DiagnosisCategory.Specification)]
        SpecificationPlot = 1L << 12,

        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        IntakeDose = 1L << 13,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        FertiCeiling = 1L << 14,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        BalanceSheetsNonCompliance = 1L << 15,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        DifferentSpecies = 1L << 16,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        FarmersResidueOrigin = 1L << 17,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        LandUseObservation = 1L << 19,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        FertiPlotSupplyValidation = 1L << 21,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        SupplyValidation = 1L << 18,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        FertiPlotOutputQuantity = 1L << 22,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        FertilizingAdviceMissing = 1L << 20,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        PlantProductionOutputQuantity = 1L << 23,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        FertiPlotPlantProductionOutputQuantity = 1L << 24,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        FertiPlotDoseDatasCheck = 1L << 25,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        FertiPlotDoseDatasConsistencyCheck = 1L << 26,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        FertiPlotSumSurfacesCheck = 1L << 27,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        FertiPlotEfficiencyCoefficientCheck = 1L << 30,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        FertiPlotHarvestingDateFromHarvestYearCheck = 1L << 31,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        ActionSchedulingFertSpreadingDaysCheck = 1L << 28,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        ActionSchedulingCatchCropIntakesDateCheck = 1L << 29,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        FertiPlotSpreadingDaysCheck = 1L << 32,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        FertiFertiPlotSpreadingDaysCheck = 1L << 33,

        [MasterEnumValue(DiagnosisCategory.PAC)]
        FarmPAC = 1L << 34,
        [MasterEnumValue(DiagnosisCategory.PAC)]
        PlotData = 1L << 35,
        [MasterEnumValue(DiagnosisCategory.PAC)]
        IsletData = 1L << 36,
        [MasterEnumValue(DiagnosisCategory.PAC)]
        PlotsGeometry = 1L << 37,
        [MasterEnumValue(DiagnosisCategory.PAC)]
        PlotOtherData = 1L << 38,
        [MasterEnumValue(DiagnosisCategory.PAC)]
        IsletsGeometry = 1L << 39,
        [MasterEnumValue(DiagnosisCategory.PAC)]
        IsletOtherData = 1L << 40,

        [MasterEnumValue(DiagnosisCategory.OAD)]
        OADPhytoDiagnosis = 1L << 41,
        [MasterEnumValue(DiagnosisCategory.OAD)]
        OADFarmstar = 1L << 0,
        [MasterEnumValue(DiagnosisCategory.OAD)]
        FarmstarFertiDiagnosis = 1L << 1,
        [MasterEnumValue(DiagnosisCategory.OAD)]
        OADAvisio = 1L << 42,
        [MasterEnumValue(DiagnosisCategory.OAD)]
        AvisioPlot = 1L << 43,
        [MasterEnumValue(DiagnosisCategory.OAD)]
        Atlas = 1L << 44,
        [MasterEnumValue(DiagnosisCategory.OAD)]
        AtlasPlot = 1L << 45,
        [MasterEnumValue(DiagnosisCategory.OAD)]
        MileosPlot = 1L << 46,
        [MasterEnumValue(DiagnosisCategory.OAD)]
        MileosSoilPrescription = 1L << 47,
        [MasterEnumValue(DiagnosisCategory.OAD)]
        PrevilisPlot = 1L << 48,
        [MasterEnumValue(DiagnosisCategory.OAD)]
        MIL_CReseauMileos_Release = 1L << 49,
        [MasterEnumValue(DiagnosisCategory.OAD)]
        MIL_EDataMileosAPI_Checking = 1L << 50,

        [MasterEnumValue(DiagnosisCategory.SupplyApproval)]
        NegativeSupplyStock = 1L << 51,
        [MasterEnumValue(DiagnosisCategory.SupplyApproval)]
        SupplyOnActionConsistency = 1L << 52,
        [MasterEnumValue(DiagnosisCategory.SupplyApproval)]
        Supply = 1L << 53,
        // Names the supply, fertilizing and economic screens use; the next free bits.
        Empty = 18014398509481984,
        ExportEgaFarmstar = 36028797018963968,
        F_FERTI_OAD_INVALID = 72057594037927936,
        NManureSpecifications = 144115188075855872,
        Nf = 288230376151711744,
        Oad = 576460752303423488,
        Specification = 1152921504606846976,
        SpecificationByFertiplot = 2305843009213693952,
        // The ferti checks the action module names: the effective dose and the negative cut (the last two bits); the
        // supply screens' name of the supply check on an action, and no check.
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        EffectiveDoseAndCoeff = 1L << 62,
        [MasterEnumValue(DiagnosisCategory.Fertilizing)]
        NegativeCut = 1L << 63,
        /// <summary>The supply check on an action (the supply screens' name of <see cref="SupplyOnActionConsistency"/>).</summary>
        SupplyOnActionConsistencyCheck = SupplyOnActionConsistency,
        /// <summary>No check named.</summary>
        Unspecified = None,
        // The plot and islet screens' names of the diagnosis they show: none; the PAC diagnoses of the plots' data
        // (Pac, Data, with PAC data) and geometry (Map, with PAC geometry), of the islets' geometry and data; the
        // specification diagnosis of the plots and the Mileos diagnosis of a plot.
        NoDiagnosis = None,
        Pac = PlotData,
        Data = PlotData,
        PACDiagnosticWithPACData = PlotData,
        Map = PlotsGeometry,
        PACDiagnosticWithPACGeometry = PlotsGeometry,
        IsletMap = IsletsGeometry,
        IsletPACDiagnosticWithPACGeometry = IsletsGeometry,
        IsletPACDiagnosticWithPACData = IsletData,
        SpecificationDiagnosis = SpecificationPlot,
        SpecificationDiagnosisForm = SpecificationPlot,
        Mileos = MileosPlot,
        // The plot screen's names of kinds written above: the ceiling of the fertilizing, and the number of spray passes (the
        // number of applications of a product).
        FertiCeilingDiagnosis = FertiCeiling,
        SprayNumberOfPasses = PhytoActionApplicationMaxNumber,
        // The OAD phyto validation's kinds of its MesPhyto, Cushion, Meteus and BIO tools: no bit is left, so each names
        // the phyto OAD diagnosis (the one the OAD validity check runs).
        OADMesPhyto = OADPhytoDiagnosis,
        OADCushion = OADPhytoDiagnosis,
        OADMeteus = OADPhytoDiagnosis,
        OADBIO = OADPhytoDiagnosis,
        // The settings' names of the diagnoses (the client's diagnosis manager turns the diagnosis settings into kinds
        // with them; the mobile diagnosis ties the same settings to the same kinds): the phyto checks, the
        // specification diagnosis, the minimal dose, and the spreading days check of the fertilizing applications.
        ApplicationMaxNumber = PhytoActionApplicationMaxNumber,
        ApprovedDose = PhytoApprovalDose,
        DAR = PhytoActionAdvisedApplicationPeriod,
        Mixtures = PhytoTankMixture,
        ReentryDelay = PhytoReentryDelay,
        SupplyAuthorization = PhytoSupplyAuthorization,
        ZNT = PhytoActionZnt,
        ActiveSubstance = PhytoActiveSubstance,
        SpecificationDisgnostics = SpecificationPlot,
        MinimalDose = MileoMinimalDose,
        ApplicationFertilizingOrIrrigation = ActionSchedulingFertSpreadingDaysCheck,
        // The public holiday and eve-of-holiday days of that spreading days check (the diagnosis manager turns them on
        // together with it, by OR).
        EvePublicHoliday = ActionSchedulingFertSpreadingDaysCheck,
        PublicHoliday = ActionSchedulingFertSpreadingDaysCheck,
        // The plot screen's names: the OTGU tool's diagnosis of the OAD phyto validation (the phyto OAD diagnosis, as
        // its other tools), and the Mileos diagnosis that moves the user to the result tab.
        OTGU_FolderDiagnosisDone = OADPhytoDiagnosis,
        MileosDiagnosticWithPACData = MileosPlot,
        MileosDiagnosticWithPACGeometry = MileosPlot,
        // The export's names of the diagnoses of the crop season it reports as failed: the PAC diagnoses of the plots'
        // and islets' data and geometry, and the Farmstar diagnosis.
        NoDataPlotCropSeasonForCropSeasonDiagnosed = PlotData,
        NoDataPlotCropSeasonGeometryForCropSeasonDiagnosed = PlotsGeometry,
        NoDataIsletCropSeasonForCropSeasonDiagnosed = IsletData,
        NoDataIsletCropSeasonGeometryForCropSeasonDiagnosed = IsletsGeometry,
        NoDataFarmStarForCropSeasonDiagnosed = OADFarmstar,
        // The kinds the client alone names (no service runs them). All 64 bits are given above, so they take the bits 54
        // to 63 again, shared between screens whose values never meet: the ferti screen's names above; the action's
        // fertilizing checks the diagnosis manager turns on (by XOR, so one bit each) and the folder stock check; the
        // plot screen's fertilizing settings kinds (combined, so one bit each; the fertirrigation under its two spellings),
        // its fertilizing diagnosis results (tested together: one bit), its OAD ferti diagnosis with or without warning,
        // the workable land and the plot rotation. The plot screen's kinds it only compares carry bit 63 and a number
        // in bits 54 to 57, which none of the plot screen's tests reads.
        StadeMax = 1L << 54,
        MaxApplicationNumber = 1L << 55,
        NormalizedTotalNitrogen = 1L << 56,
        SigleApp = 1L << 57,
        FertiBiscuitCheck = 1L << 58,
        MinimalDoseFerti = 1L << 59,
        ServiceCultureAvailibility = 1L << 60,
        StockPotassium = 1L << 61,
        AmendingCaCourbe = 1L << 54,
        AutoCv = 1L << 55,
        FertQuest = 1L << 56,
        FertDiagPot = 1L << 57,
        Fertirrigation = 1L << 58,
        FertiIrrigation = Fertirrigation,
        FertiByAction = 1L << 59,
        FertiParcelCrop = FertiByAction,
        FertiParcelIntervention = FertiByAction,
        FertiFertilization = FertiByAction,
        OADFertiDiagnosis = 1L << 60,
        OADFertiDiagnosisWithWarning = OADFertiDiagnosis,
        WorkableLand = 1L << 61,
        PlotRotationH00132 = 1L << 62,
        Visibility = unchecked((long)0x8040000000000000),
        RainProof_Possibility = unchecked((long)0x8080000000000000),
        NExportedByPredecessorCrop = unchecked((long)0x80C0000000000000),
        NExportedByPredecessorLegume = unchecked((long)0x8100000000000000),
        NMinInSoilLate = unchecked((long)0x8140000000000000),
        PrecedingCropActionTooLate = unchecked((long)0x8180000000000000),
        PrecedingMasterActionNotDefinedCatchCrop = unchecked((long)0x81C0000000000000),
        PrecedingMasterActionNotDefinedLastCrop = unchecked((long)0x8200000000000000),
        YieldPlanned_Computed = unchecked((long)0x8240000000000000)
    }
}
