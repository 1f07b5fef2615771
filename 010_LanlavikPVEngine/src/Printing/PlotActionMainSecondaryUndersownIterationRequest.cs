/*
 * Supplies report data for the iteration "Parcelle_Interventions_Princ_Second_Interm", whose rows
 * are actions on plots that point to a given main plot. When a parent plot iteration exists,
 * InitCycleWithParameters reads that plot's PARC_IDT, stores it in PlotId and fills CycleIds with
 * the ids from GetActionIds. GetActionIds filters by status and, for a date-interval period, by
 * dates. NeedIterationData then passes PlotId, the ids (SelectedIds first, else CycleIds) and the
 * report's field names to FarmRegistryDal.Load and sets the result as the data source.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.DataAccess.FarmRegistry;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.Data.SqlClient;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Iteration sur Parcelle_Interventions_Princ_Second_Interm.
    /// </summary>
    public class PlotActionMainSecondaryUndersownIterationRequest : IterationRequestBase
    {

        /// <summary>
        /// Id du parcelle dont on affiche les interventions.
        /// </summary>
        public Guid PlotId { get; set; }

        /// <summary>
        /// Contient les champs utilisés du rapport.
        /// </summary>
        public List<string> UsedFields { get; set; }

        #region Accesseurs Statiques de l'itération

        public override string Name
        {
            get
            {
                return PlotActionMainSecondaryUndersownIterationRequest.StaticName;
            }
        }

        public static string StaticName
        {
            get
            {
                return "Parcelle_Interventions_Princ_Second_Interm";
            }
        }

        #endregion

        /// <summary>
        /// Without a plot parent, idForDataContext stays null and PlotId and CycleIds are left
        /// untouched.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Iteration parentIteration = GetParentIterationInTree(PlotIterationRequest.StaticName, iteration);
            if (parentIteration != null)
            {
                // Column PARC_IDT of the parent's current row; the cast requires a Guid there.
                idForDataContext = (Guid)parentIteration.CurrentDataRecord["PARC_IDT"];

                InitCycleFromPlot(idForDataContext.Value);
            }
        }

        /// <summary>
        /// Initialise les ids des interventions en fonction du parcelle.
        /// </summary>
        /// <param name="plotId">Id de la parcelle en cours.</param>
        private void InitCycleFromPlot(Guid plotId)
        {
            // Set before the query because GetActionIds reads PlotId for its @PlotId parameter.
            PlotId = plotId;

            List<Guid> actionIds = GetActionIds();

            // An empty result keeps the previous CycleIds.
            if (actionIds.Count > 0)
            {
                CycleIds = actionIds;
            }
        }

        /// <summary>
        /// Récupère la liste des interventions de la parcelle principale en fonction des filtres.
        /// </summary>
        /// <returns></returns>
        private List<Guid> GetActionIds()
        {
            List<Guid> actionIds = new List<Guid>();
            // All filter values come from the parameters cast to this iteration's parameter type,
            // and PeriodKindId is converted to the PeriodKind enum.
            List<int> actionStatusIds = (IterationParameters as PlotActionMainSecondaryUndersownIterationParameters).ActionStatusIds;
            PeriodKind periodKind = (PeriodKind)(IterationParameters as PlotActionMainSecondaryUndersownIterationParameters).PeriodKindId;
            DateTime? startingDate = (IterationParameters as PlotActionMainSecondaryUndersownIterationParameters).StartingDate;
            DateTime? endingDate = (IterationParameters as PlotActionMainSecondaryUndersownIterationParameters).EndingDate;

            try
            {
                // Keeps actions on supports of plots whose MainPlotId is the current plot. Because
                // the WHERE tests PV.Plot columns, only rows where the outer join found a plot
                // remain.
                string cmdGetIds = @"SELECT DISTINCT PV.Action.Id AS PINTERV_IDINTERV
                    FROM PV.Action
                    INNER JOIN PV.ActionSupport  ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
                    LEFT OUTER JOIN PV.Plot ON (PV.Plot.DomainId = PV.Action.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
                    WHERE PV.Plot.DomainId = @DomainId AND PV.Plot.MainPlotId = @PlotId
                    AND PV.Action.DomainId = @DomainId ";

                // Filtre sur le statut.
                if (actionStatusIds.Count > 0)
                {
                    // The placeholder is replaced by the list built below, and only when at least
                    // one status is given.
                    cmdGetIds += " AND PV.Action.ActionStatusId IN (@ActionStatusIds) ";
                }

                // Filtre sur la période.
                if (periodKind == PeriodKind.DateInterval)
                {
                    // Dates filter only for a DateInterval period; any other period kind applies
                    // no date condition.
                    cmdGetIds += @" AND PV.Action.StartingDate >= @StartingDate
                            AND PV.Action.EndingDate <= @EndingDate ";
                }

                SqlCommand getIds = Connect.CreateSqlCommand(cmdGetIds);
                getIds.Parameters.Clear();
                getIds.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                getIds.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", PlotId));

                // Filtre sur le statut.
                if (actionStatusIds.Count > 0)
                {
                    // The list is written into the command text instead of being added as a
                    // parameter, so the returned text replaces CommandText.
                    getIds.CommandText = SqlQueryService.CreateIntListParameter(getIds.CommandText, "@ActionStatusIds", actionStatusIds);
                }

                // Filtre sur la période.
                if (periodKind == PeriodKind.DateInterval)
                {
                    getIds.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", startingDate));
                    getIds.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", endingDate));
                }

                // The reader is disposed when the block ends.
                using (SqlDataReader dr = getIds.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        actionIds.Add(SqlQueryService.GetGuidFromDataReader(dr, "PINTERV_IDINTERV"));
                    }
                }
            }
            catch (Exception ex)
            {
                IterationExceptionHandler exceptionHandler = new IterationExceptionHandler();
                exceptionHandler.Analyze(ex, this);
            }
            // On error the handler has run and the list holds the ids read before the failure,
            // possibly none.
            return actionIds;
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    BusinessResult br = new BusinessResult();

                    List<Guid> actionIds = new List<Guid>();
                    // Same priority as the other requests: non-empty SelectedIds, then non-empty
                    // CycleIds, otherwise an empty list.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        actionIds = SelectedIds;
                    }
                    else
                    {
                        if (CycleIds != null && CycleIds.Count > 0)
                        {
                            actionIds = CycleIds;
                        }
                    }

                    UsedFields = new List<string>();
                    foreach (Field field in e.Iteration.Fields)
                    {
                        UsedFields.Add(field.Name);
                    }

                    PlotActionPrintingFilter filter = new PlotActionPrintingFilter
                    {
                        PlotId = PlotId,
                        ActionIds = actionIds
                    };

                    filter.UsedFields = UsedFields;

                    // The DAL gets a new BusinessResult and shares this request's connection.
                    DataAccess.FarmRegistry.FarmRegistryDal plotActionDal = new FarmRegistryDal() { BR = br, Connect = Connect };

                    IDataReader plotActionsList = plotActionDal.Load(filter);
                    e.DataSource = plotActionsList;
                }
                catch (Exception ex)
                {
                    IterationExceptionHandler exceptionHandler = new IterationExceptionHandler();
                    exceptionHandler.Analyze(ex, this, null);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }
            // Always true, also after a handled error.
            return true;
        }
    }
}
