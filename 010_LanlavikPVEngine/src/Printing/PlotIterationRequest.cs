/*
 * Supplies plot rows to the report iteration whose name matches StaticName. When the reporting
 * engine asks for data, NeedIterationData builds a PlotPrintingFilter from the iteration's fields,
 * the PlotIterationParameters and an id list. It then runs a PlotLoader and returns the loader's
 * reader as the data source; requests for other iterations go to NeedOtherIteration.
 * InitCycleWithParameters looks for an enclosing farm, plot action, cadastral plot, plot history
 * or operation detail iteration and fills CycleIds from it, either by a SQL query or from a single
 * plot id. CycleIds and SelectedIds are the state shared between the cycle methods and
 * NeedIterationData, which reads them on its next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Progiciel.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Engine.DataAccess.Plot;
using Lanlavik.PV.Engine.DataAccess.Economic.Margin.Common;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing
{
    public class PlotIterationRequest : IterationRequestBase
    {
        public override string Name { get { return StaticName; } }
        /// <summary>
        /// Name returns this same constant, so NeedIterationData serves only iterations whose name
        /// equals it exactly, with case-sensitive string equality.
        /// </summary>
        public static string StaticName { get { return "Parcelle_culturale"; } }

        /// <summary>
        /// Rebuilt from scratch on each matching NeedIterationData call, so a value assigned from
        /// outside is replaced before it reaches the filter.
        /// </summary>
        public List<string> UsedFields { get; set; }

        /// <summary>
        /// Every return in the body is true, including the early return for an empty cycle, which
        /// leaves e.DataSource untouched.
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    PlotPrintingFilter filter;
                    BusinessResult br = new BusinessResult();

                    List<SortedColumn> sortedColumns = null;
                    PVPlotKinds pvPlotKinds = PVPlotKinds.None;
                    List<Guid> ids = new List<Guid>();
                    Guid? harvestYearId = null;

                    // A new list on each call keeps field names of an earlier iteration from
                    // piling up; duplicate field names are kept as they come.
                    this.UsedFields = new List<string>();
                    foreach (Field field in e.Iteration.Fields)
                    {
                        this.UsedFields.Add(field.Name);
                    }

                    // Without parameters the filter gets no sort columns, PVPlotKinds.None and no
                    // harvest year. Parameters of another type make the cast throw
                    // InvalidCastException, which the catch below passes to the exception handler.
                    if (this.IterationParameters != null)
                    {
                        sortedColumns = ((PlotIterationParameters)this.IterationParameters).SortedColumns;
                        pvPlotKinds = ((PlotIterationParameters)this.IterationParameters).PVPlotKinds;
                        harvestYearId = ((PlotIterationParameters)this.IterationParameters).HarvestYearId;
                    }

                    // Explicitly selected ids take precedence over the cycle ids. When neither has
                    // entries and no cycle was set, the filter receives an empty list.
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                        ids = this.SelectedIds;
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                        ids = this.CycleIds;
                    // A farm or operation without plots has an empty cycle: it lists none, where
                    // the loader would read no id as every plot.
                    else if (this.CycleIds != null)
                        return true;

                    // Other document parameter types leave this null. Harvest documents pass their
                    // own status list, and CanadaGAP documents are fixed to validated actions
                    // only.
                    List<int> actionStatusIds = null;
                    if(ReportingRequest.SpecificParameters is HarvestDocumentParameters)
                    {
                        actionStatusIds = ((HarvestDocumentParameters)ReportingRequest.SpecificParameters).ActionStatusIds;
                    }
                    else if(ReportingRequest.SpecificParameters is CanadaGAPDocumentParameters)
                    {
                        actionStatusIds = new List<int>(){(int)Lanlavik.PV.Common.ActionStatus.Validated};
                    }

                    // The filter receives the same UsedFields list instance that this request
                    // holds.
                    filter = new PlotPrintingFilter
                                 {
                                     PlotIds = ids,
                                     UsedFields = this.UsedFields,
                                     PVPlotKinds = pvPlotKinds,
                                     HarvestYearId = harvestYearId,
                                     ActionStatusIds = actionStatusIds
                                 };

                    PlotLoader plotLoader = new PlotLoader();
                    plotLoader.Filter = filter;
                    // The order comes from the iteration's sort descriptions together with the
                    // parameter sort columns; this request is passed in as well.
                    plotLoader.OrderBy = IterationRequestBase.GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this);
                    plotLoader.BR = br;

                    // Only the three plot-list document codes set BlankItemParams, with five items
                    // per row; every other document leaves it unset on the loader.
                    if (this.ReportingRequest.CurrentDocumentCode == EnumHelper.GetDataValue(DocumentCodes.PlotListBusiness) ||
                        this.ReportingRequest.CurrentDocumentCode == EnumHelper.GetDataValue(DocumentCodes.PlotListOrganization) ||
                        this.ReportingRequest.CurrentDocumentCode == EnumHelper.GetDataValue(DocumentCodes.PlotListFarm))
                    {
                        plotLoader.BlankItemParams = new BlankItemParams{ ItemsCountPerRow = 5 };
                    }

                    // Filter, OrderBy, BR and the optional BlankItemParams are all assigned before
                    // Execute, and the reader is taken only after it.
                    plotLoader.Execute();

                    e.DataSource = plotLoader.Reader;
                }
                catch (Exception ex)
                {
                    // Any exception from the steps above ends up here, so e.DataSource keeps
                    // whatever value it had before the call.
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
            {
                // Requests for another iteration are handed on, and the method still returns true.
                this.NeedOtherIteration(this.Name, sender, e);
            }
            return true;
        }

        /// <summary>
        /// Parents are checked in a fixed order. The farm, action and cadastral branches return on
        /// a match, but the history branch does not. Example: under both a history and an operation
        /// detail iteration, CycleIds first becomes the history plot id, then the operation query
        /// result replaces it, while idForDataContext keeps the history id.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;

            Iteration iterationFarm = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (iterationFarm != null)
            {
                // The farm id becomes the data-context id, and the parameters' harvest year
                // narrows the farm query.
                idForDataContext = (Guid)iterationFarm.CurrentDataRecord["EXPLOIT_IDT"];
                this.InitCycleFromFarmId(idForDataContext, ((PlotIterationParameters)this.IterationParameters).HarvestYearId);
                return;
            }

            Iteration iterationAction = GetParentIterationInTree(ActionPlotIterationRequest.StaticName, iteration);
            if (iterationAction != null)
            {
                // For the action, cadastral and history parents, the single plot id read from the
                // record becomes both the data-context id and the whole cycle.
                idForDataContext = (Guid)iterationAction.CurrentDataRecord["INTERVPARC_PARCIDT"];
                this.InitCycleFromPlotId(idForDataContext);
                return;
            }

            Iteration iterationCadastralPlots = GetParentIterationInTree(CadastralPlotPlotsIterationRequest.StaticName, iteration);
            if (iterationCadastralPlots != null)
            {
                idForDataContext = (Guid)iterationCadastralPlots.CurrentDataRecord["IDT_PARC_CULT"];
                this.InitCycleFromPlotId(idForDataContext);
                return;
            }

            Iteration iterationHistory = GetParentIterationInTree(PlotHistoryIterationRequest.StaticName, iteration);
            if (iterationHistory != null)
            {
                idForDataContext = (Guid)iterationHistory.CurrentDataRecord["PHISTO_IDT"];
                this.InitCycleFromPlotId(idForDataContext);
            }

            Iteration iterationOperationDetail = GetParentIterationInTree(OperationDetailIterationRequest.StaticName, iteration);
            if (iterationOperationDetail != null)
            {
                Guid? farmId = null;
                // The farm is looked up with GetIterationInTree rather than
                // GetParentIterationInTree. When it is found, its id narrows the operation query;
                // otherwise farmId stays null and no farm clause is added.
                iterationFarm = GetIterationInTree(FarmIterationRequest.StaticName, iteration);
                if(iterationFarm != null)
                {
                    farmId = (Guid?)iterationFarm.CurrentDataRecord["EXPLOIT_IDT"];
                }

                Guid operationId = (Guid)iterationOperationDetail.CurrentDataRecord["OPERATIONDETAIL_IDT"];
                this.InitCycleFromOperation(operationId, farmId);
            }
        }

        /// <summary>
        /// Period bounds come only from comparison-operation or ongoing-work parameters; for other
        /// document types they stay null and no date clause is added. Plot ids come from the
        /// iteration parameters' SelectedIds, not from this request's SelectedIds, and each row's
        /// Id column is collected in reader order.
        /// </summary>
        private void InitCycleFromOperation(Guid operationId, Guid? farmId)
        {
            DateTime? startingDate = null;
            DateTime? endingDate = null;
            int? periodKindId = null;
            if(this.ReportingRequest.SpecificParameters is ComparisonOperationDocumentParameters)
            {
                startingDate = ((ComparisonOperationDocumentParameters)this.ReportingRequest.SpecificParameters).StartingDate;
                endingDate = ((ComparisonOperationDocumentParameters)this.ReportingRequest.SpecificParameters).EndingDate;
                periodKindId = ((ComparisonOperationDocumentParameters)this.ReportingRequest.SpecificParameters).PeriodKindId;
            }
            else if(this.ReportingRequest.SpecificParameters is OngoingWorkDocumentParameters)
            {
                startingDate = ((OngoingWorkDocumentParameters)this.ReportingRequest.SpecificParameters).StartingDate;
                endingDate = ((OngoingWorkDocumentParameters)this.ReportingRequest.SpecificParameters).EndingDate;
                periodKindId = ((OngoingWorkDocumentParameters)this.ReportingRequest.SpecificParameters).PeriodKindId;
            }

            Guid? harvestYearId = ((PlotIterationParameters)this.IterationParameters).HarvestYearId;
            List<Guid> plotIds = ((PlotIterationParameters)this.IterationParameters).SelectedIds;

            List<Microsoft.Data.SqlClient.SqlParameter> sqlParams;
            // The text and its parameters are built together and must be used together, since
            // every placeholder in the SQL has a matching entry in sqlParams.
            StringBuilder sql = PlotIterationRequest.BuildQueryFromOperation(this.ReportingRequest.CurrentDocumentCode, plotIds, operationId, farmId, harvestYearId, periodKindId, startingDate, endingDate, out sqlParams);

            List<Guid> plotIdList = new List<Guid>();

            using (Microsoft.Data.SqlClient.SqlCommand command = Connect.CreateSqlCommand(sql.ToString()))
            {
                // Parameters are copied one by one, so any placeholder without an entry in the
                // list would make the query fail when it runs.
                foreach (Microsoft.Data.SqlClient.SqlParameter param in sqlParams)
                {
                    command.Parameters.Add(param);
                }

                using (Microsoft.Data.SqlClient.SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        plotIdList.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                    }
                }
            }
            // Like the farm variant and unlike the plot variant, this overwrites CycleIds even
            // with an empty list, so the cycle yields no plots.
            this.CycleIds = plotIdList;
        }

        /// <summary>
        /// Builds a single SELECT with an optional CTE in front. It picks one of three SELECT
        /// bodies by comparing the document code with the DataValue of two DocumentCodes entries,
        /// then appends AND clauses. Every body ends in a WHERE, so the appended clauses always
        /// attach to it.
        /// </summary>
        private static StringBuilder BuildQueryFromOperation(string reportingCode, List<Guid> plotIds, Guid operationId, Guid? farmId, Guid? harvestYearId, int? periodKindId, DateTime? startingDate, DateTime? endingDate, out List<Microsoft.Data.SqlClient.SqlParameter> sqlParams)
        {
            // The attribute is read through reflection. If the enum member lacks it,
            // FirstOrDefault yields null and the matching flag below stays false.
            Lanlavik.Data.EnumValueDescriptionAttribute attributeHarvesting = (Lanlavik.Data.EnumValueDescriptionAttribute)typeof(DocumentCodes).GetField(DocumentCodes.ListPlotWorkHarvestingList.ToString())
                                                                        .GetCustomAttributes(typeof(Lanlavik.Data.EnumValueDescriptionAttribute), false).FirstOrDefault();

            Lanlavik.Data.EnumValueDescriptionAttribute attributeNoActions = (Lanlavik.Data.EnumValueDescriptionAttribute)typeof(DocumentCodes).GetField(DocumentCodes.ListPlotWorkNoActionList.ToString())
                                                                        .GetCustomAttributes(typeof(Lanlavik.Data.EnumValueDescriptionAttribute), false).FirstOrDefault();

            sqlParams = new List<Microsoft.Data.SqlClient.SqlParameter>();

            StringBuilder sql = new StringBuilder();
            // The CTE lists each selected id as its own main plot, plus every set-aside plot whose
            // MainPlotId is a selected id. Example: selecting A, which has set-aside S, gives rows
            // (A, A) and (A, S), so the later IN test accepts both A and S. The CTE uses
            // @DomainId, which each of the three branches adds.
            if (plotIds != null && plotIds.Count > 0)
            {
                sql.Append($@"
WITH 
Plots(MainPlotId, Id) AS (
    SELECT Id, Id FROM @PlotIds
    UNION ALL
    SELECT P.MainPlotId, P.Id
    FROM PV.Plot P
    WHERE P.DomainId = @DomainId AND P.PVPlotKindId = {(int)PVPlotKinds.SetAside} AND P.MainPlotId IN (SELECT Id FROM @PlotIds)
)
");

                sqlParams.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
            }

            // When neither flag is set, the general operation query below is used.
            bool HarvestReporting = attributeHarvesting != null && reportingCode == attributeHarvesting.DataValue;
            bool NoActionReporting = attributeNoActions != null && reportingCode == attributeNoActions.DataValue;

            // Harvest lists return the plot's own id, including set-aside plots, for plots whose
            // support carries a validated action of the operation.
            if(HarvestReporting)
            {
                sql.Append($@"
SELECT DISTINCT
    PV.Plot.Id AS Id
FROM PV.Plot
    INNER JOIN PV.ActionSupport ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
        INNER JOIN PV.Action ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
WHERE 
    PV.Plot.DomainId = @DomainId 
    AND PV.Action.OperationId = @OperationId
    AND PV.Action.ActionStatusId = {(int)Lanlavik.PV.Common.ActionStatus.Validated} ");

                sqlParams.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                sqlParams.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@OperationId", operationId));
            }
            else if(NoActionReporting)
            {
                // This body lists every plot of the domain without joining actions, so it adds no
                // @OperationId parameter and the date clause further down is skipped for it.
                sql.Append($@"
SELECT DISTINCT
    PV.Plot.Id AS Id
FROM PV.Plot
WHERE 
    PV.Plot.DomainId = @DomainId ");

                sqlParams.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
            }
            else
                {
                // Set-aside plots are reported as their main plot, and DISTINCT merges them with
                // it. Example: set-aside S with MainPlotId A, touched by a validated action,
                // yields A once, even if A itself was touched too.
                sql.Append($@"
SELECT DISTINCT
    CASE WHEN PV.Plot.PVPlotKindId = {(int)PVPlotKinds.SetAside} THEN PV.Plot.MainPlotId ELSE PV.Plot.Id END AS Id
FROM PV.Plot
    INNER JOIN PV.ActionSupport ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
        INNER JOIN PV.Action ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
WHERE 
    PV.Plot.DomainId = @DomainId 
    AND PV.Action.OperationId = @OperationId
    AND PV.Action.ActionStatusId = {(int)ActionStatus.Validated} ");

                sqlParams.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                sqlParams.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@OperationId", operationId));
            }

            // The test applies to PV.Plot.Id before the CASE mapping, which is why the CTE has to
            // list the set-aside ids as well.
            if (plotIds != null && plotIds.Count > 0)
            {
                sql.Append($@"
    AND PV.Plot.Id IN (SELECT Id FROM Plots)");
            }

            // Each optional filter appends its clause and adds its parameter in the same step, so
            // the SQL text and the parameter list stay in step.
            if(!GuidHelper.IsNullOrEmpty(farmId))
            {
                sql.Append(@" 
    AND PV.Plot.FarmId = @FarmId");

                sqlParams.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId.Value));
            }

            if(!GuidHelper.IsNullOrEmpty(harvestYearId))
            {
                sql.Append(@" 
    AND PV.Plot.HarvestYearId = @HarvestYearId");

                sqlParams.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));
            }

            // The date clause is added only when periodKindId is exactly 1. Both bounds go through
            // the nullable date parameter helper even when they are null.
            if(periodKindId == 1 && !NoActionReporting)
            {
                sql.Append(@" 
    AND PV.Action.StartingDate >= @StartingDate
    AND PV.Action.EndingDate <= @EndingDate ");

                sqlParams.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", startingDate));
                sqlParams.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", endingDate));
            }

            
            return sql;
        }

        /// <summary>
        /// Ids par rapport à une exploitation
        /// </summary>
        public int InitCycleFromFarmId(Guid? farmId, Guid? harvestYearId)
        {
            // NeedIterationData prefers SelectedIds over CycleIds, so clearing them lets this
            // farm's cycle take effect.
            this.SelectedIds = null;
            List<Guid> plotsList = new List<Guid>();

            Microsoft.Data.SqlClient.SqlCommand sqlCommand;
            PVPlotKinds pvPlotKinds = PVPlotKinds.None;

            if(this.IterationParameters != null)
            {
                pvPlotKinds = ((PlotIterationParameters)this.IterationParameters).PVPlotKinds;
            }

            Connect progicielConnect = (Connect)this.Connect;
            try
            {
                // The base query selects plots with their harvest year joined by LEFT OUTER JOIN.
                // The WHERE text is added only in the branch below.
                string sqlStr = @"SELECT
                                            PV.Plot.Id 'PARC_IDT'
                                       FROM
                                            PV.Plot
                                       LEFT OUTER JOIN PV.HarvestYear ON (PV.HarvestYear.DomainId = PV.Plot.DomainId AND PV.HarvestYear.Id = PV.Plot.HarvestYearId) ";
                string sqlWhere = "";

                // && binds tighter than ||, so this reads as "a non-empty farm id or a non-empty
                // harvest year id".
                if (farmId.HasValue && farmId != Guid.Empty || harvestYearId.HasValue && harvestYearId != Guid.Empty)
                {
                    sqlWhere += " WHERE PV.Plot.DomainId = @DomainId ";
                    
                    if (pvPlotKinds != PVPlotKinds.None)
                        sqlWhere += " AND PV.Plot.PVPlotKindId IN (SELECT Id FROM @PVPlotKindIds) ";

                    if (farmId.HasValue && farmId != Guid.Empty)
                        sqlWhere += " AND (PV.Plot.FarmId = @FarmId) ";

                    if (harvestYearId.HasValue && harvestYearId != Guid.Empty)
                    {
                        // A second HarvestYear alias is joined on the requested id, so plots whose
                        // own harvest year has the same YearId match. Plots with no harvest year
                        // get a NULL YearId and fail the equality.
                        sqlStr += " LEFT OUTER JOIN PV.HarvestYear AS Current_HarvestYear " +
                                  " ON (Current_HarvestYear.Id = @HarvestYearId) ";

                        sqlWhere += " AND  (Current_HarvestYear.YearId = PV.HarvestYear.YearId) ";
                    }
                }

                // The WHERE text comes after all the joins, including the extra harvest-year join
                // added inside the branch.
                sqlStr += sqlWhere;

                sqlCommand = progicielConnect.CreateSqlCommand(sqlStr);
                sqlCommand.Parameters.Clear();
                
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // @FarmId is always added, even when the farm clause was not written;
                // @HarvestYearId is added only when its clause was.
                sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                if(harvestYearId.HasValue && harvestYearId != Guid.Empty)
                {
                    sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId));
                }

                // The flag value is split into one id per set flag. Example: Plot | SetAside gives
                // [(int)Plot, (int)SetAside]. Bits other than these four are dropped.
                if (pvPlotKinds != PVPlotKinds.None)
                {
                    List<int> pvPlotKindIdsList = new List<int>();
                    if ((pvPlotKinds & PVPlotKinds.Plot) == PVPlotKinds.Plot)
                        pvPlotKindIdsList.Add((int)PVPlotKinds.Plot);
                    if ((pvPlotKinds & PVPlotKinds.Tract) == PVPlotKinds.Tract)
                        pvPlotKindIdsList.Add((int)PVPlotKinds.Tract);
                    if ((pvPlotKinds & PVPlotKinds.SetAside) == PVPlotKinds.SetAside)
                        pvPlotKindIdsList.Add((int)PVPlotKinds.SetAside);
                    if ((pvPlotKinds & PVPlotKinds.Declaratif) == PVPlotKinds.Declaratif)
                        pvPlotKindIdsList.Add((int)PVPlotKinds.Declaratif);

                    sqlCommand.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateIntTableParameter("@PVPlotKindIds", pvPlotKindIdsList));
                }

                using (Microsoft.Data.SqlClient.SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                {
                    while (sqlDataReader.Read())
                    {
                        plotsList.Add(SqlQueryService.GetGuidFromDataReader(sqlDataReader, "PARC_IDT"));
                    }
                }
            }
            catch (Exception ex)
            {
                // After a failure, plotsList keeps the rows read before the error, possibly none,
                // and still becomes CycleIds below.
                new IterationExceptionHandler().Analyze(ex, this);
            }
            // Set even when nothing was found, so that NeedIterationData lists none for this farm.
            this.CycleIds = plotsList;

            // The return value counts the ids stored in CycleIds.
            return plotsList.Count;
        }

        public int InitCycleFromPlotId(Guid? plotId)
        {
            // SelectedIds is cleared even when plotId is null. In that case CycleIds keeps its
            // earlier value, because only a non-empty list is assigned, and the method returns 0
            // instead of 1.
            this.SelectedIds = null;
            List<Guid> plotsList = new List<Guid>();

            if (plotId.HasValue)
                plotsList.Add(plotId.Value);

            if (plotsList.Count > 0)
                this.CycleIds = plotsList;

            return plotsList.Count;
        }

        /// <summary>
        /// Maps view column names to data field names, with two column names per field for the
        /// first five fields. Any other name, including null, yields null.
        /// </summary>
        public override string AliasFromColumnName(string columnName)
        {
            string fieldTokenName = null;
            if (columnName == "xFieldNameColumn" || columnName == "xPlotNameColumn") fieldTokenName = "PARC_NOM";
            else if (columnName == "xFieldSurfaceColumn" || columnName == "xPlotSurfaceColumn") fieldTokenName = "PARC_SURF";
            else if (columnName == "xFieldIsletColumn" || columnName == "xPlotIsletColumn") fieldTokenName = "PARC_ILOT";
            else if (columnName == "xFieldCropColumn" || columnName == "xPlotCropColumn") fieldTokenName = "PARC_NOMCULT";
            else if (columnName == "xFieldFarmColumn" || columnName == "xPlotFarmColumn") fieldTokenName = "PARC_NOMEXPLOIT";
            else if(columnName == "xFieldLookupCropKindColumn" || columnName == "xCropKindColumn") fieldTokenName = "PARC_IDT_TYPECULT";
            else if(columnName == "xCropColumn") fieldTokenName = "PARC_PPF_NOMCULTURE";
            else if(columnName == "xVarietyColumn") fieldTokenName = "PARC_PPF_NOMVARIETE";

            return fieldTokenName;
        }
    }


}
