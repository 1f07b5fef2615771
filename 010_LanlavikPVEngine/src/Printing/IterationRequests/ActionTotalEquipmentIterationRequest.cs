/*
 * Supplies per-equipment totals for an intervention to the iteration named by StaticName,
 * optionally narrowed to one block. Both methods read the parent block-number action iteration.
 * InitCycleWithParameters stores its IDT_INTERV value as the single cycle id. NeedIterationData
 * builds the filter directly from that record's intervention id and CODE_ILOT.
 */
using Lanlavik.Data;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// IterationRequest pour les totaux d'un matériel lié à une intervention
    /// </summary>
    public  class  ActionTotalEquipmentIterationRequest :  IterationRequestBase
    {
        #region public properties

        /// <summary>
        /// Nom de l'itération
        /// </summary>
        public override string Name
        {
            get { return StaticName; }
        }

        /// <summary>
        /// Nom de l'itération
        /// </summary>
        public static string StaticName
        {
            get { return "Intervention_total_par_materiel"; }
        }

        #endregion

        #region overrides
        /// <summary>
        /// NeedIterationData
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // string.Equals compares the two names ordinally and case-sensitively.
            if (string.Equals(e.Iteration.Name, this.Name))
            {

                Guid actionId = Guid.Empty;
                string blockNumber = string.Empty;
                // The block filter is switched on only when a parent block-number action iteration
                // exists. With no such parent, the filter gets Guid.Empty, an empty block number
                // and false. A parent whose CODE_ILOT is DBNull gives its IDT_INTERV, an empty
                // block number and true.
                bool isBlockNumberFilter = false;
                BusinessResult businesResult = new BusinessResult();
                Iteration blockNumberActionIterration = IterationRequestBase.GetParentIterationInTree(BlockNumberActionIterationRequest.StaticName, e.Iteration);
                if (blockNumberActionIterration != null)
                {
                    actionId = (Guid)blockNumberActionIterration.CurrentDataRecord["IDT_INTERV"];
                    isBlockNumberFilter = true;
                    // DBNull is checked first because the string cast would throw on it.
                    if (blockNumberActionIterration.CurrentDataRecord["CODE_ILOT"] != DBNull.Value)
                    {
                        blockNumber = (string)blockNumberActionIterration.CurrentDataRecord["CODE_ILOT"];
                    }
                }
                var dalFilter = new ActionTotalEquipmentFilter()
                {
                    ActionId = actionId,
                    BlockNumber = blockNumber,
                    IsBlockNumberFilter = isBlockNumberFilter
                };
                e.DataSource = new PV.Engine.DataAccess.DataAccessDalService().LoadActionTotalEquipment(dalFilter, "", null, businesResult);
            }
            else
            {
                // Requests for any other iteration are forwarded, and true is still returned
                // below.
                this.NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }

        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Stays null, and CycleIds stays unchanged, when there is no parent block-number
            // action iteration.
            idForDataContext = default(Guid?);

            var blockNumberActionIteration = IterationRequestBase.GetParentIterationInTree(BlockNumberActionIterationRequest.StaticName, iteration);
            if (blockNumberActionIteration != null)
            {
                idForDataContext = (Guid?)blockNumberActionIteration.CurrentDataRecord["IDT_INTERV"];
                this.InitCycleFromActionId(idForDataContext.Value);
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Initialiser le cycle à partir de ActionId (de type INTERV_IDT)
        /// </summary>
        /// <param name="actionId"></param>
        /// <returns></returns>
        private void InitCycleFromActionId(Guid actionId)
        {
            var cycleIds = new System.Collections.Generic.List<Guid>();
            // An empty id is not stored, so CycleIds keeps its previous value.
            if (!actionId.IsNullOrEmpty())
            {
                cycleIds.Add(actionId);
            }
            if (cycleIds.Count > 0)
            {
                CycleIds = cycleIds;
            }
        }
        #endregion
    }
}
