/*
 * Supplies the equipment list of one intervention to the iteration named by StaticName.
 * InitCycleWithParameters stores the current intervention id from the parent action iteration in
 * ActionId. NeedIterationData passes that id, with the iteration's sort order, to the equipment
 * loader.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public  class  ActionEquipmentIterationRequest :  IterationRequestBase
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
            get { return "Intervention_materiels"; }
        }

        /// <summary>
        /// Null when there is no parent action iteration or current record. It is also null when
        /// INTERV_IDT is not a Guid, because the as-cast yields null instead of throwing.
        /// </summary>
        public Guid? ActionId { get; set; }

        #endregion

        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // No data-context id is returned; this request only fills ActionId and does not set
            // CycleIds.
            idForDataContext = default(Guid?);

            var actionIteration = IterationRequestBase.GetParentIterationInTree(ActionIterationRequest.StaticName, iteration);
            if (actionIteration != null && actionIteration.CurrentDataRecord != null)
            {
                ActionId = actionIteration.CurrentDataRecord["INTERV_IDT"] as Guid?;
            } 
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Other iteration names are forwarded to NeedOtherIteration instead of being loaded
            // here.
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    BusinessResult businessResult = new BusinessResult();
                    string[] asFields = null;
                    System.Collections.Generic.List<SortedColumn> orderByFields = null;
                    // No field list is passed (the loader takes none; its third argument is the connection); the order comes only from the iteration's sort
                    // descriptions.
                    e.DataSource = Lanlavik.PV.Engine.DataAccess.DataAccessDalService.LoadActionEquipment(this.ActionId, GetOrderBy(e.Iteration.SortDescriptions, orderByFields, this), null, businessResult);
                }
                catch (Exception ex)
                {
                    // Load failures go to IterationExceptionHandler, and true is still returned.
                    var handler = new IterationExceptionHandler();
                    handler.Analyze(ex, this);
                }
            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }

            return true;

        }
    }
}
