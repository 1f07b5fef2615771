/*
 * Loads the actions of one farm worker for one month of the labor report. InitCycleWithParameters
 * reads the month from the enclosing month iteration's "DATE_MOIS" column and the worker id from a
 * farm-group worker iteration's "ID" column, keeping both in fields. NeedIterationData builds a
 * FarmLaborReportFilter for that single worker and month, limited either to the enclosing farm
 * when the page break is by farm or to the farms the user selected, and loads rows through
 * FarmLaborReportChronoDal.LoadActions.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class FarmLaborReportChronoIterationRequest : IterationRequestBase
    {
        #region Attributes

        /// <summary>
        /// Worker of the current cycle, set in InitCycleWithParameters or through FarmLaborId.
        /// </summary>
        private Guid _farmLaborId;

        /// <summary>
        /// Month of the enclosing month record, sent to the DAL as CurrentMonth.
        /// </summary>
        private DateTime _currentMonth;

        #endregion
        #region Properties
        public Guid FarmLaborId { get { return _farmLaborId; } set { _farmLaborId = value; } }

        public override string Name { get { return StaticName; } }

        public static string StaticName { get { return "Bilan_mainDOeuvre_intervention"; } }

        #endregion
        #region Methods

        /// <summary>
        /// The worker is only read when a month parent exists; without one, both fields keep their
        /// earlier values and no data-context id is returned.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            var parentIteration = GetParentIterationInTree(FarmLaborReportMonthIterationRequest.StaticName, iteration);
            // Donnees des mois d'intervention
            if (parentIteration != null)
            {
                _currentMonth = (DateTime)parentIteration.CurrentDataRecord["DATE_MOIS"];
                var parent = GetIterationInTree(FarmGroupFarmLaborIterationRequest.StaticName, iteration);
                // Donnees du salarie
                if (parent != null)
                {
                    _farmLaborId = (Guid)parent.CurrentDataRecord["ID"];
                }
            }
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    FarmLaborReportFilter filter;
                    // Stays Guid.Empty unless the page break is by farm.
                    Guid? parentFarmId = Guid.Empty;
                    List<Guid> selectedFarmIds = new List<Guid>();
                    List<SortedColumn> requestSortedColumns = null;
                    // Always a one-element list, even when _farmLaborId is still Guid.Empty.
                    var listFarmLaborIds = new List<Guid>() {_farmLaborId};

                    //Recuperation de l'id de l'exploitation, uniquement pour la generation avec un saut de page a chaque exploitation du GE
                    if (((FarmLaborReportIterationParameters)this.IterationParameters).PageBreak == (int)LaborReportPageBreakKind.ByFarm)
                    {
                        // Walks action iteration, then month parent, then worker parent, then farm
                        // parent, each lookup starting from the previous result.
                        var parent1 = GetParentIterationInTree(FarmLaborReportMonthIterationRequest.StaticName, e.Iteration);
                        var parent2 = GetParentIterationInTree(FarmGroupFarmLaborIterationRequest.StaticName, parent1);
                        var iterationFarm = GetParentIterationInTree(FarmIterationRequest.StaticName, parent2);
                        parentFarmId = ((Guid)iterationFarm.CurrentDataRecord["EXPLOIT_IDT"]);
                    }
                    //Sinon recuperation d'Ids des exploitations via les filtres utilisateurs
                    else if (ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds.Count > 0)
                    {
                        // The user's default farm ids are copied; with none chosen,
                        // SelectedFarmIds stays empty and ParentFarmId stays Guid.Empty.
                        foreach (Guid selectedFarmId in ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds)
                        {
                            selectedFarmIds.Add(selectedFarmId);
                        }
                    }

                    // Every setting is read from the same FarmLaborReportIterationParameters; the
                    // concept is fixed to employees.
                    filter = new FarmLaborReportFilter
                    {
                        FarmLaborConcept = Concept.Employee,
                        FarmLaborIds = listFarmLaborIds,
                        PeriodKindId = ((FarmLaborReportIterationParameters)this.IterationParameters).PeriodKindId,
                        StartingDate = ((FarmLaborReportIterationParameters)this.IterationParameters).StartingDate,
                        EndingDate = ((FarmLaborReportIterationParameters)this.IterationParameters).EndingDate,
                        HarvestYearId = ((FarmLaborReportIterationParameters)this.IterationParameters).HarvestYearId,
                        PageBreak = ((FarmLaborReportIterationParameters)this.IterationParameters).PageBreak,
                        ParentFarmId = parentFarmId,
                        SelectedFarmIds = selectedFarmIds,
                        CurrentMonth = _currentMonth
                    };

                    // The DAL shares this request's Connect.
                    FarmLaborReportChronoDal dalWs = new FarmLaborReportChronoDal
                    {
                        Connect = Connect
                    };

                    // Ordering comes from the iteration's sort descriptions, since the request's
                    // sorted columns are null here.
                    e.DataSource = dalWs.LoadActions(filter, GetOrderBy(e.Iteration.SortDescriptions, requestSortedColumns));
                }
                catch (Exception exc)
                {
                    // Errors go to the handler and the method still returns true.
                    IterationExceptionHandler handler = new IterationExceptionHandler();
                    handler.Analyze(exc, this);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }
            return true;
        }

        #endregion
    }
}
