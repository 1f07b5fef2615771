using Lanlavik.Data;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System;
using System.Linq;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// IterationRequest pour une intervention.
    /// </summary>
    public  class ActionCropTotalSupplyCalculatedPropertiesIterationRequest :  IterationRequestBase
    {
        #region Attributes
        private Guid _actionId;

        private Guid _supplyId;

        private Guid? _cropId;

        private Guid? _farmId;

        #endregion

        #region Public  Properties

        /// <summary>
        /// Nom de l'itération.
        /// </summary>
        public override string Name
        {
            // The parent iteration named by ActionCropTotalSupplyIterationRequest supplies one
            // supply and crop row; this section loads the computed values for that pair.
            get { return StaticName; }
        }

        /// <summary>
        /// Nom de l'itération.
        /// </summary>
        public static string StaticName
        {
            get { return "Intervention_culture_total_par_appros_champs_calcules"; }
        }

        #endregion

        #region overrides of IterationRequestBase
        /// <summary>
        /// Permet d'initialiser le cycle de l'itération courante.
        /// </summary>
        /// <param name="iteration"> Contient l'itération courante.</param>
        /// <param name="idForDataContext">Si l'itération est l'itération racine, la méthode retourne l'id de l'intervention trouvée dans le cycle</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = default(Guid?);

            var parentIteration = IterationRequestBase.GetParentIterationInTree(ActionCropTotalSupplyIterationRequest.StaticName, iteration);

            if (parentIteration != null)
            {
                // IDAPPRO is cast directly and must not be DBNull. IDCULTURE may be DBNull, in
                // which case _cropId keeps its previous value.
                _supplyId = (Guid)parentIteration.CurrentDataRecord["IDAPPRO"];
                var temp = parentIteration.CurrentDataRecord["IDCULTURE"];

                if (temp != DBNull.Value)
                {
                    _cropId = (Guid)temp;
                }

                // The action is looked up from the parent iteration, not from this one. If it is
                // missing, _actionId keeps its previous value, which starts as Guid.Empty.
                var actionIteration = IterationRequestBase.GetIterationInTree(ActionIterationRequest.StaticName, parentIteration);

                if (actionIteration != null)
                {
                    _actionId = (Guid)actionIteration.CurrentDataRecord["INTERV_IDT"];
                }
            }

            // The farm is looked up even when the parent iteration is absent, so _farmId can be
            // set while the other ids are not.
            var farmIteration = IterationRequestBase.GetIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (farmIteration != null)
            {
                _farmId = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
            }
        }

        /// <summary>
        /// Permet de traiter la méthode de traitement "NeedIterationDatA" des itérations.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Arguments supplémentaire à l'évènement.</param>
        /// <returns>Retourne un booléen indiquant si le traitement a pu être réalisé.</returns>
        public override  bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name != this.Name)
            {
                this.NeedOtherIteration(this.Name, sender, e);
                return true;
            }

            try
            {
                // Only the field names placed in the layout are requested, so only those values
                // are computed.
                var usedFields = e.Iteration.Fields.Select(f => f.Name).ToList();

                var dalFilter = new ActionCropTotalSupplyCalculatedPropertiesPrintingFilter
                {
                    ActionId = _actionId,
                    FarmId = _farmId,
                    CropId = _cropId,
                    UsedFields = usedFields,
                    SupplyId = _supplyId
                };

                var businessResult = new BusinessResult();

                e.DataSource = DataAccessDalService.LoadActionCropTotalSupplyCalculatedProperties(dalFilter, Connect, businessResult);
            }
            catch (Exception ex)
            {
                var handler = new IterationExceptionHandler();
                handler.Analyze(ex, this);
            }

            return true;
        }
        #endregion
    }
}
