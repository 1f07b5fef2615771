/*
 * Fills the ActionThirds collection of already loaded actions from the PV.ActionSupport_Third
 * table. Load sets the action ids, column list and sort order on a query builder and builds the
 * SQL. It runs that SQL in a data access session tied to the caller's connection and
 * BusinessResult, then hands the rows to Read. Read walks the rows grouped by action, making one
 * ActionThird per distinct third id and one ActionSupportThird per row.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// DAL pour charger les interventions ActionThird
    /// </summary>
    public class ActionThirdDalLoader
    {
        private readonly ActionThirdQueryBuilder _queryBuilder;

        /// <summary>
        /// Connexion
        /// </summary>
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// BusinessResult
        /// </summary>
        public BusinessResult Br { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connect">Connexion du manager d appelant</param>
        /// <param name="br">BusinessResult du manager d appelant</param>
        public ActionThirdDalLoader(ConnectBase connect, BusinessResult br)
        {
            _queryBuilder = new ActionThirdQueryBuilder();
            Connect = connect;
            // Br is shared with the caller and decides whether Load completes the session.
            Br = br;
        }

        /// <summary>
        /// Lit le résultat de la requete SQL
        /// </summary>
        /// <param name="actions">interventions remplies</param>
        /// <param name="reader">resultat de la requete SQL</param>
        private static void Read(Dictionary<Guid, Common.Action.Action> actions, DataAccessReaderResult reader)
        {
            var actionThird = new ActionThird();
            // Starts at Guid.Empty so the first row is treated as a new action.
            Guid currentActionId = Guid.Empty;
            Common.Action.Action action = null;
            // Holds the thirds already seen within the current action, so a third whose rows
            // alternate with another third's is reused instead of being added twice.
            var thirdsById = new Dictionary<Guid, ActionThird>();

            //Chargement des 'Actions'
            while (reader.Read())
            {
                Guid actionId = reader.GetGuidValue("ActionId");

                //Nouvelle intervention ?
                if (actionId != currentActionId)
                {
                    // Relies on the sort by ActionId: each action's rows are contiguous, so its
                    // collection is replaced once. An id missing from actions makes the indexer
                    // throw KeyNotFoundException.
                    action = actions[actionId];
                    action.ActionThirds = new ActionThirdCollection();
                    // A placeholder with an empty ProdFactId, so the previous action's third is
                    // not reused when the next action starts with the same third id.
                    actionThird = new ActionThird { ActionId = actionId };
                    thirdsById.Clear();
                }

                Guid thirdId = reader.GetGuidValue("ThirdId");

                //Nouveau tiers ?
                if (thirdId != actionThird.ProdFactId && thirdsById.TryGetValue(thirdId, out ActionThird knownThird))
                {
                    actionThird = knownThird;
                }
                else if (thirdId != actionThird.ProdFactId)
                {
                    actionThird = new ActionThird
                    {
                        ProdFactId = thirdId,
                        ActionId = actionId,
                        ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportThird>(),
                    };

                    if (action is not null)
                    {
                        action.ActionThirds.Add(actionThird);
                    }

                    thirdsById[thirdId] = actionThird;
                }

                // The Duration column is stored as Quantity and the Quantity column as
                // PieceWorkQuantity, with zero passed as the default for Quantity.
                var actionSupportThird = new ActionSupportThird
                {
                    Quantity = reader.GetValue<decimal>("Duration"),
                    PieceWorkQuantity = reader.GetValue<decimal>("Quantity", decimal.Zero),
                    SupportId = reader.GetGuidValue("SupportId"),
                    ProdFactId = actionThird.ProdFactId
                };

                actionThird.ActionSupportProdFacts.Add(actionSupportThird);

                currentActionId = actionId;
            }
        }

        /// <summary>
        /// Renseigne les différents champs de la requête
        /// </summary>
        private void SetQueriedFields()
        {
            string[] fields =
            [
                "PV.ActionSupport_Third.ActionId ",
                " PV.ActionSupport_Third.ThirdId",
                "PV.ActionSupport_Third.SupportId",
                " PV.ActionSupport_Third.Duration",
                "PV.ActionSupport_Third.Quantity"
            ];

            _queryBuilder.Fields.Add(fields);
        }

        /// <summary>
        /// Charge les interventions
        /// </summary>
        public void Load(Dictionary<Guid, Common.Action.Action> actions)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandlerActionSupport>(Connect, Br))
            {
                // The query is filtered to the dictionary's keys, matching the lookups done in
                // Read.
                _queryBuilder.ActionIds = [.. actions.Keys];
                SetQueriedFields();

                // Ordering by ActionId is required by Read's grouping; SupportOrder sets the order
                // in which supports are added to each third.
                _queryBuilder.SortingFields.Set("PV.ActionSupport_Third.ActionId,PV.ActionSupport_Third.SupportOrder");
                _queryBuilder.Build();

                using (var command = session.CreateSqlCommand(_queryBuilder.Query.ToString()))
                {
                    foreach (SqlParameter parameter in _queryBuilder.Params)
                    {
                        command.Parameters.Add(parameter);
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        Read(actions, reader);
                    }
                }

                // When Br holds an error, Complete is skipped and the session is disposed without
                // completing.
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
