/*
 * Validates a set of plot ids against export rules and loads, for production plots, header data
 * and per-action plant-protection product lines. Each query method opens a DataAccessSession on
 * the caller's connection bound to its own BusinessResult, runs one parameterized SQL batch, and
 * maps rows through a private reader. It completes the session only when that result reports
 * success. Check stands alone and returns a list of rule violations. Load calls LoadData, then
 * LoadTreatments once per returned plot, merging each treatment result into the outer one.
 * ProphylHelper supplies the crop dictionary and codes that both the C# checks and the SQL surface
 * filter use.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Prophyl;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Prophyl
{
    public static class ProphylDalService
    {
        #region Check
        /// <summary>
        /// Returns every rule violation found for the given plots; an empty Value list means no
        /// violation was detected. Per-plot rules come from the rows the query returns. Set-level
        /// rules (plot count, single farm, missing plots) are added after all rows are read.
        /// </summary>
        public static BusinessResult<List<ProphylResult>> Check(HashSet<Guid> plotIds, ConnectBase connect)
        {
            BusinessResult<List<ProphylResult>> br = new();
            using DataAccessSession<SqlDataExceptionHandler<object>> routineSession = new(connect, br);
            // The CropDestination join uses the shared Lanlavik domain rather than the caller's
            // domain. Crop and destination are LEFT joins, so plots without them still return a
            // row and fail the checks in ReadAndCheckPlot. Farm, third and harvest year are INNER
            // joins, so a plot missing any of them yields no row and is reported as nonexistent.
            using (DataAccessCommand command = routineSession.CreateSqlCommand("SELECT\r\n    P.Id,\r\n    P.FarmId,\r\n    T.Name AS FarmName,\r\n    P.PVPlotKindId,\r\n    Y.YearId,\r\n    T.NationalIdentification,\r\n    F.PACIdentification,\r\n    C.NationalCropId,\r\n    CR.Code\r\nFROM PV.Plot P\r\nINNER JOIN PV.Farm F ON F.FarmId = P.FarmId AND F.DomainId = P.DomainId\r\nINNER JOIN PV.Third T ON T.Id = P.FarmId AND T.DomainId = P.DomainId\r\nINNER JOIN PV.HarvestYear Y ON Y.Id = P.HarvestYearId AND Y.DomainId = P.DomainId\r\nLEFT JOIN PV.Crop C ON C.CropId = P.CropId AND C.DomainId = P.DomainId\r\nLEFT JOIN PV_System.CropDestination CR ON CR.Id = P.CropDestinationId AND CR.DomainId = @LanlavikDomainId\r\nWHERE P.DomainId = @DomainId AND P.Id IN (SELECT Id FROM @PlotIds);"))
            {
                #region Parameters add
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                // The id set is passed as a table-valued parameter, so any number of ids runs as
                // one query.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                #endregion

                // The braces after this declaration do not scope the reader. It stays open until
                // the enclosing command block ends, which includes the Complete call.
                using var dataReader = command.ExecuteReader();
                {
                    #region Main result read treatment
                    br.Value = new();
                    // Filled by ReadAndCheckPlot while reading; it is later compared with plotIds
                    // to find ids that returned no row.
                    HashSet<Guid> existingPlotIds = new();
                    // Collects distinct farm ids across all returned rows. More than one entry
                    // means the plots belong to different farms.
                    HashSet<Guid> farmIds = new();
                    while (dataReader.Read())
                    {
                        ReadAndCheckPlot(dataReader, br, existingPlotIds, farmIds);
                    }
                    #endregion

                    #region Other errors
                    // Only one or two plot ids are accepted. For example, three ids adds a
                    // PlotCountError, and so does an empty set, even though the query then returns
                    // no rows.
                    if (plotIds.Count == 0 || plotIds.Count > 2)
                    {
                        br.Value.Add(new() { Error = ProphylCheck.PlotCountError, Message = ProphylHelper.BuildCheckMessage(ProphylCheck.PlotCountError) });
                    }
                    if (farmIds.Count > 1)
                    {
                        br.Value.Add(new() { Error = ProphylCheck.SameFarmError, Message = ProphylHelper.BuildCheckMessage(ProphylCheck.SameFarmError) });
                    }
                    // Ids requested but not returned, whether absent, in another domain or dropped
                    // by an inner join, each get their own UnexistingPlotError carrying the plot
                    // id.
                    var nonexisting = plotIds.Except(existingPlotIds);
                    foreach (var plotId in nonexisting)
                    {
                        br.Value.Add(new() { Error = ProphylCheck.UnexistingPlotError, PlotId = plotId, Message = ProphylHelper.BuildCheckMessage(ProphylCheck.UnexistingPlotError) });
                    }
                    #endregion
                }

                // Validation failures are stored as entries in Value and do not affect IsSuccess,
                // so the session still completes when only rule errors were found.
                if (br.IsSuccess)
                {
                    routineSession.Complete();
                }

                return br;
            }
        }

        /// <summary>
        /// Reads one plot row and records its id and farm id in the caller's sets before any rule
        /// runs, so a failing plot still counts as existing and its farm still counts toward the
        /// single-farm rule. All failures for the plot are gathered, then appended together with
        /// the plot id.
        /// </summary>
        private static void ReadAndCheckPlot(DataAccessReaderResult dataReader, BusinessResult<List<ProphylResult>> br, HashSet<Guid> existingPlotIds, HashSet<Guid> farmIds)
        {
            // The dictionary is keyed by national crop id and holds the crop's group id and group
            // code. Only crops present in it pass the crop rule.
            var cropCodesByCropId = ProphylHelper.BuildCropCodesByCropId();
            Guid plotId = dataReader.GetValue<Guid>("Id");
            existingPlotIds.Add(plotId);
            farmIds.Add(dataReader.GetValue<Guid>("FarmId"));
            var errorsAndMessages = new List<(int, string)>();
            // Only production plots are accepted.
            if (dataReader.GetValue<int>("PVPlotKindId") != (int)Lanlavik.PV.Common.List.PlotKind.PlotKinds.Production)
            {
                errorsAndMessages.Add(new(ProphylCheck.PlotKindError, ProphylHelper.BuildCheckMessage(ProphylCheck.PlotKindError)));
            }
            // The plot's harvest year must equal ProphylHelper.DefaultYearId.
            if (dataReader.GetValue<int>("YearId") != ProphylHelper.DefaultYearId)
            {
                errorsAndMessages.Add(new(ProphylCheck.HarvestYearError, ProphylHelper.BuildCheckMessage(ProphylCheck.HarvestYearError)));
            }
            // Fails only when both identifiers are empty; either one alone is enough. The farm
            // name is passed into the message.
            if (dataReader.GetStringValue("NationalIdentification").IsNullOrEmpty() && dataReader.GetStringValue("PACIdentification").IsNullOrEmpty())
            {
                errorsAndMessages.Add(new(ProphylCheck.SiretPacageError, ProphylHelper.BuildCheckMessage(ProphylCheck.SiretPacageError, dataReader.GetStringValue("FarmName"))));
            }
            Guid? cropNationalId = dataReader.GetNullableValue<Guid>("NationalCropId");
            // A plot with no crop, or a crop outside the managed dictionary, gets CropError.
            if (cropNationalId is null || !cropCodesByCropId.ContainsKey(cropNationalId.Value))
            {
                errorsAndMessages.Add(new(ProphylCheck.CropError, ProphylHelper.BuildCheckMessage(ProphylCheck.CropError)));
            }
            string cropDestCode = dataReader.GetStringValue("Code");
            // With a nullable Guid, a null crop compares as different from FeedCornId. So a
            // crop-less plot with destination ZLFCode gets both CropError and FeedCornError.
            if (cropDestCode == ProphylHelper.ZLFCode && cropNationalId != ProphylHelper.FeedCornId)
            {
                errorsAndMessages.Add(new(ProphylCheck.FeedCornError, ProphylHelper.BuildCheckMessage(ProphylCheck.FeedCornError)));
            }
            // The reverse pairing: the feed-corn crop must not carry destination ZLDCode.
            if (cropDestCode == ProphylHelper.ZLDCode && cropNationalId == ProphylHelper.FeedCornId)
            {
                errorsAndMessages.Add(new(ProphylCheck.GrainCornError, ProphylHelper.BuildCheckMessage(ProphylCheck.GrainCornError)));
            }
            // Flags a crop in the soft wheat group that has destination ZLICode. The null test
            // comes first so the cast to Guid cannot throw.
            if (cropDestCode == ProphylHelper.ZLICode && cropNationalId != null && cropCodesByCropId.TryGetValue((Guid)cropNationalId, out (int GroupId, string GroupCode) cropCode) && cropCode.GroupId == ProphylHelper.SoftWheatGroupId)
            {
                errorsAndMessages.Add(new(ProphylCheck.WheatEthanolError, ProphylHelper.BuildCheckMessage(ProphylCheck.WheatEthanolError)));
            }
            // A plot that passes every rule adds nothing to the result.
            if (errorsAndMessages.Count == 0)
            {
                return;
            }
            br.Value.AddRange(errorsAndMessages.Select(e => new ProphylResult()
            {
                Error = e.Item1,
                PlotId = plotId,
                Message = e.Item2
            }));
        }

        #endregion

        #region Load
        /// <summary>
        /// hasPACRight only controls whether the plot PAC number is exposed; the caller decides it.
        /// Treatments are loaded plot by plot after the header query has succeeded.
        /// </summary>
        public static BusinessResult<List<ProphylOutputTreatmentData>> Load(List<Guid> plotIds, bool hasPACRight, ConnectBase connect)
        {
            BusinessResult<List<ProphylOutputTreatmentData>> br = LoadData(plotIds, hasPACRight, connect);
            // On failure or a missing list, the header result is returned as-is and no treatment
            // query runs.
            if (!br.IsSuccess || br.Value is null) return br;
            foreach (var prophylPlot in br.Value!)
            {
                BusinessResult<List<ProphylTreatment>> brTreatments = LoadTreatments(prophylPlot.PlotId, connect);
                // Merging first brings the treatment call's messages and status into the returned
                // result before deciding whether to continue.
                br.Merge(brTreatments);
                // The first failing plot stops the loop. That plot and all later plots keep the
                // empty Treatments list created in ReadProphylPlot.
                if (!brTreatments.IsSuccess) break;
                if (brTreatments.Value is null) break;
                prophylPlot.Treatments = brTreatments.Value;
            }
            return br;
        }

        /// <summary>
        /// Reads one header row per requested plot that is a production plot in the caller's
        /// domain. The plot must also have a harvest year, farm, third, city, crop and reference
        /// crop, because those are inner joins. Other ids are silently absent from the list rather
        /// than reported.
        /// </summary>
        private static BusinessResult<List<ProphylOutputTreatmentData>> LoadData(List<Guid> plotIds, bool hasPACRight, ConnectBase connect)
        {
            BusinessResult<List<ProphylOutputTreatmentData>> br = new();
            using DataAccessSession<SqlDataExceptionHandler<object>> connectionScoped = new(connect, br);
            // TotalSurface sums the surfaces of the farm's production plots in the same harvest
            // year whose crop is in the same crop group as the main plot. Plots whose destination
            // breaks the same feed-corn, grain-corn and wheat rules that Check enforces are
            // excluded. When the main crop is not in @ManagedCropIds, MainPlotCI.Value2 is NULL,
            // no row matches, and SUM returns NULL. Surfaces are divided by 10000 and cast to two
            // decimals.
            string sqlQuery = "SELECT\r\n    MainPlot.Id AS MainPlotId,\r\n    HY.YearId,\r\n    I.Code AS IsletCode,\r\n    PAC.PACNumber AS PlotPacCode,\r\n    C.Code AS CityCode,\r\n    MainCrop.NationalCropId AS MainCropRefId,\r\n    MainPlot.HarvestingDate,\r\n    CASE WHEN MainPlotDesc.OrganicAgricultureConductId IS NULL THEN @NoBio ELSE @Bio END AS DrivingMode,\r\n    CASE WHEN MainCropRef.CodeRN like @GreenHouseCropLikeCode THEN @GreenHouse ELSE @Outdoor END AS CropMode,\r\n    CAST (MainPlot.Surface / 10000.0 as decimal(18,2)) AS Surface,\r\n    T.NationalIdentification AS FarmSiret,\r\n    F.PACIdentification AS FarmPacage,\r\n    CAST ((\r\n        SELECT SUM(Surface / 10000.0)\r\n        FROM PV.Plot P\r\n        INNER JOIN PV.Crop Crop ON Crop.CropId = P.CropId AND Crop.DomainId = P.DomainId\r\n        INNER JOIN @ManagedCropIds MCI2 on MCI2.Value1 = Crop.NationalCropId\r\n        LEFT JOIN PV_System.CropDestination CropDest ON CropDest.Id = P.CropDestinationId AND CropDest.DomainId = @LanlavikDomainId\r\n        WHERE\r\n            P.DomainId = MainPlot.DomainId\r\n            AND P.FarmId = MainPlot.FarmId\r\n            AND P.HarvestYearId = MainPlot.HarvestYearId\r\n            AND P.PVPlotKindId = @PVPlotKindMain\r\n            AND MCI2.Value2 = MainPlotCI.Value2\r\n            AND NOT (Crop.NationalCropId <> @FeedCornId AND ISNULL(CropDest.Code, @WrongCode) = @ZLFCode)\r\n            AND NOT (Crop.NationalCropId = @FeedCornId AND ISNULL(CropDest.Code, @WrongCode) = @ZLDCode)\r\n            AND NOT (MCI2.Value2 = @SoftWheatGroupId AND ISNULL(CropDest.Code, @WrongCode) = @ZLICode)\r\n    ) AS DECIMAL(18,2)) AS TotalSurface\r\nFROM PV.Plot MainPlot\r\nINNER JOIN PV.HarvestYear HY ON HY.Id = MainPlot.HarvestYearId AND HY.DomainId = MainPlot.DomainId\r\nINNER JOIN PV.Farm F ON F.FarmId = MainPlot.FarmId AND F.DomainId = MainPlot.DomainId\r\nINNER JOIN PV.Third T ON T.Id = F.FarmId AND T.DomainId = F.DomainId\r\nINNER JOIN PV.City C ON C.Id = MainPlot.CityId AND C.DomainId = MainPlot.DomainId\r\nINNER JOIN PV.Crop MainCrop ON MainCrop.CropId = MainPlot.CropId AND MainCrop.DomainId = MainPlot.DomainId\r\nINNER JOIN PV.Crop MainCropRef ON MainCropRef.CropId = MainCrop.NationalCropId AND MainCropRef.DomainId = @LanlavikDomainId\r\nLEFT JOIN @ManagedCropIds MainPlotCI on MainPlotCI.Value1 = MainCrop.NationalCropId\r\nLEFT JOIN PV.PlotDescription MainPlotDesc ON MainPlotDesc.PlotId = MainPlot.Id AND MainPlotDesc.DomainId = MainPlot.DomainId\r\nLEFT JOIN PV.PlotPAC PAC ON PAC.PlotPACId = MainPlot.Id AND PAC.DomainId = MainPlot.DomainId\r\nLEFT JOIN PV.Islet I ON I.Id = MainPlot.IsletId AND I.DomainId = MainPlot.DomainId\r\nWHERE\r\n    MainPlot.DomainId = @DomainId\r\n    AND MainPlot.PVPlotKindId = @PVPlotKindMain\r\n    AND MainPlot.Id IN (SELECT Id FROM @PlotIds);";
            using (DataAccessCommand command = connectionScoped.CreateSqlCommand(sqlQuery))
            {
                // The same dictionary feeds two places: the @ManagedCropIds pairs of crop id and
                // group id used by the SQL, and the crop group code lookup in ReadProphylPlot.
                var cropCodesByCropId = ProphylHelper.BuildCropCodesByCropId();
                #region Parameters add
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindMain", (int)Lanlavik.PV.Common.List.PlotKind.PlotKinds.Production));
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                // Each tuple becomes a row with Value1 as crop id and Value2 as group id, which is
                // how the query joins and compares groups.
                command.Parameters.Add(SqlQueryService.CreateNListParameter("@ManagedCropIds", cropCodesByCropId.Select(x => Tuple.Create(x.Key, x.Value.GroupId))));
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", cropCodesByCropId.Keys.ToArray()));
                // The next four strings are returned unchanged by the CASE expressions as the
                // DrivingMode and CropMode columns.
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Bio", ProphylHelper.Bio));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@NoBio", ProphylHelper.NoBio));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@GreenHouse", ProphylHelper.GreenHouse));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Outdoor", ProphylHelper.Outdoor));
                // Used as a LIKE pattern on the reference crop's CodeRN; a match yields the
                // GreenHouse mode.
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@GreenHouseCropLikeCode", ProphylHelper.GreenHouseCropLikeCode));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FeedCornId", ProphylHelper.FeedCornId));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@ZLFCode", ProphylHelper.ZLFCode));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@ZLDCode", ProphylHelper.ZLDCode));
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@ZLICode", ProphylHelper.ZLICode));
                // ISNULL turns a missing destination code into this value, so a plot without a
                // destination is compared against it instead of NULL in the exclusion tests.
                command.Parameters.Add(SqlQueryService.CreateStringParameter("@WrongCode", "XXX"));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@SoftWheatGroupId", ProphylHelper.SoftWheatGroupId));
                #endregion

                using var dataReader = command.ExecuteReader();
                {
                    #region Main result read treatment
                    br.Value = new();
                    while (dataReader.Read())
                    {
                        // Each row maps to exactly one plot entry. Its Treatments list stays empty
                        // until Load fills it.
                        var dataProphylPlot = ReadProphylPlot(dataReader, cropCodesByCropId, hasPACRight);
                        br.Value.Add(dataProphylPlot);
                    }
                    #endregion
                }

                if (br.IsSuccess)
                {
                    connectionScoped.Complete();
                }
                return br;
            }
        }

        /// <summary>
        /// Read a `ProphylOutputTreatmentData` from a SqlDataReader
        /// </summary>
        /// <param name="dataReader">DataReader to read from</param>
        private static ProphylOutputTreatmentData ReadProphylPlot(DataAccessReaderResult dataReader, Dictionary<Guid, (int GroupId, string GroupCode)> cropCodesByCropId, bool hasPACRight)
        {
            // Blank identifiers are normalized to null below, so consumers see either a value or
            // null, never an empty string.
            string? farmSiret = dataReader.GetStringValue("FarmSiret");
            string? farmPAcage = dataReader.GetStringValue("FarmPacage");
            // TotalSurface is read with a 0 argument, which covers the NULL the subquery returns
            // when no plot matches the group. CropCode is null when the main crop is not in the
            // dictionary. PlotPacCode is null whenever hasPACRight is false, whatever the stored
            // value.
            ProphylOutputTreatmentData p = new()
            {
                SoftwareCode = ProphylHelper.DefaultSoftwareCode,
                Siret = !farmSiret.IsNullOrEmpty() ? farmSiret : null,
                Pacage = !farmPAcage.IsNullOrEmpty() ? farmPAcage : null,
                PlotId = dataReader.GetGuidValue("MainPlotId"),
                YearId = dataReader.GetValue<int>("YearId").ToString(),
                IsletCode = dataReader.GetNullableValue<int>("IsletCode"),
                PlotPacCode = !hasPACRight ? null : dataReader.GetNullableValue<int>("PlotPacCode"),
                CityCode = dataReader.GetStringValue("CityCode"),
                CropCode = cropCodesByCropId.TryGetValue(dataReader.GetGuidValue("MainCropRefId"), out (int GroupId, string GroupCode) cropCode) ? cropCode.GroupCode : null,
                CropMode = dataReader.GetStringValue("CropMode"),
                DrivingCode = dataReader.GetStringValue("DrivingMode"),
                HarvestDate = dataReader.GetNullableValue<DateTime>("HarvestingDate"),
                Surface = dataReader.GetValue<decimal>("Surface"),
                TotalSurface = dataReader.GetValue<decimal>("TotalSurface", 0),
                Treatments = new(),
            };
            return p;
        }

        /// <summary>
        /// Returns the product lines for every action applied to a support of any plot whose
        /// MainPlotId is the given plot. That includes the plot itself and any plots attached to
        /// it. One row is produced per action, support and supply combination.
        /// </summary>
        private static BusinessResult<List<ProphylTreatment>> LoadTreatments(Guid plotId, ConnectBase connect)
        {
            BusinessResult<List<ProphylTreatment>> br = new();
            using DataAccessSession<SqlDataExceptionHandler<object>> connectionScoped = new(connect, br);
            // @Surfaces first totals the worked surface of each relevant action across all its
            // supports, to spread DrenchVolume over the whole action. The rows then compute
            // RatioSurface as 100 × worked surface on this support ÷ plot surface. For example,
            // 15000 on a 20000 plot gives 75. Dose is quantity ÷ worked surface × 10000, so 3 over
            // 15000 gives 2. TargetCode prefers a PhytoUse row matching the crop, then one without
            // a crop; NULL target and kind match NULL. Supplies with a null or empty code are left
            // out.
            string sqlQuery = "DECLARE @Surfaces table\r\n(\r\n    ActionId uniqueidentifier,\r\n    DomainId int,\r\n    Surface DECIMAL(18,7),\r\n    PRIMARY KEY (DomainId, ActionId)\r\n);\r\nINSERT INTO @Surfaces \r\nSELECT ASupport.ActionId, ASupport.DomainId, SUM(ASupport.WorkedSurface) \r\nFROM PV.ActionSupport ASupport\r\nWHERE\r\n    ASupport.DomainId = @DomainId\r\n    AND ASupport.ActionId IN (\r\n        SELECT ASup.ActionId\r\n\t    FROM PV.ActionSupport ASup \r\n\t    INNER JOIN PV.Plot P ON Asup.SupportId = P.SupportId AND ASup.DomainId = P.DomainId\r\n\t    WHERE ASup.DomainId = @DomainId AND P.MainPlotId = @PlotId)\r\nGROUP BY ASupport.ActionId, ASupport.DomainId;\r\n\r\nSELECT\r\n\tA.StartingDate AS ActionDate,\r\n\tA.Id AS ActionId,\r\n\tCONVERT(DECIMAL(18,7), 100.0) * CONVERT(DECIMAL(18,7), AST.WorkedSurface) / CONVERT(DECIMAL(18,7), P.Surface) AS RatioSurface,\r\n\tCONVERT(DECIMAL(18,7), ASS.Quantity) / CONVERT(DECIMAL(18,7), AST.WorkedSurface) * CONVERT(DECIMAL(18,7), 10000) AS Dose,\r\n\tU.UnitKindCode AS UnitKindCode,\r\n\tCONVERT(DECIMAL(18,7), A.DrenchVolume / SURF.Surface * 10000) AS DrenchVolume,\r\n\tS.Code AS SupplyCode,\r\n    S.Name AS SupplyName,\r\n    PH.IsForSeedTreatment AS IsForSeedTreatment,\r\n    S.SupplyKindId AS SupplyKindId,\r\n\tCASE WHEN PUCWITHCROP.Id IS NOT NULL THEN PUCWITHCROP.MinistryTargetCode ELSE PUCNOCROP.MinistryTargetCode END AS TargetCode,\r\n\tCASE WHEN P.Id <> P.MainPlotId THEN H.Name END AS IntermediaryCropName\r\nFROM PV.Action A\r\nINNER JOIN @Surfaces SURF ON A.Id = SURF.ActionId AND A.DomainId = SURF.DomainId\r\nINNER JOIN PV.ActionSupport AST ON AST.ActionId = A.Id AND AST.DomainId = A.DomainId\r\nINNER JOIN PV.ActionSupply ASY ON ASY.ActionId = A.Id AND ASY.DomainId = A.DomainId\r\nINNER JOIN PV.ActionSupport_Supply ASS ON ASS.SupportId = AST.SupportId AND ASS.SupplyId = ASY.SupplyId AND ASS.ActionId = A.Id AND ASS.DomainId = A.DomainId\r\nINNER JOIN PV.Plot P ON P.SupportId = AST.SupportId AND AST.DomainId = P.DomainId\r\nINNER JOIN PV.Crop C ON P.CropId = C.CropId AND P.DomainId = C.DomainId\r\nINNER JOIN PV.Harvest H ON H.Id = C.NationalCropId AND H.DomainId = @LanlavikDomainId\r\nINNER JOIN PV.Phyto PH ON PH.PhytoId = ASS.SupplyId AND PH.DomainId = ASS.DomainId\r\nINNER JOIN PV.Supply S ON S.Id = PH.PhytoId AND S.DomainId = PH.DomainId AND ISNULL(S.Code, '') <> ''\r\nINNER JOIN PV.Unit U ON U.Id = S.UnitId\r\nLEFT JOIN PV.PhytoUse PUCWITHCROP ON\r\n    PH.PhytoId = PUCWITHCROP.PhytoSupplyId AND\r\n    C.CropId = PUCWITHCROP.CropCropId AND\r\n    (ASY.TargetId = PUCWITHCROP.TargetId OR (ASY.TargetId IS NULL AND PUCWITHCROP.TargetId IS NULL)) AND\r\n    (ASY.TreatmentKindId = PUCWITHCROP.TreatmentKindId OR (ASY.TreatmentKindId IS NULL AND PUCWITHCROP.TreatmentKindId IS NULL)) AND\r\n    PH.DomainId = PUCWITHCROP.DomainId \r\nLEFT JOIN PV.PhytoUse PUCNOCROP ON\r\n    PH.PhytoId = PUCNOCROP.PhytoSupplyId AND\r\n    PUCNOCROP.CropCropId IS NULL AND\r\n    (ASY.TargetId = PUCNOCROP.TargetId OR (ASY.TargetId IS NULL AND PUCNOCROP.TargetId IS NULL)) AND\r\n    (ASY.TreatmentKindId = PUCNOCROP.TreatmentKindId OR (ASY.TreatmentKindId IS NULL AND PUCNOCROP.TreatmentKindId IS NULL)) AND\r\n    PH.DomainId = PUCNOCROP.DomainId\r\nWHERE\r\n\tA.DomainId = @DomainId AND P.MainPlotId = @PlotId ;";
            using (DataAccessCommand command = connectionScoped.CreateSqlCommand(sqlQuery))
            {
                #region Parameters add
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                // The same id is used twice in the batch: to choose the actions summed into
                // @Surfaces and to filter the final rows by MainPlotId.
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                #endregion

                using var dataReader = command.ExecuteReader();
                {
                    #region Main result read treatment
                    br.Value = new();
                    while (dataReader.Read())
                    {
                        var dataProphylTreatment = ReadProphylTreatment(dataReader);
                        // Lines with a zero dose are dropped, for example a product recorded with
                        // quantity 0.
                        if (dataProphylTreatment.Dose != 0)
                        {
                            br.Value.Add(dataProphylTreatment);
                        }
                    }
                    #endregion
                }

                // As in the other queries, completing the session depends only on IsSuccess, not
                // on how many lines survived the dose filter.
                if (br.IsSuccess)
                {
                    connectionScoped.Complete();
                }
                return br;
            }
        }

        /// <summary>
        /// Read a `ProphylTreatment` from a SqlDataReader
        /// </summary>
        /// <param name="dataReader">DataReader to read from</param>
        private static ProphylTreatment ReadProphylTreatment(DataAccessReaderResult dataReader)
        {
            // TargetCode arrives as a string and is converted to an int below; Convert.ToInt32
            // throws on text that is not a number.
            string? targetCode = dataReader.GetStringValue("TargetCode");
            // A zero drench volume is reported as null, the same as a missing one.
            decimal? drenchVolume = dataReader.GetNullableValue<decimal>("DrenchVolume");
            // Decimal.Round with no mode rounds half to even, so 62.5 becomes 62 and 63.5 becomes
            // 64. The rounded value is then cast to Int32 and passed with 100 to
            // Lanlavik.Math.Min.
            decimal rateSurface = Decimal.Round(dataReader.GetValue<decimal>("RatioSurface"), 0);
            // TreatmentId is a new Guid on every read, so it differs each time the same action
            // line is loaded. TreatmentKindCode combines the seed-treatment flag, read as a short
            // equal to 1, with the supply kind. DoseUnitSymbol is derived from the unit kind.
            ProphylTreatment p = new()
            {
                ActionDate = dataReader.GetNullableValue<DateTime>("ActionDate"),
                ActionId = dataReader.GetGuidValue("ActionId"),
                Dose = dataReader.GetValue<decimal>("Dose"),
                DoseUnitSymbol = ProphylHelper.ComputeDoseUnitSymbol(dataReader.GetEnumValue<UnitKinds>("UnitKindCode")),
                DrenchVolume = drenchVolume.HasValue && drenchVolume.Value != 0 ? drenchVolume : null,
                IntermediaryCropName = dataReader.GetStringValue("IntermediaryCropName"),
                SupplyCode = dataReader.GetStringValue("SupplyCode"),
                SupplyName = dataReader.GetStringValue("SupplyName"),
                TargetCode = !string.IsNullOrEmpty(targetCode) ? Convert.ToInt32(targetCode) : null,
                TreatmentId = Guid.NewGuid(),
                TreatmentKindCode = ProphylHelper.ComputeTreatmentKindCode(dataReader.GetValue<short>("IsForSeedTreatment") == 1, dataReader.GetValue<int>("SupplyKindId")),
                RatioSurface = Lanlavik.Math.Min((Int32)rateSurface, 100),
            };
            return p;
        }
        #endregion
    }
}
