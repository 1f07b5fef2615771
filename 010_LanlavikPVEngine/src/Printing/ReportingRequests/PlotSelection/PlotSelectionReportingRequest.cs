/*
 * Builds the print request for a report driven by a selection of plots. It fills the per-iteration
 * parameter dictionary, works out which concept the report's main iteration loops over, and turns
 * the selected plot ids into ids of that concept. InitSelection reads the main concept that
 * InitMainIterationConcept sets, so that call has to come first for the selection to match the
 * report's main iteration. GetMainConceptIds runs at most one branch per call, each usually a
 * single SQL query against PV tables inside a transaction scope. FilterCurrentSelectedIdsFrom
 * narrows the inherited CurrentSelectedIds to one farm when output is grouped by farm.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Printing;
using PV.Engine.Entities.Printing.IterationParameters;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    /// <summary>
    /// Demande d'édition pour n parcelles
    /// </summary>
    public abstract class PlotSelectionReportingRequest : ReportingRequestBase
    {
        #region Constructors
        /// <summary>
        /// Constructeur
        /// </summary>
        protected PlotSelectionReportingRequest()
        {
            // Every request of this family starts from plots. CurrentConceptKind is later the key
            // used to fetch sort settings from SelectedConceptDictionary. It is also the selected
            // concept passed to GetMainConceptIds and tested by FilterCurrentSelectedIdsFrom.
            CurrentConceptKind = ReportConceptKinds.Plot;
        }
        #endregion

        #region IReportingRequest Members

        /// <summary>
        /// Initialization du nécessaire pour building le dataset necessaire.
        /// </summary>
        public override void InitIterationParametersDic()
        {
            // The dictionary is built only once per request. A later call leaves the existing
            // entries as they are, so selection or filter values changed after the first call are
            // not copied into it unless the dictionary is set back to null.
            if (IterationParametersDic == null)
            {
                #region générier les principales itérations.
                // Keys are the StaticName of each iteration request. Dictionary.Add throws on a
                // repeated key, so each request name may be added only once in this block.
                IterationParametersDic = new Dictionary<string, IterationParametersBase>();
                // The plot iteration is the only entry that receives both the farm filter and the
                // user's sort columns; every other entry gets at most the harvest year, the
                // selection and the unit conversion.
                PlotIterationParameters plotIterationParameters = new PlotIterationParameters();
                plotIterationParameters.SelectedIds = CurrentSelectedIds;
                plotIterationParameters.HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId;
                // The HashSet constructor copies the farm ids, so later edits to the filter
                // settings list do not reach this iteration, and a farm id listed twice is kept
                // once.
                plotIterationParameters.FarmIds = new HashSet<Guid>(DocumentParameters.DefaultFilterSettings.FarmIds);
                SelectedConceptParameters selectedParamer;
                // The boolean result of TryGetValue is not used; selectedParamer receives the
                // settings stored under the plot concept key, which carry the sort columns.
                DocumentParameters.SelectedConceptDictionary.TryGetValue(CurrentConceptKind, out selectedParamer);

                // Sort columns are assigned only when the settings hold some; otherwise
                // SortedColumns keeps whatever value PlotIterationParameters starts with.
                if (selectedParamer.SortedColumns != null)
                    plotIterationParameters.SortedColumns = selectedParamer.SortedColumns;

                IterationParametersDic.Add(PlotIterationRequest.StaticName, plotIterationParameters);
                // Calculated plot properties need the drench volume unit conversion from the
                // unique field parameters in addition to the selection and harvest year, as does
                // the crop action calculated properties entry further down.
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.PlotCalculatedPropertiesIterationRequest.StaticName, new PlotCalculatedPropertiesIterationParameters() { SelectedIds = CurrentSelectedIds, HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId,DrenchVolumeUnitConversion= DocumentParameters.UniqueFieldsParameters.DrenchVolumeUnitConversion });
                // Ferti plot calculated properties are scoped by harvest year only; no plot
                // selection is passed to them.
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.FertiPlotCalculatedPropertiesIterationRequest.StaticName, new global::PV.Engine.Entities.Printing.IterationParameters.FertiPlotCalculatedPropertiesIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId });
                // Farm calculated properties receive the selected plot ids as SelectedPlotIds
                // rather than a farm list.
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.FarmCalculatedPropertiesIterationRequest.StaticName, new global::PV.Engine.Entities.Printing.IterationParameters.FarmCalculatedPropertiesIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = CurrentSelectedIds });
                // Economic data is requested for supports of kind Parcelle, with the selected plot
                // ids passed as the support ids.
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.SupportEconomicDataIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.SupportEconomicDataIterationParameters { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SupportKinds = PV.Common.Action.Support.SupportKinds.Parcelle, SelectedSupportIds = this.CurrentSelectedIds });
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.CropCalculatedPropertiesIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.CropCalculatedPropertiesIterationParameters { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = this.CurrentSelectedIds });
                // The farm iteration gets the harvest year only, with neither the plot selection
                // nor the farm filter.
                IterationParametersDic.Add(FarmIterationRequest.StaticName, new FarmIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId });

                // Crop, crop action and crop action supply iterations all receive the same harvest
                // year and plot selection.
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.CropIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.CropIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = CurrentSelectedIds });
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.CropActionIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.CropActionIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = CurrentSelectedIds });
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.CropActionCalculatedPropertiesIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.CropActionCalculatedPropertiesIterationParameters { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = this.CurrentSelectedIds, DrenchVolumeUnitConversion= DocumentParameters.UniqueFieldsParameters.DrenchVolumeUnitConversion });
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.CropActionSupplyIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.CropActionSupplyIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = CurrentSelectedIds });
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.HarvestIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.HarvestIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = CurrentSelectedIds });
                // The harvest iteration without delivery third reuses HarvestIterationParameters,
                // so this entry and the previous one receive identical values and differ only by
                // their request name.
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.HarvestWithoutDeliveryThirdIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.HarvestIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = CurrentSelectedIds });
                // These calculated properties reuse the delivery third calculated properties
                // parameter type with the same year and selection.
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.HarvestWithoutDeliveryThirdCalculatedPropertiesIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.DeliveryThirdCalculatedPropertiesIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = CurrentSelectedIds });
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.HarvestPlotsIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.HarvestPlotsIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = CurrentSelectedIds });
                // Same pattern as the two harvest entries above, with
                // HarvestPlotsIterationParameters shared by both plot harvest requests.
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.HarvestPlotsWithoutDeliveryThirdIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.HarvestPlotsIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = CurrentSelectedIds });
                // Delivery third is filtered by the selected plots alone; no harvest year is set
                // on it.
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.DeliveryThirdIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.DeliveryThirdIterationParameters() { SelectedPlotIds = CurrentSelectedIds });
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.DeliveryThirdCalculatedPropertiesIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.DeliveryThirdCalculatedPropertiesIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = CurrentSelectedIds });

                // Variety and its calculated properties take the same harvest year and selection
                // as the crop entries.
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.VarietyIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.VarietyIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = CurrentSelectedIds });
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.VarietyCalculatedPropertiesIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.VarietyCalculatedPropertiesIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = CurrentSelectedIds });
                // Main and secondary crop iterations, plain and ferti, take the selection and the
                // harvest year.
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.CropPlotsMainSecondaryIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.CropPlotsMainAndSecondaryIterationParameters() { SelectedPlotIds = CurrentSelectedIds, HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId });
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.CropFertiPlotsMainSecondaryIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.CropFertiPlotsMainAndSecondaryIterationParameters() { SelectedPlotIds = CurrentSelectedIds, HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId });
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.HarvestMovementsIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.HarvestMovementsIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId, SelectedPlotIds = CurrentSelectedIds });
                // Item supply entries are scoped by harvest year only.
                IterationParametersDic.Add(Lanlavik.PV.Engine.Printing.IterationRequests.ItemSupplyEntriesIterationRequest.StaticName, new PV.Engine.Printing.IterationParameters.ItemSupplyEntriesIterationParameters() { HarvestYearId = DocumentParameters.DefaultFilterSettings.HarvestYearId });

                #endregion
            }
        }

        /// <summary>
        /// Determine the Concept-Maitresse dont nous demandons l'impression pour ce type de sélections
        /// </summary>
        public override void InitMainIterationConcept(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration)
        {
            // The chain compares MainIterationName with the StaticName of each request.
            // PlotActiveSubstances maps to MaintenanceIndicatorRange and SupplyPlotAction to
            // SupplyActionPlot. Any other name leaves None, and with None GetMainConceptIds has no
            // matching branch and returns an empty list.
            this.MainIterationConcept = ReportConceptKinds.None;
            //cas general
            if (this.MainIterationName == Lanlavik.PV.Engine.Printing.IterationRequests.CompanyIterationRequest.StaticName)
                this.MainIterationConcept = ReportConceptKinds.Company;
            else if (this.MainIterationName == FarmIterationRequest.StaticName)
                this.MainIterationConcept = ReportConceptKinds.Farm;
            else if (this.MainIterationName == PlotIterationRequest.StaticName)
                this.MainIterationConcept = ReportConceptKinds.Plot;
            else if (this.MainIterationName == Lanlavik.PV.Engine.Printing.IterationRequests.CropIterationRequest.StaticName)
                this.MainIterationConcept = ReportConceptKinds.Crop;
            else if (this.MainIterationName == Lanlavik.PV.Engine.Printing.IterationRequests.HarvestYearIterationRequest.StaticName)
                this.MainIterationConcept = ReportConceptKinds.HarvestYear;
            else if (this.MainIterationName == Lanlavik.PV.Engine.Printing.IterationRequests.VarietyIterationRequest.StaticName)
                this.MainIterationConcept = ReportConceptKinds.Variety;
            else if (this.MainIterationName == Lanlavik.PV.Engine.Printing.IterationRequests.PlotActiveSubstancesIterationRequest.StaticName)
                this.MainIterationConcept = ReportConceptKinds.MaintenanceIndicatorRange;
            else if (this.MainIterationName == Lanlavik.PV.Engine.Printing.IterationRequests.SupplyPlotActionIterationRequest.StaticName)
                this.MainIterationConcept = ReportConceptKinds.SupplyActionPlot;

            else
                this.MainIterationConcept = ReportConceptKinds.None;

            // Whatever main concept was chosen, the data context iteration is always the plot
            // iteration.
            this.DataContextIterationName = PlotIterationRequest.StaticName;
        }

        /// <summary>
        /// Initialize le StaticSelection du document au moment de l'impression.
        /// </summary>
        public override void InitSelection(DocumentParametersBase documentParameters, Lanlavik.Reporting.Data.ReportDescription.Iteration iteration)
        {
            // Stays empty unless the iteration being initialized is the main one.
            // GetMainConceptIds appends it unchanged to most of its queries, so it must be either
            // empty or a complete ORDER BY clause.
            string orderBy = "";

            // The base method supplies the starting id list. A null result ends the call without
            // touching SelectedIds.
            List<Guid> listIds = InitSelectionBase(documentParameters, iteration);
            // The data cache is replaced with a fresh plot cache on every call, before the null
            // check, so even a call that returns early gets a new cache.
            ReportingDataCache = new ReportingDataCache(new PlotDataCache());
            if (listIds == null)
                return;

            // Main concept ids are looked up unless the main concept is Plot and plots are already
            // selected; in that case the base list is used as is. Example: main concept Farm with
            // three plots selected runs the farm query; main concept Plot with no selection runs
            // the plot listing driven by the filter settings.
            if (this.MainIterationConcept != ReportConceptKinds.Plot ||
                this.CurrentSelectedIds == null ||
                this.CurrentSelectedIds.Count <= 0)
            {
                // Only the main iteration's sort descriptions produce an ORDER BY; for any other
                // iteration the queries run without one.
                if (iteration.Name == this.MainIterationName)
                    orderBy += IterationRequestBase.GetOrderBy(iteration.SortDescriptions, null, null);

                // Yields the ids of the main concept for the current plot selection, for instance
                // the distinct farm ids owning those plots when the main concept is Farm.
                List<Guid> idList = GetMainConceptIds(this.MainIterationConcept, CurrentConceptKind, CurrentSelectedIds, orderBy, documentParameters, Connect);
                // Ids already in the base list are not added again, so base ids keep their
                // position and new ids follow them.
                if (idList != null)
                    listIds.AddRange(from id in idList where !listIds.Contains(id) select id);
            }

            // The merged list becomes SelectedIds: base ids first, then main concept ids in query
            // order.
            this.SelectedIds = listIds;

        }

        /// <summary>
        /// Recupere les Ids de la selection d'ancetre à partir des elements les plus bas des la concept selectionné de l'impression
        /// </summary>
        public static List<Guid> GetMainConceptIds(Common.Printing.ReportConceptKinds mainConcept, ReportConceptKinds selectedConcept,
            List<Guid> currentSelectedIds, string orderBy, DocumentParametersBase documentParameters, Progiciel.Data.Connect connect = null)
        {
            #region Init

            // Each nullable id holds the last value read by its branch's query. plotId is also
            // passed to the active substance helper, which receives it still null because the plot
            // branch and that helper's branch never run in the same call.
            Guid? plotId = null;
            Guid? cropId = null;
            Guid? supplyId = null;
            Guid? companyId = null;
            Guid? varietyId = null;

            // Each branch appends to this list. The plot and maintenance branches may instead
            // replace it with the caller's own currentSelectedIds, so the returned list can then
            // be the very same instance the caller passed in.
            List<Guid> ListIds = new List<Guid>();

            Microsoft.Data.SqlClient.SqlCommand sqlCmdLocal = null;
            string sql;
            Progiciel.Data.Connect connectLocal;
            // Receives the outcome of SqlDataExceptionHandler.Analyze when the supply query fails.
            Data.BusinessResult res = new Data.BusinessResult();


            // The scope option is derived from the caller's connection. connectLocal is obtained
            // inside the scope, and every query of this method, including the one in the active
            // substance helper, runs while it is active.
            System.Transactions.TransactionScope transaction = Data.TransactionScopeHelper.GetNewTransactionScope(Common.DalTools.DalHelper.GetTransactionScopeOption(connect));
            using (transaction)
            {
                connectLocal = Common.DalTools.DalHelper.GetConnectLocal(connect);
            #endregion

                //Concept - Maitresse gerant l'edition -> Exploitation
                if (mainConcept == Lanlavik.PV.Common.Printing.ReportConceptKinds.Farm && selectedConcept == Lanlavik.PV.Common.Printing.ReportConceptKinds.Plot && currentSelectedIds != null && currentSelectedIds.Count > 0)
                {
                    // Farm branch: needs a non-empty plot selection and returns the distinct farm
                    // (Third) ids owning those plots. Inner joins on Farm and FarmGroup drop farms
                    // without a farm group. With SELECT DISTINCT, SQL Server only accepts ORDER BY
                    // terms from the select list, which is why the name aliases are returned
                    // although only EXPLOIT_IDT is read.
                    sql =
                        @"SELECT DISTINCT
                                PV.Third.Id             AS EXPLOIT_IDT,
                                PV.Third.Name           AS EXPLOIT_NOM,
                                PV.FarmGroup.Name       AS EXPLOIT_RAISONSOCIALE,
                                CompanyThird.Name       AS EXPLOIT_NOMSOCIETE
                            FROM
                                PV.Third 
                                INNER JOIN PV.Plot  ON (PV.Plot.DomainId = PV.Third.DomainId AND PV.Plot.FarmId = PV.Third.Id)
                                INNER JOIN PV.Farm ON (PV.Farm.DomainId = PV.Third.DomainId AND PV.Farm.FarmId = PV.Third.Id)
                                INNER JOIN PV.FarmGroup ON (PV.FarmGroup.DomainId = PV.Third.DomainId AND PV.FarmGroup.Id = PV.Farm.FarmGroupId)
                                LEFT OUTER JOIN  PV.Third AS CompanyThird ON (CompanyThird.DomainId = PV.Third.DomainId AND CompanyThird.Id = PV.FarmGroup.CompanyId)
                            WHERE
                                 (PV.Plot.DomainId = @DomainId) AND (PV.Plot.Id IN (SELECT Id FROM @PlotIds)) ";

                    // The ORDER BY text is placed after the WHERE clause and may only refer to
                    // columns of this query's select list.
                    sql += orderBy;

                    sqlCmdLocal = connectLocal.CreateSqlCommand(sql);
                    sqlCmdLocal.Parameters.Clear();
                    // The domain id parameter restricts the plots and every joined table to the
                    // current domain.
                    sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    // The selected plot ids travel as a table-valued parameter read by the IN
                    // subquery, so the SQL text stays the same whatever the number of ids.
                    sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@PlotIds", currentSelectedIds));

                    using (Microsoft.Data.SqlClient.SqlDataReader rd = sqlCmdLocal.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            // The farm id is read into companyId and appended in query order.
                            companyId = Common.DalTools.SqlQueryService.GetGuidFromDataReader(rd, "EXPLOIT_IDT");
                            ListIds.Add(companyId.Value);
                        }
                    }

                    if (ListIds.Count == 0 && companyId.HasValue)
                        ListIds.Add(companyId.Value);
                }

                //Concept - Maitresse gerant l'edition -> Parcelle
                if (mainConcept == Common.Printing.ReportConceptKinds.Plot)
                {
                    // Plot branch: runs for any selected concept. When called from InitSelection
                    // it only runs with an empty selection, since a non-empty one skips
                    // GetMainConceptIds.
                    Common.Settings.DefaultFilterSettings defFilterSettings = documentParameters.DefaultFilterSettings;
                    // A non-empty selection is returned as the same list without any query, so its
                    // order is the caller's order.
                    if (currentSelectedIds != null && currentSelectedIds.Count > 0)
                    {
                        ListIds = currentSelectedIds;
                    }
                    else
                    {
                        // Without a selection, every plot of kind Exploitation matching the farm
                        // and year filters is listed. The constant columns add aliases that an
                        // ORDER BY clause may reference; only Id is read.
                        sql = @"SELECT
                              PV.Plot.Id
                            , PV.Plot.Name AS PAR_NOM
                            , PV.Plot.PVPlotKindId AS PAR_TYPE
                            , PV.HarvestYear.YearId AS PAR_CAMP
                            , '' AS PARC_NOMCULT_TRI_OBLIGATOIRE
                            , '' AS PARC_NOM_TRI_OBLIGATOIRE
                            , getdate() AS PARC_DATE_RECOLTE_POSSIBLE_TRI_OBLIGATOIRE
                         FROM
                            PV.Plot
                            INNER JOIN PV.Farm  ON (PV.Farm.FarmId = PV.Plot.FarmId AND PV.Farm.DomainId = PV.Plot.DomainId)
                            INNER JOIN PV.HarvestYear ON (PV.HarvestYear.Id = PV.Plot.HarvestYearId AND PV.HarvestYear.DomainId = PV.Plot.DomainId)
                         WHERE
                            PV.Plot.DomainId = @DomainId
                            AND PV.Plot.PVPlotKindId = @PVPlotKindId ";

                        // A non-empty farm list filters on those farms. A null or empty list adds
                        // FarmId IS NULL, which no row can satisfy after the inner join on FarmId
                        // equality, so no farm filter yields no plots. Example: FarmIds empty
                        // gives an empty result.
                        if (defFilterSettings.FarmIds != null)
                        {
                            if (defFilterSettings.FarmIds.Count > 0)
                            {
                                sql += @" AND PV.Farm.FarmId IN (SELECT id FROM @farmIdList)";
                            }
                            else
                            {
                                sql += @" AND PV.Farm.FarmId IS NULL";
                            }
                        }
                        else
                        {
                            sql += @" AND PV.Farm.FarmId IS NULL";
                        }

                        // The year condition and its parameter are added under the same test,
                        // keeping the SQL text and the command parameters in step.
                        if (defFilterSettings.HarvestYearId != Guid.Empty)
                        {
                            sql += @" AND PV.Plot.HarvestYearId = @HarvestYearId";
                        }
                        sql += orderBy;

                        sqlCmdLocal = connectLocal.CreateSqlCommand(sql);
                        sqlCmdLocal.Parameters.Clear();
                        sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                        // Only plots of kind Exploitation are listed; the kind is passed as its
                        // integer value.
                        sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PlotKinds.Exploitation));

                        // The farm table parameter is added under the same condition as the IN
                        // clause, so the command never declares a table the SQL does not use and
                        // never misses one it does.
                        if (defFilterSettings.FarmIds != null && defFilterSettings.FarmIds.Count > 0)
                        {
                            sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@farmIdList", defFilterSettings.FarmIds));
                        }
                        if (defFilterSettings.HarvestYearId != Guid.Empty)
                        {
                            sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidParameter("@HarvestYearId", defFilterSettings.HarvestYearId));
                        }

                        using (Microsoft.Data.SqlClient.SqlDataReader rd = sqlCmdLocal.ExecuteReader())
                        {
                            while (rd.Read())
                            {
                                // Plot ids are collected in the order given by the appended ORDER
                                // BY, or in unspecified order without one.
                                plotId = Common.DalTools.SqlQueryService.GetGuidFromDataReader(rd, "Id");
                                ListIds.Add(plotId.Value);
                            }
                        }

                        if (ListIds.Count == 0 && plotId.HasValue)
                            ListIds.Add(plotId.Value);
                    }
                }


                //Concept - Maitresse gerant l'edition -> Culture
                if (mainConcept == Common.Printing.ReportConceptKinds.Crop && selectedConcept == Lanlavik.PV.Common.Printing.ReportConceptKinds.Plot && currentSelectedIds != null && currentSelectedIds.Count > 0)
                {
                    // Crop branch: distinct crop ids of the selected plots. Outer joins keep plots
                    // whose crop or harvest row is missing, and Harvest.Name is selected so that
                    // an ORDER BY can use it alongside DISTINCT.
                    sql =
                                                @"SELECT DISTINCT
                                                PV.Plot.CropId      AS CROP_IDT,
                                                PV.Harvest.Name     AS NOM
                                        FROM
                                            PV.Plot 
                                            LEFT OUTER JOIN PV.Crop ON (PV.Crop.CropId = PV.Plot.CropId AND PV.Crop.DomainId = PV.Plot.DomainId)
                                            LEFT OUTER JOIN PV.Harvest ON (PV.Harvest.Id = PV.Crop.CropId AND PV.Harvest.DomainId = PV.Crop.DomainId)
                                        WHERE
                                            PV.Plot.DomainId = @DomainId
                                            AND
                                            PV.Plot.Id IN (SELECT Id FROM @PlotIds) ";

                    // The same ORDER BY text is appended here, so it must only name CROP_IDT, NOM
                    // or columns valid for this select list.
                    sql += orderBy;

                    sqlCmdLocal = connectLocal.CreateSqlCommand(sql);
                    sqlCmdLocal.Parameters.Clear();
                    sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@PlotIds", currentSelectedIds));

                    using (Microsoft.Data.SqlClient.SqlDataReader rd = sqlCmdLocal.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            cropId = Common.DalTools.SqlQueryService.GetGuidFromDataReader(rd, "CROP_IDT");
                            ListIds.Add(cropId.Value);
                        }
                    }

                    if (ListIds.Count == 0 && cropId.HasValue)
                        ListIds.Add(cropId.Value);
                }

                //Concept - Maitresse gerant l'edition -> Company
                if (mainConcept == Lanlavik.PV.Common.Printing.ReportConceptKinds.Company && selectedConcept == Lanlavik.PV.Common.Printing.ReportConceptKinds.Plot && currentSelectedIds != null && currentSelectedIds.Count > 0)
                {
                    // Company branch: distinct company ids reached from each plot through its farm
                    // and farm group. No ORDER BY is appended to this query, so company ids come
                    // back in unspecified order even when sort descriptions exist.
                    sql =
                       @"
                                    SELECT DISTINCT
                                            FarmGroup.CompanyId as COMPANY_IDT
                                    FROM
                                            PV.Plot as Plot
                                            INNER JOIN
                                            PV.Farm as Farm
                                                ON (Plot.DomainId = Farm.DomainId AND Plot.FarmId = Farm.FarmId)
                                            INNER JOIN
                                            PV.FarmGroup as FarmGroup
                                                ON (Farm.DomainId = FarmGroup.DomainId AND Farm.FarmGroupId = FarmGroup.Id)
                                    WHERE
                                            FarmGroup.DomainId = @DomainId
                                            AND
                                            Plot.Id IN (SELECT Id FROM @PlotIds)
                                        ";

                    sqlCmdLocal = connectLocal.CreateSqlCommand(sql);
                    sqlCmdLocal.Parameters.Clear();
                    sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@PlotIds", currentSelectedIds));

                    using (Microsoft.Data.SqlClient.SqlDataReader rd = sqlCmdLocal.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            // Each company id is added as read; DISTINCT in the query already
                            // removes repeats.
                            Guid? companyIdLocal = Common.DalTools.SqlQueryService.GetGuidFromDataReader(rd, "COMPANY_IDT");
                            ListIds.Add(companyIdLocal.Value);
                        }
                    }
                }

                //Concept - Maitresse gerant l'edition -> HarvestYear
                if (mainConcept == Lanlavik.PV.Common.Printing.ReportConceptKinds.HarvestYear && selectedConcept == Lanlavik.PV.Common.Printing.ReportConceptKinds.Plot && currentSelectedIds != null && currentSelectedIds.Count > 0)
                {
                    // HarvestYear branch runs no query: the single main id is the harvest year
                    // from the filter settings, added once however many plots are selected.
                    ListIds.Add(documentParameters.DefaultFilterSettings.HarvestYearId);
                }

                //Concept - Maitresse gerant l'edition -> Variety
                if (mainConcept == Lanlavik.PV.Common.Printing.ReportConceptKinds.Variety && selectedConcept == Lanlavik.PV.Common.Printing.ReportConceptKinds.Plot && currentSelectedIds != null && currentSelectedIds.Count > 0)
                {
                    // Variety branch: GROUP BY over the four columns stands in for DISTINCT and
                    // yields one row per variety and crop pair. A variety found on plots of two
                    // different crops therefore appears twice in the result.
                    sql =
                            @"SELECT 
                                                PV.Plot.VarietyId       AS VARIETY_IDT,
                                                HarvestVariety.Name     AS VARIETE_NOM,
                                                PV.Plot.CropId          AS VARIETE_CULTURE_IDT,
                                                HarvestCrop.Name        AS VARIETE_CULTURE_NOM
                                                
                                        FROM
                                            PV.Plot 
                                            LEFT OUTER JOIN PV.Harvest as HarvestVariety ON (HarvestVariety.Id = PV.Plot.VarietyId AND HarvestVariety.DomainId = PV.Plot.DomainId)
                                            LEFT OUTER JOIN PV.Harvest as HarvestCrop ON (HarvestCrop.Id = PV.Plot.CropId AND HarvestCrop.DomainId = PV.Plot.DomainId)
                                        WHERE
                                            PV.Plot.DomainId = @DomainId
                                            AND
                                            PV.Plot.Id IN (SELECT Id FROM @PlotIds) 
                                        GROUP BY PV.Plot.VarietyId, HarvestVariety.Name, PV.Plot.CropId, HarvestCrop.Name ";

                    // The appended ORDER BY may use VARIETE_NOM or the crop columns, since they
                    // are part of the grouping.
                    sql += orderBy;

                    sqlCmdLocal = connectLocal.CreateSqlCommand(sql);
                    sqlCmdLocal.Parameters.Clear();
                    sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@PlotIds", currentSelectedIds));

                    using (Microsoft.Data.SqlClient.SqlDataReader rd = sqlCmdLocal.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            varietyId = Common.DalTools.SqlQueryService.GetGuidFromDataReader(rd, "VARIETY_IDT");
                            ListIds.Add(varietyId.Value);
                        }
                    }

                    if (ListIds.Count == 0 && varietyId.HasValue)
                        ListIds.Add(varietyId.Value);
                }


                // Maintenance branch: unlike the others it does not require a non-empty selection.
                // It replaces ListIds with the helper's result, and ignores the caller's ORDER BY
                // because the helper always sorts by plot name.
                if (mainConcept == Common.Printing.ReportConceptKinds.MaintenanceIndicatorRange && selectedConcept == Common.Printing.ReportConceptKinds.Plot)
                {
                    ListIds = GetSelectIdsForActiveSubstanceMaintIteration(documentParameters, currentSelectedIds, connectLocal, plotId);
                }

                //Concept - Maitresse gerant l'edition -> Plan d'utilisation des apports
                if (mainConcept == Common.Printing.ReportConceptKinds.SupplyActionPlot && selectedConcept == Common.Printing.ReportConceptKinds.Plot && currentSelectedIds != null && currentSelectedIds.Count > 0)
                {
                    // Supply branch: supplies linked through ActionSupport_Supply to the supports
                    // of the selected plots. Localized kind and category names are added as
                    // NOM_FAMILLE and NOM_CATEGORIE. A CASE expression turns category id 1 into 3,
                    // 2 into 1, 4 into 2, 8 into 4 and any other into 0. GROUP BY keeps one row
                    // per supply, so a supply used on three selected plots is returned once.
                    sql =
                                            @"SELECT
                                                PV.Supply.Name                          AS NOM,
                                                PV.ActionSupport_Supply.SupplyId        AS APPRO_IDT," + Lanlavik.PV.Common.DalTools.SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyKind.NameResourceId", "NOM_FAMILLE") + "," + Lanlavik.PV.Common.DalTools.SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyCategory.NameResourceId", "NOM_CATEGORIE") + @",
										(CASE PV_System.SupplyCategory.Id
											WHEN 1 THEN 3
											WHEN 2 THEN 1
											WHEN 4 THEN 2
											WHEN 8 THEN 4
											ELSE 0
										END)                            AS IDT_TRI_METIER
                                        FROM
                                            PV.Plot 
                                            INNER JOIN PV.ActionSupport_Supply ON (PV.Plot.SupportId = PV.ActionSupport_Supply.SupportId AND PV.Plot.DomainId = PV.ActionSupport_Supply.DomainId)
                                            INNER JOIN PV.Supply ON (PV.Supply.DomainId = PV.ActionSupport_Supply.DomainId AND PV.Supply.Id = PV.ActionSupport_Supply.SupplyId)
									        INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
									        INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id
                                        WHERE
                                            PV.Plot.DomainId = @DomainId
                                            AND
                                            PV.Plot.Id IN (SELECT Id FROM @PlotIds) 
                                        GROUP BY PV.Supply.Name, PV.ActionSupport_Supply.SupplyId, PV_System.SupplyKind.NameResourceId, PV_System.SupplyCategory.NameResourceId, PV_System.SupplyCategory.Id ";

                    // The appended ORDER BY may refer to NOM, the localized names or the computed
                    // rank, all of which are grouped or derived from grouped columns.
                    sql += orderBy;

                    sqlCmdLocal = connectLocal.CreateSqlCommand(sql);
                    sqlCmdLocal.Parameters.Clear();
                    sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@PlotIds", currentSelectedIds));

                    // Only this branch catches SQL errors: the handler analyzes the exception into
                    // res, and throw; rethrows the same SqlException with its stack trace, so
                    // callers still see the failure.
                    try
                    {
                        using (Microsoft.Data.SqlClient.SqlDataReader rd = sqlCmdLocal.ExecuteReader())
                        {
                            while (rd.Read())
                            {
                                supplyId = Common.DalTools.SqlQueryService.GetGuidFromDataReader(rd, "APPRO_IDT");
                                ListIds.Add(supplyId.Value);
                            }
                        }
                    }
                    catch (Microsoft.Data.SqlClient.SqlException ex)
                    {
                        Common.DalTools.SqlDataExceptionHandler<object> sqlDataExceptionHandler = new Common.DalTools.SqlDataExceptionHandler<object>();
                        sqlDataExceptionHandler.Analyze(ex, res);

                        throw;
                    }



                    if (ListIds.Count == 0 && supplyId.HasValue)
                        ListIds.Add(supplyId.Value);
                }
            } //Fin using
            // The list is returned after the scope is disposed. For None, for a concept without a
            // branch, or when a branch's conditions fail, it is empty and InitSelection adds
            // nothing.
            return ListIds;

        }


        /// <summary>
        /// Returns the current selection itself when it has ids. Otherwise lists plots of kind
        /// Exploitation with the same farm and year rules as the plot branch, always sorted by plot
        /// name. plotId only serves as a local slot for the last id read.
        /// </summary>
        private static List<Guid> GetSelectIdsForActiveSubstanceMaintIteration(DocumentParametersBase documentParameters,
            List<Guid> currentSelectedIds, Progiciel.Data.Connect connectLocal, Guid? plotId)
        {
            List<Guid> ids = new List<Guid>();
            string sql = string.Empty;
            Common.Settings.DefaultFilterSettings defFilterSettings = documentParameters.DefaultFilterSettings;
            if (currentSelectedIds.IsNotNullOrEmpty())
            {
                ids = currentSelectedIds;
            }
            else
            {
                // Only Id is read; the other columns supply the PAR_NOM alias used by the fixed
                // ORDER BY below.
                sql = @"SELECT
                            PV.Plot.Id,
                            PV.Plot.Name AS PAR_NOM,
                            PV.Plot.PVPlotKindId AS PAR_TYPE,
                            PV.HarvestYear.YearId AS PAR_CAMP
                         FROM
                            PV.Plot
                            INNER JOIN PV.Farm  ON (PV.Farm.FarmId = PV.Plot.FarmId AND PV.Farm.DomainId = PV.Plot.DomainId)
                            INNER JOIN PV.HarvestYear ON (PV.HarvestYear.Id = PV.Plot.HarvestYearId AND PV.HarvestYear.DomainId = PV.Plot.DomainId)
                         WHERE
                            PV.Plot.DomainId = @DomainId
                            AND PV.Plot.PVPlotKindId = @PVPlotKindId ";

                // As in the plot branch, a null or empty farm list adds FarmId IS NULL, which
                // returns no plots after the inner join.
                if (defFilterSettings.FarmIds != null)
                {
                    if (defFilterSettings.FarmIds.Count > 0)
                    {
                        sql += " AND PV.Farm.FarmId IN (SELECT id FROM @farmIdList)";
                    }
                    else
                    {
                        sql += " AND PV.Farm.FarmId IS NULL";
                    }
                }
                else
                {
                    sql += " AND PV.Farm.FarmId IS NULL";
                }

                if (defFilterSettings.HarvestYearId != Guid.Empty)
                {
                    sql += " AND PV.Plot.HarvestYearId = @HarvestYearId";
                }
                // The ordering is fixed here, whatever sort the report's main iteration asked for.
                sql += " ORDER BY PAR_NOM";

                // The command is built on the caller's connection while the caller's transaction
                // scope is active.
                Microsoft.Data.SqlClient.SqlCommand sqlCmdLocal = connectLocal.CreateSqlCommand(sql);
                sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateIntParameter("@PVPlotKindId", (int)PlotKinds.Exploitation));

                // The farm table parameter is added only when the IN clause needing it was
                // appended.
                if (defFilterSettings.FarmIds.IsNotNullOrEmpty())
                {
                    sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@farmIdList", defFilterSettings.FarmIds));
                }
                if (defFilterSettings.HarvestYearId != Guid.Empty)
                {
                    sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidParameter("@HarvestYearId", defFilterSettings.HarvestYearId));
                }

                using (Microsoft.Data.SqlClient.SqlDataReader dataReader = sqlCmdLocal.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        plotId = Common.DalTools.SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                        ids.Add(plotId.Value);
                    }
                }

                if (ids.Count == 0 && plotId.HasValue)
                    ids.Add(plotId.Value);
            }
            return ids;
        }

        /// <summary>
        /// Remplir les paramètres du document pour le construire
        /// </summary>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            // The base call runs first; SpecificParameters is then replaced with a new
            // PlotSelectionDocumentParameters, whatever the base call may have set.
            base.InitParameters(documentParameters);
            this.SpecificParameters = new PlotSelectionDocumentParameters();
        }

        /// <summary>
        /// Ajuste les Id courant porter pas le Document pour ce type d'Impression
        /// </summary>
        public override void FilterCurrentSelectedIdsFrom(Guid groupingConceptId, ReportConceptKinds groupingConceptKind, Progiciel.Data.Connect connect)
        {
            // Only grouping by Farm over a non-empty plot selection is handled; for any other case
            // CurrentSelectedIds is left unchanged. Example: selected plots P1 on farm F1 and P2
            // on farm F2, grouped by F1, leaves the selection as [P1].
            List<Guid> listIds = new List<Guid>();
            string sql;
            Progiciel.Data.Connect connectLocal;

            // As in GetMainConceptIds, the query runs inside a transaction scope whose option
            // comes from the caller's connection.
            System.Transactions.TransactionScope transaction = Data.TransactionScopeHelper.GetNewTransactionScope(Common.DalTools.DalHelper.GetTransactionScopeOption(connect));
            using (transaction)
            {
                connectLocal = Common.DalTools.DalHelper.GetConnectLocal(connect);
                //Concept - Maitresse gerant l'edition -> Parcelle
                if (groupingConceptKind == Lanlavik.PV.Common.Printing.ReportConceptKinds.Farm && CurrentConceptKind == Lanlavik.PV.Common.Printing.ReportConceptKinds.Plot && CurrentSelectedIds != null && CurrentSelectedIds.Count > 0)
                {
                    // DISTINCT without ORDER BY means the filtered ids do not keep the order of
                    // the original selection.
                    sql =
                        @"SELECT DISTINCT
                                PV.Plot.Id          
                            FROM
                                PV.Plot
                            WHERE
                                 (PV.Plot.DomainId = @DomainId) AND (PV.Plot.FarmId = @FarmId) AND (PV.Plot.Id IN (SELECT Id FROM @PlotIds)) ";

                    Microsoft.Data.SqlClient.SqlCommand sqlCmdLocal = connectLocal.CreateSqlCommand(sql);
                    sqlCmdLocal.Parameters.Clear();
                    sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    // groupingConceptId is the farm id the selected plots must belong to.
                    sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidParameter("@FarmId", groupingConceptId));
                    sqlCmdLocal.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidTableParameter("@PlotIds", CurrentSelectedIds));

                    using (Microsoft.Data.SqlClient.SqlDataReader rd = sqlCmdLocal.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            listIds.Add(Common.DalTools.SqlQueryService.GetGuidFromDataReader(rd, "Id"));
                        }
                    }

                    // The filtered list replaces the selection even when it is empty, so a farm
                    // owning none of the selected plots leaves no plot selected.
                    this.CurrentSelectedIds = listIds;

                }
            } //Fin using
        }

        
        #endregion

    }
}
