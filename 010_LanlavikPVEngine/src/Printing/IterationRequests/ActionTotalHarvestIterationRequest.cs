namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Engine.DataAccess;
    using Lanlavik.PV.Engine.Printing.DalFilters;
    using Lanlavik.Reporting.Data;
    using Lanlavik.Reporting.Data.ReportDescription;
    using System;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Répétition de gestion des interventions
    /// </summary>
    public class ActionTotalHarvestIterationRequest : IterationRequestBase
    {
        #region Methods

        /// <summary>
        /// Retourne le nom de l'itération
        /// </summary>
        public override string Name
        {
            get { return StaticName; }
        }

        /// <summary>
        /// Retourne le nom statique de l'itération
        /// </summary>
        public static string StaticName
        {
            get { return "Intervention_total_par_prod_recoltes"; }
        }

        /// <summary>
        /// Retourne le dataReader de cette repetition si c'est cette itération qui est demandée, sinon redirige vers l'itération demandée
        /// </summary>
        /// <param name="sender">expéditeur de la demande</param>
        /// <param name="e">paramètres de la demande</param>
        /// <returns>true si la demande est traitée</returns>
        public override bool NeedIterationData(object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                // Recuperation des filtres parents
                Guid actionId = Guid.Empty;
                string blockNumber = string.Empty;

                bool isBlockNumberFilter = false;

                // An enclosing action iteration takes priority; the block-number parent is used
                // only when no action iteration is found, and only then is the block filter
                // switched on.
                Iteration ActionIteration = GetParentIterationInTree(ActionIterationRequest.StaticName, e.Iteration);

                if (ActionIteration != null)
                {
                    actionId = (Guid)ActionIteration.CurrentDataRecord["INTERV_IDT"];
                }
                else
                {
                    Iteration BlockNumberActionIteration = GetParentIterationInTree(BlockNumberActionIterationRequest.StaticName, e.Iteration);

                    if (BlockNumberActionIteration != null)
                    {
                        actionId = (Guid)BlockNumberActionIteration.CurrentDataRecord["IDT_INTERV"];

                        isBlockNumberFilter = true;
                        // A null CODE_ILOT keeps an empty block number with the filter still
                        // active.
                        if (BlockNumberActionIteration.CurrentDataRecord["CODE_ILOT"] != DBNull.Value)
                        {
                            blockNumber = (string)BlockNumberActionIteration.CurrentDataRecord["CODE_ILOT"];
                        }
                    }
                }

                // Recuperation des filtres factorisable
                ActionTotalHarvestFilter filter = new ActionTotalHarvestFilter
                    {
                        ActionId = actionId,
                        BlockNumber = blockNumber,
                        IsBlockNumberFilter = isBlockNumberFilter
                    };

                // Recuperation du catalogue demandeur
                BusinessResult errors = new BusinessResult();

                // On execute la requete qui recupere les donnees
                IDataReader repetition = new DataAccessDalService().LoadActionTotalHarvest(filter, string.Empty, null, errors);
                e.DataSource = repetition;
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }

        /// <summary>
        /// Initalise le cycle paramétré avec les bonnes informations (context, plots ...),
        /// se lance si l'itération associée a un paramètre "Lui-même"
        /// </summary>
        /// <param name="iteration">Itérarion récupérée de l'arborescence des rapports</param>
        /// <param name="idForDataContext">Retourne l'Id utilisé pour récupérer le contexte de la base de donnée pour ce rapport</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // The data-context id is resolved with the same priority as in NeedIterationData:
            // action first, then block-number action.
            Iteration ActionIteration = GetParentIterationInTree(ActionIterationRequest.StaticName, iteration);

            if (ActionIteration != null)
            {
                idForDataContext = (Guid)ActionIteration.CurrentDataRecord["INTERV_IDT"];
            }
            else
            {
                Iteration BlockNumberActionIteration = GetParentIterationInTree(BlockNumberActionIterationRequest.StaticName, iteration);

                if (BlockNumberActionIteration != null)
                {
                    idForDataContext = (Guid)BlockNumberActionIteration.CurrentDataRecord["IDT_INTERV"];
                }
            }

            // Null and empty ids both skip cycle initialisation, so CycleIds keeps its previous
            // value.
            if (!GuidHelper.IsNullOrEmpty(idForDataContext))
            {
                this.InitCycleFromActionId(idForDataContext.Value);
            }
        }

        /// <summary>
        /// Initialise le cycle à partir d'une action
        /// </summary>
        /// <param name="actionId">Id de l'action</param>
        private void InitCycleFromActionId(Guid actionId)
        {
            List<Guid> ids = new List<Guid>();

            // This check is repeated so the method stays correct when it is called with
            // Guid.Empty.
            if (!GuidHelper.IsNullOrEmpty(actionId))
            {
                ids.Add(actionId);
            }

            if (ids.Count > 0)
            {
                this.CycleIds = ids;
            }
        }

        #endregion
    }
}
