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
    public class ActionTotalThirdIterationRequest : IterationRequestBase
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
            get { return "Intervention_total_par_main_oeuvre"; }
        }

        /// <summary>
        /// Retourne le dataReader de cette repetition si c'est cette itération qui est demandée, sinon redirige vers l'itération demandée
        /// </summary>
        /// <param name="sender">expéditeur de la demande</param>
        /// <param name="e">paramètres de la demande</param>
        /// <returns>true si la demande est traitée</returns>
        public override bool NeedIterationData(object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e)
        {
            // This is an ordinal, case-sensitive comparison of the iteration names.
            if (string.Equals(e.Iteration.Name, this.Name))
            {
                // Recuperation des filtres parents
                Guid actionId = Guid.Empty;
                string blockNumber = string.Empty;

                bool isBlockNumberFilter = false;
                // The block-number filter applies only under a block-number action iteration;
                // without one the action id stays Guid.Empty and the filter is off.
                Iteration BlockNumberActionIteration = GetParentIterationInTree(BlockNumberActionIterationRequest.StaticName, e.Iteration);

                if (BlockNumberActionIteration != null)
                {
                    actionId = (Guid)BlockNumberActionIteration.CurrentDataRecord["IDT_INTERV"];

                    isBlockNumberFilter = true;
                    // CODE_ILOT may be DBNull, in which case the block number stays an empty
                    // string while the filter flag is still set.
                    if (BlockNumberActionIteration.CurrentDataRecord["CODE_ILOT"] != DBNull.Value)
                    {
                        blockNumber = (string)BlockNumberActionIteration.CurrentDataRecord["CODE_ILOT"];
                    }
                }

                // Recuperation des filtres factorisable
                ActionTotalThirdFilter filter = new ActionTotalThirdFilter
                    {
                        ActionId = actionId,
                        BlockNumber = blockNumber,
                        IsBlockNumberFilter = isBlockNumberFilter
                    };

                // Recuperation du catalogue demandeur
                BusinessResult errors = new BusinessResult();

                // No ordering clause is passed, so the reader follows the order of the underlying
                // query.
                IDataReader repetition = new DataAccessDalService().LoadActionTotalThird(filter, string.Empty, null, errors);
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
            Iteration BlockNumberActionIteration = GetParentIterationInTree(BlockNumberActionIterationRequest.StaticName, iteration);

            if (BlockNumberActionIteration != null)
            {
                // The action id also serves as the data-context id; it stays null when no
                // block-number parent exists.
                idForDataContext = (Guid)BlockNumberActionIteration.CurrentDataRecord["IDT_INTERV"];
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

            // An empty action id leaves CycleIds unchanged rather than clearing it.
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
