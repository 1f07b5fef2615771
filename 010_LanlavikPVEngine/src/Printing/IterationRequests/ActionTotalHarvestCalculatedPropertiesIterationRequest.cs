using Lanlavik.Data;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class ActionTotalHarvestCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        #region Attributes
        private Guid _actionId;

        private Guid _harvestId;

        #endregion

        #region Properties Public
        public override string Name
        {
            get { return StaticName; }
        }

        public static string StaticName
        {
            get { return "Intervention_total_par_prod_recoltes_champs_calcules"; }
        }

        #endregion

        #region overrides of IterationRequestBase
        /// <summary>
        /// Initialiser les données de traitement avec les paramètres liés au cycle actuele.
        /// </summary>
        /// <param name="iteration">Itération courante.</param>
        /// <param name="idForDataContext">Si l'itération est l'itération racine, la méthode retourne l'id de l'intervention trouvée dans le cycle.</param>
        public override void InitCycleWithParameters(Iteration iteration, out System.Nullable<System.Guid> idForDataContext)
        {
            idForDataContext = null;

            // IDT_CULTURE from the parent total-harvest row is used as the harvest id, and both
            // casts throw on DBNull.
            var parentIteration = IterationRequestBase.GetParentIterationInTree(ActionTotalHarvestIterationRequest.StaticName, iteration);

            if (parentIteration != null)
            {
                _actionId = (Guid)parentIteration.CurrentDataRecord["IDT_INTERV"];
                _harvestId = (Guid)parentIteration.CurrentDataRecord["IDT_CULTURE"];
            }
        }

        /// <summary>
        /// Permet de traiter la méthode de traitement "NeedIterationDatA" des itérations.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Arguments supplémentaire à l'évènement.</param>
        /// <returns>Retourne un booléen indiquant si le traitement a pu être réalisé.</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    var usedFields = new List<string>();
                    foreach (var field in e.Iteration.Fields)
                    {
                        usedFields.Add(field.Name);
                    }

                    // The plot-support filter is reused with SupportId set to Guid.Empty, so the
                    // load is keyed only by action and harvest.
                    var dalFilter = new PlotActionSupportHarvestCalculatedPropertiesPrintingFilter
                    {
                    ActionId = _actionId,
                    HarvestId = _harvestId,
                    SupportId = Guid.Empty,
                    UsedFields = usedFields
                };
                    
                    var businessResult = new BusinessResult();

                    e.DataSource = new DataAccessDalService().LoadActionSupportHarvestCalculatedProperties(dalFilter, Connect, businessResult);
                }
                catch (Exception ex)
                {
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
        #endregion
    }
}
