/*
 * Provides the per-supply totals of one action to a report. InitCycleWithParameters runs first. It
 * finds the action id in the report tree and returns it for the data context, keeps the farm id
 * and a (supply, crop) pair read from surrounding iterations, and sets CycleIds from a
 * domain-restricted query on PV.ActionSupply. NeedIterationData combines these shared fields with
 * values read at print time: the supply from the stock price iteration or a block number, the
 * harvest year parameter and the first selected or cycle action id. It then loads the rows through
 * DataAccessDalService, ordered by the iteration's sort descriptions.
 */
namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    using Lanlavik.Data;
    using Lanlavik.Data.FormatState;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Engine.DataAccess;
    using Lanlavik.PV.Engine.Printing.DalFilters;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.Reporting.Data;
    using Lanlavik.Reporting.Data.ReportDescription;
    using Microsoft.Data.SqlClient;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    
    /// <summary>
    /// Répétition de gestion des interventions
    /// </summary>
    public class ActionTotalSupplyIterationRequest : IterationRequestBase
    {
        #region Attributes

        /// <summary>
        /// Set from the Farm iteration's EXPLOIT_IDT in InitCycleWithParameters and passed in the
        /// filter; null when no Farm iteration is found.
        /// </summary>
        private Guid? _farmId;
        /// <summary>
        /// Supply id and crop id read from the current row of the ActionCropTotalSupply iteration;
        /// the crop part is null when IDCULTURE is DBNull, and the whole pair stays null when that
        /// iteration is absent.
        /// </summary>
        private Tuple<Guid, Guid?> _supplyIdAndCropId;

        #endregion

        #region Properties

        /// <summary>
        /// Retourne le nom statique de l'itération
        /// </summary>
        public static string StaticName
        {
            get { return "Intervention_total_par_appros"; }     // Rappel : Le nom doit correspondre à un Code de filtre xml : NomArbre:_ParametrageDate
        }

        /// <summary>
        /// Retourne le nom de l'itération
        /// </summary>
        public override string Name
        {
            get { return ActionTotalSupplyIterationRequest.StaticName; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Retourne le dataReader de cette repetition si c'est cette itération qui est demandée, sinon redirige vers l'itération demandée
        /// </summary>
        /// <param name="sender">expéditeur de la demande</param>
        /// <param name="e">paramètres de la demande</param>
        /// <returns>true si la demande est traitée</returns>
        public override bool NeedIterationData(object sender, Lanlavik.Reporting.Data.Behaviors.Request.NeedIterationDataEventArgs e)
        {
            // The match is ordinal and case-sensitive; any other name is forwarded below.
            if (string.Equals(e.Iteration.Name, this.Name))
            {
                // The names of the fields the report lays out are passed to the data layer as
                // UsedFields.
                List<string> existingFields = new List<string>();

                foreach (Field field in e.Iteration.Fields)
                {
                    existingFields.Add(field.Name);
                }

                // Recuperation des filtres parents
                string blockNumber = string.Empty;

                bool isBlockNumberFilter = false;
                // Stays null unless an Action parent exists and the stock price iteration row
                // holds a non-null IDT_APPRO.
                Guid? supplyId = new Nullable<Guid>();

                // The supply filter and the block number filter are exclusive: the block number
                // iteration is only looked up when no Action parent is found.
                Iteration actionCropParentIteration = GetParentIterationInTree(ActionIterationRequest.StaticName, e.Iteration);

                if (actionCropParentIteration != null)
                {
                    Iteration supplyIteration = GetIterationInTree(ItemStockPriceSupplyIterationRequest.StaticName, e.Iteration);

                    if (supplyIteration != null)
                    {
                        supplyId = supplyIteration.CurrentDataRecord["IDT_APPRO"] != DBNull.Value
                                       ? (Guid?)supplyIteration.CurrentDataRecord["IDT_APPRO"]
                                       : null;
                    }
                }
                else
                {
                    Iteration BlockNumberActionIteration = GetParentIterationInTree(BlockNumberActionIterationRequest.StaticName, e.Iteration);

                    if (BlockNumberActionIteration != null)
                    {
                        // The block number filter is switched on even when CODE_ILOT is DBNull;
                        // blockNumber then stays an empty string.
                        isBlockNumberFilter = true;
                        if (BlockNumberActionIteration.CurrentDataRecord["CODE_ILOT"] != DBNull.Value)
                        {
                            blockNumber = (string)BlockNumberActionIteration.CurrentDataRecord["CODE_ILOT"];
                        }
                    }
                }

                // Recuperation du filtre année de recolte
                Guid harvestYearId = Guid.Empty;

                // Without iteration parameters the harvest year filter is Guid.Empty.
                if (this.IterationParameters != null)
                {
                    harvestYearId = ((ActionTotalSupplyIterationParameters)this.IterationParameters).HarvestYearId;
                }

                // We decided in ALLTIDEV-5140 that, for now, we would choose the first (and only) action
                Guid actionId = Guid.Empty;
                // Selected ids take precedence over cycle ids: with SelectedIds [A, B] and
                // CycleIds [C], the action is A; CycleIds is only read when SelectedIds is null or
                // empty.
                if (this.SelectedIds.IsNotNullOrEmpty())
                {
                    actionId = this.SelectedIds[0];
                }
                else
                {
                    if (this.CycleIds.IsNotNullOrEmpty())
                    {
                        actionId = CycleIds[0];
                    }
                }

                // With no action id, true is returned without setting e.DataSource.
                if (GuidHelper.IsNullOrEmpty(actionId))
                {
                    return true;
                }

                // Recuperation des filtres factorisable
                ActionTotalSupplyFilter filter = new ActionTotalSupplyFilter
                    {
                        ActionId = actionId,
                        BlockNumber = blockNumber,
                        HarvestYearId = harvestYearId,
                        IsBlockNumberFilter = isBlockNumberFilter,
                        SupplyId = supplyId,
                        UsedFields = existingFields,
                        FarmId = _farmId,
                        SupplyIdAndCropId = _supplyIdAndCropId
                    };

                // Recuperation du catalogue demandeur
                BusinessResult errors = new BusinessResult();
                
                // Cycle ordering
                List<SortedColumn> sortedColumns = null;

                // No pre-sorted columns are passed, so the ORDER BY text comes only from the
                // iteration's sort descriptions.
                string orderByClauseWithoutOrderKeyword = GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this);

                // On execute la requete qui recupere les donnees
                IDataReader repetition = new DataAccessDalService().LoadActionTotalSupply(filter, orderByClauseWithoutOrderKeyword, null, errors);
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
            // The id search order is described on GetIdForDataContext; the same id also seeds
            // CycleIds at the end of this method.
            idForDataContext = GetIdForDataContext(iteration);

            Iteration farmParentIteration = GetIterationInTree(FarmIterationRequest.StaticName, iteration);

            if (farmParentIteration != null)
            {
                _farmId = (Guid?)farmParentIteration.CurrentDataRecord["EXPLOIT_IDT"];
            }

            Iteration actionCropParentIteration = GetIterationInTree(ActionCropTotalSupplyIterationRequest.StaticName, iteration);

            if (actionCropParentIteration != null)
            {
                Guid? cropId = null;
                object cropIdFromDb = actionCropParentIteration.CurrentDataRecord["IDCULTURE"];
                // A DBNull crop is kept as null, while IDAPPRO on the next line is cast directly
                // and must hold a Guid.
                if (cropIdFromDb != DBNull.Value) cropId = (Guid)cropIdFromDb;

                Guid supplyId = (Guid)actionCropParentIteration.CurrentDataRecord["IDAPPRO"];
                this._supplyIdAndCropId = Tuple.Create(supplyId, cropId);
            }

            // When no action id is found, CycleIds is left as it was.
            if (idForDataContext != null)
            {
                this.InitCycleFromActionId(idForDataContext.Value);
            }
        }

        /// <summary>
        /// Gets value for IdForDataContext from an iteration
        /// </summary>
        /// <param name="iteration"> Target iteration</param>
        /// <returns>Value for IdForDataContext</returns>
        private static Guid? GetIdForDataContext(Iteration iteration)
        {
            // Lookups are tried in order: an Action parent (INTERV_IDT), then a BlockNumberAction
            // parent (IDT_INTERV), then an Action iteration anywhere in the tree. The first one
            // found wins.
            Iteration actionCropParentIteration = GetParentIterationInTree(ActionIterationRequest.StaticName, iteration);

            if (actionCropParentIteration != null)
            {
                return (Guid)actionCropParentIteration.CurrentDataRecord["INTERV_IDT"];
            }

            Iteration BlockNumberActionParentIteration = GetParentIterationInTree(BlockNumberActionIterationRequest.StaticName, iteration);

            if (BlockNumberActionParentIteration != null)
            {
                return (Guid)BlockNumberActionParentIteration.CurrentDataRecord["IDT_INTERV"];
            }

            // This last fallback uses GetIterationInTree rather than the parent lookup, so it can
            // find an Action iteration that is not an ancestor.
            actionCropParentIteration = GetIterationInTree(ActionIterationRequest.StaticName, iteration);

            if (actionCropParentIteration != null)
            {
                return (Guid)actionCropParentIteration.CurrentDataRecord["INTERV_IDT"];
            }

            // Null makes InitCycleWithParameters skip the cycle setup.
            return null;
        }

        /// <summary>
        /// Initialise le cycle à partir d'une action
        /// </summary>
        /// <param name="actionId">Id de l'action</param>
        private void InitCycleFromActionId(Guid actionId)
        {
            List<Guid> ids = new List<Guid>();
            var connect = this.Connect;

            try
            {
                // Recupere les interventions qui correspondent
                const string Sql = @"SELECT PV.ActionSupply.ActionId AS INTERV_IDT
                                       FROM
                                            PV.ActionSupply 
                                       WHERE
                                            PV.ActionSupply.DomainId = @DomainId AND PV.ActionSupply.ActionId = @ActionId ";

                var sqlCommand = connect.CreateSqlCommand(Sql);
                // Parameters are cleared before the domain and action parameters are added.
                sqlCommand.Parameters.Clear();
                // The domain parameter limits the query to rows of the current domain.
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                using (SqlDataReader directReader = sqlCommand.ExecuteReader())
                {
                    // One id is added per matching PV.ActionSupply row and the query has no
                    // DISTINCT, so an action with three supply rows gives the same id three times
                    // in CycleIds.
                    while (directReader.Read())
                    {
                        ids.Add(SqlQueryService.GetGuidFromDataReader(directReader, "INTERV_IDT"));
                    }

                    directReader.Close();
                }
            }
            catch (Exception exception)
            {
                // After an exception, ids keeps whatever was read before the failure, and those
                // ids are still used below.
                new IterationExceptionHandler().Analyze(exception, this);
            }

            // When the action has no supply rows, CycleIds keeps its previous value.
            if (ids.Count > 0)
            {
                this.CycleIds = ids;
            }
        }

        #endregion
    }
}
