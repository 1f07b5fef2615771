/*
 * Loads the month rows of one farm worker for the labor report. InitCycleWithParameters takes the
 * worker id from the enclosing farm-group worker iteration's "ID" column, returns it as the
 * data-context id and, through InitCycleFromFarmLaborId, stores it as the only entry of CycleIds.
 * NeedIterationData builds a FarmLaborReportFilter from SelectedIds or CycleIds, the period
 * settings and a farm restriction, then loads rows through FarmLaborReportChronoDal.LoadMonths.
 * FarmLaborReportChronoIterationRequest later reads the "DATE_MOIS" column of these rows for its
 * per-month actions.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Data.FormatState;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class FarmLaborReportMonthIterationRequest : IterationRequestBase
    {
        #region Attributes

        /// <summary>
        /// Set only when a non-empty id reaches InitCycleFromFarmLaborId, or through the property.
        /// </summary>
        private Guid _farmLaborId;

        #endregion

        #region Properties
        public Guid FarmLaborId
        {
            get { return _farmLaborId; }
            set { _farmLaborId = value; }
        }

        public override string Name { get { return StaticName; } }

        public static string StaticName { get { return "Bilan_mainDOeuvre_mois"; } }

        #endregion

        #region Methods

        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // Without a worker parent, the data-context id stays null and CycleIds is left as it
            // was.
            var parentIteration = GetParentIterationInTree(FarmGroupFarmLaborIterationRequest.StaticName, iteration);

            if (parentIteration != null)
            {
                idForDataContext = (Guid)parentIteration.CurrentDataRecord["ID"];
                this.InitCycleFromFarmLaborId(idForDataContext);
            }
        }

        /// <summary>
        /// Returns how many ids were stored: 1 for a non-empty id, 0 for null or Guid.Empty.
        /// SelectedIds is cleared in both cases, but with 0, CycleIds and FarmLaborId keep their
        /// previous values.
        /// </summary>
        public int InitCycleFromFarmLaborId(Guid? farmLaborId)
        {
            SelectedIds = null;
            var cycleIds = new List<Guid>();

            // A null Guid? compares unequal to Guid.Empty, so the HasValue check is what keeps
            // null out.
            if (farmLaborId != Guid.Empty && farmLaborId.HasValue)
            {
                FarmLaborId = farmLaborId.Value;
                cycleIds.Add(farmLaborId.Value);
            }

            if (cycleIds.Count > 0)
            {
                CycleIds = cycleIds;
            }

            return cycleIds.Count;
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    FarmLaborReportFilter filter;
                    List<Guid> farmLaborIds = new List<Guid>();
                    Guid? parentFarmId = Guid.Empty;
                    List<Guid> selectedFarmIds = new List<Guid>();
                    List<SortedColumn> requestSortedColumns = null; 

                    // Explicit selections take priority over the cycle's worker; when both are
                    // empty the filter gets an empty list.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        farmLaborIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        farmLaborIds = CycleIds;
                    }

                    //Recuperation de l'id de l'exploitation, uniquement pour la generation avec un saut de page a chaque exploitation du GE
                    if (((FarmLaborReportIterationParameters)this.IterationParameters).PageBreak == (int)LaborReportPageBreakKind.ByFarm)
                    {
                        // Walks month iteration, then worker parent, then farm parent, one level
                        // shorter than the walk in the per-action request.
                        var parent1 = GetParentIterationInTree(FarmGroupFarmLaborIterationRequest.StaticName, e.Iteration);
                        var iterationFarm = GetParentIterationInTree(FarmIterationRequest.StaticName, parent1);
                        parentFarmId = ((Guid)iterationFarm.CurrentDataRecord["EXPLOIT_IDT"]);
                    }
                    //Sinon recuperation d'Ids des exploitations via les filtres utilisateurs
                    else if (ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds.Count > 0)
                    {
                        // Otherwise the user's default farm ids are copied; with none chosen, the
                        // filter carries an empty list.
                        foreach (Guid selectedFarmId in ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds)
                        {
                            selectedFarmIds.Add(selectedFarmId);
                        }
                    }

                    // Same settings as the per-action request, but without CurrentMonth, since the
                    // months are what is being loaded.
                    filter = new FarmLaborReportFilter
                    {
                        FarmLaborConcept = Concept.Employee,
                        FarmLaborIds = farmLaborIds,
                        PeriodKindId = ((FarmLaborReportIterationParameters)this.IterationParameters).PeriodKindId,
                        StartingDate = ((FarmLaborReportIterationParameters)this.IterationParameters).StartingDate,
                        EndingDate = ((FarmLaborReportIterationParameters)this.IterationParameters).EndingDate,
                        HarvestYearId = ((FarmLaborReportIterationParameters)this.IterationParameters).HarvestYearId,
                        PageBreak = ((FarmLaborReportIterationParameters)this.IterationParameters).PageBreak,
                        ParentFarmId = parentFarmId,
                        SelectedFarmIds = selectedFarmIds
                    };

                    FarmLaborReportChronoDal dalWs = new FarmLaborReportChronoDal
                    {
                        Connect = Connect
                    };

                    // Ordering uses the iteration's sort descriptions, as the request's sorted
                    // columns stay null.
                    e.DataSource = dalWs.LoadMonths(filter, GetOrderBy(e.Iteration.SortDescriptions, requestSortedColumns));
                }
                catch (Exception exc)
                {
                    IterationExceptionHandler handler = new IterationExceptionHandler();
                    handler.Analyze(exc, this);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }
            // Returns true whether the load succeeded, failed into the handler or was handed on.
            return true;
        }

        #endregion
    }
}
