/*
 * Supplies the "Parcelle_interventions" iteration, which lists the actions linked to a plot.
 * InitCycleWithParameters takes the plot id and support id from the first parent iteration it
 * finds and calls InitCycleFromPlotId. The parents it tries are the previous undersown plot, then
 * the plot, then the plot calculated properties. InitCycleFromPlotId records PlotId and SupportId,
 * then builds and runs a SQL query whose clauses depend on the iteration parameters, and stores
 * the matching action ids in CycleIds. NeedIterationData then loads the action rows with a filter
 * made of those ids and the field names the report uses, and copies them into a DataTable. For
 * support-concept reports, that table is also kept in the shared reporting cache keyed by
 * SupportId. InitDataCache reads the cached table back into DataTableFromCache.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.Data.FormatState;
using System.Data.Common;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing
{
    public class PlotActionIterationRequest : IterationRequestBase
    {
        #region Properties

        /// <summary>
        /// This is the cache key for the shared reporting cache and is set by InitCycleFromPlotId.
        /// </summary>
        public Guid SupportId { get; set; }

        /// <summary>
        /// This is set by InitCycleFromPlotId and passed to the loading filter as the plot to
        /// report on.
        /// </summary>
        public Guid PlotId { get; set; }

        /// <summary>
        /// This stays null until the first NeedIterationData call, which rebuilds it from the
        /// iteration's field names each time.
        /// </summary>
        public List<string> UsedFields { get; set; } = null;

        #endregion Properties



        #region IterationRequestBase implementation

        /// <summary>
        /// Le nom de l'Iteration
        /// </summary>
        public override string Name => StaticName;

        /// <summary>
        /// Le nom statique de l'Iteration
        /// </summary>
        public static string StaticName => "Parcelle_interventions";

        /// <summary>
        /// The cache is used only for support-concept reports that have a non-empty SupportId. When
        /// the cache was last filled for another support, it is replaced by an empty PlotDataCache,
        /// which drops the other support's tables. The casts assume EntityDataCache already holds a
        /// PlotDataCache when the key matches.
        /// </summary>
        public override bool InitDataCache(Reporting.Data.ReportDescription.Iteration iteration)
        {
            if (base.ReportingRequest.CurrentConceptKind == Common.Printing.ReportConceptKinds.Support
                && !GuidHelper.IsNullOrEmpty(this.SupportId))
            {
                if (base.ReportingRequest.ReportingDataCache.LastMainEntityKey != this.SupportId)
                {
                    base.ReportingRequest.ReportingDataCache.EntityDataCache = new PlotDataCache();
                }

                if (((PlotDataCache)base.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataTable != null)
                {
                    DataTableFromCache = ((PlotDataCache)base.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataTable;
                }
            }
            return true;
        }

        /// <summary>
        /// Méthode de mise à jour de l'itération
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only this iteration's own name is served; other names go to NeedOtherIteration.
            if(e.Iteration.Name == Name)
            {
                try
                {
                
                    BusinessResult result = new BusinessResult();

                    List<SortedColumn> columns = null;

                    List<Guid> ids = new List<Guid>();

                    // Explicit selections win over the computed CycleIds; if both are empty, an
                    // empty list is sent.
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                    {
                        ids = this.SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        ids = this.CycleIds;
                    }

                    // The names of every field placed in the iteration are collected so the filter
                    // knows which columns the report uses.
                    UsedFields = new List<string>();

                    Reporting.Data.ReportDescription.BaseAttribute baseAtt = null;
                    baseAtt = e.Iteration.Fields;

                    foreach (Reporting.Data.ReportDescription.Field field in baseAtt)
                    {
                        UsedFields.Add(field.Name);
                    }

                    PlotActionPrintingFilter filter = new PlotActionPrintingFilter()
                    {                            
                        PlotId = PlotId,
                        ActionIds = ids,
                        IsUndersownActionIncluded = ((PlotActionIterationParameters)this.IterationParameters).IsUndersownActionIncluded
                    };
                    filter.UsedFields = UsedFields;

                    // The reader is fully read into a DataTable so the same rows can be returned
                    // to the engine through CreateDataReader and also kept in the cache.
                    var dt = SqlDataReaderToDataTable(
                        (SqlDataReader)DataAccessDalService.LoadPlotAction(filter, GetOrderBy(e.Iteration.SortDescriptions, columns, this), null, result), true);
                    e.DataSource = dt.CreateDataReader();
                    // If the cached action table is null, a fresh PlotDataCache receives the new
                    // table. If a table is already cached, it is kept unchanged and only
                    // LastMainEntityKey is updated.
                    if (base.ReportingRequest.CurrentConceptKind == Common.Printing.ReportConceptKinds.Support)
                    {
                        PlotDataCache plotDataCache = null;
                        if (((PlotDataCache)base.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataTable == null)
                        {
                            plotDataCache = new PlotDataCache();
                            base.ReportingRequest.ReportingDataCache.EntityDataCache = plotDataCache;
                        }
                        base.ReportingRequest.ReportingDataCache.LastMainEntityKey = this.SupportId;
                        if (plotDataCache != null)
                        {
                            plotDataCache.PlotActionDataTable = dt;
                        }
                    }

                }
                catch (SqlException exc)
                {
                    // Only SqlException is caught here; any other exception propagates to the
                    // caller.
                    new IterationExceptionHandler().Analyze(exc, this);
                }
            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }

            // True is returned for both the served and the forwarded iteration.
            return true;
        }

        /// <summary>
        /// InitCycleWithParameters
        /// </summary>
        /// <param name="iteration"></param>
        public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            // Parent iterations are tried in a fixed order: previous undersown plot, then plot,
            // then plot calculated properties. The first one found decides the plot and support.
            idForDataContext = null;            

            Reporting.Data.ReportDescription.Iteration previousUndersownPlotIteration = GetParentIterationInTree(PreviousUndersownPlotIterationRequest.StaticName, iteration);
            Guid? supportId = null;
            if (previousUndersownPlotIteration != null)
            {
                // Both values are unboxed directly, so DBNull in these columns would throw.
                idForDataContext = (Guid)previousUndersownPlotIteration.CurrentDataRecord["PINTERPREC_IDT"];
                supportId = (Guid)previousUndersownPlotIteration.CurrentDataRecord["PINTERPREC_SUPPORTID"];
                this.InitCycleFromPlotId(idForDataContext.Value, supportId.Value);

            }
            else
            {
                Reporting.Data.ReportDescription.Iteration plotIteration = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);

                if (plotIteration != null)
                {
                    // Unlike the plot lookup, the action iteration is searched with
                    // GetIterationInTree rather than among parents only.
                    Reporting.Data.ReportDescription.Iteration actionIteration = GetIterationInTree(ActionIterationRequest.StaticName, iteration);
                    idForDataContext = (Guid)plotIteration.CurrentDataRecord["PARC_IDT"];
                    supportId = (Guid)plotIteration.CurrentDataRecord["PARC_SUPPORTID"];
                    // When no action iteration is found, the null-conditional expression yields
                    // null. Null differs from DBNull.Value, so the cast then also yields null and
                    // no action restriction is applied. A DBNull INTERV_IDT likewise gives null.
                    Guid? actionId = actionIteration?.CurrentDataRecord["INTERV_IDT"] != DBNull.Value ?
                        (Guid?)actionIteration?.CurrentDataRecord["INTERV_IDT"] : null;
                    this.InitCycleFromPlotId(idForDataContext.Value, supportId.Value, actionId);

                }
                else
                {
                    var plotCalculatedProperties = GetParentIterationInTree(PlotCalculatedPropertiesIterationRequest.StaticName, iteration);

                    if (plotCalculatedProperties != null)
                    {
                        // Under the calculated-properties parent, the plot iteration is found with
                        // GetIterationInTree, and no action restriction is passed.
                        Reporting.Data.ReportDescription.Iteration plotIteration2 = GetIterationInTree(PlotIterationRequest.StaticName, iteration);

                        if (plotIteration2 != null)
                        {
                            idForDataContext = (Guid)plotIteration2.CurrentDataRecord["PARC_IDT"];
                            supportId = (Guid)plotIteration2.CurrentDataRecord["PARC_SUPPORTID"];
                            this.InitCycleFromPlotId(idForDataContext.Value, supportId.Value);

                        }
                    }
                }
            }

        }


        /// <summary>
        /// Initialisation de la collection des identifiants de la table PV_PARCELLES a partir de l'identifiant de la culture principale de la parcelle en parametre.
        /// </summary>
        /// <param name="plotId"> L'identifiant de la parcelle</param>
        /// <param name="supportId"> L'identifiant du support</param>
        /// <returns>Le nombre d'identifiants chargés</returns>
        public int InitCycleFromPlotId(Guid plotId, Guid supportId, Guid? actionId = null)
        {
            // Both ids are recorded before the cache check so that InitDataCache and
            // NeedIterationData use them even when the query is skipped.
            SupportId = supportId;
            PlotId = plotId;

            // If the cache already holds the action table for this support, no query runs, 0 is
            // returned and CycleIds is left unchanged.
            if (ReportingRequest.ReportingDataCache.LastMainEntityKey == SupportId && ((PlotDataCache)this.ReportingRequest.ReportingDataCache.EntityDataCache).PlotActionDataTable != null)
            {
                return 0;
            }

            // Clearing SelectedIds makes NeedIterationData use the CycleIds computed below.
            SelectedIds = null;

            List<Guid> ids = new List<Guid>();

            PlotActionIterationParameters parameters = (PlotActionIterationParameters)this.IterationParameters;


            // These are action status ids; an empty list adds no status condition.
            List<int> actionIds = parameters.ActionStatusIds;

            // The parameter is an integer flag, and only the value 1 turns on undersown actions.
            bool isUndersownActionIncluded = parameters.IsUndersownActionIncluded == 1;

            Common.PeriodKind periodKindId = (Common.PeriodKind)parameters.PeriodKindId;

            DateTime? startingDate = parameters.StartingDate;
            DateTime? endingDate = parameters.EndingDate;

            Lanlavik.Progiciel.Data.Connect cnn = this.Connect;


            try
            {

                // The query collects distinct action ids whose action support points at a plot's
                // support. Its WHERE clause tests Plot columns, so actions with no matching plot
                // are excluded despite the left outer join.
                const string queryText_0 = "SELECT DISTINCT\r\n                                            PV.Action.Id                    AS PINTERV_IDINTERV \r\n                                        FROM         \r\n                                            PV.Action  INNER JOIN\r\n                                            PV.ActionSupport  ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id) ";
                string queryText = queryText_0;
                const string queryText_1 = " LEFT OUTER JOIN\r\n                                        PV.Plot  ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId) ";
                queryText += queryText_1;
                const string queryText_2 = " WHERE\r\n                                        ((PV.Plot.DomainId = @DomainId AND PV.Plot.Id = @PlotId) ";
                queryText += queryText_2;

                //En l'absence de filtre, on ne considera pas les interventions d'intersemis
                const string queryText_3 = " OR (PV.Plot.DomainId = @DomainId AND PV.Plot.MainPlotId = @PlotId) ) ";
                const string queryText_4 = " ) ";

                // Both closing fragments balance the two parentheses opened by queryText_2. With
                // the flag off, only the plot itself matches: "WHERE ((... Id = @PlotId) )". With
                // the flag on, plots whose MainPlotId is @PlotId are added through the OR.
                if (isUndersownActionIncluded)
                {
                    queryText += queryText_3;
                }
                else
                {
                    queryText += queryText_4;
                }

                const string queryText_5 = " AND PV.Action.DomainId = @DomainId ";
                queryText += queryText_5;

                // The @ActionStatusIds placeholder is not a real parameter; it is replaced in the
                // command text by CreateIntListParameter further down.
                if (actionIds.Count > 0)
                {
                    const string queryText_6 = " AND PV.Action.ActionStatusId IN (@ActionStatusIds) ";
                    queryText += queryText_6;
                }

                // Only the Dates period kind adds a condition, which keeps actions lying wholly
                // between the two dates; any other period kind adds no date condition.
                if (periodKindId == Common.PeriodKind.Dates)
                {
                    const string queryText_7 = " AND PV.Action.StartingDate >= @StartingDate\r\n                            AND PV.Action.EndingDate <= @EndingDate ";
                    queryText += queryText_7;
                }

                // An action id given by InitCycleWithParameters narrows the result to that single
                // action.
                if (GuidHelper.IsNullOrEmpty(actionId) == false)
                {
                    const string queryText_8 = " AND PV.Action.Id = @ActionId ";
                    queryText += queryText_8;
                }

                SqlCommand sqlCmd = cnn.CreateSqlCommand(queryText);

                sqlCmd.Parameters.Clear();

                //On ajoute au commande les parametres 
                sqlCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", plotId));

                if (actionIds.Count > 0)
                {
                    // CreateIntListParameter returns rewritten command text for the status list,
                    // so it replaces CommandText instead of adding a parameter.
                    sqlCmd.CommandText = SqlQueryService.CreateIntListParameter(sqlCmd.CommandText, "@ActionStatusIds", actionIds);
                }

                if (periodKindId == Common.PeriodKind.Dates)
                {
                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", startingDate));
                    sqlCmd.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", endingDate));
                }

                if (GuidHelper.IsNullOrEmpty(actionId) == false)
                {
                    sqlCmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId.Value));
                }

                using (SqlDataReader reader = sqlCmd.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(reader, "PINTERV_IDINTERV"));
                    }
                }

            }
            catch (Exception exc)
            {
                // Errors are passed to the handler; ids keeps any rows read before the failure.
                new IterationExceptionHandler().Analyze(exc, this);

            }

            // When no action matches, the previous CycleIds are kept.
            if (ids.Count > 0)
            {
                this.CycleIds = ids;
            }

            return ids.Count;
        }
        #endregion
    }
}
