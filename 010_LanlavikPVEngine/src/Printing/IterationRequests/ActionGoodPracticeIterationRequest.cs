/*
 * Supplies good-practice rows for interventions to the iteration named by StaticName.
 * InitCycleWithParameters looks for an enclosing action, crop-action or plot-action iteration, in
 * that order. It takes the intervention id from the first one found, makes it the single cycle id
 * and clears SelectedIds. NeedIterationData then loads good practices for SelectedIds when any are
 * set, and otherwise for CycleIds, ordered by the iteration's sort descriptions.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using System;
using System.Collections.Generic;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Engine.DataAccess;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class ActionGoodPracticeIterationRequest : IterationRequestBase
    {
        #region public properties

        public override string Name
        {
            get { return StaticName; }
        }

        public static string StaticName
        {
            get { return "Intervention_BonnePratique"; }
        }
        #endregion

        /// <summary>
        /// The first matching parent wins. Each kind holds the intervention id in its own column:
        /// INTERV_IDT, CULT_INTERV_IDINTERV or PINTERV_IDINTERV. When none is found,
        /// idForDataContext stays null and the cycle is untouched.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = default(Guid?);

            Lanlavik.Reporting.Data.ReportDescription.Iteration actionIteration = IterationRequestBase.GetParentIterationInTree(ActionIterationRequest.StaticName, iteration);

            if (actionIteration != null)
            {
                idForDataContext = (Guid?)actionIteration.CurrentDataRecord["INTERV_IDT"];
                this.InitCycleFromActionId(idForDataContext);
            }
            else
            {
                Lanlavik.Reporting.Data.ReportDescription.Iteration cropActionIteration = IterationRequestBase.GetParentIterationInTree(CropActionIterationRequest.StaticName, iteration);
                if (cropActionIteration != null)
                {
                    idForDataContext = (Guid?)cropActionIteration.CurrentDataRecord["CULT_INTERV_IDINTERV"];
                    this.InitCycleFromActionId(idForDataContext);
                }
                else
                {
                    Lanlavik.Reporting.Data.ReportDescription.Iteration plotActionIteration = IterationRequestBase.GetParentIterationInTree(PlotActionIterationRequest.StaticName, iteration);
                    if(plotActionIteration != null)
                    {
                        idForDataContext = (Guid?)plotActionIteration.CurrentDataRecord["PINTERV_IDINTERV"];
                        this.InitCycleFromActionId(idForDataContext);
                    }
                }
            }
        }

        /// <summary>
        /// SelectedIds is cleared even when actionId is null or empty. CycleIds is replaced only
        /// when an id was added, so an empty id keeps the previous CycleIds.
        /// </summary>
        public void InitCycleFromActionId(Guid? actionId)
        {
            this.SelectedIds = null;
            var Ids = new List<Guid>();
            if (!actionId.IsNullOrEmpty())
            {
                Ids.Add(actionId.Value);
            }
            if (Ids.Count > 0)
            {
                CycleIds = Ids;
            }
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    // Stays empty when neither list holds ids, and that empty list is still sent
                    // to the loader.
                    List<Guid> actionIds = new List<Guid>(); 
                    List<SortedColumn> orderByFields = null;
                    BusinessResult businessResult = new BusinessResult();

                    // SelectedIds takes priority here, so clearing it in InitCycleFromActionId is
                    // what lets the cycle id from InitCycleWithParameters be used.
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                    {
                        actionIds = this.SelectedIds;
                    }
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                    {
                        actionIds = this.CycleIds;
                    }
  
                    e.DataSource = DataAccessDalService.LoadActionGoodPracticeReport(actionIds, GetOrderBy(e.Iteration.SortDescriptions, orderByFields, this), null, businessResult);
                }
                catch (Exception ex)
                {
                    // Errors from the loader are handled here, and the method still returns true.
                    var handler = new IterationExceptionHandler();
                    handler.Analyze(ex, this);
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
