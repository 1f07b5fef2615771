/*
 * Supplies the supply list of one intervention to the iteration named by StaticName.
 * NeedIterationData reads the intervention id straight from the parent action iteration's current
 * record rather than from CycleIds. InitCycleWithParameters separately stores that same id as the
 * single cycle id.
 */
using Lanlavik.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public  class  ActionSupplyIterationRequest :  IterationRequestBase
    {
        #region  Public properties

        public override string Name
        {
            get { return StaticName; }
        }

        public static string StaticName
        {
            get { return "Intervention_appros"; }
        }
        #endregion

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                // Remains Guid.Empty when there is no parent action iteration, and the filter is
                // then built with that empty id.
                Guid actionId = Guid.Empty;
                BusinessResult businesResult = new BusinessResult();
                Iteration actionIterration = IterationRequestBase.GetParentIterationInTree(ActionIterationRequest.StaticName, e.Iteration);
                if (actionIterration != null)
                {
                    actionId = (Guid)actionIterration.CurrentDataRecord["INTERV_IDT"];
                }
                var dalFilter = new PV.Engine.Printing.DalFilters.ActionSupplyPrintingFilter() { ActionId = actionId };
                e.DataSource = new PV.Engine.DataAccess.DataAccessDalService().LoadActionSupply(dalFilter, "", null, businesResult);
            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }

        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = default(Guid?);

            var actionIteration = IterationRequestBase.GetParentIterationInTree(ActionIterationRequest.StaticName, iteration);
            if (actionIteration != null)
            {
                idForDataContext = (Guid?)actionIteration.CurrentDataRecord["INTERV_IDT"];
                // idForDataContext is also returned to the caller as the data-context id.
                this.InitCycleFromActionId(idForDataContext.Value);
            }
        }

        private void InitCycleFromActionId(Guid actionId)
        {
            var cycleIds = new List<Guid>();
            // An empty id is not stored, so CycleIds keeps its previous value.
            if (!actionId.IsNullOrEmpty())
            {
                cycleIds.Add(actionId);
            }
            if (cycleIds.Count > 0)
            {
                this.CycleIds = cycleIds;
            }
        }
    }
}
