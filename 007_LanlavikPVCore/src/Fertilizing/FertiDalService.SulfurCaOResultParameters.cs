/*
 * Builds the SQL command parameters that save a plot's sulfur or CaO result and its OAD
 * description, and locks the database rows tied to a set of plots. The two result methods append
 * largely the same list of parameter names to a command. Each fills only the values its result
 * kind owns and passes null for the rest. Neither result method clears the command, so any
 * parameters already on it stay and the new ones follow them; the OAD method clears first and
 * builds its own set. LockFertiPlotRows locks rows through CommonRuleService in three passes: plot
 * rows by Id, OAD rows by Id, then the plot's child tables by FertiPlotId.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class FertiDalService
    {
        /// <summary>
        /// Appends the sulfur result held in fertiPlot.FertiPlotDescription.FertiPlotSResult to the
        /// command. fertiPlot, its description and that result are dereferenced without checks, so
        /// all three must be non-null or a NullReferenceException is thrown. Only the dose totals,
        /// the EMC band values and the theoretic dose are read from the result. The other names are
        /// still added, with null, and IsInclusiveDoseModified is added with false.
        /// </summary>
        private static void SetFertiPlotSResultParameters(FertiPlot fertiPlot, Microsoft.Data.SqlClient.SqlCommand command)
        {
            // InclusiveDoseBeforeIntakeCrop is read through a cast to FertiPlotResult, so the
            // object in FertiPlotSResult must be a FertiPlotResult or derive from it, otherwise
            // the cast throws InvalidCastException; the value may be empty and is sent through the
            // nullable decimal helper.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@InclusiveDoseBeforeIntakeCrop", ((FertiPlotResult)fertiPlot.FertiPlotDescription.FertiPlotSResult).InclusiveDoseBeforeIntakeCrop));
            // TotalDose, PreviousPostponement and CropRequirement are read straight from the
            // result and go through the plain decimal helper rather than the nullable one.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@TotalDose", fertiPlot.FertiPlotDescription.FertiPlotSResult.TotalDose));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PreviousPostponement", fertiPlot.FertiPlotDescription.FertiPlotSResult.PreviousPostponement));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropRequirement", fertiPlot.FertiPlotDescription.FertiPlotSResult.CropRequirement));

            // One parameter per EMC band, each filled from the result property of the same name,
            // so the order of the Add calls only sets their position in the collection, not which
            // value goes where.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@LessThanReinfTreshContentEMC", fertiPlot.FertiPlotDescription.FertiPlotSResult.LessThanReinfTreshContentEMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwReinfAndImpassMinus10EMC", fertiPlot.FertiPlotDescription.FertiPlotSResult.BetwReinfAndImpassMinus10EMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwImpassMinus10AndImpassEMC", fertiPlot.FertiPlotDescription.FertiPlotSResult.BetwImpassMinus10AndImpassEMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwImpassAndImpassAnd10EMC", fertiPlot.FertiPlotDescription.FertiPlotSResult.BetwImpassAndImpassAnd10EMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwImpassAnd10And2xImpassEMC", fertiPlot.FertiPlotDescription.FertiPlotSResult.BetwImpassAnd10And2xImpassEMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Betw2xImpassAnd3xImpassEMC", fertiPlot.FertiPlotDescription.FertiPlotSResult.Betw2xImpassAnd3xImpassEMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@GreaterMaxSoilContentEMC", fertiPlot.FertiPlotDescription.FertiPlotSResult.GreaterMaxSoilContentEMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Greater3xImpassEMC", fertiPlot.FertiPlotDescription.FertiPlotSResult.Greater3xImpassEMC));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NullEMC", fertiPlot.FertiPlotDescription.FertiPlotSResult.NullEMC));

            // TheoricDoseBeforeIntake is the only value after the bands taken from the sulfur
            // result, and it may be empty, hence the nullable helper.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@TheoricDoseBeforeIntake", fertiPlot.FertiPlotDescription.FertiPlotSResult.TheoricDoseBeforeIntake));

            // From here to LimingKind every parameter carries null. This way the command still
            // declares each name of the shared list even though the sulfur result has no value for
            // it. Removing one would drop that name from the command.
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
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropMajorFertiContent", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MainOffset", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@EMC", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PreviousResiduesOffset", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MinTotalDose", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MaxTotalDose", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YearsWithoutP2O5Intake", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YearsWithoutK2OIntake", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NeedsCoeff", null));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@NeedsKindCode ", null, false));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MeadowIncDoseBeforeIntake", null));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@MeadowInclusiveDoseCoeff", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SoilSupplies", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PrevOrgMatterIntakeEffect ", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@MeadowNExported", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@FrostRivenPulseCropAssociated ", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@AutumnNIntakeAfterNBalStart ", null));

            // The threshold requirement values, the crop-needs flag and the recommended dose are
            // also sent as null for a sulfur result, each through the helper that matches its
            // column type.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReinforcementTreshContentReq1", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReinforcementTreshContentReq2", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SkipThresholdRequirement1", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SkipThresholdRequirement2", null));
            // Nullable bool helper given null, so the column receives a database null rather than
            // false.
            command.Parameters.Add(SqlQueryService.CreateNullableBoolParameter("@IsCropNeedsKindFixed", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@ReinforcementTreshContent", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CropSkipThresoldContent", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@RecommendedDose", null));
            command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@LimingKind", null));

            // Always false here, whatever the sulfur result holds; this method never reads a
            // modification flag from fertiPlot.
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsInclusiveDoseModified", false));
        }

        /// <summary>
        /// Appends the CaO result held in fertiPlot.FertiPlotDescription.FertiPlotCaOResult to the
        /// command, without clearing it first. Only three values come from the result: the
        /// inclusive dose before intake, the recommended dose and the liming kind. The totals, the
        /// thresholds and the EMC bands that the sulfur method fills are sent here as null, and
        /// IsInclusiveDoseModified is again false. The description and its CaO result must be
        /// non-null.
        /// </summary>
        private static void SetFertiPlotCaOResultParameters(FertiPlot fertiPlot, Microsoft.Data.SqlClient.SqlCommand command)
        {
            // Same cast as in the sulfur method: FertiPlotCaOResult must hold a FertiPlotResult,
            // or derive from it, for InclusiveDoseBeforeIntakeCrop to be read.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@InclusiveDoseBeforeIntakeCrop", ((FertiPlotResult)fertiPlot.FertiPlotDescription.FertiPlotCaOResult).InclusiveDoseBeforeIntakeCrop));
            // RecommendedDose is the CaO recommendation. In the sulfur method the same parameter
            // name is always null.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@RecommendedDose", fertiPlot.FertiPlotDescription.FertiPlotCaOResult.RecommendedDose));
            // LimingKind is cast to int? so the integer value of the kind reaches the database,
            // and an unset kind goes through as null instead of a default number.
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@LimingKind", (int?)fertiPlot.FertiPlotDescription.FertiPlotCaOResult.LimingKind));

            // Every parameter from here to IsInclusiveDoseModified is null. This covers the total
            // dose, the offsets, the thresholds, the theoretic dose and the EMC bands, none of
            // which the CaO result supplies.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@TotalDose", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropMajorFertiContent", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MainOffset", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@EMC", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PreviousResiduesOffset", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MinTotalDose", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MaxTotalDose", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PreviousPostponement", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@CropRequirement", null));

            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReinforcementTreshContentReq1", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@ReinforcementTreshContentReq2", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SkipThresholdRequirement1", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@SkipThresholdRequirement2", null));

            // Null here, while the sulfur method fills this name from its result.
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@TheoricDoseBeforeIntake", null));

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
            // The EMC band names that the sulfur method fills from its result are declared here
            // with null.
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@LessThanReinfTreshContentEMC", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwReinfAndImpassMinus10EMC", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwImpassMinus10AndImpassEMC", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwImpassAndImpassAnd10EMC", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@BetwImpassAnd10And2xImpassEMC ", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Betw2xImpassAnd3xImpassEMC", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@GreaterMaxSoilContentEMC", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Greater3xImpassEMC", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@YearsWithoutK2OIntake", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NeedsCoeff", null));
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@NeedsKindCode ", null, false));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MeadowIncDoseBeforeIntake", null));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@MeadowInclusiveDoseCoeff", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@SoilSupplies", null));
            command.Parameters.Add(SqlQueryService.CreateDecimalParameter("@NullEMC", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PrevOrgMatterIntakeEffect ", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@MeadowNExported", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@FrostRivenPulseCropAssociated ", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@AutumnNIntakeAfterNBalStart ", null));

            command.Parameters.Add(SqlQueryService.CreateNullableBoolParameter("@IsCropNeedsKindFixed", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@ReinforcementTreshContent", null));
            command.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@CropSkipThresoldContent", null));
            // Written as false, as in the sulfur method; no modification flag is read from the CaO
            // result.
            command.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsInclusiveDoseModified", false));
        }

        /// <summary>
        /// Fills the command with the plot's OAD description, reading every value from
        /// fertiPlot.OADDescription, which must be non-null. Nullable booleans are stored as small
        /// ints: true becomes 1, false becomes 0, and no value becomes a database null. Other
        /// optional values pass through the nullable int helpers unchanged or after a cast to int.
        /// </summary>
        private static void SetOADDescriptionParameters(FertiPlot fertiPlot, Microsoft.Data.SqlClient.SqlCommand command)
        {
            // Clearing first means a command that already carries parameters from an earlier
            // statement starts empty here. Without it, a name added twice would appear twice in
            // the collection.
            command.Parameters.Clear();
            // Id is required, while the link to OADFertilizingId may be empty and uses the
            // nullable Guid helper.
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", fertiPlot.OADDescription.Id));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@OADFertilizingId", fertiPlot.OADDescription.OADFertilizingId));
            // The domain id parameter is built entirely by SqlQueryService from no arguments;
            // fertiPlot supplies nothing to it.
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@VarietyOutletId", fertiPlot.OADDescription.OADVarietyOutletId));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FarmstarVarietyId", fertiPlot.OADDescription.OADFarmstarVariety));
            // OADCode goes through the string helper with false as its third argument, the same
            // helper and flag the result methods use for NeedsKindCode.
            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", fertiPlot.OADDescription.OADCode, false));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SpaceBetweenRanks", fertiPlot.OADDescription.OADSpaceBetweenRanks));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@OADFarmstarCropAssociatedId", (int)fertiPlot.OADDescription.OADFarmstarCropAssociatedId));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@OADFarmstarRecoveryEstimateId", (int)fertiPlot.OADDescription.OADFarmstarRecoveryEstimateId));
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@FertilizingWidth", fertiPlot.OADDescription.OADFertilizingWidth));
            // Plowing example: OADPlowing true gives (short)1, false gives (short)0, and null
            // skips the conversion and sends a null small int. Reading .Value inside the null
            // check keeps an empty value from throwing InvalidOperationException.
            if (fertiPlot.OADDescription.OADPlowing != null)
            {
                command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@Plowing", (short)(fertiPlot.OADDescription.OADPlowing.Value ? 1 : 0)));
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@Plowing", null));
            }
            // IsFarmstarEco follows the same bool-to-small-int rule as Plowing: 1, 0 or null.
            if (fertiPlot.OADDescription.IsFarmstarEco != null)
            {
                command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@IsFarmstarEco", (short)(fertiPlot.OADDescription.IsFarmstarEco.Value ? 1 : 0)));
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@IsFarmstarEco", null));
            }
            // SowingDensity is passed as is to the nullable int helper, with no conversion step.
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@SowingDensity", fertiPlot.OADDescription.OADSowingDensity));
            // ModulationFile follows the same rule: true is 1, false is 0, and no value is null.
            if (fertiPlot.OADDescription.OADModulationFile != null)
            {
                command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@ModulationFile", (short)(fertiPlot.OADDescription.OADModulationFile.Value ? 1 : 0)));
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@ModulationFile", null));
            }
            // The option is cast to int only when it has a value. Otherwise a null int parameter
            // is added, so the value of an empty option is never read.
            if (fertiPlot.OADDescription.OADAbelioOption != null)
            {
                command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("AbelioOption", (int)fertiPlot.OADDescription.OADAbelioOption));
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@AbelioOption", null));
            }
            // OrganicInputFrequencyNResult is passed as is to the nullable int helper, with no
            // null branch needed.
            command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@OrganicInputFrequencyNResult", fertiPlot.OADDescription.OADOrganicInputFrequencyNResult));
            // OADCommandKindId is cast to Int32? when set and sent as null when not, so an empty
            // id reaches the database as null rather than as a number.
            if (fertiPlot.OADDescription.OADCommandKindId != null)
            {
                command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@OADCommandKindId", (Int32?)fertiPlot.OADDescription.OADCommandKindId));
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@OADCommandKindId", null));
            }
        }

        /// <summary>
        /// Lock rows of FertiPlot and FertiPlotOAD tables
        /// </summary>
        private static void LockFertiPlotRows(Connect connect, List<Guid> ids, List<Guid> fertiPlotOADIds, BusinessResult businessResult)
        {
            // connect and ids are checked for null before any lock is requested, so an invalid
            // call fails before the first pass takes a lock.
            ParameterHelper.CheckNullParameter(connect, "connect");
            ParameterHelper.CheckNullParameter(ids, "ids");

            // One CommonRuleService instance serves all three lock passes below.
            var commonRuleService = new CommonRuleService();
            // Each pair names a table and the column whose values are matched against the id set.
            // The same list object is emptied and refilled for each pass.
            List<KeyValuePair<string, string>> tables = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("PV.FertiPlot", "Id")
            };

            // First pass, PV.FertiPlot by Id. Wrapping ids in a HashSet drops duplicates, for
            // example [a, a, b] becomes {a, b}, so each row is asked for once. businessResult is
            // handed to every pass.
            commonRuleService.LockDatabaseRows(tables, new HashSet<Guid>(ids), DataKinds.Generated, connect, businessResult);

            // Without this Clear the second call would pass PV.FertiPlot again, matched this time
            // against the OAD ids.
            tables.Clear();
            tables.Add(new KeyValuePair<string, string>("PV.FertiPlotOAD", "Id"));
            // Second pass, PV.FertiPlotOAD by Id using fertiPlotOADIds. The HashSet constructor
            // throws ArgumentNullException if that list is null, so callers must pass a list,
            // which may be empty.
            commonRuleService.LockDatabaseRows(tables, new HashSet<Guid>(fertiPlotOADIds), DataKinds.Generated, connect, businessResult);

            // Emptied again so that PV.FertiPlotOAD is not part of the child-table pass, where it
            // would be matched on Id against plot ids.
            tables.Clear();
            // Child tables are keyed by FertiPlotId and are locked with the plot ids from the
            // first pass, not the OAD ids. All eight go in one call.
            tables.Add(new KeyValuePair<string, string>("PV.FertiPlotCrop", "FertiPlotId"));
            tables.Add(new KeyValuePair<string, string>("PV.FertiPlot_FertiListData", "FertiPlotId"));
            tables.Add(new KeyValuePair<string, string>("PV.FertiPlot_Fertilizer", "FertiPlotId"));
            tables.Add(new KeyValuePair<string, string>("PV.FertiPlot_FertiMethod", "FertiPlotId"));
            tables.Add(new KeyValuePair<string, string>("PV.FertiPlotResult", "FertiPlotId"));
            tables.Add(new KeyValuePair<string, string>("PV.FertiPlotDescription", "FertiPlotId"));
            tables.Add(new KeyValuePair<string, string>("PV.FertiPlotPreviousInputDescription", "FertiPlotId"));
            tables.Add(new KeyValuePair<string, string>("PV.FertiPlotRemains", "FertiPlotId"));

            // Last pass: the child rows are locked only after the plot and OAD rows, so the order
            // of the three calls is always plot, OAD, children.
            commonRuleService.LockDatabaseRows(tables, new HashSet<Guid>(ids), DataKinds.Generated, connect, businessResult);
        }
    }
}
