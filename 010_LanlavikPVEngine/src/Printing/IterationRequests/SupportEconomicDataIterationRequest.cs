/*
 * Finds which supports a report iteration over economic data should cover, then loads that data.
 * InitCycleWithParameters looks for the nearest plot, farm, crop or variety iteration above the
 * current one, in that order, and calls the matching InitCycleFrom method. That method runs a SQL
 * query for support ids, adding the supports of undersown plots where the query has that join,
 * clears SelectedIds and stores a non-empty result in CycleIds. NeedIterationData later reads
 * SelectedIds first, then CycleIds, to build a SupportEconomicDataFilter for the data access
 * service. The harvest year, plot list and cost or price kinds come from
 * SupportEconomicDataIterationParameters.
 */
using System;
using System.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System.Collections.Generic;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class SupportEconomicDataIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Name returns StaticName, so NeedIterationData compares the incoming iteration name with
        /// this fixed string.
        /// </summary>
        public override string Name => StaticName;
        public static string StaticName
        {
            get
            {
                return "Support_donnees_economiques";
            }
        }

        /// <summary>
        /// Idée de base : on remplit CycleIds, pour ne pas avoir tous les supports.
        /// À appeler dans IterationReportRequest.InitCycleWithParameters.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Stays null when no ancestor of a known kind is found; no InitCycleFrom method runs
            // then, and this method leaves CycleIds untouched.
            idForDataContext = null;

            // Recherche d'une parcelle parent
            var parentPlot = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);
            // The ancestor checks run in a fixed priority: plot, farm, crop, variety, then
            // crop-calculated properties. The first hit decides both the data context id and the
            // cycle.
            if (parentPlot != null)
            {
                // For a plot, the data context is the plot id, but the cycle is built from its
                // support, which also brings in the supports of undersown plots attached to it.
                idForDataContext = (Guid)parentPlot.CurrentDataRecord["PARC_IDT"];
                var supportId = (Guid)parentPlot.CurrentDataRecord["PARC_SUPPORTID"];
                InitCycleFromSupportId(supportId);
            }
            else
            {
                // Recherche d'une exploitation parent
                var parentFarm = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
                if (parentFarm != null)
                {
                    idForDataContext = (Guid)parentFarm.CurrentDataRecord["EXPLOIT_IDT"];
                    // The farm id doubles as the data context id. The harvest year filter for
                    // farms comes from the iteration parameters, not from the farm record.
                    InitCycleFromFarmId(idForDataContext);
                }
                else
                {
                    // Recherche d'une culture parent
                    var parentCrop = GetParentIterationInTree(CropIterationRequest.StaticName, iteration);
                    if (parentCrop != null)
                    {
                        idForDataContext = (Guid)parentCrop.CurrentDataRecord["IDT"];
                        // CAMPAGNE_IDT is passed as the hyId argument, so the crop's supports are
                        // limited to that campaign unless GuidHelper.IsNullOrEmpty reports it
                        // empty.
                        var cropYear = (Guid)parentCrop.CurrentDataRecord["CAMPAGNE_IDT"];
                        InitCycleFromCropId(idForDataContext, cropYear);
                    }
                    else
                    {
                        // Recherche d'une variété parent
                        var parentVariety = GetParentIterationInTree(VarietyIterationRequest.StaticName, iteration);
                        if (parentVariety != null)
                        {
                            // The variety helper returns the variety id, which becomes the data
                            // context.
                            idForDataContext = InitCycleWithParametersForVarietyIteration(parentVariety);
                        }
                        else if (GetParentIterationInTree(CropCalculatedPropertiesIterationRequest.StaticName, iteration) != null)
                        { // Recherche d'une culture parent
                            // Under a crop-calculated-properties ancestor, the crop iteration is
                            // fetched with GetIterationInTree rather than
                            // GetParentIterationInTree, and no year filter is applied. If no crop
                            // iteration is found, idForDataContext stays null.
                            parentCrop = GetIterationInTree(CropIterationRequest.StaticName, iteration);
                            if (parentCrop != null)
                            {
                                idForDataContext = (Guid)parentCrop.CurrentDataRecord["IDT"];
                                InitCycleFromCropId(idForDataContext, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Effectue l'init du cycle avec les paramètres pour le cas d'une itération sur la variété
        /// </summary>
        /// <param name="varietyIteration"></param>
        /// <returns></returns>
        private Guid? InitCycleWithParametersForVarietyIteration(Iteration varietyIteration)
        {
            // GetHarvestYearCondition adds no year clause for Guid.Empty, so only the plant inputs
            // balance report narrows the plots to the variety's campaign.
            var campaignId = Guid.Empty; // par défaut on ne filtre pas sur la campagne
            Guid? eVarietyId = (Guid)varietyIteration.CurrentDataRecord["VARIETE_IDT"];
            var eCropId = (Guid?)varietyIteration.CurrentDataRecord["VARIETE_CULTURE_IDT"];

            if (ReportingRequest.CurrentDocumentCode == DocumentCodes.PlantInputsBalanceReport.GetDataValue<DocumentCodes>())
            {
                campaignId = (Guid)varietyIteration.CurrentDataRecord["IDT_CAMPAGNE"];
            }
            // The variety id is returned even when the query finds no support, so the data context
            // does not depend on the query result.
            InitCycleFromVarietyCropId(eVarietyId, eCropId, campaignId);
            return eVarietyId;
        }

        /// <summary>
        /// Retourne la liste des identifiants de supports utilisés par les parcelles de l'exploitation passée en paramètre
        /// </summary>
        /// <param name="farmId">Identifiant de l'exploitation</param>
        /// <returns>Liste des identifiants de supports</returns>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            // Clearing SelectedIds makes NeedIterationData fall back to the CycleIds computed here
            // instead of a hand selection.
            SelectedIds = null;
            var listIds = new List<Guid>();
            SqlCommand cmd;
            // The harvest year comes from the iteration parameters. When it is null or empty, both
            // the year clause and its parameter are left out, and these two checks must stay in
            // step.
            var hyId = ((SupportEconomicDataIterationParameters)IterationParameters).HarvestYearId; // récupération hyid depuis les params
            var connect = Connect;
            try
            {
                // Supports are joined to plots of the same domain. With no DISTINCT, a support
                // used by several plots of the farm is returned once per plot, so CycleIds can
                // hold the same id more than once.
                string query =
                    @"SELECT
            	                                        PV.Support.Id as SUPPORT_ID
                                                    FROM
            	                                        PV.Support
            	                                        INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.Support.Id AND PV.Plot.DomainId = PV.Support.DomainId)
                                                    WHERE
                                                        PV.Support.DomainId = @DomainId
            	                                        AND
            	                                        PV.Plot.FarmId = @FarmId ";
                if (!GuidHelper.IsNullOrEmpty(hyId)) // si hyId n'est pas null, on l'ajoute à la requête
                {
                    query +=
                        @" AND
            	                                  PV.Plot.HarvestYearId = @HarvestYearId ";
                }

                cmd = connect.CreateSqlCommand(query);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // farmId is a Guid?, so it goes through the nullable parameter helper.
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                if (!GuidHelper.IsNullOrEmpty(hyId)) // on récupère le param si on a ajouté à la requête
                {
                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", hyId));
                }
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        listIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "SUPPORT_ID"));
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are handed to IterationExceptionHandler instead of propagating. Any ids
                // read before the failure still count below.
                new IterationExceptionHandler().Analyze(ex, this);
            }

            // An empty result leaves the previous CycleIds in place rather than setting an empty
            // list. The return value is the number of ids found, for example 0 when the farm has
            // no plot in that year.
            if (listIds.Count > 0)
            {
                CycleIds = listIds;
            }

            return listIds.Count;
        }

        /// <summary>
        /// Retourne la liste des identifiants des parcelles (HOR) construites avec l'élément (ES, ESV) passé en paramètre.
        /// </summary>
        /// <param name="cropId">Identifiant de la culture</param>
        /// <param name="hyId">Indentifiant de l'année culturale </param>
        /// <returns></returns>
        public int InitCycleFromCropId(Guid? cropId, Guid? hyId = null)
        {
            // Like the other InitCycleFrom methods, this clears SelectedIds so that the new
            // CycleIds drive NeedIterationData.
            SelectedIds = null;
            var listIds = new List<Guid>();
            SqlCommand cmd;
            var selectSql = string.Empty;
            Guid? id;
            // SelectedSupportIds from the parameters is bound to @PlotIds and compared with
            // PV.Plot.Id, so only plots in that list are considered.
            var listPlotIds = ((SupportEconomicDataIterationParameters)IterationParameters).SelectedSupportIds;
            var connect = Connect;
            try
            {
                // An empty cropId selects plots with no crop rather than dropping the crop filter.
                // Both branches build the same two-part UNION.
                if (GuidHelper.IsNullOrEmpty(cropId))
                {
                    selectSql +=
                        @"   SELECT 
                                            PV.Plot.SupportId
                                        FROM 
                                            PV.Plot
                                        WHERE 
                                            PV.Plot.DomainId = @DomainId
                                            AND PV.Plot.CropId IS NULL
                                            AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)";
                    selectSql += GetHarvestYearCondition(hyId);
                    // The second SELECT adds the supports of undersown plots whose main plot
                    // matched. A main plot without one yields a NULL SupportId through the LEFT
                    // OUTER JOIN, which the read loop drops, and UNION returns each support id
                    // once.
                    selectSql +=
                    @"UNION

                                        SELECT
                                            UndersownPlot.SupportId
                                        FROM
                                            PV.Plot
                                            LEFT OUTER JOIN PV.Plot as UndersownPlot ON (UndersownPlot.MainPlotId = PV.Plot.Id 
                                                                                            AND UndersownPlot.PVPlotKindId = @PVPlotKindId
                                                                                            AND UndersownPlot.DomainId = PV.Plot.DomainId)
                                        WHERE 
                                            PV.Plot.DomainId = @DomainId
                                            AND PV.Plot.CropId IS NULL
                                            AND PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";
                    // The year clause is appended after each SELECT because each half of the UNION
                    // has its own WHERE; both halves share the single @HyId parameter.
                    selectSql += GetHarvestYearCondition(hyId);
                }
                else
                {
                    selectSql +=
                     @"   SELECT
                                            PV.Plot.SupportId
                                        FROM
                                            PV.Plot
                                        WHERE 
                                            PV.Plot.DomainId = @DomainId
                                            AND PV.Plot.CropId = @CropId
                                            AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)";
                    selectSql += GetHarvestYearCondition(hyId);
                    selectSql +=
                    @"UNION

                                        SELECT
                                            UndersownPlot.SupportId
                                        FROM
                                            PV.Plot
                                            LEFT OUTER JOIN PV.Plot as UndersownPlot ON (UndersownPlot.MainPlotId = PV.Plot.Id 
                                                                                            AND UndersownPlot.PVPlotKindId = @PVPlotKindId 
                                                                                            AND UndersownPlot.DomainId = PV.Plot.DomainId)
                                        WHERE 
                                            PV.Plot.DomainId = @DomainId
                                            AND PV.Plot.CropId = @CropId
                                            AND PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";
                    selectSql += GetHarvestYearCondition(hyId);
                }


                cmd = connect.CreateSqlCommand(selectSql);
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // @CropId is bound only when cropId is set, which matches the branch that
                // references it in the query text.
                if (!GuidHelper.IsNullOrEmpty(cropId))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId.Value));
                }
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", listPlotIds));
                // The undersown kind is passed as an int, so the join keeps only undersown child
                // plots.
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)Lanlavik.PV.Common.Entities.PVPlotKindId.Undersown));

                // récuperation parametre année culturale si + renseigné
                if (!GuidHelper.IsNullOrEmpty(hyId))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HyId", hyId.Value));
                }
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        id = SqlQueryService.GetNullableGuidFromDataReader(reader, "SupportId");
                        // Skips the NULL ids produced by the outer join.
                        if (!GuidHelper.IsNullOrEmpty(id))
                        {
                            listIds.Add(id.Value);
                        }
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                new IterationExceptionHandler().Analyze(ex, this);
            }

            // As for farms, only a non-empty result replaces CycleIds, and the count is returned
            // either way.
            if (listIds.Count > 0)
            {
                CycleIds = listIds;
            }
            return listIds.Count;
        }

        /// <summary>
        /// Retourne la requête d'ajout dynamique de la condition d'années culturales 
        /// </summary>
        /// <param name="hyId">Indentifiant de l'année culturale</param>
        /// <returns> Query string</returns>
        private static string GetHarvestYearCondition(Guid? hyId)
        {
            // Returns an empty string when hyId is null or empty, otherwise a clause on
            // PV.Plot.HarvestYearId. The surrounding newlines keep it apart from the text before
            // and the UNION after, and callers must add @HyId under the same condition.
            var harvestYearCondition = string.Empty;

            if (!GuidHelper.IsNullOrEmpty(hyId))
            {
                harvestYearCondition +=
                    @"
AND PV.Plot.HarvestYearId = @HyId

";
            }

            return harvestYearCondition;
        }

        /// <summary>
        /// Retourne la liste des identifiants de supports
        /// </summary>
        /// <param name="supportId">Identifiant du support passé en paramètre</param>
        /// <returns>Liste des identifiants de supports</returns>
        public int InitCycleFromSupportId(Guid? supportId)
        {
            // supportId.Value is read before the try, so callers must pass a non-null id. That id
            // is always the first entry, so the count is at least 1 and CycleIds is always
            // replaced.
            SelectedIds = null;
            var listIds = new List<Guid>
            {
		            supportId.Value
	            };

            Guid? id = null;
            var connect = Connect;
            try
            {
                // Finds the supports of undersown plots whose main plot is on this support; a main
                // plot with none gives a NULL row that the loop skips. No year or plot-list filter
                // applies here.
                var query =
                        @"SELECT
                                          UndersownPlot.SupportId
                                        FROM
                                            PV.Plot
                                            LEFT OUTER JOIN PV.Plot as UndersownPlot ON (UndersownPlot.MainPlotId = PV.Plot.Id 
                                                                                            AND UndersownPlot.PVPlotKindId = @PVPlotKindId 
                                                                                            AND UndersownPlot.DomainId = PV.Plot.DomainId)
                                        WHERE 
                                            PV.Plot.DomainId = @DomainId
                                        AND PV.Plot.SupportId = @SupportId ";

                var cmd = connect.CreateSqlCommand(query);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", supportId.Value));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)Lanlavik.PV.Common.Entities.PVPlotKindId.Undersown));
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        id = SqlQueryService.GetNullableGuidFromDataReader(reader, "SupportId");
                        if (!GuidHelper.IsNullOrEmpty(id))
                        {
                            listIds.Add(id.Value);
                        }
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                new IterationExceptionHandler().Analyze(ex, this);
            }

            if (listIds.Count > 0)
            {
                CycleIds = listIds;
            }
            return listIds.Count;
        }

        /// <summary>
        /// Retourne la liste des identifiants des parcelles (HOR) construites avec l'élément (ES, ESV) passé en paramètre.
        /// </summary>
        /// <param name="varietyId"></param>
        /// <param name="cropId">Identifiant du support passé en paramètre</param>
        /// <param name="hyId">Indentifiant de l'année culturale </param>
        /// <returns></returns>
        public int InitCycleFromVarietyCropId(Guid? varietyId, Guid? cropId, Guid? hyId = null)
        {
            // Same shape as the crop query but keyed on VarietyId. An empty varietyId selects
            // plots with no variety, and that branch adds no crop clause.
            SelectedIds = null;
            var listIds = new List<Guid>();
            SqlCommand cmd;
            string selectSql = string.Empty;
            Guid? id;
            var listPlotIds = ((SupportEconomicDataIterationParameters)IterationParameters).SelectedSupportIds;
            var connect = Connect;
            try
            {
                if (GuidHelper.IsNullOrEmpty(varietyId))
                {
                    selectSql +=
                        @"   SELECT 
                                            PV.Plot.SupportId
                                        FROM 
                                            PV.Plot
                                        WHERE 
                                            PV.Plot.DomainId = @DomainId
                                            AND PV.Plot.VarietyId IS NULL
                                            AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)";
                    selectSql += GetHarvestYearCondition(hyId);
                    selectSql +=
                    @"UNION

                                        SELECT
                                            UndersownPlot.SupportId
                                        FROM
                                            PV.Plot
                                            LEFT OUTER JOIN PV.Plot as UndersownPlot ON (UndersownPlot.MainPlotId = PV.Plot.Id 
                                                                                            AND UndersownPlot.PVPlotKindId = @PVPlotKindId
                                                                                            AND UndersownPlot.DomainId = PV.Plot.DomainId)
                                        WHERE 
                                            PV.Plot.DomainId = @DomainId
                                            AND PV.Plot.VarietyId IS NULL
                                            AND PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";
                    selectSql += GetHarvestYearCondition(hyId);
                }
                else
                {
                    selectSql +=
                     @"   SELECT
                                            PV.Plot.SupportId
                                        FROM
                                            PV.Plot
                                        WHERE 
                                            PV.Plot.DomainId = @DomainId
                                            AND PV.Plot.VarietyId = @VarietyId
                                            AND PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";
                    // The crop clause is added only with a variety and a non-empty cropId. It goes
                    // into each half of the UNION, before the year clause.
                    if (!GuidHelper.IsNullOrEmpty(cropId))
                    {
                        selectSql += " AND PV.Plot.CropId = @CropId ";
                    }
                    selectSql += GetHarvestYearCondition(hyId);
                    selectSql +=
                    @" UNION

                                        SELECT
                                            UndersownPlot.SupportId
                                        FROM
                                            PV.Plot
                                            LEFT OUTER JOIN PV.Plot as UndersownPlot ON (UndersownPlot.MainPlotId = PV.Plot.Id 
                                                                                            AND UndersownPlot.PVPlotKindId = @PVPlotKindId 
                                                                                            AND UndersownPlot.DomainId = PV.Plot.DomainId)
                                        WHERE 
                                            PV.Plot.DomainId = @DomainId
                                            AND PV.Plot.VarietyId = @VarietyId
                                            AND PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";
                    if (!GuidHelper.IsNullOrEmpty(cropId))
                    {
                        selectSql += " AND PV.Plot.CropId = @CropId ";
                    }
                    selectSql += GetHarvestYearCondition(hyId);
                }

                cmd = connect.CreateSqlCommand(selectSql);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                if (!GuidHelper.IsNullOrEmpty(varietyId))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", varietyId.Value));
                }
                if (!GuidHelper.IsNullOrEmpty(cropId))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId.Value));
                }
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", listPlotIds));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)Lanlavik.PV.Common.Entities.PVPlotKindId.Undersown));

                // récuperation parametre année culturale si + renseigné
                if (!GuidHelper.IsNullOrEmpty(hyId))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HyId", hyId.Value));
                }

                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        id = SqlQueryService.GetNullableGuidFromDataReader(reader, "SupportId");
                        if (!GuidHelper.IsNullOrEmpty(id))
                        {
                            listIds.Add(id.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new IterationExceptionHandler().Analyze(ex, this);
            }

            if (listIds.Count > 0)
            {
                CycleIds = listIds;
            }
            return listIds.Count;
        }

        // ReSharper disable once RedundantNameQualifier
        public override bool NeedIterationData(object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e)
        {
            // Answers only for its own iteration name; any other name is passed to
            // NeedOtherIteration. The method returns true in both cases.
            if (e.Iteration.Name == Name)
            {
                try
                {
                    SupportEconomicDataFilter filter;
                    var businessResult = new BusinessResult();
                    List<Guid> ids = new List<Guid>();
                    // These stay null when there are no iteration parameters, and the matching
                    // filter properties are then left as constructed.
                    int? supplyCostKindId = null;
                    short? harvestPriceKindId = null;
                    DateTime? endDate = null;

                    if (IterationParameters != null)
                    {
                        supplyCostKindId = ((SupportEconomicDataIterationParameters)IterationParameters).SupplyCostKindId;
                        harvestPriceKindId = ((SupportEconomicDataIterationParameters)IterationParameters).HarvestPriceKindId;
                        endDate = ((SupportEconomicDataIterationParameters)IterationParameters).EndDate;
                    }

                    // Hand-picked SelectedIds win over CycleIds. If both are null or empty, an
                    // empty list is sent, so the filter gets no support ids.
                    if (SelectedIds != null && SelectedIds.Count > 0) // la sélection à la main priorise les autres selections !
                    {
                        ids = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        ids = CycleIds;
                    }

                    filter = new SupportEconomicDataFilter
                    {
                        SupportIds = ids,
                    };
                    // Each optional value is copied only when set, so a missing parameter never
                    // overwrites a filter property with null.
                    if (supplyCostKindId != null)
                    {
                        filter.SupplyCostKindId = supplyCostKindId.Value;
                    }
                    if (harvestPriceKindId != null)
                    {
                        filter.HarvestPriceKindId = harvestPriceKindId.Value;
                    }
                    if (endDate != null)
                    {
                        filter.EndDate = endDate;
                    }
                    e.DataSource = PV.Engine.DataAccess.DataAccessDalService.LoadSupportEconomicData(filter, businessResult);
                }
                catch (Exception ex)
                {
                    // A failure is analysed by IterationExceptionHandler, and the method still
                    // returns true.
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }

            return true;
        }
    }
}
