namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.IC.Common;
    using Lanlavik.IC.Common.Linq;
    using Lanlavik.Data;
    using Lanlavik.PV.Engine.DataAccess;
    using Lanlavik.PV.Engine.Printing.DalFilters;
    using Lanlavik.Reporting.Data;
    using Lanlavik.Reporting.Data.Behaviors.Request;
    using Lanlavik.Reporting.Data.ReportDescription;

    /// <summary>
    /// Class overriding Iteration 'Parcelle_couts_operation'
    /// </summary>
    public class PlotOperationCostIterationRequest : IterationRequestBase
    {
        #region Private Fields

        /// <summary>
        /// Id of the selected support
        /// </summary>
        private Guid? _supportId = null;

        /// <summary>
        /// Id of the selected operation
        /// </summary>
        private Guid? _operationId = null;
        #endregion
        #region Properties
        /// <summary>
        ///  Overriding of 'Name'
        /// </summary>
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }

        /// <summary>
        /// StaticName
        /// </summary>
        public static string StaticName
        {
            get
            {
                return "Parcelle_couts_operation";
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Override
        /// </summary>
        /// <param name="iteration"></param>
        /// <param name="idForDataContext"></param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // IdForDataContext retourné.
            idForDataContext = default(Guid?);

            // PARENT PLOT ITERATION  DATACONTEXT 
            Iteration iterationPlot = GetIterationInTree(PlotIterationRequest.StaticName, iteration);
            // Each of the two lookups sets its field only when the iteration is found. A field
            // that is not set keeps its value from the previous cycle.
            if (iterationPlot != default(Iteration))
            {
                this._supportId = (Guid)iterationPlot.CurrentDataRecord["PARC_SUPPORTID"];
            }

            // ITERATION Détail d'opération de l'itération courante
            Iteration iterationOperationCost = GetIterationInTree(OperationDetailIterationRequest.StaticName, iteration);
            if (iterationOperationCost != default(Iteration))
            {
                // The detail record's OPERATIONDETAIL_IDT becomes the single operation filter for
                // the cost load.
                this._operationId = (Guid)iterationOperationCost.CurrentDataRecord["OPERATIONDETAIL_IDT"];
            }
        }

        /// <summary>
        /// Initialise une iteration à partir de données Piloté en fonction de sa requête et déclenche le Get du Lanlavik.Reporting Data
        /// </summary>
        /// <param name="sender">L'objet appelant l'évènement (l'iteration Parent en cours de traitement)</param>
        /// <param name="e">Arguments de l'évènement</param>
        /// <returns>Retourne True si la donnée a été demandée</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name != this.Name)
            {
                this.NeedOtherIteration(this.Name, sender, e);
                return true;
            }

            BusinessResult BR = new BusinessResult();
            string orderBy = GetOrderBy(e.Iteration.SortDescriptions, null, this);
            // This is a direct cast, so this iteration is only valid under comparison documents.
            // Any other SpecificParameters type throws here, outside the try block.
            ComparisonOperationDocumentParameters txt = (ComparisonOperationDocumentParameters)ReportingRequest.SpecificParameters;

            List<Guid> operationIds = null;
            List<Guid> supportIds = null;

            // A null id passes a null list, which leaves that dimension unfiltered in the call.
            if (this._operationId != null)
            {
                operationIds = this._operationId.Value.Yield().ToList();
            }

            if (this._supportId != null)
            {
                supportIds = this._supportId.Value.Yield().ToList();
            }

            try
            {
                // DALL
                e.DataSource = PlotOperationCostDalService.Load(null, operationIds, supportIds, txt, orderBy, null, BR);
            }
            catch (Exception ex)
            {
                IterationExceptionHandler exep = new IterationExceptionHandler();
                exep.Analyze(ex, this, null);
            }

            return true;
        }
        #endregion
    }
}
