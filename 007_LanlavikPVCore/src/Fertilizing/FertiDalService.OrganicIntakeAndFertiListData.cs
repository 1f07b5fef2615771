/*
 * Writes a fertilization plot's previous organic inputs and its list-based selections into two
 * link tables. AddPreviousOrganicIntake walks one plot's previous-input fertilizers. For each
 * distinct fertilizer it looks up the unit conversion and runs one parameterized INSERT, scaling
 * every dose by that conversion. AddFertiPlotFertiListData handles a whole collection of plots:
 * ComputeFertiListDataDic gives it a kind-to-identifier map for each plot, and it keeps only
 * entries that carry a value. It gathers those entries in one DataTable and sends them in a single
 * table-valued INSERT inside a transaction scope. Both methods run their commands on the
 * connection object passed in by the caller.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class FertiDalService
    {
        /// <summary>
        /// Inserts one PV.FertiPlot_Fertilizer row for each distinct, non-empty fertilizer
        /// identifier in the plot's previous-input list, in list order; with a null description or
        /// a null or empty list, no command is created and nothing is written.
        /// </summary>
        private static void AddPreviousOrganicIntake(FertiPlot fertiPlot, Progiciel.Data.Connect connectLocal)
        {
            // Every dose is multiplied by the fertilizer's conversion and then divided by this
            // value before it is stored; for example a dose of 25000 with a conversion of 2 is
            // stored as 25000 × 2 / 10000 = 5.
            int five_digits = 10000;

            #region Requêtes SQL

            // Reads the conversion of the unit linked to the fertilizer supply; the supply must
            // belong to the current domain, while the unit may belong to either the
            // @LanlavikDomainId domain or the current one.
            const string sqlGetConversionFromFertilizer = @"
SELECT PV.Unit.Conversion AS Conversion
FROM PV.Unit
    INNER JOIN PV.Supply ON (PV.Unit.Id = PV.Supply.UnitId AND PV.Supply.DomainId = @DomainId)
WHERE PV.Unit.DomainId IN (@LanlavikDomainId, @DomainId)
    AND PV.Supply.Id = @FertilizerId;";

            // Each parameter name here must match one added by name in the loop; the doses sent
            // are the converted values, not the raw ones from the previous-input entry.
            const string sqlInsertFertiPlotFertilizer = @"
INSERT INTO PV.FertiPlot_Fertilizer
    (PV.FertiPlot_Fertilizer.FertilizerId
    , PV.FertiPlot_Fertilizer.FertiPlotId
    , PV.FertiPlot_Fertilizer.DomainId
    , PV.FertiPlot_Fertilizer.NumberOfYearsOfOrgaIntakesId
    , PV.FertiPlot_Fertilizer.BRETOrganicIntakeFreqId
    , PV.FertiPlot_Fertilizer.GBRETOrganicIntakeFreqId
    , PV.FertiPlot_Fertilizer.GBRETGCOrganicIntakeFreq
    , PV.FertiPlot_Fertilizer.PreviousDose
    , PV.FertiPlot_Fertilizer.PenultimateDose
    , PV.FertiPlot_Fertilizer.AntePenultimateDose
    , PV.FertiPlot_Fertilizer.PreviousInputFertilizerId
    , PV.FertiPlot_Fertilizer.PreviousDoseInjected
    , PV.FertiPlot_Fertilizer.PreviousIntakeDate
    , PV.FertiPlot_Fertilizer.FertilizerOrder
    , PV.FertiPlot_Fertilizer.PreviousOrganicSupplyNumber
    , PV.FertiPlot_Fertilizer.PenultimateOrganicSupplyNumber
    , PV.FertiPlot_Fertilizer.AntePenultimateOrganicSupplyNu
    , PV.FertiPlot_Fertilizer.Minus3Dose
    , PV.FertiPlot_Fertilizer.Minus4Dose
    , PV.FertiPlot_Fertilizer.Minus5Dose)
 VALUES
    (@FertilizerId
    , @FertiPlotId
    , @DomainId
    , @NumberOfYearsOfOrgaIntakesId
    , @BRETOrganicIntakeFreqId
    , @GBRETOrganicIntakeFreqId
    , @GBRETGCOrganicIntakeFreq
    , @PreviousDose 
    , @PenultimateDose
    , @AntePenultimateDose
    , @PreviousInputFertilizerId
    , @PreviousDoseInjected
    , @PreviousIntakeDate
    , @FertilizerOrder
    , @PreviousOrganicSupplyNumber
    , @PenultimateOrganicSupplyNumber
    , @AntePenultimateOrganicSupplyNumber
    , @Minus3Dose
    , @Minus4Dose
    , @Minus5Dose);";

            #endregion Requêtes SQL

            if (fertiPlot.PreviousInputDescription != null
                && fertiPlot.PreviousInputDescription.PreviousInputFertilizers.IsNotNullOrEmpty())
            {
                // Value written to FertilizerOrder; it advances only when a row is actually
                // inserted, so skipped duplicates and empty identifiers leave no gaps: entries A,
                // A, B get orders 0 and 1.
                int fertilizerOrder = 0;
                // The conversion is declared outside the loop, reset to 1 for each fertilizer and
                // only overwritten when the lookup returns a row. A fertilizer with no matching
                // unit row therefore uses a conversion of 1.
                decimal fertilizerConversion = 1m;

                // Both commands are created once and reused for every fertilizer, with their
                // parameters rebuilt on each pass.
                using (Microsoft.Data.SqlClient.SqlCommand commandGetFertilizerConversion    = connectLocal.CreateSqlCommand(sqlGetConversionFromFertilizer))
                using (Microsoft.Data.SqlClient.SqlCommand commandInsertFertiPlotFertilizer = connectLocal.CreateSqlCommand(sqlInsertFertiPlotFertilizer))
                {
                    // Identifiers already handled; when a fertilizer appears several times in the
                    // list, only its first entry is written and the doses of later entries are
                    // ignored.
                    HashSet<System.Guid> insertedFertilizers = new HashSet<System.Guid>();
                    foreach (var previousInputFertilizer in fertiPlot.PreviousInputDescription.PreviousInputFertilizers)
                    {
                        if (!insertedFertilizers.Contains(previousInputFertilizer.FertilizerId))
                        {
                            // The identifier is recorded before the emptiness test, so an empty
                            // identifier also enters the set; it is skipped either way.
                            insertedFertilizers.Add(previousInputFertilizer.FertilizerId);

                            // Entries without a fertilizer identifier are not written and do not
                            // use up an order number.
                            if (!previousInputFertilizer.FertilizerId.IsNullOrEmpty())
                            {
                                //Récupération de la conversion du fertilisant.
                                fertilizerConversion = 1m;
                                // Clearing is required because the command object is reused;
                                // without it each pass would add a second @FertilizerId and the
                                // other parameters again under the same names.
                                commandGetFertilizerConversion.Parameters.Clear();
                                commandGetFertilizerConversion.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", previousInputFertilizer.FertilizerId));
                                commandGetFertilizerConversion.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                commandGetFertilizerConversion.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                                // The reader is disposed before the insert runs; on a connection
                                // without multiple active result sets, an open reader stops
                                // another command on the same connection from executing.
                                using (var reader = commandGetFertilizerConversion.ExecuteReader())
                                {
                                    // Only the first row is read; if the join returns several
                                    // rows, the others are ignored.
                                    if (reader.Read())
                                    {
                                        fertilizerConversion = SqlQueryService.GetDecimalFromDataReader(reader, "Conversion");
                                    }
                                }

                                // Parameters are matched by name, so the order in which they are
                                // added need not follow the column list in the INSERT.
                                commandInsertFertiPlotFertilizer.Parameters.Clear();
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlot.Id));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", previousInputFertilizer.FertilizerId));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@BRETOrganicIntakeFreqId", previousInputFertilizer.BRETOrganicIntakeFreqId));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@GBRETOrganicIntakeFreqId", previousInputFertilizer.GBRETOrganicIntakeFreqId));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@GBRETGCOrganicIntakeFreq", previousInputFertilizer.GBRETGCOrganicIntakeFreq));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateGuidParameter("@NumberOfYearsOfOrgaIntakesId", previousInputFertilizer.NumberOfYearsOfOrgaIntakesId));
                                // The doses are nullable, so a null dose makes the lifted
                                // multiplication and division yield null rather than zero; with a
                                // conversion of 1, a dose of 10000 becomes 1.
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PreviousDose", (((previousInputFertilizer.PreviousDose * fertilizerConversion) / five_digits))));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@PenultimateDose", (((previousInputFertilizer.PenultimateDose * fertilizerConversion) / five_digits))));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@AntePenultimateDose", (((previousInputFertilizer.AntePenultimateDose * fertilizerConversion) / five_digits))));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@Minus3Dose", (((previousInputFertilizer.Minus3Dose * fertilizerConversion) / five_digits))));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@Minus4Dose", (((previousInputFertilizer.Minus4Dose * fertilizerConversion) / five_digits))));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@Minus5Dose", (((previousInputFertilizer.Minus5Dose * fertilizerConversion) / five_digits))));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@PreviousOrganicSupplyNumber", previousInputFertilizer.PreviousOrganicSupplyNumber));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@PenultimateOrganicSupplyNumber", previousInputFertilizer.PenultimateOrganicSupplyNumber));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@AntePenultimateOrganicSupplyNumber", previousInputFertilizer.AntePenultimateOrganicSupplyNumber));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PreviousInputFertilizerId", previousInputFertilizer.PreviousInputFertilizerId));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateNullableSmallIntParameter("@PreviousDoseInjected", previousInputFertilizer.PreviousDoseInjected));
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@PreviousIntakeDate", previousInputFertilizer.PreviousIntakeDate));
                                // Post-increment: the current value is stored and the counter then
                                // moves on for the next inserted fertilizer.
                                commandInsertFertiPlotFertilizer.Parameters.Add(SqlQueryService.CreateIntParameter("@FertilizerOrder", fertilizerOrder++));
                                // A database error here leaves the loop with an exception; rows
                                // already inserted for earlier fertilizers are not undone by this
                                // method.
                                commandInsertFertiPlotFertilizer.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the list-type selections of every plot in the collection to
        /// PV.FertiPlot_FertiListData with one statement, after dropping the kinds that have no
        /// value.
        /// </summary>
        private static void AddFertiPlotFertiListData(FertiPlotCollection fertiPlots, Lanlavik.Progiciel.Data.Connect connectLocal)
        {
            #region Requêtes SQL

            // Copies every row of the table-valued parameter straight into the link table; the
            // selected column names must exist in the PV.FertiPlotFertiListDataTableType rows
            // filled by FertiPlotFertiListDataTable.
            const string sqlInsertFertiPlotFertiListData = @" 
INSERT INTO PV.FertiPlot_FertiListData
(PV.FertiPlot_FertiListData.FertiPlotId
, PV.FertiPlot_FertiListData.FertiListDataKindId
, PV.FertiPlot_FertiListData.FertiListDataId
, PV.FertiPlot_FertiListData.DomainId)
SELECT
FertiPlotId
, FertiListDataKindId
, FertiListDataId
, DomainId
FROM @FertiPlotFertiListDatas;";

            #endregion Requêtes SQL

            // The scope option is derived from the connection; Complete is reached only after the
            // insert succeeds, so an exception leaves the scope uncompleted and its transaction is
            // aborted on dispose.
            using (var transactionScope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(Lanlavik.PV.Common.DalTools.DalHelper.GetTransactionScopeOption(connectLocal)))
            {
                // The table is filled for all plots before any database call, and it is disposed
                // once the statement has run.
                using (System.Data.DataTable fertiPlotFertiListDataTable = FertiPlotFertiListDataTable.Create())
                {
                    // Read once and stamped on every row added to the table.
                    int currentDomainId = Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId();
                    foreach (var fertiPlot in fertiPlots)
                    {
                        // A new dictionary is built for each plot, and it holds every kind it
                        // lists, including those whose value is null.
                        foreach (KeyValuePair<FertiListDataKind, System.Guid?> kvp in ComputeFertiListDataDic(fertiPlot.FertiPlotDescription))
                        {
                            // Null and empty identifiers are dropped here, which is why
                            // ComputeFertiListDataDic can add every kind without testing it; a
                            // plot whose values are all empty adds no row.
                            if (!kvp.Value.IsNullOrEmpty())
                            {
                                // One row per plot and kind, holding the domain, the plot
                                // identifier, the kind and the identifier; .Value cannot throw
                                // here because of the test above.
                                FertiPlotFertiListDataTable.Insert(
                                    fertiPlotFertiListDataTable
                                    , currentDomainId
                                    , fertiPlot.Id
                                    , kvp.Key
                                    , kvp.Value.Value
                                    );
                            }
                        }
                    }

                    // If no plot had any value the table is empty, and the INSERT ... SELECT still
                    // runs and adds no row.
                    using (Microsoft.Data.SqlClient.SqlCommand commandInsertFertiPlotFertiListData = connectLocal.CreateSqlCommand(sqlInsertFertiPlotFertiListData))
                    {
                        // The table goes as a structured parameter of the named server type, so
                        // the rows for all plots reach the server in one call.
                        commandInsertFertiPlotFertiListData.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDataTableParameter("@FertiPlotFertiListDatas", "PV.FertiPlotFertiListDataTableType", fertiPlotFertiListDataTable));
                        commandInsertFertiPlotFertiListData.ExecuteNonQuery();
                    }
                }

                transactionScope.Complete();
            }
        }

        /// <summary>
        /// Maps each list-data kind to the identifier the plot description holds for it, or null
        /// when there is none; Dictionary.Add, used by the collection initializer and the later
        /// calls alike, throws ArgumentException on a duplicate key, so a new kind must be added in
        /// one place only.
        /// </summary>
        private static Dictionary<FertiListDataKind, System.Guid?> ComputeFertiListDataDic(FertiPlotDescription fertiPlotDescription)
        {
            // Entries here and below copy a description property unchanged; the three meadow
            // farming mode entries in the block further down are the only derived values.
            Dictionary<FertiListDataKind, System.Guid?> dictionnary = new Dictionary<FertiListDataKind, System.Guid?>()
            {
                { FertiListDataKind.NitrogenComputeKind,               fertiPlotDescription.NitrogenDoseComputeKindId },            
                { FertiListDataKind.EastSoilCharacteristicsId,         fertiPlotDescription.EastSoilCharacteristicsId },
                { FertiListDataKind.CenterBourgogneSoilCharacteristicsId, fertiPlotDescription.CenterBourgogneSoilCharacteristicsId },
                { FertiListDataKind.MassifCentralSoilCharacteristicsId, fertiPlotDescription.MassifCentralSoilCharacteristicsId },
                { FertiListDataKind.LorraineSoilCharacteristicsId,      fertiPlotDescription.LorraineSoilCharacteristicsId },
                { FertiListDataKind.PreviousClimaticConditions,        fertiPlotDescription.PreviousClimaticConditionsId },
                { FertiListDataKind.MarchCropState,                    fertiPlotDescription.MarchCropStateId },
                
                { FertiListDataKind.HealthStatus,                      fertiPlotDescription.HealthStatusId },
                { FertiListDataKind.UndersownCropKind,                 fertiPlotDescription.UndersownCropKindId },
                { FertiListDataKind.PreviousCropKind,                  fertiPlotDescription.PreviousCropKindId },

                { FertiListDataKind.KindSoilTextureId,                 fertiPlotDescription.SoilTextureKindId },

                { FertiListDataKind.BRETOrganicIntakeFreq,             fertiPlotDescription.BRETOrganicIntakeFreqId },

                { FertiListDataKind.NFOrganicIntakeFreq,               fertiPlotDescription.NFOrganicIntakeFreqId },

                { FertiListDataKind.MeadowOrganicIntakeFreq,           fertiPlotDescription.MeadowOrganicIntakeFreqId },

                { FertiListDataKind.UndersownCrop10YearsFreq,          fertiPlotDescription.UndersownCrop10YearsFreqId },

                { FertiListDataKind.ResiduesBurrying10YearsFreq,       fertiPlotDescription.ResiduesBurrying10YearsFreqId },

                { FertiListDataKind.Waterlogging,                      fertiPlotDescription.WaterloggingId },

                { FertiListDataKind.CornFemaleOccupancyCoeffLabelId,   fertiPlotDescription.CornFemaleOccupancyCoeffLabelId },

                { FertiListDataKind.MeadowFarmingModeAppCoeffUse,      fertiPlotDescription.MeadowFarmingModeAppCoeffUseId },
            };

            {
                // These start as null so that the three keys are added even when the plot has no
                // meadow farming modes.
                System.Guid? meadowFarmingModeAppCoeffUseAging = null;
                System.Guid? meadowFarmingModeAppCoeffUseHerbage = null;
                System.Guid? meadowFarmingModeAppCoeffUseDestruction = null;
                // With a null or empty mode list the three lookups are skipped and all three
                // values stay null.
                if (fertiPlotDescription.MeadowFarmingModes.IsNotNullOrEmpty())
                {
                    // Modes are looked up by the numbers 1, 2 and 3 and paired with the Aging,
                    // Herbage and Destruction keys in that order; when no mode is found, the
                    // null-conditional access yields null instead of throwing.
                    meadowFarmingModeAppCoeffUseAging = FertilizingRule.GetMeadowFarmingMode(fertiPlotDescription.MeadowFarmingModes, 1)?.MeadowFarmingModeAppCoeffUseId;
                    meadowFarmingModeAppCoeffUseHerbage = FertilizingRule.GetMeadowFarmingMode(fertiPlotDescription.MeadowFarmingModes, 2)?.MeadowFarmingModeAppCoeffUseId;
                    meadowFarmingModeAppCoeffUseDestruction = FertilizingRule.GetMeadowFarmingMode(fertiPlotDescription.MeadowFarmingModes, 3)?.MeadowFarmingModeAppCoeffUseId;
                }

                dictionnary.Add(FertiListDataKind.MeadowFarmingModeAppCoeffUseAging, meadowFarmingModeAppCoeffUseAging);
                dictionnary.Add(FertiListDataKind.MeadowFarmingModeAppCoeffUseHerbage, meadowFarmingModeAppCoeffUseHerbage);
                dictionnary.Add(FertiListDataKind.MeadowFarmingModeAppCoeffUseDestruction, meadowFarmingModeAppCoeffUseDestruction);
            }
            
            // The remaining kinds are added one by one, each with its value even when null, since
            // filtering is left to the caller.
            dictionnary.Add(FertiListDataKind.NumberOfTillersId,       fertiPlotDescription.NumberOfTillersId);
            dictionnary.Add(FertiListDataKind.UndersownCropGrowthLevelId,    fertiPlotDescription.UndersownCropGrowthLevelId);
            
            dictionnary.Add(FertiListDataKind.LinNBalanceStartDevelopment,   fertiPlotDescription.LinNBalanceStartDevelopmentId);
            
            dictionnary.Add(FertiListDataKind.WinterPluviometryId,    fertiPlotDescription.WinterPluviometryId);
            
            dictionnary.Add(FertiListDataKind.LammasShootId,    fertiPlotDescription.LammasShootId);
            
            dictionnary.Add(FertiListDataKind.SoilStructure,     fertiPlotDescription.SoilStructureId);
            
            dictionnary.Add(FertiListDataKind.CropSystemId,    fertiPlotDescription.CropSystemId);
            
            dictionnary.Add(FertiListDataKind.PulseCropRateId, fertiPlotDescription.PulseCropRateId);
            
            dictionnary.Add(FertiListDataKind.SeasonKindId,    fertiPlotDescription.SeasonKindId);
            
            dictionnary.Add(FertiListDataKind.MeadowDestrEffectSeasonKindId,    fertiPlotDescription.MeadowDestrEffectSeasonKindId);
            
            dictionnary.Add(FertiListDataKind.PenultMeadowFarmingModeId,    fertiPlotDescription.PenultMeadowFarmingModeId);
            dictionnary.Add(FertiListDataKind.PrevMeadowFarmingModeId,    fertiPlotDescription.PrevMeadowFarmingModeId);
            dictionnary.Add(FertiListDataKind.PenultimateMeadowKindId,    fertiPlotDescription.PenultimateMeadowKindId);
            dictionnary.Add(FertiListDataKind.PreviousMeadowKindId,    fertiPlotDescription.PreviousMeadowKindId);
            
            dictionnary.Add(FertiListDataKind.PreviousUndersownCropGrowthLevelId,    fertiPlotDescription.PreviousUndersownCropGrowthLevelId);
            
            dictionnary.Add(FertiListDataKind.VarietyOutletId,    fertiPlotDescription.VarietyOutletId);
            
            dictionnary.Add(FertiListDataKind.LimingDepthId,    fertiPlotDescription.LimingDepthId);
            
            dictionnary.Add(FertiListDataKind.MainMeadowFarmingModeId,    fertiPlotDescription.MainMeadowFarmingModeId);
            
            dictionnary.Add(FertiListDataKind.GBRETPulseCropRateId,    fertiPlotDescription.GBRETPulseCropRateId);
            
            dictionnary.Add(FertiListDataKind.PreviousYearsMeadowFarmingModeId,    fertiPlotDescription.PreviousYearsMeadowFarmingModeId);
            
            dictionnary.Add(FertiListDataKind.GBRETCropSystemId,    fertiPlotDescription.GBRETCropSystemId);
            
            dictionnary.Add(FertiListDataKind.GBRETPreviousPastureAgeId,    fertiPlotDescription.GBRETPreviousPastureAgeId);
            
            dictionnary.Add(FertiListDataKind.GBRETPenultimatePastureAgeId,    fertiPlotDescription.GBRETPenultimatePastureAgeId);
            
            dictionnary.Add(FertiListDataKind.GBRETPrevMeadowFarmingModeId,    fertiPlotDescription.GBRETPrevMeadowFarmingModeId);
            dictionnary.Add(FertiListDataKind.GBRETPenultMeadowFarmingModeId,    fertiPlotDescription.GBRETPenultMeadowFarmingModeId);
            
            dictionnary.Add(FertiListDataKind.MeslinPulseId,    fertiPlotDescription.MeslinPulseId);
            
            dictionnary.Add(FertiListDataKind.GBRETPenultimateOrgIntakeSystemId,    fertiPlotDescription.GBRETPenultimateOrgIntakeSystemId);

            dictionnary.Add(FertiListDataKind.MeadowNBalanceStartDevelopment, fertiPlotDescription.MeadowNBalanceStartDevelopmentId);

            dictionnary.Add(FertiListDataKind.RapeFemaleOccupancyCoeffLabelId, fertiPlotDescription.RapeFemaleOccupancyCoeffLabelId);

            dictionnary.Add(FertiListDataKind.GBRETUndersownCropPulseCropRateId, fertiPlotDescription.GBRETUndersownCropPulseCropRateId);

            dictionnary.Add(FertiListDataKind.GBRETSecondaryCropPulseCropRateId, fertiPlotDescription.GBRETSecondaryCropPulseCropRateId);

            dictionnary.Add(FertiListDataKind.GBRETUndersownCropKindId, fertiPlotDescription.GBRETUndersownCropKindId);
            
            // The dictionary is returned even when every value is null; AddFertiPlotFertiListData
            // then inserts nothing for that plot.
            return dictionnary;
        }
    }
}
