/*
 * Builds the SQL parameters that save one fertilizing element's result for a plot.
 * SetFertiPlotResultParameters empties the command and adds the identifiers and the four doses
 * from FertilizingRule.GetFertiPlotResult. It then passes the same command to a per-element method
 * chosen by the element. The N and P methods each fill their own element's values from the plot
 * description, then add the other element's parameter names with no value from the plot, so both
 * produce much the same set of names. Nothing here executes the command; it is only filled.
 */
#nullable disable

using System;
using System.Globalization;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Localization;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class FertiDalService
    {
        #region private methods

        /// <summary>
        /// Entry point for one element of one plot. The command is mutated in place and holds the
        /// complete parameter list when this returns. Calling it again for another element starts
        /// over because of the Clear below.
        /// </summary>
        private static void SetFertiPlotResultParameters(FertiPlot fertiPlot, FertiElements fertiElement,
            SqlCommand command)
        {
            // The four doses added below come from this rule result, not straight from the plot
            // description. So every element shares the same four columns, and the element-specific
            // methods never add them.
            var result = FertilizingRule.GetFertiPlotResult(fertiElement, fertiPlot.FertiPlotDescription);
            // Removes the parameters of any earlier call, so a reused command does not keep one
            // element's values next to another's.
            command.Parameters.Clear();
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlot.Id));
            // The element's id is the string that EnumHelperPV.StringValueOf returns for the enum
            // value, parsed to an int. A string that is not a whole number makes Convert.ToInt32
            // throw FormatException before any element-specific parameter is added.
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@FertiElementId",
                Convert.ToInt32(EnumHelperPV.StringValueOf(fertiElement), CultureInfo.CurrentCulture)));
            // These four doses are read from the rule result above, so they follow
            // FertilizingRule's calculation for this element.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@DoseAfterIntake", result.DoseAfterIntake));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@OrganicIntakeDose", result.OrganicIntakeDose));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@MineralIntakeDose", result.MineralIntakeDose));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@DoseBeforeIntake", result.DoseBeforeIntake));

            // There is no default branch. An element value not listed here leaves the command with
            // only the identifiers and the four doses added above.
            switch (fertiElement)
            {
                case FertiElements.N:
                    SetFertiPlotNResultParameters(fertiPlot, command);
                    break;
                case FertiElements.P2O5:
                    SetFertiPlotPResultParameters(fertiPlot, command);
                    break;
                case FertiElements.K2O:
                    SetFertiPlotKResultParameters(fertiPlot, command);
                    break;
                case FertiElements.MgO:
                    SetFertiPlotMgResultParameters(fertiPlot, command);
                    break;
                case FertiElements.S:
                    SetFertiPlotSResultParameters(fertiPlot, command);
                    break;
                case FertiElements.CaO:
                    SetFertiPlotCaOResultParameters(fertiPlot, command);
                    break;
            }
        }

        /// <summary>
        /// Adds the nitrogen values from FertiPlotNResult. It then declares every phosphorus,
        /// threshold and liming name with no value from the plot, so an N save supplies the same
        /// names as a P save. It must run after SetFertiPlotResultParameters has cleared the
        /// command and added the shared parameters. Otherwise names could be duplicated or missing.
        /// </summary>
        private static void SetFertiPlotNResultParameters(FertiPlot fertiPlot, SqlCommand command)
        {
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@MeadowDestrEffect",
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.MeadowDestrEffect));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@PreviousMineralisation",
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.PreviousMineralisation));
            // The parameter name and the property name differ here (UndersownCropEffectContent).
            // Keep this mapping if either side is renamed.
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@UndersownCropEffect",
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.UndersownCropEffectContent));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@RemainsAfterWinter",
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.RemainsAfterWinter));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@RemainsAfterHarvest",
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.RemainsAfterHarvest));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@HumusMineralisation",
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.HumusMineralisation));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@IrrigationIntakes",
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.IrrigationIntakes));
            // @UseApparentCoeff is filled from AppCoeffUse, not from a property of the same name.
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@UseApparentCoeff",
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.AppCoeffUse));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@CropNeeds",
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.CropNeeds));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@NBalanceStartNAbsorbed",
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.NBalanceStartNAbsorbed));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@NeedsCoeff",
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsCoeff));
            // From here to the bool, the values go through the nullable factory. These properties
            // can therefore be empty without switching factories.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@InclusiveDoseBeforeIntakeCrop",
                fertiPlot.FertiPlotDescription.FertiPlotNResult.InclusiveDoseBeforeIntakeCrop));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PulseCropEffect",
                fertiPlot.FertiPlotDescription.FertiPlotNResult.PulseCropEffect));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PastureIntake",
                fertiPlot.FertiPlotDescription.FertiPlotNResult.PastureIntake));
            // NeedsKindCode is the only string value in the N set. The P method passes null for
            // it.
            command.Parameters.Add(
                SqlQueryService.CreateStringParameter("@NeedsKindCode",
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.NeedsKindCode, false));
            // The shortened parameter name maps to MeadowInclusiveDoseBeforeIntake.
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@MeadowIncDoseBeforeIntake",
                    fertiPlot.FertiPlotDescription.FertiPlotNResult.MeadowInclusiveDoseBeforeIntake));
            // The coefficient is a nullable decimal but is stored as a nullable int. When it has a
            // value, Convert.ToInt32 rounds it to the nearest integer, with halves going to the
            // even neighbour: 1.6 becomes 2, 2.5 becomes 2, 3.5 becomes 4. The culture argument
            // does not affect a decimal. A value outside the int range throws OverflowException.
            // When it has no value, null is passed.
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@MeadowInclusiveDoseCoeff",
                fertiPlot.FertiPlotDescription.FertiPlotNResult.MeadowInclusiveDoseCoeff.HasValue
                    ? Convert.ToInt32((decimal)fertiPlot.FertiPlotDescription.FertiPlotNResult.MeadowInclusiveDoseCoeff,
                        CultureInfo.InvariantCulture)
                    : null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PrevOrgMatterIntakeEffect",
                fertiPlot.FertiPlotDescription.FertiPlotNResult.PrevOrgMatterIntakeEffect));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@MeadowNExported",
                fertiPlot.FertiPlotDescription.FertiPlotNResult.MeadowNExported));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@TheoricDoseBeforeIntake",
                fertiPlot.FertiPlotDescription.FertiPlotNResult.TheoricDoseBeforeIntake));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SoilSupplies",
                fertiPlot.FertiPlotDescription.FertiPlotNResult.SoilSupplies));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@FrostRivenPulseCropAssociated",
                fertiPlot.FertiPlotDescription.FertiPlotNResult.FrostRivenPulseCropAssociated));
            // The parameter name is shorter than its source property,
            // AutumnNIntakeAfterNBalanceStartContent.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@AutumnNIntakeAfterNBalStart",
                fertiPlot.FertiPlotDescription.FertiPlotNResult.AutumnNIntakeAfterNBalanceStartContent));

            // This flag is only read from the N result. For P saves it is written as a fixed
            // false.
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsInclusiveDoseModified",
                fertiPlot.FertiPlotDescription.FertiPlotNResult.IsInclusiveDoseModified));

            // From here to the end, the names belong to the phosphorus, potassium-years, threshold
            // and liming data. They are added by name only, with no value taken from the plot,
            // because a nitrogen result has none of them.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropMajorFertiContent"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MainOffset"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@EMC"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PreviousResiduesOffset"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@TotalDose"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MinTotalDose"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MaxTotalDose"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PreviousPostponement"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropRequirement"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YearsWithoutP2O5Intake"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@LessThanReinfTreshContentEMC"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwReinfAndImpassMinus10EMC"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwImpassMinus10AndImpassEMC"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwImpassAndImpassAnd10EMC"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwImpassAnd10And2xImpassEMC"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Betw2xImpassAnd3xImpassEMC"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@GreaterMaxSoilContentEMC"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Greater3xImpassEMC"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NullEMC"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YearsWithoutK2OIntake"));
            // The four requirement names are left without values for both N and P. Neither method
            // shown reads them from the plot description.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReinforcementTreshContentReq1"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReinforcementTreshContentReq2"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SkipThresholdRequirement1"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SkipThresholdRequirement2"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropFixedNeeds"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReportPrec"));
            // The nullable names left without a value use the same factories as in the P method.
            // Each name is declared with the same kind of parameter whichever element is saved.
            command.Parameters.Add(SqlQueryService.CreateNullableBoolParameter("@IsCropNeedsKindFixed"));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@ReinforcementTreshContent"));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CropSkipThresoldContent"));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@RecommendedDose"));
            command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@LimingKind"));
        }

        /// <summary>
        /// Mirror of the nitrogen method. It first fills the phosphorus result values from
        /// FertiPlotPResult, then declares the nitrogen-only names with no value from the plot. It
        /// relies on the same earlier Clear and shared parameters added by
        /// SetFertiPlotResultParameters.
        /// </summary>
        private static void SetFertiPlotPResultParameters(FertiPlot fertiPlot, SqlCommand command)
        {
            // These values come from FertiPlotPResult. Their names match the ones the N method
            // adds without a value from the plot.
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@CropMajorFertiContent",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.CropMajorFertiContent));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@MainOffset",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.MainOffset));
            // EMC is the general value. The nine names below split it by soil-content band and are
            // each stored as a separate column.
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@EMC", fertiPlot.FertiPlotDescription.FertiPlotPResult.EMC));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@PreviousResiduesOffset",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.PreviousResiduesOffset));
            // This name is also filled in the N method, so both elements write a real value for
            // it, each taken from its own result object.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@InclusiveDoseBeforeIntakeCrop",
                fertiPlot.FertiPlotDescription.FertiPlotPResult.InclusiveDoseBeforeIntakeCrop));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@TotalDose",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.TotalDose));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@MinTotalDose",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.MinTotalDose));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@MaxTotalDose",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.MaxTotalDose));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@PreviousPostponement",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.PreviousPostponement));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@CropRequirement",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.CropRequirement));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@YearsWithoutP2O5Intake",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.YearsWithoutP2O5Intake));
            // The band names describe ranges relative to the reinforcement and impasse thresholds.
            // Each one is copied straight from the property of the same name, with no calculation
            // here.
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@LessThanReinfTreshContentEMC",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.LessThanReinfTreshContentEMC));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@BetwReinfAndImpassMinus10EMC",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.BetwReinfAndImpassMinus10EMC));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@BetwImpassMinus10AndImpassEMC",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.BetwImpassMinus10AndImpassEMC));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@BetwImpassAndImpassAnd10EMC",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.BetwImpassAndImpassAnd10EMC));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@BetwImpassAnd10And2xImpassEMC",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.BetwImpassAnd10And2xImpassEMC));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@Betw2xImpassAnd3xImpassEMC",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.Betw2xImpassAnd3xImpassEMC));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@GreaterMaxSoilContentEMC",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.GreaterMaxSoilContentEMC));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@Greater3xImpassEMC",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.Greater3xImpassEMC));
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@NullEMC",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.NullEMC));

            // The three nullable values below are filled for P but left without a value for N.
            command.Parameters.Add(
                SqlQueryService.CreateNullableBoolParameter("@IsCropNeedsKindFixed",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.IsCropNeedsKindFixed));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@ReinforcementTreshContent",
                fertiPlot.FertiPlotDescription.FertiPlotPResult.ReinforcementTreshContent));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CropSkipThresoldContent",
                fertiPlot.FertiPlotDescription.FertiPlotPResult.CropSkipThresoldContent));
            // IrrigationIntakes is filled for both elements, each from its own result object,
            // unlike most names in this method.
            command.Parameters.Add(
                SqlQueryService.CreateDecimalParameter("@IrrigationIntakes",
                    fertiPlot.FertiPlotDescription.FertiPlotPResult.IrrigationIntakes));
            // From here on, only the names used by nitrogen are declared, without any value from
            // the phosphorus result.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MeadowDestrEffect"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PreviousMineralisation"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@UndersownCropEffect"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@RemainsAfterWinter"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@HumusMineralisation"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropNeeds"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropFixedNeeds"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NBalanceStartNAbsorbed"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@RemainsAfterHarvest"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReportPrec"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@UseApparentCoeff"));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PulseCropEffect"));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PastureIntake"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YearsWithoutK2OIntake"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NeedsCoeff"));
            // NeedsKindCode gets an explicit null here, while the N method passes the plot's code.
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@NeedsKindCode ", null, false));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MeadowIncDoseBeforeIntake"));
            // This is left without a value for P, while the N method converts its decimal
            // coefficient to an int.
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@MeadowInclusiveDoseCoeff"));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SoilSupplies"));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PrevOrgMatterIntakeEffect "));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@MeadowNExported"));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@TheoricDoseBeforeIntake"));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@FrostRivenPulseCropAssociated "));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@AutumnNIntakeAfterNBalStart "));
            // The requirement and threshold names stay without values for P too, as in the N
            // method.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReinforcementTreshContentReq1"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReinforcementTreshContentReq2"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SkipThresholdRequirement1"));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SkipThresholdRequirement2"));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@RecommendedDose"));
            command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@LimingKind"));
            // Unlike the other nitrogen-only names, this flag gets a concrete false instead of
            // being left without a value.
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsInclusiveDoseModified", false));
        }

        #endregion
    }
}
