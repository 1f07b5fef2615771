/*
 * Loads the synthetic farm labor report for a report iteration. InitCycleWithParameters reads the
 * ID of the current record in the enclosing FarmGroupFarmLaborIterationRequest iteration and
 * stores it as the only cycle id. NeedIterationData later combines the selected ids or the cycle
 * ids with the FarmLaborSyntheticReportIterationParameters into a FarmLaborReportFilter, and the
 * loaded rows become the iteration's data source. Any other iteration name is passed on to
 * NeedOtherIteration.
 */
using System;
using System.Collections.Generic;

using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class FarmLaborReportSyntheticIterationRequest : IterationRequestBase
    {
        private Guid _farmLaborId;
        public Guid FarmLaborId
        {
            get { return _farmLaborId; }
            set { _farmLaborId = value; }
        }
        /// <summary>
        /// Nom de l'itération
        /// </summary>
        public override string Name
        {
            get { return StaticName; }
        }

        /// <summary>
        /// Name returns this constant, so NeedIterationData serves only iterations whose Name
        /// equals it exactly.
        /// </summary>
        public static string StaticName
        {
            get { return "Bilan_mainDOeuvre_synthetique"; }
        }
        public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            // Stays null when there is no enclosing farm-group-labor iteration, and the cycle ids
            // are then left untouched.
            idForDataContext = null;
           
                Lanlavik.Reporting.Data.ReportDescription.Iteration parentIteration = GetParentIterationInTree(FarmGroupFarmLaborIterationRequest.StaticName, iteration);
                if (parentIteration != null)
                {
                    // The cast needs a non-null Guid in the parent's ID column. The same value
                    // becomes both the data-context id and the cycle's single id.
                    idForDataContext = (Guid)parentIteration.CurrentDataRecord["ID"];
                    InitCycleFromFarmLaborId(idForDataContext);
               
                }
        }

        /// <summary>
        /// Returns how many ids went into the cycle: 1 for a non-empty id, and 0 for null or
        /// Guid.Empty. With 0, CycleIds keeps its previous value, but SelectedIds is still cleared.
        /// </summary>
        public int InitCycleFromFarmLaborId(Guid? farmLaborId)
        {

            // Clearing SelectedIds makes NeedIterationData fall back to CycleIds.
            SelectedIds = null;

            var idList = new List<Guid>();
            if (farmLaborId != null && farmLaborId != Guid.Empty)
            {
                FarmLaborId = farmLaborId.Value;
                idList.Add(farmLaborId.Value);
            }

            if (idList.Count > 0)
            {
                CycleIds = idList;
            }
            return idList.Count;
        }

        /// <summary>
        /// Returns true on both branches. Exceptions thrown while building the filter or loading go
        /// to IterationExceptionHandler and are not rethrown here.
        /// </summary>
        public override bool NeedIterationData(object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    global::Lanlavik.PV.Engine.Printing.DalFilters.FarmLaborReportFilter filter;
                    Data.BusinessResult result = new Data.BusinessResult();
                    List<Guid> farmLaborIds = new List<Guid>();
                    Guid? parentFarmId = Guid.Empty;
                    List<Guid> selectedFarmIds = new List<Guid>();

                    List<Data.FormatState.SortedColumn> sortedColumns = null;



                    // SelectedIds take priority over CycleIds. When neither holds ids, the filter
                    // receives an empty list.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        farmLaborIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        farmLaborIds = CycleIds;
                    }


                    // The parent farm id is looked up only in per-farm-labor page break mode. In
                    // every other mode ParentFarmId stays Guid.Empty.
                    if (((FarmLaborSyntheticReportIterationParameters)IterationParameters).PageBreak == (int)FarmLaborReportPageBreak.FarmLabor)
                    {
                        var farmGroupFarmLaborIteration = GetParentIterationInTree(FarmGroupFarmLaborIterationRequest.StaticName, e.Iteration);
                        // The farm iteration is searched upward from the farm-group-labor
                        // iteration, not from the current one. Both lookups must succeed, and the
                        // farm record must hold a Guid in EXPLOIT_IDT.
                        var farmIteration = GetParentIterationInTree(FarmIterationRequest.StaticName, farmGroupFarmLaborIteration);

                        parentFarmId = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
                    }

                    //Ajout des EXPLOITATIONS SELECTIONNEES POUR filter cycle 
                    if (ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds.Count > 0)
                    {
                        // Copies the default filter's farm ids into a new list, which is handed to
                        // the filter as SelectedFarmIds.
                        foreach (Guid cropIdx in ReportingRequest.DocumentParameters.DefaultFilterSettings.FarmIds)
                        {
                            selectedFarmIds.Add(cropIdx);
                        }
                    }
                    


                    // The ending date is pushed to 23:59:59 on the same day, so an ending date at
                    // 00:00:00 becomes 23:59:59 and later times that day still fall inside the
                    // range. A null ending date stays null.
                    filter = new global::Lanlavik.PV.Engine.Printing.DalFilters.FarmLaborReportFilter()
                    {
                        FarmLaborConcept = Common.Concept.Synthese,
                        FarmLaborIds = farmLaborIds,
                        PeriodKindId = ((FarmLaborSyntheticReportIterationParameters)IterationParameters).PeriodKindId,
                        StartingDate = ((FarmLaborSyntheticReportIterationParameters)IterationParameters).StartingDate,
                        EndingDate = ((FarmLaborSyntheticReportIterationParameters)IterationParameters).EndingDate != null ? ((FarmLaborSyntheticReportIterationParameters)IterationParameters).EndingDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59) : ((FarmLaborSyntheticReportIterationParameters)IterationParameters).EndingDate,
                        HarvestYearId = ((FarmLaborSyntheticReportIterationParameters)IterationParameters).HarvestYearId,
                        PageBreak = ((FarmLaborSyntheticReportIterationParameters)IterationParameters).PageBreak,
                        ParentFarmId = parentFarmId,
                        SelectedFarmIds = selectedFarmIds
                    };


                    // GetOrderBy receives null for the sorted columns, so only the iteration's
                    // sort descriptions and this request are passed to it.
                    e.DataSource = DataAccess.FarmLaborReportDalService.LoadFarmLaborReport(filter, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, result);
                }
                catch (Exception ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this, null);
                }
            }
            else
            {
                // Requests for other iterations are forwarded, with this iteration's name.
                NeedOtherIteration(Name, sender, e);
            }
            return true;
        }
    }
}
