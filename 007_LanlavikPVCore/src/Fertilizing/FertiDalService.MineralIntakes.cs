/*
 * Builds and reads the SQL behind a plot's fertilization data, as static helpers of the partial
 * FertiDalService class. GetMineralIntakesQuery writes an aggregate query with one per-element
 * dose column for each requested element, and ReadMineralIntakeDoses turns a row of that query
 * into rounded doses by element, so both must get the same element flags and N switch.
 * InitializePreviousIntakesDateAndInjectedDose stamps each matching previous-input fertilizer with
 * its latest done action date and an injection flag. FertiPlotCrop rows are staged in a temp table
 * row by row and then merged into the real table. The remaining helpers delegate merges to other
 * DAL services or load crop lookups grouped by crop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using static Lanlavik.Math;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Progiciel.Data;


namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class FertiDalService
    {
        /// <summary>
        /// Reads the columns produced by GetMineralIntakesQuery for the same flags, so a flag
        /// passed here but not there asks the reader for a column the query never selected. Each
        /// dose is rounded with the ToEven kind and cast to a nullable int.
        /// </summary>
        private static Dictionary<FertiElements, int?> ReadMineralIntakeDoses(Microsoft.Data.SqlClient.SqlDataReader dataReader, FertiElements fertiElement, bool isPreviousMineralNIntakeAvailable)
        {
            // An element gets no key when it was not requested or its column is NULL. Callers must
            // treat a missing key as "no dose", not as zero. Dictionary.Add would throw on a
            // repeated key, but each element is added at most once here.
            var mineralIntakeDoses = new Dictionary<FertiElements, int?>();

            decimal? intakeDose;
            // N is gated only by the boolean and not by the N bit of fertiElement, matching how
            // the query builder decides whether to emit MineralIntakeDoseN.
            if (isPreviousMineralNIntakeAvailable)
            {
                intakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MineralIntakeDoseN");
                if (intakeDose.HasValue)
                {
                    mineralIntakeDoses.Add(FertiElements.N, (int?)Round(RoundKind.ToEven, intakeDose.Value));
                }
            }

            // The mask test is true only when every bit of the element value is set in
            // fertiElement, so several elements can be requested in one call.
            if ((fertiElement & FertiElements.P2O5) == FertiElements.P2O5)
            {
                intakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MineralIntakeDoseP");
                if (intakeDose.HasValue)
                {
                    mineralIntakeDoses.Add(FertiElements.P2O5, (int?)Round(RoundKind.ToEven, intakeDose.Value));
                }
            }

            if ((fertiElement & FertiElements.K2O) == FertiElements.K2O)
            {
                intakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MineralIntakeDoseK");
                if (intakeDose.HasValue)
                {
                    mineralIntakeDoses.Add(FertiElements.K2O, (int?)Round(RoundKind.ToEven, intakeDose.Value));
                }
            }

            if ((fertiElement & FertiElements.MgO) == FertiElements.MgO)
            {
                intakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MineralIntakeDoseMG");
                if (intakeDose.HasValue)
                {
                    mineralIntakeDoses.Add(FertiElements.MgO, (int?)Round(RoundKind.ToEven, intakeDose.Value));
                }
            }

            if ((fertiElement & FertiElements.S) == FertiElements.S)
            {
                intakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MineralIntakeDoseS");
                if (intakeDose.HasValue)
                {
                    // Sulphur is kept as a presence flag rather than a quantity: a rounded value
                    // of 0 stores 0 and any other rounded value, such as 3, stores 1.
                    mineralIntakeDoses.Add(FertiElements.S, Round(RoundKind.ToEven, intakeDose.Value) != 0 ? 1 : 0);
                }
            }

            if ((fertiElement & FertiElements.CaO) == FertiElements.CaO)
            {
                intakeDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MineralIntakeDoseCa");
                if (intakeDose.HasValue)
                {
                    mineralIntakeDoses.Add(FertiElements.CaO, (int?)Round(RoundKind.ToEven, intakeDose.Value));
                }
            }

            return mineralIntakeDoses;
        }

        private static string GetMineralIntakesQuery(FertiElements fertiElement, bool isPreviousMineralNIntakeAvailable, int yearOld)
        {
            var mineralIntakesSqlQuery = string.Empty;
            if (isPreviousMineralNIntakeAvailable)
            {
                // Each dose column sums quantity times 10000 times the fertilizer's element
                // content times a coefficient that defaults to 1 when NULL. It then divides by
                // surface and the two unit conversions. For example, a row with Quantity 2, N 30
                // and no coefficient adds 2 * 10000 * 30 * 1 = 600000 to the sum before the
                // division.
                mineralIntakesSqlQuery += "SELECT CAST(SUM(PV.ActionSupport_Supply.Quantity * 10000 * PV.FertilizerDataSet.N * ISNULL(PV.ActionSupport_Supply.UseApparentCoeffN, 1 )) / ({0}.Surface * Unit1.Conversion * Unit2.Conversion) AS DECIMAL(18, 7)) AS MineralIntakeDoseN";
            }

            if ((fertiElement & FertiElements.P2O5) == FertiElements.P2O5)
            {
                // The first emitted column opens the SELECT and every later one is prefixed with a
                // comma. The same pattern repeats for each element, so columns always appear in
                // the order N, P, K, MG, S, Ca.
                if (StringHelper.IsNullOrEmpty(mineralIntakesSqlQuery))
                {
                    mineralIntakesSqlQuery += "SELECT ";
                }
                else
                {
                    mineralIntakesSqlQuery += ", ";
                }
                mineralIntakesSqlQuery += "CAST(SUM(PV.ActionSupport_Supply.Quantity * 10000 * PV.FertilizerDataSet.P2O5* ISNULL(PV.ActionSupport_Supply.FertilizerEquivalenceCoeffP,1)) / ({0}.Surface * Unit1.Conversion * Unit2.Conversion) AS DECIMAL(18, 7)) AS MineralIntakeDoseP";

            }
            if ((fertiElement & FertiElements.K2O) == FertiElements.K2O)
            {
                if (StringHelper.IsNullOrEmpty(mineralIntakesSqlQuery))
                {
                    mineralIntakesSqlQuery += "SELECT ";
                }
                else
                {
                    mineralIntakesSqlQuery += ", ";
                }
                mineralIntakesSqlQuery += "CAST(SUM(PV.ActionSupport_Supply.Quantity * 10000 * PV.FertilizerDataSet.K2O* ISNULL(PV.ActionSupport_Supply.FertilizerEquivalenceCoeffK,1)) / ({0}.Surface * Unit1.Conversion * Unit2.Conversion) AS DECIMAL(18, 7)) AS MineralIntakeDoseK";

            }
            if ((fertiElement & FertiElements.MgO) == FertiElements.MgO)
            {
                if (StringHelper.IsNullOrEmpty(mineralIntakesSqlQuery))
                {
                    mineralIntakesSqlQuery += "SELECT ";
                }
                else
                {
                    mineralIntakesSqlQuery += ", ";
                }
                mineralIntakesSqlQuery += "CAST(SUM(PV.ActionSupport_Supply.Quantity * 10000 * PV.FertilizerDataSet.MGO* ISNULL(PV.ActionSupport_Supply.FertilizerEquivalenceCoeffMG, 1)) / ({0}.Surface * Unit1.Conversion * Unit2.Conversion) AS DECIMAL(18, 7)) AS MineralIntakeDoseMG";
            }
            if ((fertiElement & FertiElements.S) == FertiElements.S)
            {
                if (StringHelper.IsNullOrEmpty(mineralIntakesSqlQuery))
                {
                    mineralIntakesSqlQuery += "SELECT ";
                }
                else
                {
                    mineralIntakesSqlQuery += ", ";
                }
                mineralIntakesSqlQuery += "CAST(SUM(PV.ActionSupport_Supply.Quantity * 10000 * PV.FertilizerDataSet.SO3* ISNULL(PV.ActionSupport_Supply.FertilizerEquivalenceCoeffS,1)) / ({0}.Surface * Unit1.Conversion * Unit2.Conversion) AS DECIMAL(18, 7)) AS MineralIntakeDoseS";
            }
            if ((fertiElement & FertiElements.CaO) == FertiElements.CaO)
            {
                if (StringHelper.IsNullOrEmpty(mineralIntakesSqlQuery))
                {
                    mineralIntakesSqlQuery += "SELECT ";
                }
                else
                {
                    mineralIntakesSqlQuery += ", ";
                }
                mineralIntakesSqlQuery += "CAST(SUM(PV.ActionSupport_Supply.Quantity * 10000 * PV.FertilizerDataSet.CaO * ISNULL(PV.ActionSupport_Supply.FertilizerEquivalenceCoeffCa,1)) / ({0}.Surface * Unit1.Conversion * Unit2.Conversion) AS DECIMAL(18, 7)) AS MineralIntakeDoseCa";
            }

            // With no element requested and N unavailable there is no select list, so an empty
            // string is returned before the FROM clause is added. The caller must check for it
            // before executing.
            if (StringHelper.IsNullOrEmpty(mineralIntakesSqlQuery))
            {
                return String.Empty;
            }

            // Unit1 and Unit2 are single rows picked by symbol (and usage code for the percentage
            // unit) from either the shared Lanlavik domain or the current domain. Their Conversion
            // values are used both in the divisor and in the GROUP BY.
            mineralIntakesSqlQuery += $@" FROM PV.ActionSupport_Supply
                            INNER JOIN PV.ActionSupport  ON ((PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId) AND (PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId) AND (PV.ActionSupport.DomainId = @DomainId))
                            INNER JOIN PV.Action ON ((PV.ActionSupport.ActionId = PV.Action.Id) AND (PV.Action.DomainId = PV.ActionSupport.DomainId))
                            INNER JOIN PV.Supply ON ((PV.ActionSupport_Supply.SupplyId = PV.Supply.Id) AND (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId))
                            INNER JOIN PV.FertilizerDataSet ON ((PV.Supply.Id = PV.FertilizerDataSet.FertilizerSupplyId) AND (PV.Supply.DomainId = PV.FertilizerDataSet.DomainId))
                            INNER JOIN PV.Unit Unit1 ON ((Unit1.Symbol = 'q') AND (Unit1.DomainId IN (@LanlavikDomainId, @DomainId)))
                            INNER JOIN PV.Unit Unit2 ON ((Unit2.Symbol = '%') AND (Unit2.UnitUsageCode = 'ANALYSIS') AND (Unit2.DomainId IN (@LanlavikDomainId, @DomainId)))";

            // LastPlot names the deepest plot alias joined so far. The supply's SupportId is
            // matched against it, and its Surface is used as the divisor.
            var LastPlot = "Plot";
            // The ON clause is left open on purpose: either a later hop closes it with ")" before
            // adding its own join, or the final clause closes it after adding the SupportId
            // condition.
            mineralIntakesSqlQuery += $@"INNER JOIN PV.Plot Plot ON (Plot.DomainId = PV.ActionSupport_Supply.DomainId ";

            // Each hop follows PreviousPlotId from the plot one level up. With yearOld 1, 2 or 3,
            // supplies are taken from the support of the plot one, two or three levels back, while
            // the WHERE clause still anchors Plot on @PlotId. With yearOld 0 the supplies of the
            // anchored plot itself are used.
            if (yearOld >= 1)
            {
                LastPlot = "PreviousPlot";
                mineralIntakesSqlQuery += $@") INNER JOIN PV.Plot PreviousPlot ON (PreviousPlot.MainPlotId = Plot.PreviousPlotId AND PreviousPlot.DomainId = Plot.DomainId ";
            }
            if (yearOld >= 2)
            {
                LastPlot = "PenultPlot";
                mineralIntakesSqlQuery += $@") INNER JOIN PV.Plot PenultPlot ON (PenultPlot.MainPlotId = PreviousPlot.PreviousPlotId AND PenultPlot.DomainId = PreviousPlot.DomainId ";
            }
            if (yearOld == 3)
            {
                LastPlot = "AntePenultPlot";
                mineralIntakesSqlQuery += $@") INNER JOIN PV.Plot AntePenultPlot ON (AntePenultPlot.MainPlotId = PenultPlot.PreviousPlotId AND AntePenultPlot.DomainId = PenultPlot.DomainId ";
            }

            // Filtering on Plot.MainPlotId ties the whole chain to the requested plot. Because of
            // the GROUP BY, a plot with no matching supplies returns no row at all rather than a
            // row of NULLs, so the caller's reader finds nothing to read. Supply kinds listed in
            // @SupplyKindIds are excluded here.
            mineralIntakesSqlQuery += $@"AND {LastPlot}.SupportId = PV.ActionSupport_Supply.SupportId)
                        WHERE PV.ActionSupport_Supply.DomainId = @DomainId
                            AND PV.Action.ActionStatusId = @ActionStatusId
                            AND PV.Supply.SupplyKindId NOT IN (SELECT Id FROM @SupplyKindIds)
                            AND Plot.MainPlotId = @PlotId
                        GROUP BY {LastPlot}.Surface, Unit1.Conversion, Unit2.Conversion;";

            // Only the column expressions carry {0}, so formatting swaps in the alias chosen
            // above. Any literal brace added to this SQL later would make String.Format throw.
            return String.Format(CultureInfo.InvariantCulture, mineralIntakesSqlQuery, LastPlot);
        }

        /// <summary>
        /// Marks, for each fertilizer in previousInputDescription, the starting date of its most
        /// recent done action on the previous plot, and whether that action was injected.
        /// Fertilizers with no such action keep their existing values.
        /// </summary>
        public static void InitializePreviousIntakesDateAndInjectedDose(FertiPlot fertiPlot, PreviousInputDescription previousInputDescription, Connect connect)
        {
            // Unlike the mineral query, supply kinds are kept with IN. Rows are ordered by supply
            // and then by newest date, so the first row of each supply carries its latest action.
            // The burying mode is resolved from the action's own mode to its national referential
            // mode, and the WHERE clause accepts either no referential mode or one from the
            // Lanlavik domain.
            string sqlRequest =
                @"   SELECT 
                                    PV.Supply.Id AS FertilizerId, 
                                    PV.Action.StartingDate AS StartingDate, 
                                    ReferentialBurryingMode.Code AS BurryingModeCode
                                FROM PV.ActionSupport_Supply
                                    INNER JOIN PV.ActionSupport ON ((PV.ActionSupport_Supply.ActionId = PV.ActionSupport.ActionId) AND (PV.ActionSupport_Supply.SupportId = PV.ActionSupport.SupportId) AND (PV.ActionSupport.DomainId = PV.ActionSupport_Supply.DomainId))
                                    INNER JOIN PV.Action ON ((PV.ActionSupport.ActionId = PV.Action.Id) AND (PV.Action.DomainId = PV.ActionSupport_Supply.DomainId))
                                    INNER JOIN PV.Plot ON ((PV.ActionSupport_Supply.SupportId = PV.Plot.SupportId) AND (PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId))
                                    INNER JOIN PV.Supply  ON ((PV.ActionSupport_Supply.SupplyId = PV.Supply.Id) AND (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId))
                                    LEFT OUTER JOIN PV.BurryingMode UserBurryingMode ON ((PV.Action.BurryingModeId = UserBurryingMode.Id) AND (PV.Action.DomainId = UserBurryingMode.DomainId))
                                    LEFT OUTER JOIN PV.BurryingMode ReferentialBurryingMode ON (UserBurryingMode.NationalId = ReferentialBurryingMode.Id)
                                WHERE PV.ActionSupport_Supply.DomainId = @DomainId
                                    AND ((ReferentialBurryingMode.Id IS NULL) OR (ReferentialBurryingMode.DomainId = @LanlavikDomainId))
                                    AND PV.Action.ActionStatusId = @ActionStatusId
                                    AND PV.Supply.SupplyKindId IN (SELECT Id FROM @SupplyKindIds)
                                    AND PV.Plot.MainPlotId = @PlotId
                                ORDER BY PV.Supply.Id, PV.Action.StartingDate DESC;";

            using (var sqlCommand = connect.CreateSqlCommand(sqlRequest))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", Int32.Parse(EnumHelper.GetDataValue(ActionStatuses.Done), CultureInfo.InvariantCulture)));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyKindIds", FertiHelperService.OrganicSupplyKindIds));
                // PreviousPlotId.Value throws if the plot has no previous plot, so callers must
                // only invoke this when that id is set.
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", fertiPlot.FertiPlotDescription.PreviousPlotId.Value));
                using (var sqlDataReader = sqlCommand.ExecuteReader())
                {
                    Guid fertilizerId;
                    Guid currentFertilizerId = Guid.Empty;
                    while (sqlDataReader.Read())
                    {
                        fertilizerId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "FertilizerId");
                        // Only the first row of each supply is used, because currentFertilizerId
                        // moves on once a row is applied. The remaining, older rows of that supply
                        // are skipped by this comparison.
                        if (currentFertilizerId != fertilizerId)
                        {
                            var startingDate = SqlQueryService.GetDateFromDataReader(sqlDataReader, "StartingDate");
                            var burryingModeCode = SqlQueryService.GetStringFromDataReader(sqlDataReader, "BurryingModeCode");

                            var previousInputFertilizer = previousInputDescription.PreviousInputFertilizers.FirstOrDefault(item => item.FertilizerId == fertilizerId);
                            if (previousInputFertilizer != null)
                            {
                                previousInputFertilizer.PreviousIntakeDate = startingDate;
                                // Only the exact code "INJECTED" yields 1. A NULL or empty code,
                                // or any other code, yields 0.
                                previousInputFertilizer.PreviousDoseInjected = (short)(String.IsNullOrEmpty(burryingModeCode) || burryingModeCode != "INJECTED" ? 0 : 1);
                                currentFertilizerId = fertilizerId;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the staged rows from the temp table into PV.FertiPlotCrop, matching on DomainId
        /// and FertiPlotId. It inserts missing rows and updates HasVegetableRotation on existing
        /// ones, and never deletes target rows absent from the temp table. It must run on the same
        /// connection after the temp table is created and filled.
        /// </summary>
        private static void MergeFertiPlotCrop(Connect connectLocal, string tempTableName)
        {
            // HOLDLOCK keeps the match check and the insert under one range lock, so concurrent
            // merges cannot both insert the same key. SQL Server rejects the statement if two
            // staged rows match the same existing target row.
            const string mergeSqlQuery = @"MERGE INTO PV.FertiPlotCrop WITH (HOLDLOCK) FPC
USING {0} AS SOURCE
ON (SOURCE.DomainId = FPC.DomainId AND SOURCE.FertiPlotId = FPC.FertiPlotId)
WHEN NOT MATCHED BY TARGET THEN
	INSERT (FertiPlotId
           ,DomainId
           ,HasVegetableRotation
          )
	VALUES
		  (SOURCE.FertiPlotId
		  ,SOURCE.DomainId
		  ,SOURCE.HasVegetableRotation
		  )
WHEN MATCHED THEN
	UPDATE SET HasVegetableRotation = SOURCE.HasVegetableRotation
;";
            // The table name is placed into the SQL text by String.Format rather than bound as a
            // parameter, so it must be the same name used to create and fill the temp table.
            string mergeSqlQueryFormatted = String.Format(mergeSqlQuery, tempTableName);

            using (var sqlCommand = connectLocal.CreateSqlCommand(mergeSqlQueryFormatted))
            {
                sqlCommand.ExecuteNonQuery();
            }
        }

        private static TempTable CreateFertiPlotCropTempTable(Connect connectLocal, string tempTableName)
        {
            // The column order here must match the positional VALUES list in
            // InsertInFertiPlotCropTempTable, whose INSERT names no columns.
            return new TempTable(connectLocal, tempTableName,
                @"
    FertiPlotId          uniqueidentifier              
    ,DomainId             int               
    ,HasVegetableRotation    bit             
    ");
        }

        private static void InsertInFertiPlotCropTempTable(Connect connectLocal, string tempTableName, FertiPlot fertiPlot)
        {
            string insertSqlQuery = $@"
INSERT INTO {tempTableName}
    VALUES (@FertiPlotId         
    ,@DomainId                
    ,@HasVegetableRotation
);";

            using (var sqlCommand = connectLocal.CreateSqlCommand(insertSqlQuery))
            {
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertiPlotId", fertiPlot.Id));
                sqlCommand.Parameters.Add(SqlQueryService.CreateBoolParameter("@HasVegetableRotation", fertiPlot.FertiPlotDescription.HasVegetableRotation));
                sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the previous-input description merge on the caller's connection and hands back that
        /// service's BusinessResult, so failures surface through the result rather than being
        /// raised here.
        /// </summary>
        private static BusinessResult ProcessFertiPlotPreviousInputDescription(FertiPlotCollection fertiPlots, Connect connectLocal)
        {
            var fertiPlotPreviousInputDescriptionDalService = new FertiPlotPreviousInputDescriptionDalService
            {
                Connect = connectLocal
            };

            fertiPlotPreviousInputDescriptionDalService.Merge(fertiPlots);

            return fertiPlotPreviousInputDescriptionDalService.BusinessResult;
        }

        /// <summary>
        /// Same pattern as the previous-input merge, applied to plot remains on the shared
        /// connection.
        /// </summary>
        private static BusinessResult ProcessFertiPlotRemains(FertiPlotCollection fertiPlots, Connect connectLocal)
        {
            var fertiPlotRemainsDalService = new FertiPlotRemainsDalService
            {
                Connect = connectLocal
            };

            fertiPlotRemainsDalService.Merge(fertiPlots);

            return fertiPlotRemainsDalService.BusinessResult;
        }

        /// <summary>
        /// Loads fertilization crops restricted by loading level and data kind. Each crop is read
        /// as several rows, one per element among N, P2O5 and K2O, and these rows are folded into
        /// one lookup object per crop id.
        /// </summary>
        public static BusinessResult<LookupFertiCropCollection> LoadFertiCrops(LookupFertiCropFilter lookupFertiCropFilter, Connect connect = null)
        {
            // IdsToLoad is required only for SelectedValues and FilterValue only for FirstLookups,
            // because only those levels add a matching filter and parameter further down.
            ParameterHelper.CheckNullParameter(lookupFertiCropFilter, "lookupCropFilter");
            ParameterHelper.CheckNullParameter(lookupFertiCropFilter.LoadingLevel, "loadingLevel");
            ParameterHelper.CheckNullParameter(lookupFertiCropFilter.DataKinds, "dataKinds");
            if (lookupFertiCropFilter.LoadingLevel == LoadingLevel.SelectedValues)
            {
                ParameterHelper.CheckNullParameter(lookupFertiCropFilter.IdsToLoad, "IdsToLoad");
            }
            else if (lookupFertiCropFilter.LoadingLevel == LoadingLevel.FirstLookups)
            {
                ParameterHelper.CheckNullParameter(lookupFertiCropFilter.FilterValue, "FilterValue");
            }
            var result = new BusinessResult<LookupFertiCropCollection>();

            // The CROSS JOIN produces one row per crop and element, so the element-specific export
            // values arrive on separate rows. The feed balance join does not depend on the element
            // and repeats on each of those rows.
            var sqlRequest = @"
SELECT FC.Id,
    FC.Name,
    FC.Code,
    FC.IsVisible,
    FC_REN.ExportedResidues,
    FC_REN.BuriedOrBurnedResidues,
    FC_REN.ExportedStraws,
    FC_MEN.IntensiveGrazedExport,
    FC_MEN.GrazedExport,
    FC_MEN.EnsiledExport,
    FC_MEN.BeribbonedExport,
    FC_MEN.MownExport,
    FC_MEN.LateMownExport,
    FC_MEN.GrazedAndMownExport,
    FC_MEN.GreenCutExport,
    FC_FBC.FeedBalanceCategoryId,
    FC_FBC.FeedBalanceCoefficient,
    FE.Id AS FertiElementId
FROM PV.FertiCrop FC
CROSS JOIN PV_System.FertiElement FE
LEFT OUTER JOIN PV.FertiCrop_MeadowExport FC_MEN ON (FC_MEN.FertiCropId = FC.Id AND FC_MEN.FertiElementId = FE.Id AND FC_MEN.DomainId = FC.DomainId)
LEFT OUTER JOIN PV.FertiCrop_ResiduesExport FC_REN ON (FC_REN.FertiCropId = FC.Id AND FC_REN.FertiElementId = FE.Id AND FC_REN.DomainId = FC.DomainId)
LEFT OUTER JOIN PV.FertiCrop_FeedBalanceCategory FC_FBC ON (FC_FBC.FertiCropId = FC.Id AND FC_FBC.DomainId = FC.DomainId)
WHERE FC.DomainId = @DomainId AND FE.Id IN (SELECT Id FROM @FertiElements) ";

            if (lookupFertiCropFilter.LoadingLevel == LoadingLevel.SelectedValues)
            {
                sqlRequest += " AND FC.Id in (SELECT Id FROM @IdsToLoad)";
            }
            else if (lookupFertiCropFilter.LoadingLevel == LoadingLevel.FirstLookups)
            {
                // FirstLookups matches names with LIKE against a starts-with parameter under the
                // collation from GetCollate. Other loading levels add no extra filter.
                sqlRequest += " AND FC.Name LIKE @FilterValue " + SqlQueryService.GetCollate();
            }

            using (DataAccessSession<SqlDataExceptionHandler<Common.List.Crop.Crop>> dao = new DataAccessSession<SqlDataExceptionHandler<Common.List.Crop.Crop>>(connect, result))
            {
                using (DataAccessCommand command = dao.CreateSqlCommand(sqlRequest + ";"))
                {
                    // The element ids come from the enum's string values parsed as invariant
                    // integers. This restricts the cross join to exactly three elements.
                    var fertiElements = new List<int>
                    {
                        Int32.Parse(EnumHelperPV.StringValueOf(FertiElements.N), CultureInfo.InvariantCulture),
                        Int32.Parse(EnumHelperPV.StringValueOf(FertiElements.P2O5), CultureInfo.InvariantCulture),
                        Int32.Parse(EnumHelperPV.StringValueOf(FertiElements.K2O), CultureInfo.InvariantCulture)
                    };
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@FertiElements", fertiElements));
                    // The query text references only @DomainId, so the parameter added for the
                    // chosen data kind must supply it. For any other DataKinds value no domain
                    // parameter is added.
                    if (lookupFertiCropFilter.DataKinds == DataKinds.LanlavikAndDomain)
                    {
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    }
                    else if (lookupFertiCropFilter.DataKinds == DataKinds.Domain)
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    }
                    if (lookupFertiCropFilter.LoadingLevel == LoadingLevel.SelectedValues)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", lookupFertiCropFilter.IdsToLoad));
                    }
                    else if (lookupFertiCropFilter.LoadingLevel == LoadingLevel.FirstLookups)
                    {
                        command.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupFertiCropFilter.FilterValue));
                    }
                    using (var dataReader = command.ExecuteReader())
                    {
                        result.Value = new LookupFertiCropCollection();
                        // Rows for one crop need not be contiguous because the query has no ORDER
                        // BY, so the dictionary groups them by id. The first row builds the crop,
                        // and every row, including that first one, is then applied for its
                        // element.
                        var fertiCropIdsByFertiCrop = new Dictionary<Guid, LookupFertiCrop>();
                        while (dataReader.Read())
                        {
                            var fertiCropId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                            if (!fertiCropIdsByFertiCrop.ContainsKey(fertiCropId))
                            {
                                fertiCropIdsByFertiCrop.Add(fertiCropId, ReadLookupFertiCrop(fertiCropId, dataReader));
                            }
                            SetLookupFertiCropFromFertiElement(fertiCropIdsByFertiCrop[fertiCropId], dataReader);
                        }

                        // The collection is filled only after all rows are read, so a read failure
                        // leaves result.Value empty rather than partly filled.
                        result.Value.AddRange(fertiCropIdsByFertiCrop.Values.ToList());
                    }

                }

                // Les modifications ne concernent que la lecture, on appelle Complete
                if (result.IsSuccess)
                {
                    dao.Complete();
                }
            }

            return result;
        }
        /// <summary>
        /// Reads only the crop-level columns, which is why it runs once per crop on its first row.
        /// Any feed balance values on later rows are not read.
        /// </summary>
        private static LookupFertiCrop ReadLookupFertiCrop(Guid fertiCropId, System.Data.IDataReader dataReader)
        {
            var lookupFertiCrop = new LookupFertiCrop()
            {
                Id = fertiCropId,
                Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name"),
                Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code"),
                IsVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsVisible")
            };
            var feedBalanceCategoryId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "FeedBalanceCategoryId");
            // A NULL feed balance category becomes the enum value cast from 0, so callers cannot
            // tell a missing category from one stored as 0.
            lookupFertiCrop.FeedBalanceCategory = (FeedBalanceCategory)(feedBalanceCategoryId.HasValue ? feedBalanceCategoryId.Value : 0);
            lookupFertiCrop.FeedBalanceCoefficient = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "FeedBalanceCoefficient");

            return lookupFertiCrop;
        }
    }
}
