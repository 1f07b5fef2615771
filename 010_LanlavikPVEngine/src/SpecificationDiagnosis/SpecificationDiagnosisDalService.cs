/*
 * Loads the data for a specification diagnosis from SQL Server, one query per method, with every
 * query limited to the current domain through the DomainId parameter. Plot ids are the usual
 * starting point: LoadActionIdsFromPlotIds turns them into action ids, and the action loaders then
 * return flat lists of actions, action plots, products and product doses. Each row carries
 * ActionId, SupplyId or PlotId keys so that a caller can attach it to its parent, because the
 * child lists (Plots, Products, Specifications) are created empty here. Each method opens its own
 * DataAccessSession on the given connection and hands it the BusinessResult. It marks the session
 * complete and publishes the list only while that result still reports success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis
{
    /// <summary>
    /// Service de chargement des données de diagnostic de Spécification.
    /// </summary>
    public static class SpecificationDiagnosisDalService
    {
        /// <summary>
        /// Chargement des identifants des actions agricoles à partir des identifants de parcelles donnés.
        /// </summary>
        /// <param name="plotIds">Identifiants de parcelle servant à charger les identifiants d'actions.</param>
        /// <param name="conn">Connexion.</param>
        /// <returns>Résultat métier contenant la liste des identifiants d'actions associés aux identifiants de parcelles donnés.</returns>
        public static BusinessResult<HashSet<Guid>> LoadActionIdsFromPlotIds(HashSet<Guid> plotIds, ConnectBase conn)
        {
            // The result object goes to the session below, so whatever the session records there
            // is what the IsSuccess check at the end sees.
            BusinessResult<HashSet<Guid>> result = new BusinessResult<HashSet<Guid>>();
            // A HashSet keeps each action id once, even though the query already uses DISTINCT.
            HashSet<Guid> actionIds = new HashSet<Guid>();

            // Every loader in this class repeats this shape: open a session bound to the result,
            // run one command, read the rows, then commit the value only if the result is still
            // successful.
            using (DataAccessSession<SqlDataExceptionHandler<object>> access = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, result))
            {
                // Plot leads to its support, and the support leads to every action-support link on
                // it, so an action that touches several of the given plots is returned once. Each
                // join also matches DomainId, so no row from another domain can link in.
                string sql = @"SELECT DISTINCT A.ActionId
                                FROM PV.Plot P
                                    INNER JOIN PV.Support S ON P.SupportId = S.Id AND P.DomainId = S.DomainId
                                    INNER JOIN PV.ActionSupport A ON S.Id = A.SupportId AND A.DomainId = S.DomainId
                                WHERE
                                    P.Id IN (SELECT Id FROM @PlotIds)
                                    AND P.DomainId = @DomainId";

                using (DataAccessCommand command = access.CreateSqlCommand(sql))
                {
                    // Adds @DomainId for the current domain. The plot ids are sent as a
                    // table-valued parameter that the query reads with SELECT Id FROM @PlotIds.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("PlotIds", plotIds));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Reads the single ActionId column of each row and adds it to the set.
                            Guid actionId = SqlQueryService.GetGuidFromDataReader(reader, "ActionId");
                            actionIds.Add(actionId);
                        }
                    }
                }

                // The id set is exposed and the session completed only when nothing failed;
                // otherwise Value keeps its default and the session is left uncompleted.
                if (result.IsSuccess)
                {
                    result.Value = actionIds;
                    access.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Chargement des informations d'actions agricoles passées en paramètre.
        /// </summary>
        /// <param name="actionIds">Set d'identifiants des actions à charger.</param>
        /// <param name="conn">Connexion.</param>
        /// <returns>Liste d'actions.</returns>
        public static BusinessResult<List<SpecificationDiagnosisAction>> LoadSpecificationDiagnosisAction(HashSet<Guid> actionIds, ConnectBase conn)
        {
            // Builds one SpecificationDiagnosisAction per requested action id found in the current
            // domain.
            BusinessResult<List<SpecificationDiagnosisAction>> result = new BusinessResult<List<SpecificationDiagnosisAction>>();
            List<SpecificationDiagnosisAction> actions = new List<SpecificationDiagnosisAction>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> access = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, result))
            {
                // ORef is the operation that O points to through NationalId in another domain, and
                // its Code becomes the operation type; with no such operation the left join leaves
                // Code null. Grouping by every other selected column makes SUM add up
                // WorkedSurface over all ActionSupport rows of one action. For example, supports
                // worked at 1.5 and 2.25 give Surf 3.75. The inner join on ActionSupport drops
                // actions that have no support at all.
                string sql = @"   SELECT
                                        A.Id,
                                        A.StartTime,
                                        A.FinishTime,
                                        A.StartingDate,
                                        A.EndingDate,
                                        ORef.Code,
                                        A.ActionStatusId,
                                        H.YearId,
                                        SUM(ASu.WorkedSurface) As Surf
                                    FROM PV.Action A
                                        INNER JOIN PV.Operation O ON A.OperationId = O.Id AND A.DomainId = O.DomainId
                                        LEFT OUTER JOIN PV.Operation ORef ON O.NationalId = ORef.Id AND O.DomainId <> ORef.DomainId
                                        INNER JOIN PV.HarvestYear H ON A.HarvestYearId = H.Id AND A.DomainId = H.DomainId
                                        INNER JOIN PV.ActionSupport ASu ON A.Id = ASu.ActionId AND A.DomainId = ASu.DomainId
                                    WHERE
                                        A.Id IN (SELECT Id FROM @ActionIds)
                                        AND A.DomainId = @DomainId
                                    GROUP BY A.Id, A.StartTime, A.FinishTime, A.StartingDate, A.EndingDate, ORef.Code, A.ActionStatusId, H.YearId";

                using (DataAccessCommand command = access.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("ActionIds", actionIds));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Dates and times are stored apart. StartingDate and EndingDate hold
                            // the day, and StartTime and FinishTime, when present, hold an offset
                            // in minutes.
                            DateTime startingDate = SqlQueryService.GetDateFromDataReader(reader, "StartingDate");
                            DateTime endingDate = SqlQueryService.GetDateFromDataReader(reader, "EndingDate");
                            int? startTime = SqlQueryService.GetNullableIntFromDataReader(reader, "StartTime");
                            int? finishTime = SqlQueryService.GetNullableIntFromDataReader(reader, "FinishTime");

                            // The minute offset is added to the day. A starting date at midnight
                            // with StartTime 510 becomes 08:30 that day; a null time leaves the
                            // date as read.
                            if (startTime.HasValue)
                            {
                                startingDate = startingDate.AddMinutes(startTime.Value);
                            }

                            if (finishTime.HasValue)
                            {
                                endingDate = endingDate.AddMinutes(finishTime.Value);
                            }

                            // Both date fields use the round-trip "o" format with the invariant
                            // culture, so the text does not depend on the server's locale. Date is
                            // the same string as StartingDateTime. Products and Plots start empty
                            // and are filled from the lists that the product and plot loaders
                            // return.
                            SpecificationDiagnosisAction action = new SpecificationDiagnosisAction()
                            {
                                ActionId = SqlQueryService.GetGuidFromDataReader(reader, "Id"),
                                Date = startingDate.ToString("o", CultureInfo.InvariantCulture),
                                StartingDateTime = startingDate.ToString("o", CultureInfo.InvariantCulture),
                                EndingDateTime = endingDate.ToString("o", CultureInfo.InvariantCulture),
                                HarvestYear = SqlQueryService.GetNullableIntFromDataReader(reader, "YearId").ToString(),
                                InterventionType = SqlQueryService.GetNullableIntFromDataReader(reader, "ActionStatusId").Value,
                                OperationType = SqlQueryService.GetStringFromDataReader(reader, "Code"),
                                WorkedSurface = SqlQueryService.GetDecimalFromDataReader(reader, "Surf"),
                                Products = new List<SpecificationDiagnosisActionProduct>(),
                                Plots = new List<SpecificationDiagnosisActionPlot>()
                            };

                            actions.Add(action);
                        }
                    }
                }

                // Same commit rule as the other loaders: the list is published only on success.
                if (result.IsSuccess)
                {
                    result.Value = actions;
                    access.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Chargement des informations des parcelles attachées aux actions passées en paramètre.
        /// </summary>
        /// <param name="actionIds">Set d'identifiants des actions à charger.</param>
        /// <param name="conn">Connexion.</param>
        /// <returns>Liste des parcelles attachées aux actions des l'identifiants donnés.</returns>
        public static BusinessResult<List<SpecificationDiagnosisActionPlot>> LoadSpecificationDiagnosisActionPlots(HashSet<Guid> actionIds, ConnectBase conn)
        {
            // Returns one row per pair of action and plot, not one row per action.
            BusinessResult<List<SpecificationDiagnosisActionPlot>> result = new BusinessResult<List<SpecificationDiagnosisActionPlot>>();
            List<SpecificationDiagnosisActionPlot> actionPlots = new List<SpecificationDiagnosisActionPlot>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> access = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, result))
            {
                // The path runs from action to action-support, then to the support, then to every
                // plot on that support. If a support carries several plots, each of them gets a
                // row with the same ActionSupport WorkedSurface, which is not split between them.
                // The growth stage is joined without DomainId and is optional, so StageCode may be
                // null.
                string sql = @"   SELECT
                                        A.Id as ActionId, P.Id as PlotId, ASu.WorkedSurface, GS.Code
                                    FROM PV.Action A
                                        INNER JOIN PV.ActionSupport ASu ON A.Id = ASu.ActionId AND A.DomainId = ASu.DomainId
                                        INNER JOIN PV.Support S ON S.Id = ASu.SupportId AND S.DomainId = ASu.DomainId
                                        INNER JOIN PV.Plot P ON P.SupportId = S.Id ANd P.DomainId = S.DomainId
                                        LEFT OUTER JOIN PV.GrowthStage GS ON GS.Id = ASu.GrowthStageId
                                    WHERE
                                        A.Id IN (SELECT Id FROM @ActionIds)
                                        AND A.DomainId = @DomainId";

                using (DataAccessCommand command = access.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("ActionIds", actionIds));
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // ActionId is kept on each plot row so the caller can group the rows
                            // under the matching SpecificationDiagnosisAction.
                            actionPlots.Add(new SpecificationDiagnosisActionPlot()
                            {
                                ActionId = SqlQueryService.GetGuidFromDataReader(reader, "ActionId"),
                                Id = SqlQueryService.GetGuidFromDataReader(reader, "PlotId"),
                                StageCode = SqlQueryService.GetStringFromDataReader(reader, "Code"),
                                Surface = SqlQueryService.GetDecimalFromDataReader(reader, "WorkedSurface")
                            });
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    result.Value = actionPlots;
                    access.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Chargement des informations des produits (récupération de l'identifiant national) attachés aux actions passées en paramètre.
        /// </summary>
        /// <param name="actionIds">Set d'identifiants des actions à charger.</param>
        /// <param name="conn">Connexion.</param>
        /// <returns>Liste des produits attachés aux actions des l'identifiants donnés.</returns>
        public static BusinessResult<List<SpecificationDiagnosisActionProduct>> LoadSpecificationDiagnosisActionProducts(HashSet<Guid> actionIds, ConnectBase conn)
        {
            // Returns one row per product used by an action, taken from ActionSupply, with the
            // product's descriptive and nutrient data.
            BusinessResult<List<SpecificationDiagnosisActionProduct>> result = new BusinessResult<List<SpecificationDiagnosisActionProduct>>();
            List<SpecificationDiagnosisActionProduct> actionProducts = new List<SpecificationDiagnosisActionProduct>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> access = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, result))
            {
                // ISNULL prefers CodeII over Code for the product code. The target EDI code falls
                // back from the domain's own target to its national reference in the
                // LanlavikDomainId domain. Fertilizer type and fertilizer dataset are left joins,
                // so nutrient columns are null for products that are not fertilizers. A dataset
                // row matches when its HarvestYearId equals the action's harvest year or is NULL.
                string sql = @"SELECT
                                        A.Id as ActionId,
                                        S.Id as SupplyId,
                                        SK.SupplyCategoryId,
                                        S.SupplyKindId,
                                        ISNULL(S.CodeII, S.Code) as Code,
                                        S.Name as Supplyname,
                                        U.Symbol,
                                        FDS.N,
                                        FDS.P2O5,
                                        FDS.MgO,
                                        FDS.CaO,
                                        FDS.SO3,
                                        FDS.Cu,
                                        TK.Code as TreatmentCode,
                                        ISNULL(T.EDICode, TReference.EDICode) as TargetEDICode,
                                        FT.Code as FertilizerTypeCode
                                 FROM PV.Action A
                                 INNER JOIN PV.ActionSupply ASu ON A.Id = ASu.ActionId AND A.DomainId = ASu.DomainId
                                 INNER JOIN PV.Supply S ON ASu.SupplyId = S.Id AND ASu.DomainId = S.DomainId
                                 INNER JOIN PV_System.SupplyKind SK ON SK.Id = S.SupplyKindId
                                 LEFT JOIN PV.Unit U ON S.UnitId = U.Id -- Pas de DomainId Car Unit = LanlavikDomainId
                                 LEFT JOIN PV.Target T ON T.Id = ASu.TargetId AND T.DomainId = ASu.DomainId
                                 LEFT OUTER JOIN PV.Target TReference ON TReference.Id = T.NationalId AND TReference.DomainId = @LanlavikDomainId
                                 LEFT OUTER JOIN PV.Fertilizer F ON F.FertilizerId = S.Id AND F.DomainId = S.DomainId
                                 LEFT OUTER JOIN PV_System.FertilizerType FT ON F.FertilizerTypeId = FT.Id AND FT.DomainId = @LanlavikDomainId
                                 LEFT OUTER JOIN PV.FertilizerDataSet FDS ON F.FertilizerId = FDS.FertilizerSupplyId AND F.DomainId = FDS.DomainId  AND (A.HarvestYearId = FDS.HarvestYearId OR FDS.HarvestYearId IS NULL)
                                 LEFT OUTER JOIN PV.TreatmentKind TK ON ASu.TreatmentKindId = TK.Id AND ASu.DomainId = TK.DomainId
                                 WHERE A.Id IN (SELECT Id FROM @ActionIds)
                                 AND A.DomainId = @DomainId";

                using (DataAccessCommand command = access.CreateSqlCommand(sql))
                {
                    // This query needs a second domain parameter, @LanlavikDomainId, for the
                    // reference rows of Target and FertilizerType, in addition to the current
                    // @DomainId.
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The oxide columns are mapped to short property names: P2O5 to P, MgO
                            // to Mg, CaO to Ca and SO3 to S. Plots starts empty; the rows of
                            // LoadSpecificationDiagnosisActionProductPlots carry the ActionId and
                            // SupplyId that match it.
                            actionProducts.Add(new SpecificationDiagnosisActionProduct()
                            {
                                Id = SqlQueryService.GetGuidFromDataReader(reader, "SupplyId"),
                                ActionId = SqlQueryService.GetGuidFromDataReader(reader, "ActionId"),
                                SupplyCategoryId = SqlQueryService.GetInt32FromDataReader(reader, "SupplyCategoryId"),
                                SupplyKindId = SqlQueryService.GetInt32FromDataReader(reader, "SupplyKindId"),
                                Code = SqlQueryService.GetStringFromDataReader(reader, "Code"),
                                Name = SqlQueryService.GetStringFromDataReader(reader, "SupplyName"),
                                Unit = SqlQueryService.GetStringFromDataReader(reader, "Symbol"),
                                N = SqlQueryService.GetDecimalFromDataReader(reader, "N"),
                                P = SqlQueryService.GetDecimalFromDataReader(reader, "P2O5"),
                                Mg = SqlQueryService.GetDecimalFromDataReader(reader, "MgO"),
                                Ca = SqlQueryService.GetDecimalFromDataReader(reader, "CaO"),
                                S = SqlQueryService.GetDecimalFromDataReader(reader, "SO3"),
                                Cu = SqlQueryService.GetDecimalFromDataReader(reader, "Cu"),
                                ApplicationMode = SqlQueryService.GetStringFromDataReader(reader, "TreatmentCode"),
                                TargetCode = SqlQueryService.GetStringFromDataReader(reader, "TargetEDICode"),
                                FertilizerTypeCode = SqlQueryService.GetStringFromDataReader(reader, "FertilizerTypeCode"),
                                Plots = new List<SpecificationDiagnosisActionProductPlot>()
                            });
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    result.Value = actionProducts;
                    access.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Chargement des informations des ratios produits pars parcelles attachés aux actions passées en paramètre.
        /// </summary>
        /// <param name="actionIds">Set d'identifiants des actions à charger.</param>
        /// <param name="conn">Connexion.</param>
        /// <returns>Liste des ratios produits pars parcelles attachés aux actions des l'identifiants donnés.</returns>
        public static BusinessResult<List<SpecificationDiagnosisActionProductPlot>> LoadSpecificationDiagnosisActionProductPlots(HashSet<Guid> actionIds, ConnectBase conn)
        {
            // Returns one dose row for each combination of plot, action and product.
            BusinessResult<List<SpecificationDiagnosisActionProductPlot>> result = new BusinessResult<List<SpecificationDiagnosisActionProductPlot>>();
            List<SpecificationDiagnosisActionProductPlot> actionProductPlots = new List<SpecificationDiagnosisActionProductPlot>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> access = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, result))
            {
                // Dose is the quantity of a product put on one support divided by the surface
                // worked on that support. For example, a quantity of 30 on a support worked at 1.5
                // gives a dose of 20. Every plot on the support gets that same dose.
                string sql = @"SELECT P.Id as PlotId, A.Id as ActionId, S.Id AS SupplyId, (ASS.Quantity / ASu.WorkedSurface) as Dose
                                FROM PV.Action A
                                INNER JOIN PV.ActionSupport ASu ON A.Id = ASu.ActionId AND A.DomainId = ASu.DomainId
                                INNER JOIN PV.ActionSupport_Supply ASS ON(ASu.SupportId = ASS.SupportId AND ASu.ActionId = ASS.ActionId AND ASu.DomainId = ASS.DomainId)
                                INNER JOIN PV.Supply S ON ASS.SupplyId = S.Id AND ASS.DomainId = S.DomainId
                                INNER JOIN PV.Support Su ON ASu.SupportId = Su.Id AND Su.DomainId = ASu.DomainId
                                INNER JOIN PV.Plot P ON P.SupportId = Su.Id  AND P.DomainId = Su.DomainId
                                WHERE A.Id IN (SELECT Id FROM @ActionIds)
                                AND A.DomainId = @DomainId";

                using (DataAccessCommand command = access.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Id holds the plot id here, while ActionId and SupplyId link the dose
                            // to its product row.
                            actionProductPlots.Add(new SpecificationDiagnosisActionProductPlot()
                            {
                                ActionId = SqlQueryService.GetGuidFromDataReader(reader, "ActionId"),
                                SupplyId = SqlQueryService.GetGuidFromDataReader(reader, "SupplyId"),
                                Id = SqlQueryService.GetGuidFromDataReader(reader, "PlotId"),
                                Dose = SqlQueryService.GetDecimalFromDataReader(reader, "Dose")
                            });
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    result.Value = actionProductPlots;
                    access.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Chargement des informations des parcelles correspondant aux identifiants donnés.
        /// </summary>
        /// <param name="plotIds">Identifiants de parcelle.</param>
        /// <param name="conn">Connexion.</param>
        /// <returns>Liste des parcelles correspondant aux identifiants donnés.</returns>
        public static BusinessResult<List<SpecificationDiagnosisPlot>> LoadSpecificationDiagnosisPlots(HashSet<Guid> plotIds, ConnectBase conn)
        {
            // Builds SpecificationDiagnosisPlot objects for the given plot ids in the current
            // domain.
            BusinessResult<List<SpecificationDiagnosisPlot>> result = new BusinessResult<List<SpecificationDiagnosisPlot>>();
            List<SpecificationDiagnosisPlot> outputPlots = new List<SpecificationDiagnosisPlot>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> access = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, result))
            {
                // The species code comes from the national crop CRef, reached through
                // C.NationalCropId in another domain. Species and variety are left joins and may
                // be null, but crop, city, farm and third are inner joins, so a plot that lacks
                // one of them is not returned. FarmCode is the third's NationalIdentification.
                string sql = @"   SELECT
                                        P.Id as PlotId,
                                        P.MainPlotId,
                                        P.PVPlotKindId,
                                        P.Name,
                                        H.YearId,
                                        P.Surface,
                                        P.SowingDate,
                                        P.HarvestingDate,
                                        CRef.CodeRN as CodeRN,
                                        V.Code as CodeV,
                                        Ci.Code as CityCode,
                                        F.FarmId,
                                        T.NationalIdentification
                                    FROM PV.Plot P
                                        INNER JOIN PV.HarvestYear H ON P.HarvestYearId = H.Id AND P.DomainId = H.DomainId
                                        INNER JOIN PV.Crop C ON P.CropId = C.CropId AND P.DomainId = C.DomainId
                                        LEFT JOIN PV.Crop CRef ON C.NationalCropId = CRef.CropId AND C.DomainId<> CRef.DomainId
                                        LEFT OUTER JOIN PV.Variety V ON P.VarietyId = V.VarietyId AND P.DomainId = V.DomainId
                                        INNER JOIN PV.City Ci ON P.CityId = Ci.Id AND P.DomainId = Ci.DomainId
                                        INNER JOIN PV.Farm F ON P.FarmId =  F.FarmId AND P.DomainId = F.DomainId
                                        INNER JOIN PV.Third T ON F.FarmId = T.Id AND F.DomainId = T.DomainId
                                    WHERE
                                        P.Id IN (SELECT Id FROM @PlotIds)
                                        AND P.DomainId = @DomainId";
                using (DataAccessCommand command = access.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The plot kind is read once because it sets IsMainPlot, PlotKind and
                            // whether MainPlotId is read.
                            int typePlot = SqlQueryService.GetInt32FromDataReader(reader, "PVPlotKindId");
                            // Only plot kind 1 counts as a main plot. Specifications starts empty
                            // and is filled from the separate specification query.
                            SpecificationDiagnosisPlot outputPlot = new SpecificationDiagnosisPlot()
                            {
                                Id = SqlQueryService.GetGuidFromDataReader(reader, "PlotId"),
                                Name = SqlQueryService.GetStringFromDataReader(reader, "Name"),
                                Campagne = SqlQueryService.GetNullableIntFromDataReader(reader, "YearId").Value,
                                CodeInsee = SqlQueryService.GetStringFromDataReader(reader, "CityCode"),
                                IsMainPlot = typePlot == 1,
                                SpeciesAeeCode = SqlQueryService.GetStringFromDataReader(reader, "CodeRN"),
                                VarietyAeeCode = SqlQueryService.GetStringFromDataReader(reader, "CodeV"),
                                Surface = SqlQueryService.GetDecimalFromDataReader(reader, "Surface"),
                                FarmId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId"),
                                FarmCode = SqlQueryService.GetStringFromDataReader(reader, "NationalIdentification"),
                                PlotKind = typePlot,
                                Specifications = new List<SpecificationDiagnosisPlotSpecification>() // Rempli par LoadSpecificationDiagnosisPlotSpecifications
                            };

                            // Les dates peuvent être nulles sur des cultures pérennes.
                            DateTime? sowingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "SowingDate");
                            // SowingDate stays unset when the column is null; otherwise it takes
                            // the same invariant "o" text as the action dates.
                            if (sowingDate.HasValue)
                            {
                                outputPlot.SowingDate = sowingDate.Value.ToString("o", CultureInfo.InvariantCulture);
                            }

                            // HarvestDate follows the same rule as SowingDate.
                            DateTime? harvestDate = SqlQueryService.GetNullableDateFromDataReader(reader, "HarvestingDate");
                            if (harvestDate.HasValue)
                            {
                                outputPlot.HarvestDate = harvestDate.Value.ToString("o", CultureInfo.InvariantCulture);
                            }

                            // A main plot keeps MainPlotId at its default. Every other kind
                            // records the main plot it belongs to.
                            if (typePlot != 1) // Si pas parcelle principale on renseigne l'identifiant de la parcelle principale
                            {
                                outputPlot.MainPlotId = SqlQueryService.GetGuidFromDataReader(reader, "MainPlotId");
                            }

                            outputPlots.Add(outputPlot);
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    result.Value = outputPlots;
                    access.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Chargement des informations des spécifications des parcelles correspondant aux identifiants donnés.
        /// </summary>
        /// <param name="plotIds">Identifiants de parcelle.</param>
        /// <param name="conn">Connexion.</param>
        /// <returns>Liste des spécifications des parcelles correspondant aux identifiants donnés.</returns>
        public static BusinessResult<List<SpecificationDiagnosisPlotSpecification>> LoadSpecificationDiagnosisPlotSpecifications(HashSet<Guid> plotIds, ConnectBase conn)
        {
            // Returns one row per link between a plot and a specification, so a plot may appear
            // several times or not at all.
            BusinessResult<List<SpecificationDiagnosisPlotSpecification>> result = new BusinessResult<List<SpecificationDiagnosisPlotSpecification>>();
            List<SpecificationDiagnosisPlotSpecification> outputSpecifications = new List<SpecificationDiagnosisPlotSpecification>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> access = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, result))
            {
                // The specification Name is what fills the Code property of
                // SpecificationDiagnosisPlotSpecification.
                string sql = @"SELECT P.Id, S.Name
                                FROM PV.Plot P
                                INNER JOIN PV.Specification_Plot SP ON P.Id = SP.PlotId AND P.DomainId = SP.DomainId
                                INNER JOIN PV.Specification S ON SP.SpecificationId = S.Id AND SP.DomainId = S.DomainId
                                WHERE P.Id IN (SELECT Id FROM @PlotIds)
                                AND P.DomainId = @DomainId";
                using (DataAccessCommand command = access.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // PlotId lets the caller place each entry in the Specifications list
                            // of the matching plot.
                            outputSpecifications.Add(new SpecificationDiagnosisPlotSpecification()
                            {
                                PlotId = SqlQueryService.GetGuidFromDataReader(reader, "Id"),
                                Code = SqlQueryService.GetStringFromDataReader(reader, "Name"),
                            });
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    result.Value = outputSpecifications;
                    access.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Chargement des informations des exploitations correspondant aux identifiants de parcelles donnés.
        /// </summary>
        /// <param name="plotIds">Identifiants de parcelle.</param>
        /// <param name="conn">Connexion.</param>
        /// <returns>Liste des exploitations correspondant aux identifiants de parcelles donnés.</returns>
        public static BusinessResult<List<SpecificationDiagnosisFarm>> LoadSpecificationDiagnosisFarms(HashSet<Guid> plotIds, ConnectBase conn)
        {
            // Returns one row per farm that owns at least one of the given plots.
            BusinessResult<List<SpecificationDiagnosisFarm>> result = new BusinessResult<List<SpecificationDiagnosisFarm>>();
            List<SpecificationDiagnosisFarm> outputFarms = new List<SpecificationDiagnosisFarm>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> access = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, result))
            {
                // The CTE lists each distinct pair of farm and harvest year among the given plots.
                // The outer query then adds up the surface of every plot of that farm in that
                // harvest year within the domain, including plots that were not requested. For
                // example, one requested plot of a farm whose plots in that year measure 10 and 5
                // gives Surf 15. Because the outer GROUP BY drops HarvestYearId, a farm whose
                // requested plots span two years gets one row with both years' surfaces added
                // together.
                string sql = @"WITH ThirdDatas(NationalIdentification, Name, FarmId, HarvestYearId) AS
                                (
	                                SELECT
                                        T.NationalIdentification,
	                                    T.Name,
	                                    P.FarmId,
                                        P.HarvestYearId
                                    FROM PV.Plot P
                                        INNER JOIN PV.Farm F ON P.FarmId = F.FarmId AND P.DomainId = F.DomainId
                                        INNER JOIN PV.Third T ON F.FarmId = T.Id AND F.DomainId = T.DomainId
                                    WHERE
                                        P.Id IN (SELECT Id FROM @PlotIds)
                                        AND P.DomainId = @DomainId
                                    GROUP BY P.FarmId, T.NationalIdentification, T.Name, P.HarvestYearId
                                )

                                SELECT
                                	TD.NationalIdentification as 'Siret'
                                	,TD.Name
                                	,TD.FarmId
                                	,SUM(P.Surface) as 'Surf'
                                FROM ThirdDatas TD
                                	INNER JOIN PV.Plot P ON P.FarmId = TD.FarmId AND P.HarvestYearId = TD.HarvestYearId AND P.DomainId = @DomainId
                                GROUP BY TD.NationalIdentification, TD.Name, TD.FarmId";
                using (DataAccessCommand command = access.CreateSqlCommand(sql))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Code holds the third's national identification, returned by the
                            // query under the alias Siret.
                            outputFarms.Add(new SpecificationDiagnosisFarm()
                            {
                                Id = SqlQueryService.GetGuidFromDataReader(reader, "FarmId"),
                                Name = SqlQueryService.GetStringFromDataReader(reader, "Name"),
                                Code = SqlQueryService.GetStringFromDataReader(reader, "Siret"),
                                Surface = SqlQueryService.GetDecimalFromDataReader(reader, "Surf")
                            });
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    result.Value = outputFarms;
                    access.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Méthode permettant de charger les données de plusieurs parcelles à partir de l'historique des parcelles
        /// en se basant sur un nombre d'étape à parcourir.
        /// </summary>
        /// <param name="plotIds">Liste des ids des parcelles dont on va récupérer l'historique.</param>
        /// <param name="step">Nombre d'étapes dans l'historique.</param>
        /// <param name="conn">Connexion.</param>
        /// <returns>BusinessResult.</returns>
        public static BusinessResult<List<SpecificationDiagnosisPlot>> GetSpecificationDiagnosisPlotsFromPlotHistory(HashSet<Guid> plotIds, int step, ConnectBase conn)
        {
            // Collects historical plots for each input plot in a single list, tagging every row
            // with the plot it was found for.
            BusinessResult<List<SpecificationDiagnosisPlot>> result = new BusinessResult<List<SpecificationDiagnosisPlot>>();
            List<SpecificationDiagnosisPlot> outputPlots = new List<SpecificationDiagnosisPlot>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> access = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, result))
            {
                // One query runs per input plot inside the same session, because @PlotId and the
                // recursion start differ for each plot. The same historical plot can therefore
                // appear once for each input plot that reaches it.
                foreach (Guid plotId in plotIds)
                {
                    // The anchor starts from the PreviousPlotId of the given plot, and only when
                    // that plot has kind 1, so a plot of any other kind yields no rows. Each
                    // recursive step follows PreviousPlotId again while Num < @Step, so @Step 3
                    // reaches at most three predecessors (Num 1, 2 and 3), and @Step 1 or less
                    // keeps only the direct predecessor. The final select returns every plot whose
                    // MainPlotId matches the MainPlotId of any link in that chain. The current
                    // plot is part of the chain only if it shares such a MainPlotId. Rows are
                    // sorted by year, newest first, then by plot kind.
                    string sql = @"WITH CTE_MainPlots(PlotId, Num,PreviousPlotId, MainPlotId, DomainId)
	                                AS (
		                                SELECT Id, 1 as Num,
			                                PV.Plot.PreviousPlotId,
			                                PV.Plot.MainPlotId,
			                                PV.Plot.DomainId
		                                FROM PV.Plot
		                                WHERE PV.Plot.DomainId = @DomainId
		                                AND PV.Plot.Id IN (SELECT PreviousPlotId FROM PV.Plot WHERE Id = @PlotId AND PVPlotKindId = 1)

		                                UNION ALL

		                                SELECT  PlotId, Num + 1,
			                                Plot_1.PreviousPlotId,
			                                Plot_1.MainPlotId,
			                                Plot_1.DomainId
		                                FROM PV.Plot AS Plot_1
		                                INNER JOIN  CTE_MainPlots ON (CTE_MainPlots.PreviousPlotId = Plot_1.Id AND Plot_1.DomainId = CTE_MainPlots.DomainId)
		                                WHERE   Plot_1.DomainId = @DomainId
		                                AND Num < @Step
		                                )

	                                SELECT   P.Id as PlotId, P.PVPlotKindId, P.Name, H.YearId, P.Surface, P.SowingDate, P.HarvestingDate, CRef.CodeRN as CodeRN, V.Code as CodeV, Ci.Code as CityCode, T.NationalIdentification, F.FarmId, P.MainPlotId
	                                FROM    PV.Plot P
		                                INNER JOIN PV.HarvestYear H ON P.HarvestYearId = H.Id AND P.DomainId = H.DomainId
                                        LEFT JOIN PV.Crop C ON P.CropId = C.CropId AND P.DomainId = C.DomainId
                                        LEFT OUTER JOIN PV.Crop CRef ON C.NationalCropId = CRef.CropId AND C.DomainId <> CRef.DomainId
                                        LEFT OUTER JOIN PV.Variety V ON P.VarietyId = V.VarietyId AND P.DomainId = V.DomainId
                                        INNER JOIN PV.City Ci ON P.CityId = Ci.Id AND P.DomainId = Ci.DomainId
                                        INNER JOIN PV.Farm F ON P.FarmId =  F.FarmId AND P.DomainId = F.DomainId
                                        INNER JOIN PV.Third T ON F.FarmId = T.Id AND F.DomainId = T.DomainId

	                                WHERE   P.MainPlotId IN (SELECT MainPlotId FROM CTE_MainPlots)
			                                AND P.DomainId = @DomainId
	                                ORDER BY H.YearId DESC, P.PVPlotKindId ";

                    using (DataAccessCommand command = access.CreateSqlCommand(sql))
                    {
                        // @Step bounds the recursion depth, and the plot id is sent as a single
                        // Guid rather than as a table.
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@Step", step));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        using (DataAccessReaderResult reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Field mapping matches LoadSpecificationDiagnosisPlots.
                                // CurrentPlotId records which input plot produced this row, so the
                                // caller can regroup the flattened list.
                                SpecificationDiagnosisPlot outputPlot = new SpecificationDiagnosisPlot()
                                {
                                    CurrentPlotId = plotId,
                                    Id = SqlQueryService.GetGuidFromDataReader(reader, "PlotId"),
                                    Name = SqlQueryService.GetStringFromDataReader(reader, "Name"),
                                    Campagne = SqlQueryService.GetNullableIntFromDataReader(reader, "YearId").Value,
                                    CodeInsee = SqlQueryService.GetStringFromDataReader(reader, "CityCode"),
                                    IsMainPlot = SqlQueryService.GetNullableIntFromDataReader(reader, "PVPlotKindId").GetValueOrDefault() == 1,
                                    SpeciesAeeCode = SqlQueryService.GetStringFromDataReader(reader, "CodeRN"),
                                    VarietyAeeCode = SqlQueryService.GetStringFromDataReader(reader, "CodeV"),
                                    Surface = SqlQueryService.GetDecimalFromDataReader(reader, "Surface"),
                                    FarmCode = SqlQueryService.GetStringFromDataReader(reader, "NationalIdentification"),
                                    FarmId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId"),
                                    PlotKind = SqlQueryService.GetInt32FromDataReader(reader, "PVPlotKindId"),
                                    Specifications = new List<SpecificationDiagnosisPlotSpecification>() // Rempli par LoadSpecificationDiagnosisPlotSpecifications
                                };

                                // Les dates peuvent être nulles sur des cultures pérennes.
                                DateTime? sowingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "SowingDate");
                                if (sowingDate.HasValue)
                                {
                                    outputPlot.SowingDate = sowingDate.Value.ToString("o", CultureInfo.InvariantCulture);
                                }

                                DateTime? harvestDate = SqlQueryService.GetNullableDateFromDataReader(reader, "HarvestingDate");
                                if (harvestDate.HasValue)
                                {
                                    outputPlot.HarvestDate = harvestDate.Value.ToString("o", CultureInfo.InvariantCulture);
                                }

                                // Here the test uses IsMainPlot rather than the raw kind, with the
                                // same effect: main plots keep MainPlotId at its default.
                                if (!outputPlot.IsMainPlot) // Si pas parcelle principale on renseigne l'identifiant de la parcelle principale
                                {
                                    outputPlot.MainPlotId = SqlQueryService.GetGuidFromDataReader(reader, "MainPlotId");
                                }

                                outputPlots.Add(outputPlot);
                            }
                        }
                    }

                }

                // The list from all input plots is published once, after the loop, and only if
                // every query left the result successful.
                if (result.IsSuccess)
                {
                    result.Value = outputPlots;
                    access.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Chargement des paramètres liés à l'API de Spécification.
        /// </summary>
        /// <param name="isDomainSpecificationDiagActiv">Indique si le diagnostic de spécification doit se baser sur la configuration du domaine ou sur la configuration de référence.</param>
        /// <param name="connect">Connexion.</param>
        /// <returns>Paramètres de l'API de Spécification (URL, login, mot de passe, activation des traces).</returns>
        public static BusinessResult<SpecificationDiagnosisSettings> LoadAPISettings(bool isDomainSpecificationDiagActiv, ConnectBase connect)
        {
            // Value starts null and stays null when no settings row exists for the chosen domain,
            // even though the result is then still successful.
            BusinessResult<SpecificationDiagnosisSettings> result = new BusinessResult<SpecificationDiagnosisSettings>();
            result.Value = null;

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccess = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                using (DataAccessCommand command = dataAccess.CreateSqlCommand(@" SELECT URL, Login, Password, IsLoggingActivated
                                                             FROM PV.SpecificationDiagnosisSettings
                                                             WHERE DomainId = @DomainId"))
                {
                    // The flag picks the DomainId value: the current domain's own settings, or the
                    // settings stored under the Lanlavik domain id.
                    if (isDomainSpecificationDiagActiv)
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    }
                    else
                    {
                        command.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());
                    }

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // Only the first row is read; if the domain has more than one settings
                        // row, the others are ignored.
                        if (dataReader.Read())
                        {
                            result.Value = new SpecificationDiagnosisSettings();

                            result.Value.Url = dataReader.GetStringValue("URL");
                            result.Value.Login = dataReader.GetStringValue("Login");
                            result.Value.IsLoggingActivated = dataReader.GetValue<bool>("IsLoggingActivated");

                            string encryptedPassword = dataReader.GetStringValue("Password");

                            // The stored password is decrypted only when it is present; a null or
                            // empty value leaves Password unset.
                            if (!string.IsNullOrEmpty(encryptedPassword))
                            {
                                result.Value.Password = new AESEncodingHelper().DecryptString(encryptedPassword);
                            }
                        }
                    }
                }

                // Unlike the list loaders, Value was assigned while reading, so this only
                // completes the session.
                if (result.IsSuccess)
                {
                    dataAccess.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Chargement des parcelles secondaires.
        /// </summary>
        /// <param name="plotIds">Identifiants des parcelles dont on veut récupérer les identifiants de parcelles secondaires.</param>
        /// <param name="connect">Connexion.</param>
        /// <returns>Liste des identifiants des des parcelles secondaires liés aux identifiants des parcellesa passés en paramètre.</returns>
        public static BusinessResult<List<Guid>> LoadSpecificationSecondaryAndPreviousUndersownPlotIds(HashSet<Guid> plotIds, ConnectBase connect)
        {
            // Value is set to an empty list before the query, so callers get a non-null list even
            // when no plot matches.
            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            result.Value = new List<Guid>();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccess = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // Selects plots of kinds 2 and 4 whose MainPlotId is one of the given plot ids.
                // The given plots themselves are not returned unless they match that filter.
                using (DataAccessCommand command = dataAccess.CreateSqlCommand(@"SELECT Id
                                                            FROM PV.Plot
                                                            WHERE DomainId = @DomainId
                                                            AND MainPlotId IN (SELECT Id FROM @PlotIds)
                                                            AND PVPlotKindId IN (2,4)"))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));

                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // Ids are added in reader order with no removal of duplicates.
                            result.Value.Add(dataReader.GetGuidValue("Id"));
                        }
                    }
                }

                // Rows already added stay in Value even when the result reports a failure; only
                // the session completion depends on success.
                if (result.IsSuccess)
                {
                    dataAccess.Complete();
                }
            }

            return result;
        }
    }
}
