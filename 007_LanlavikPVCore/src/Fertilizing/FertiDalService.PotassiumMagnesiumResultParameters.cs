
/*
 * Adds the SQL parameters for storing one plot's K or Mg fertilizing result, reading the values
 * from fertiPlot.FertiPlotDescription and attaching them to a caller-supplied SqlCommand. Each
 * method adds 55 parameters. Between them, the two methods cover largely the same names, so one
 * statement shape can serve either result: the values that belong to the nutrient being saved are
 * filled in, and every other column is passed as null. The methods only add parameters. Setting
 * the command text, opening the connection and executing the command are left to the caller, and
 * each method should run once per command.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;

using Microsoft.Data.SqlClient;

using System.Data.Common;


namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class FertiDalService
    {
        /// <summary>
        /// Fills the command from FertiPlotKResult only. The description and its K result must be
        /// non-null, or the first property access throws NullReferenceException before any
        /// parameter is added.
        /// </summary>
        private static void SetFertiPlotKResultParameters(FertiPlot fertiPlot, SqlCommand command)
        {
            // These core figures (content, offsets, EMC and the dose bounds) are read the same way
            // in both methods, so the K and Mg rows keep identical meaning for these columns.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropMajorFertiContent", fertiPlot.FertiPlotDescription.FertiPlotKResult.CropMajorFertiContent));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MainOffset", fertiPlot.FertiPlotDescription.FertiPlotKResult.MainOffset));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@EMC", fertiPlot.FertiPlotDescription.FertiPlotKResult.EMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PreviousResiduesOffset", fertiPlot.FertiPlotDescription.FertiPlotKResult.PreviousResiduesOffset));
            // The inclusive dose is read through the FertiPlotResult type rather than the declared
            // property type. The cast fails with InvalidCastException if the stored K result is
            // not a FertiPlotResult.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@InclusiveDoseBeforeIntakeCrop", ((FertiPlotResult)fertiPlot.FertiPlotDescription.FertiPlotKResult).InclusiveDoseBeforeIntakeCrop));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@TotalDose", fertiPlot.FertiPlotDescription.FertiPlotKResult.TotalDose));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MinTotalDose", fertiPlot.FertiPlotDescription.FertiPlotKResult.MinTotalDose));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MaxTotalDose", fertiPlot.FertiPlotDescription.FertiPlotKResult.MaxTotalDose));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PreviousPostponement", fertiPlot.FertiPlotDescription.FertiPlotKResult.PreviousPostponement));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropRequirement", fertiPlot.FertiPlotDescription.FertiPlotKResult.CropRequirement));
            // YearsWithoutK2OIntake is filled only here. The Mg method sends it as null.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YearsWithoutK2OIntake", fertiPlot.FertiPlotDescription.FertiPlotKResult.YearsWithoutK2OIntake));

            // EMC values for each soil-content band are specific to the K result. The Mg method
            // sends all eight band values, and NullEMC, as null.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@LessThanReinfTreshContentEMC", fertiPlot.FertiPlotDescription.FertiPlotKResult.LessThanReinfTreshContentEMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwReinfAndImpassMinus10EMC", fertiPlot.FertiPlotDescription.FertiPlotKResult.BetwReinfAndImpassMinus10EMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwImpassMinus10AndImpassEMC", fertiPlot.FertiPlotDescription.FertiPlotKResult.BetwImpassMinus10AndImpassEMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwImpassAndImpassAnd10EMC", fertiPlot.FertiPlotDescription.FertiPlotKResult.BetwImpassAndImpassAnd10EMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwImpassAnd10And2xImpassEMC", fertiPlot.FertiPlotDescription.FertiPlotKResult.BetwImpassAnd10And2xImpassEMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Betw2xImpassAnd3xImpassEMC", fertiPlot.FertiPlotDescription.FertiPlotKResult.Betw2xImpassAnd3xImpassEMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@GreaterMaxSoilContentEMC", fertiPlot.FertiPlotDescription.FertiPlotKResult.GreaterMaxSoilContentEMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Greater3xImpassEMC", fertiPlot.FertiPlotDescription.FertiPlotKResult.Greater3xImpassEMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NullEMC", fertiPlot.FertiPlotDescription.FertiPlotKResult.NullEMC));
            // These three values are nullable on the K result and go through the nullable helpers,
            // so a missing value stays missing instead of becoming zero or false.
            command.Parameters.Add(SqlQueryService.CreateNullableBoolParameter("@IsCropNeedsKindFixed", fertiPlot.FertiPlotDescription.FertiPlotKResult.IsCropNeedsKindFixed));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@ReinforcementTreshContent", fertiPlot.FertiPlotDescription.FertiPlotKResult.ReinforcementTreshContent));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CropSkipThresoldContent", fertiPlot.FertiPlotDescription.FertiPlotKResult.CropSkipThresoldContent));

            // Nitrogen-style columns such as mineralisation, crop needs and the meadow figures
            // never apply to a K result. They are still added as null so the statement receives
            // every parameter it names.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MeadowDestrEffect", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PreviousMineralisation", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@UndersownCropEffect", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@RemainsAfterWinter", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@HumusMineralisation", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@IrrigationIntakes", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropNeeds", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropFixedNeeds", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NBalanceStartNAbsorbed", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@RemainsAfterHarvest", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReportPrec", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@UseApparentCoeff", null));
            // The nullable helpers are used here with null, matching the helper chosen for the
            // same names in the Mg method.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PulseCropEffect", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PastureIntake", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YearsWithoutP2O5Intake", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NeedsCoeff", null));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@NeedsKindCode ", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MeadowIncDoseBeforeIntake", null));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@MeadowInclusiveDoseCoeff", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SoilSupplies", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PrevOrgMatterIntakeEffect ", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@MeadowNExported", null));
            // TheoricDoseBeforeIntake is null for K but carries a value for Mg.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@TheoricDoseBeforeIntake", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@FrostRivenPulseCropAssociated ", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@AutumnNIntakeAfterNBalStart ", null));

            // The requirement thresholds and the skip thresholds are filled for Mg only, so for K
            // they are null.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReinforcementTreshContentReq1", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReinforcementTreshContentReq2", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SkipThresholdRequirement1", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SkipThresholdRequirement2", null));
            // RecommendedDose and LimingKind are null in both methods, so neither result type
            // writes these columns.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@RecommendedDose", null));
            command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@LimingKind", null));
            
            // Both methods hard-code false here instead of reading a flag from the result.
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsInclusiveDoseModified", false));
        }

        /// <summary>
        /// Mirrors the K method but reads from FertiPlotMGResult. The Add calls come in a different
        /// order, which does not matter because SqlClient matches parameters to the statement by
        /// name, not by position. The description and its Mg result must be non-null.
        /// </summary>
        private static void SetFertiPlotMgResultParameters(FertiPlot fertiPlot, SqlCommand command)
        {            
            // The shared core columns come first, read from the Mg result with the same helpers
            // the K method uses.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropMajorFertiContent", fertiPlot.FertiPlotDescription.FertiPlotMGResult.CropMajorFertiContent));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MainOffset", fertiPlot.FertiPlotDescription.FertiPlotMGResult.MainOffset));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@EMC", fertiPlot.FertiPlotDescription.FertiPlotMGResult.EMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PreviousResiduesOffset", fertiPlot.FertiPlotDescription.FertiPlotMGResult.PreviousResiduesOffset));
            // As in the K method, the inclusive dose is read through the FertiPlotResult type and
            // passed as a nullable decimal.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@InclusiveDoseBeforeIntakeCrop", ((FertiPlotResult)fertiPlot.FertiPlotDescription.FertiPlotMGResult).InclusiveDoseBeforeIntakeCrop));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@TotalDose", fertiPlot.FertiPlotDescription.FertiPlotMGResult.TotalDose));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MinTotalDose", fertiPlot.FertiPlotDescription.FertiPlotMGResult.MinTotalDose));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MaxTotalDose", fertiPlot.FertiPlotDescription.FertiPlotMGResult.MaxTotalDose));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PreviousPostponement", fertiPlot.FertiPlotDescription.FertiPlotMGResult.PreviousPostponement));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropRequirement", fertiPlot.FertiPlotDescription.FertiPlotMGResult.CropRequirement));
            // The two requirement values and the two skip-threshold values exist only on the Mg
            // result. The K method sends these four names as null.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReinforcementTreshContentReq1", fertiPlot.FertiPlotDescription.FertiPlotMGResult.ReinforcementTreshContentReq1));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReinforcementTreshContentReq2", fertiPlot.FertiPlotDescription.FertiPlotMGResult.ReinforcementTreshContentReq2));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SkipThresholdRequirement1", fertiPlot.FertiPlotDescription.FertiPlotMGResult.SkipThresholdRequirement1));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SkipThresholdRequirement2", fertiPlot.FertiPlotDescription.FertiPlotMGResult.SkipThresholdRequirement2));
            // TheoricDoseBeforeIntake comes from the Mg result here and is null in the K method.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@TheoricDoseBeforeIntake", fertiPlot.FertiPlotDescription.FertiPlotMGResult.TheoricDoseBeforeIntake));

            // The nitrogen-style inputs are null for Mg as well, so neither method writes these
            // columns.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MeadowDestrEffect", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PreviousMineralisation", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@UndersownCropEffect", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@RemainsAfterWinter", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@HumusMineralisation", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@IrrigationIntakes", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropNeeds", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropFixedNeeds", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NBalanceStartNAbsorbed", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@RemainsAfterHarvest", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReportPrec", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@UseApparentCoeff", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PulseCropEffect", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PastureIntake", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YearsWithoutP2O5Intake", null));

            // The K-only band EMC columns are passed as null, so a saved Mg row carries no band
            // breakdown.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@LessThanReinfTreshContentEMC", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwReinfAndImpassMinus10EMC", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwImpassMinus10AndImpassEMC", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwImpassAndImpassAnd10EMC", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwImpassAnd10And2xImpassEMC ", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Betw2xImpassAnd3xImpassEMC", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@GreaterMaxSoilContentEMC", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Greater3xImpassEMC", null));
            // YearsWithoutK2OIntake is null here, while YearsWithoutP2O5Intake above is null in
            // both methods.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YearsWithoutK2OIntake", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NeedsCoeff", null));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@NeedsKindCode ", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MeadowIncDoseBeforeIntake", null));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@MeadowInclusiveDoseCoeff", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SoilSupplies", null));
            // NullEMC is sent as null for Mg, but the K method fills it from its result.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NullEMC", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PrevOrgMatterIntakeEffect ", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@MeadowNExported", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@FrostRivenPulseCropAssociated ", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@AutumnNIntakeAfterNBalStart ", null));

            // These K-only nullable values are passed as explicit nulls so the statement still
            // finds every name it expects.
            command.Parameters.Add(SqlQueryService.CreateNullableBoolParameter("@IsCropNeedsKindFixed", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@ReinforcementTreshContent", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CropSkipThresoldContent", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@RecommendedDose", null));
            command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@LimingKind", null));

            // The modified flag is always false for an Mg result as well.
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsInclusiveDoseModified", false));
        }
    }
}
