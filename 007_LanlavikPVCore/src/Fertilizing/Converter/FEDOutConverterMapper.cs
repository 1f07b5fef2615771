/*
 * Copies the fertilisation engine's computed output onto a plot's per-nutrient result objects,
 * with one public method each for nitrogen, phosphorus, potassium, magnesium, sulphur and CaO. All
 * of these methods read the same FertiEngineDataOut fields (DoseBeforeIntake, TotalDose and so
 * on), so each result holds whatever calculation the engine data contains when that method is
 * called. Beyond plain copying, most methods choose the inclusive dose from either the engine
 * input or a computed output, based on the plot's main formula code. The nitrogen path also
 * resolves a needs coefficient through ordered fallback chains, and the CaO path derives a liming
 * kind from dose, drainage and pH data. Main formula codes are read from the plot results and
 * never set here, so they must already be set before any of these methods run.
 */
using System;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Engine.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing.Converter
{
    /// <summary>
    /// Holds no state: every member is static and the only fields are constants, so calls share
    /// nothing beyond the objects passed in.
    /// </summary>
    public static class FEDOutConverterMapper
    {
        /// <summary>
        /// Needs coefficient used for the PROPVARYIELDDEPT needs kind, and only when both the
        /// variety-yield-geography coefficient and the general NeedsCoeff are null.
        /// </summary>
        private const decimal _defaultNeedsCoeffByPropVarYieldDept = 0.025M;
        /// <summary>
        /// A CaO DoseBeforeIntake equal to this value gives LimingKind.NONE; this test runs before
        /// every other liming case.
        /// </summary>
        private const int _impasseCaOValue = 0;
        /// <summary>
        /// Compared with the engine's SoilWaterRegime cast to int; a match on an undrained plot
        /// gives NONE_BY_VERY_SLOW_DRAINING.
        /// </summary>
        private const int _verySlowDrainageValue = 5;

        /// <summary>
        /// Fills the nitrogen result. The plain copies run first, including NeedsKindCode, because
        /// MapNeedsResult later branches on that copied code. The main formula code then picks
        /// either the GBRET_GC coefficient path or the general one, and finally decides which
        /// source supplies the inclusive dose.
        /// </summary>
        public static void MapNResult(FertiEngineData fertiEngineData, FertiPlot fertiPlot)
        {
            fertiPlot.FertiPlotDescription.FertiPlotNResult.CropNeeds = fertiEngineData.FertiEngineDataOut.CropNeeds;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.MeadowInclusiveDoseBeforeIntake = fertiEngineData.FertiEngineDataOut.MeadowInclusiveDoseBeforeIntake;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.NBalanceStartNAbsorbed = fertiEngineData.FertiEngineDataOut.NBalanceStartNAbsorbed;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.RemainsAfterHarvest = fertiEngineData.FertiEngineDataOut.RemainsAfterHarvest;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.MeadowDestrEffect = fertiEngineData.FertiEngineDataOut.MeadowDestrEffect;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.RemainsAfterWinter = fertiEngineData.FertiEngineDataOut.RemainsAfterWinter;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.PastureIntake = fertiEngineData.FertiEngineDataOut.PastureIntake;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.PulseCropEffect = fertiEngineData.FertiEngineDataOut.PulseCropEffect;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.HumusMineralisation = fertiEngineData.FertiEngineDataOut.HumusMineralisation;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.IrrigationIntakes = fertiEngineData.FertiEngineDataOut.IrrigationIntakes;

            // The dose before intake, the organic and mineral intakes and the dose after intake
            // are taken exactly as the engine computed them; no sum or check is done here.
            fertiPlot.FertiPlotDescription.FertiPlotNResult.DoseBeforeIntake = fertiEngineData.FertiEngineDataOut.DoseBeforeIntake;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.OrganicIntakeDose = fertiEngineData.FertiEngineDataOut.OrganicIntakeDose;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.MineralIntakeDose = fertiEngineData.FertiEngineDataOut.MineralIntakeDose;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.DoseAfterIntake = fertiEngineData.FertiEngineDataOut.DoseAfterIntake;

            fertiPlot.FertiPlotDescription.FertiPlotNResult.UndersownCropEffectContent = fertiEngineData.FertiEngineDataOut.UndersownCropEffectContent;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.AppCoeffUse = fertiEngineData.FertiEngineDataOut.AppCoeffUse;
            // Must run before MapNeedsResult, which reads this code to choose the needs
            // coefficient. ConvertGBRETNeedsCoeff may later replace it with LargeCropNeedsKind.
            fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsKindCode = fertiEngineData.FertiEngineDataOut.CropNeedsKind;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.SoilSupplies = fertiEngineData.FertiEngineDataOut.SoilSupplies;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.AutumnNIntakeAfterNBalanceStartContent = fertiEngineData.FertiEngineDataOut.AutumnNIntakeAfterNBalanceStartContent;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.FrostRivenPulseCropAssociated = fertiEngineData.FertiEngineDataOut.NitrogenProvByPulse;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.PastureIntake = fertiEngineData.FertiEngineDataOut.PastureIntake;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.MeadowInclusiveDoseCoeff = fertiEngineData.FertiEngineDataOut.MeadowInclusiveDoseCoeff;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.PrevOrgMatterIntakeEffect = fertiEngineData.FertiEngineDataOut.PrevOrgMatterIntakeEffect;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.MeadowNExported = fertiEngineData.FertiEngineDataOut.MeadowNExported;
            fertiPlot.FertiPlotDescription.FertiPlotNResult.TheoricDoseBeforeIntake = fertiEngineData.FertiEngineDataOut.TheoricDoseBeforeIntake; 
            // Stored on the plot description itself rather than on the nitrogen result.
            fertiPlot.FertiPlotDescription.EndingAbsorbDate = fertiEngineData.FertiEngineDataOut.EndingAbsorbDate;

            // For F_X_GBRET_GC, both PreviousMineralisation and NeedsCoeff come from
            // GBRET-specific sources. Every other formula copies PreviousMineralisation directly
            // and resolves NeedsCoeff by needs kind.
            if (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC)
            {
                MapNResultByGBRETGC(fertiEngineData, fertiPlot);
            }
            else
            {
                // The general path copies PreviousMineralisation unchanged; GBRET_GC substitutes
                // the residues' net mineralisation instead.
                fertiPlot.FertiPlotDescription.FertiPlotNResult.PreviousMineralisation = fertiEngineData.FertiEngineDataOut.PreviousMineralisation;
                MapNeedsResult(fertiEngineData, fertiPlot);
            }

            // An inclusive-dose main formula takes the dose from the engine input field
            // InclusiveDoseBeforeIntakeOtherN; any other formula uses the engine's computed
            // InclusiveDoseBefIntakeCalc.
            if (FertiMethodRule.IsInclusiveDoseMainFormula(fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode))
            {
                // Value is read without a prior check, so for an inclusive formula this input is
                // expected to hold a value. The result is cast back to a nullable decimal for the
                // target property.
                fertiPlot.FertiPlotDescription.FertiPlotNResult.InclusiveDoseBeforeIntakeCrop = (decimal?)fertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherN.Value;
            }
            else
            {
                // This computed output is the source for every non-inclusive nitrogen formula.
                fertiPlot.FertiPlotDescription.FertiPlotNResult.InclusiveDoseBeforeIntakeCrop = fertiEngineData.FertiEngineDataOut.InclusiveDoseBefIntakeCalc;
            }
        }

        /// <summary>
        /// Fills the phosphorus result by direct copies from the shared engine output fields; the
        /// main formula code plays no part.
        /// </summary>
        public static void MapPResult(FertiEngineData fertiEngineData, FertiPlot fertiPlot)
        {
            fertiPlot.FertiPlotDescription.FertiPlotPResult.MainOffset = fertiEngineData.FertiEngineDataOut.MainOffset;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.CropMajorFertiContent = fertiEngineData.FertiEngineDataOut.CropMajorFertiContent;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.EMC = fertiEngineData.FertiEngineDataOut.EMC;            
            fertiPlot.FertiPlotDescription.FertiPlotPResult.PreviousResiduesOffset = fertiEngineData.FertiEngineDataOut.PreviousResiduesOffset;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.MinTotalDose = fertiEngineData.FertiEngineDataOut.MinTotalDose;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.MaxTotalDose = fertiEngineData.FertiEngineDataOut.MaxTotalDose;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.TotalDose = fertiEngineData.FertiEngineDataOut.TotalDose;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.PreviousPostponement = fertiEngineData.FertiEngineDataOut.PreviousPostponement;
            // Phosphorus always copies the engine's InclusiveDoseBeforeIntake, whatever the main
            // formula, rather than reading the engine input fields that N, Mg, S and CaO use.
            fertiPlot.FertiPlotDescription.FertiPlotPResult.InclusiveDoseBeforeIntakeCrop = fertiEngineData.FertiEngineDataOut.InclusiveDoseBeforeIntake;            
            fertiPlot.FertiPlotDescription.FertiPlotPResult.DoseBeforeIntake = fertiEngineData.FertiEngineDataOut.DoseBeforeIntake;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.OrganicIntakeDose = fertiEngineData.FertiEngineDataOut.OrganicIntakeDose;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.MineralIntakeDose = fertiEngineData.FertiEngineDataOut.MineralIntakeDose;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.DoseAfterIntake = fertiEngineData.FertiEngineDataOut.DoseAfterIntake;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.CropRequirement = fertiEngineData.FertiEngineDataOut.CropRequirement;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.YearsWithoutP2O5Intake = fertiEngineData.FertiEngineDataOut.YearsWithoutP2O5Intake;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.LessThanReinfTreshContentEMC = fertiEngineData.FertiEngineDataOut.LessThanReinfTreshContentEMC;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.BetwReinfAndImpassMinus10EMC = fertiEngineData.FertiEngineDataOut.BetwReinfAndImpassMinus10EMC;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.BetwImpassMinus10AndImpassEMC = fertiEngineData.FertiEngineDataOut.BetwImpassMinus10AndImpassEMC;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.BetwImpassAndImpassAnd10EMC = fertiEngineData.FertiEngineDataOut.BetwImpassAndImpassAnd10EMC;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.BetwImpassAndImpassAnd10EMC = fertiEngineData.FertiEngineDataOut.BetwImpassAndImpassAnd10EMC;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.BetwImpassAnd10And2xImpassEMC = fertiEngineData.FertiEngineDataOut.BetwImpassAnd10And2xImpassEMC;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.Betw2xImpassAnd3xImpassEMC = fertiEngineData.FertiEngineDataOut.Betw2xImpassAnd3xImpassEMC;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.GreaterMaxSoilContentEMC = fertiEngineData.FertiEngineDataOut.GreaterMaxSoilContentEMC;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.Greater3xImpassEMC = fertiEngineData.FertiEngineDataOut.Greater3xImpassEMC;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.NullEMC = fertiEngineData.FertiEngineDataOut.NullEMC;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.IsCropNeedsKindFixed = fertiEngineData.FertiEngineDataOut.IsCropNeedsKindFixed;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.CropSkipThresoldContent = fertiEngineData.FertiEngineDataOut.CropSkipThresholdContent;
            fertiPlot.FertiPlotDescription.FertiPlotPResult.ReinforcementTreshContent = fertiEngineData.FertiEngineDataOut.ReinforcementTreshContent;
            // The phosphorus irrigation intake comes from the phosphorus-specific engine field,
            // not from the IrrigationIntakes field that nitrogen reads.
            fertiPlot.FertiPlotDescription.FertiPlotPResult.IrrigationIntakes = fertiEngineData.FertiEngineDataOut.IrrigationIntakesPhosphorus;
        }

        /// <summary>
        /// Fills the potassium result with the same kind of field set as MapPResult. The inclusive
        /// dose again comes straight from the engine's InclusiveDoseBeforeIntake, with no formula
        /// check.
        /// </summary>
        public static void MapKResult(FertiEngineData fertiEngineData, FertiPlot fertiPlot)
        {
            // These copies read the same FertiEngineDataOut fields as MapPResult, so the values
            // are potassium figures only if the engine output was computed for potassium.
            fertiPlot.FertiPlotDescription.FertiPlotKResult.MainOffset = fertiEngineData.FertiEngineDataOut.MainOffset;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.CropMajorFertiContent = fertiEngineData.FertiEngineDataOut.CropMajorFertiContent;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.EMC = fertiEngineData.FertiEngineDataOut.EMC;            
            fertiPlot.FertiPlotDescription.FertiPlotKResult.PreviousResiduesOffset = fertiEngineData.FertiEngineDataOut.PreviousResiduesOffset;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.MinTotalDose = fertiEngineData.FertiEngineDataOut.MinTotalDose;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.MaxTotalDose = fertiEngineData.FertiEngineDataOut.MaxTotalDose;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.TotalDose = fertiEngineData.FertiEngineDataOut.TotalDose;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.PreviousPostponement = fertiEngineData.FertiEngineDataOut.PreviousPostponement;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.InclusiveDoseBeforeIntakeCrop = fertiEngineData.FertiEngineDataOut.InclusiveDoseBeforeIntake;            
            fertiPlot.FertiPlotDescription.FertiPlotKResult.DoseBeforeIntake = fertiEngineData.FertiEngineDataOut.DoseBeforeIntake;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.OrganicIntakeDose = fertiEngineData.FertiEngineDataOut.OrganicIntakeDose;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.MineralIntakeDose = fertiEngineData.FertiEngineDataOut.MineralIntakeDose;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.DoseAfterIntake = fertiEngineData.FertiEngineDataOut.DoseAfterIntake;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.CropRequirement = fertiEngineData.FertiEngineDataOut.CropRequirement;
            // Counts years without K2O intake; MapPResult copies the P2O5 counterpart in its
            // place.
            fertiPlot.FertiPlotDescription.FertiPlotKResult.YearsWithoutK2OIntake = fertiEngineData.FertiEngineDataOut.YearsWithoutK2OIntake;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.LessThanReinfTreshContentEMC = fertiEngineData.FertiEngineDataOut.LessThanReinfTreshContentEMC;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.BetwReinfAndImpassMinus10EMC = fertiEngineData.FertiEngineDataOut.BetwReinfAndImpassMinus10EMC;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.BetwImpassMinus10AndImpassEMC = fertiEngineData.FertiEngineDataOut.BetwImpassMinus10AndImpassEMC;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.BetwImpassAndImpassAnd10EMC = fertiEngineData.FertiEngineDataOut.BetwImpassAndImpassAnd10EMC;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.BetwImpassAnd10And2xImpassEMC = fertiEngineData.FertiEngineDataOut.BetwImpassAnd10And2xImpassEMC;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.Betw2xImpassAnd3xImpassEMC = fertiEngineData.FertiEngineDataOut.Betw2xImpassAnd3xImpassEMC;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.GreaterMaxSoilContentEMC = fertiEngineData.FertiEngineDataOut.GreaterMaxSoilContentEMC;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.Greater3xImpassEMC = fertiEngineData.FertiEngineDataOut.Greater3xImpassEMC;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.NullEMC = fertiEngineData.FertiEngineDataOut.NullEMC;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.IsCropNeedsKindFixed = fertiEngineData.FertiEngineDataOut.IsCropNeedsKindFixed;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.CropSkipThresoldContent = fertiEngineData.FertiEngineDataOut.CropSkipThresholdContent;
            fertiPlot.FertiPlotDescription.FertiPlotKResult.ReinforcementTreshContent = fertiEngineData.FertiEngineDataOut.ReinforcementTreshContent;
        }

        /// <summary>
        /// Fills the magnesium result. It copies the shared offset and dose fields, takes its
        /// thresholds from Mg-prefixed engine fields, and picks the inclusive dose by main formula
        /// code.
        /// </summary>
        public static void MapMGResult(FertiEngineData fertiEngineData, FertiPlot fertiPlot)
        {
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.MainOffset = fertiEngineData.FertiEngineDataOut.MainOffset;
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.CropMajorFertiContent = fertiEngineData.FertiEngineDataOut.CropMajorFertiContent;
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.EMC = fertiEngineData.FertiEngineDataOut.EMC;            
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.PreviousResiduesOffset = fertiEngineData.FertiEngineDataOut.PreviousResiduesOffset;
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.MinTotalDose = fertiEngineData.FertiEngineDataOut.MinTotalDose;
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.MaxTotalDose = fertiEngineData.FertiEngineDataOut.MaxTotalDose;
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.TotalDose = fertiEngineData.FertiEngineDataOut.TotalDose;
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.PreviousPostponement = fertiEngineData.FertiEngineDataOut.PreviousPostponement;     
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.DoseBeforeIntake = fertiEngineData.FertiEngineDataOut.DoseBeforeIntake;
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.OrganicIntakeDose = fertiEngineData.FertiEngineDataOut.OrganicIntakeDose;
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.MineralIntakeDose = fertiEngineData.FertiEngineDataOut.MineralIntakeDose;
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.DoseAfterIntake = fertiEngineData.FertiEngineDataOut.DoseAfterIntake;
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.CropRequirement = fertiEngineData.FertiEngineDataOut.CropRequirement;
            // Magnesium keeps two reinforcement thresholds and two skip thresholds. These come
            // from dedicated Mg engine fields rather than the single threshold fields that P and K
            // read.
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.ReinforcementTreshContentReq1 = fertiEngineData.FertiEngineDataOut.MgReinforcementTreshContentReq1;
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.ReinforcementTreshContentReq2 = fertiEngineData.FertiEngineDataOut.MgReinforcementTreshContentReq2;
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.SkipThresholdRequirement1 = fertiEngineData.FertiEngineDataOut.MgSkipThresholdRequirement1;
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.SkipThresholdRequirement2 = fertiEngineData.FertiEngineDataOut.MgSkipThresholdRequirement2;            
            fertiPlot.FertiPlotDescription.FertiPlotMGResult.TheoricDoseBeforeIntake = fertiEngineData.FertiEngineDataOut.TheoricDoseBeforeIntake;

            // For an inclusive formula, the dose comes from InclusiveDoseBeforeIntakeOtherMG in
            // the engine input, and its Value is read unchecked. Otherwise the engine's TotalDose
            // serves as the inclusive dose.
            if (FertiMethodRule.IsInclusiveDoseMainFormula(fertiPlot.FertiPlotDescription.FertiPlotMGResult.MainFormulaCode))
            {
                fertiPlot.FertiPlotDescription.FertiPlotMGResult.InclusiveDoseBeforeIntakeCrop = (decimal?)fertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherMG.Value;
            }
            else
            {
                // Example: with a non-inclusive formula and an engine TotalDose of 40,
                // InclusiveDoseBeforeIntakeCrop becomes 40, the same value as TotalDose.
                fertiPlot.FertiPlotDescription.FertiPlotMGResult.InclusiveDoseBeforeIntakeCrop = fertiEngineData.FertiEngineDataOut.TotalDose;
            }
        }

        /// <summary>
        /// Fills the sulphur result, a smaller set of dose fields with no offsets or EMC bands, and
        /// then picks the inclusive dose by main formula code.
        /// </summary>
        public static void MapSResult(FertiEngineData fertiEngineData, FertiPlot fertiPlot)
        {            
            fertiPlot.FertiPlotDescription.FertiPlotSResult.DoseAfterIntake = fertiEngineData.FertiEngineDataOut.DoseAfterIntake;
            fertiPlot.FertiPlotDescription.FertiPlotSResult.DoseBeforeIntake = fertiEngineData.FertiEngineDataOut.DoseBeforeIntake;
            fertiPlot.FertiPlotDescription.FertiPlotSResult.MineralIntakeDose = fertiEngineData.FertiEngineDataOut.MineralIntakeDose;
            fertiPlot.FertiPlotDescription.FertiPlotSResult.OrganicIntakeDose = fertiEngineData.FertiEngineDataOut.OrganicIntakeDose;
            fertiPlot.FertiPlotDescription.FertiPlotSResult.CropRequirement = fertiEngineData.FertiEngineDataOut.CropRequirement;
            fertiPlot.FertiPlotDescription.FertiPlotSResult.PreviousPostponement = fertiEngineData.FertiEngineDataOut.PreviousPostponement;
            fertiPlot.FertiPlotDescription.FertiPlotSResult.TheoricDoseBeforeIntake = fertiEngineData.FertiEngineDataOut.TheoricDoseBeforeIntake;

            // Inclusive formulas read InclusiveDoseBeforeIntakeOtherS from the engine input, with
            // Value read unchecked.
            if (FertiMethodRule.IsInclusiveDoseMainFormula(fertiPlot.FertiPlotDescription.FertiPlotSResult.MainFormulaCode))
            {
                fertiPlot.FertiPlotDescription.FertiPlotSResult.InclusiveDoseBeforeIntakeCrop = (decimal?)fertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherS.Value;
            }
            else
            {
                // For other formulas, TheoricDoseBeforeIntake is reused here, so both result
                // fields end up holding the same value.
                fertiPlot.FertiPlotDescription.FertiPlotSResult.InclusiveDoseBeforeIntakeCrop = fertiEngineData.FertiEngineDataOut.TheoricDoseBeforeIntake;
            }
        }

        /// <summary>
        /// Fills the CaO result and derives its LimingKind. For an inclusive formula, the dose
        /// comes from the engine input and no liming kind is derived. Otherwise the engine dose is
        /// copied and then classified by an ordered chain of conditions.
        /// </summary>
        public static void MapCaOResult(FertiEngineData fertiEngineData, FertiPlot fertiPlot)
        {
            fertiPlot.FertiPlotDescription.FertiPlotCaOResult.DoseAfterIntake = fertiEngineData.FertiEngineDataOut.DoseAfterIntake;
            fertiPlot.FertiPlotDescription.FertiPlotCaOResult.MineralIntakeDose = fertiEngineData.FertiEngineDataOut.MineralIntakeDose;
            fertiPlot.FertiPlotDescription.FertiPlotCaOResult.OrganicIntakeDose = fertiEngineData.FertiEngineDataOut.OrganicIntakeDose;
            // The recommended dose has its own CaO-specific engine field, separate from
            // DoseBeforeIntake.
            fertiPlot.FertiPlotDescription.FertiPlotCaOResult.RecommendedDose = fertiEngineData.FertiEngineDataOut.RecommendedDoseCaO;

            // Starts null and is only set on the non-inclusive path, so an inclusive formula
            // writes null into LimingKind at the end.
            LimingKind? limingKind = null;
            if (FertiMethodRule.IsInclusiveDoseMainFormula(fertiPlot.FertiPlotDescription.FertiPlotCaOResult.MainFormulaCode))
            {
                fertiPlot.FertiPlotDescription.FertiPlotCaOResult.InclusiveDoseBeforeIntakeCrop = (decimal?)fertiEngineData.FertiEngineDataIn.InclusiveDoseBeforeIntakeOtherCa.Value;
                // The inclusive dose doubles as DoseBeforeIntake, and a null inclusive value
                // becomes 0 here.
                fertiPlot.FertiPlotDescription.FertiPlotCaOResult.DoseBeforeIntake = fertiPlot.FertiPlotDescription.FertiPlotCaOResult.InclusiveDoseBeforeIntakeCrop ?? 0;
            }
            else
            {                
                // Outside inclusive formulas, the dose before intake comes from the engine output,
                // as for the other nutrients.
                fertiPlot.FertiPlotDescription.FertiPlotCaOResult.DoseBeforeIntake = fertiEngineData.FertiEngineDataOut.DoseBeforeIntake;
                // The inclusive dose then simply mirrors that dose before intake.
                fertiPlot.FertiPlotDescription.FertiPlotCaOResult.InclusiveDoseBeforeIntakeCrop = fertiPlot.FertiPlotDescription.FertiPlotCaOResult.DoseBeforeIntake;                

                // The checks run in order and the first match wins. Example: a dose of 0 on an
                // undrained very-slow-draining plot with no pH data gives NONE, not the drainage
                // or missing-data case.
                if (fertiPlot.FertiPlotDescription.FertiPlotCaOResult.DoseBeforeIntake == _impasseCaOValue)
                {
                    limingKind = LimingKind.NONE;
                }
                else if (((int?)fertiEngineData.FertiEngineDataOut.SoilWaterRegime == _verySlowDrainageValue) && !fertiPlot.FertiPlotDescription.IsDrained)
                {
                    // Reached only for a non-zero dose, and only when SoilWaterRegime equals 5 and
                    // IsDrained is false. A null SoilWaterRegime cast to int? never equals 5, so
                    // that case falls through to the pH check.
                    limingKind = LimingKind.NONE_BY_VERY_SLOW_DRAINING;
                }
                else if ((fertiPlot.FertiPlotDescription.H2OpH == null || fertiEngineData.FertiEngineDataOut.ThresPh == null))
                {
                    // Either the plot's water pH or the engine's pH threshold being null is enough
                    // to report missing data, even though a non-zero dose was computed.
                    limingKind = LimingKind.DATA_MISSING;
                }
                else if (fertiPlot.FertiPlotDescription.FertiPlotCaOResult.DoseBeforeIntake == fertiEngineData.FertiEngineDataOut.CaOMaintainDose)
                {
                    // Uses exact equality with the engine's CaO maintenance dose. Example: a dose
                    // of 400 with a CaOMaintainDose of 400 gives MAINTENANCE, while 401 falls
                    // through to RESTORATION.
                    limingKind = LimingKind.MAINTENANCE;
                }
                else
                {
                    // Any other non-zero dose that has pH data and no drainage block counts as
                    // restoration.
                    limingKind = LimingKind.RESTORATION;
                }
            }

            // Written every time, so any earlier LimingKind is overwritten, with null on the
            // inclusive path.
            fertiPlot.FertiPlotDescription.FertiPlotCaOResult.LimingKind = limingKind;
        }

        /// <summary>
        /// GBRET_GC variant: PreviousMineralisation takes the engine's ResiduesNetMineralisation
        /// instead of PreviousMineralisation, and the needs coefficient goes through the GBRET
        /// fallback chain.
        /// </summary>
        private static void MapNResultByGBRETGC(FertiEngineData fertiEngineData, FertiPlot fertiPlot)
        {
            fertiPlot.FertiPlotDescription.FertiPlotNResult.PreviousMineralisation = fertiEngineData.FertiEngineDataOut.ResiduesNetMineralisation;
            ConvertGBRETNeedsCoeff(fertiEngineData.FertiEngineDataOut, fertiPlot.FertiPlotDescription.FertiPlotNResult);  
        }

        /// <summary>
        /// Resolves NeedsCoeff for every formula except F_X_GBRET_GC. The two meadow-type GBRET
        /// formulas use the meadow N content. All others branch on the NeedsKindCode copied earlier
        /// in MapNResult, each kind preferring its most specific engine coefficient.
        /// </summary>
        private static void MapNeedsResult(FertiEngineData fertiEngineData, FertiPlot fertiPlot)
        {
            if (fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE
                || fertiPlot.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_DEROBEE)
            {
                // These two formulas ignore NeedsKindCode entirely.
                fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = fertiEngineData.FertiEngineDataOut.MeadowNContent;
            }
            else
            {
                // A null or empty kind code clears the coefficient. Testing this first also keeps
                // the Equals calls below from running on null.
                if (string.IsNullOrEmpty(fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsKindCode))
                {
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = null;
                }
                else if (fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsKindCode.Equals(FertiCropNeedsKind.PROPORTIONAL))
                {
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeff;
                }
                else if (fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsKindCode.Equals(FertiCropNeedsKind.PROPVARDEPT))
                {
                    // PROPVARDEPT uses the variety-geography coefficient when it is set, and
                    // otherwise the general NeedsCoeff, which may itself be null.
                    if (fertiEngineData.FertiEngineDataOut.NeedsCoeffByVarietyGeography != null)
                    {
                        fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeffByVarietyGeography;
                    }
                    else
                    {
                        fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeff;
                    }
                }
                else if (fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsKindCode.Equals(FertiCropNeedsKind.PROPVARIETY))
                {
                    // PROPVARIETY tries three specific coefficients in a fixed order (quality by
                    // variety, then by variety, then durum wheat) before falling back to
                    // NeedsCoeff. Example: if only NeedsCoeffByVariety and
                    // NeedsCoeffByVarDurumWheat are set, the variety value wins.
                    if (fertiEngineData.FertiEngineDataOut.NeedsCoeffQualityByVariety != null)
                    {
                        fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeffQualityByVariety;
                    }
                    else if (fertiEngineData.FertiEngineDataOut.NeedsCoeffByVariety != null)
                    {
                        fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeffByVariety;
                    }
                    else if (fertiEngineData.FertiEngineDataOut.NeedsCoeffByVarDurumWheat != null)
                    {
                        fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeffByVarDurumWheat;
                    }
                    else
                    {
                        fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeff;
                    }
                }
                else if (fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsKindCode.Equals(FertiCropNeedsKind.PROPVARYIELDDEPT))
                {
                    // PROPVARYIELDDEPT is the only kind here with a non-null default. If both the
                    // variety-yield-geography coefficient and NeedsCoeff are null, the 0.025
                    // constant is used.
                    if (fertiEngineData.FertiEngineDataOut.NeedsCoefByVarietyYieldGeography != null)
                    {
                        fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoefByVarietyYieldGeography;
                    }
                    else if (fertiEngineData.FertiEngineDataOut.NeedsCoeff != null)
                    {
                        fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeff;
                    }
                    else
                    {
                        // Example: with both engine coefficients null, NeedsCoeff becomes 0.025
                        // rather than null.
                        fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = _defaultNeedsCoeffByPropVarYieldDept;
                    }

                }
                else if (fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsKindCode.Equals(FertiCropNeedsKind.PROPYIELD))
                {
                    // PROPYIELD takes a single dedicated engine coefficient with no fallback, so a
                    // null value stays null.
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = fertiEngineData.FertiEngineDataOut.NeedsCoeffByYield;
                }
                else if (fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsKindCode.Equals(FertiCropNeedsKind.MEADOW))
                {
                    // MEADOW likewise has no fallback; it uses the engine's meadow needs
                    // coefficient as is.
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = fertiEngineData.FertiEngineDataOut.MeadowNeedsCoeff;
                }
                else
                {
                    // An unrecognised kind code leaves no coefficient.
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff = null;
                }
            }            
        }

        /// <summary>
        /// Coefficient chain for F_X_GBRET_GC, which ignores the copied NeedsKindCode unless the
        /// large-crop branch is reached. The order is: quality by variety, by variety, the general
        /// NeedsCoeff, the large-crop needs kind, CropNeedsCoeff, then null.
        /// </summary>
        private static void ConvertGBRETNeedsCoeff(FertiEngineDataOut fertiEngineDataOut, FertiPlotNResult fertiPlotNResult)
        {
            if (fertiEngineDataOut.NeedsCoeffQualityByVariety != null)
            {
                fertiPlotNResult.NeedsCoeff = fertiEngineDataOut.NeedsCoeffQualityByVariety;
            }
            else if (fertiEngineDataOut.NeedsCoeffByVariety != null)
            {
                fertiPlotNResult.NeedsCoeff = fertiEngineDataOut.NeedsCoeffByVariety;
            }
            else if (fertiEngineDataOut.NeedsCoeff != null)
            {
                fertiPlotNResult.NeedsCoeff = fertiEngineDataOut.NeedsCoeff;
            }
            else if (fertiEngineDataOut.LargeCropNeedsKind != null)
            {
                // This is the only branch that changes the kind code. It replaces the value
                // MapNResult copied from CropNeedsKind, so the stored kind then describes the
                // coefficient chosen below.
                fertiPlotNResult.NeedsKindCode = fertiEngineDataOut.LargeCropNeedsKind;
                // Example: a LargeCropNeedsKind of PROPYIELD, with the three earlier coefficients
                // null, sets NeedsCoeff from LargeCropNeedsCoeffByYield. Any kind other than
                // PROPORTIONAL or PROPYIELD gives null.
                if (fertiPlotNResult.NeedsKindCode.Equals(FertiCropNeedsKind.PROPORTIONAL))
                {
                    fertiPlotNResult.NeedsCoeff = fertiEngineDataOut.CropNeedsCoeff;
                }
                else if (fertiPlotNResult.NeedsKindCode.Equals(FertiCropNeedsKind.PROPYIELD))
                {
                    fertiPlotNResult.NeedsCoeff = fertiEngineDataOut.LargeCropNeedsCoeffByYield;
                }
                else
                {
                    fertiPlotNResult.NeedsCoeff = null;
                }

            }
            else if (fertiEngineDataOut.CropNeedsCoeff != null)
            {
                // Reached only when LargeCropNeedsKind is null. CropNeedsCoeff is also the source
                // for the PROPORTIONAL large-crop case above.
                fertiPlotNResult.NeedsCoeff = fertiEngineDataOut.CropNeedsCoeff;
            }
            else
            {
                // With no source available, the coefficient is set to null rather than left at any
                // earlier value.
                fertiPlotNResult.NeedsCoeff = null;
            }
        }
    }
}
