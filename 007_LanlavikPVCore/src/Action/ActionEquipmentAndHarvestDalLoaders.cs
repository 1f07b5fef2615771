/*
 * Loads the equipment and harvest rows that belong to a set of actions and attaches them to the
 * in-memory Action objects. A shared query builder writes one SELECT over a single table, limited
 * to the given action ids and sorted as the loader asks. Each loader sets the fields and sort
 * order, builds the query, copies the built parameters onto a command, reads the rows, and
 * completes the session only when the business result reports success. The equipment loader
 * depends on the row order to group rows; the harvest loader groups by composite keys. After its
 * session closes, the harvest loader fetches harvest movements and their characteristic values and
 * routes them to the matching supports by action, support and harvest ids.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Characteristic;

using Lanlavik.Data.SqlClient;

using Microsoft.Data.SqlClient;

#endregion Usings

namespace Lanlavik.PV.Core.Action
{
    using Action = Lanlavik.PV.Common.Action.Action;

    public partial class ActionDalService
    {
    }

    public class ActionPlotDependencySeed
    {
        #region Properties (public)

        public Guid ActionId { get; set; }
        public Guid SupplyId { get; set; }
        public Guid VarietyId { get; set; }
        public int BotanicalSpeciesId { get; set; }
        public Guid ImageId { get; set; }

        #endregion
    }

    public class ActionPlotDependencyPlot
    {
        #region Properties (public)

        public Guid PlotId { get; set; }

        public Guid SupportId { get; set; }
        public Guid CropId { get; set; }
        public Guid VarietyId { get; set; }
        public string CityId { get; set; }
        public Guid? SoilKindId { get; set; }
        public int PVPlotKindId { get; set; }

        #endregion
    }

    /// <summary>
    /// Writes a query over TableName, limited to ActionIds and ordered by SortingFields. Subclasses
    /// set TableName in their constructor and can override BuildFrom or BuildWhere to add joins or
    /// conditions. TableName, Fields, SortingFields and ActionIds must all be set before Build,
    /// because Build reads each of them.
    /// </summary>
    public class ActionDependencyQueryBuilder
    {
        #region Properties (public)

        public string TableName { get; set; }

        /// <summary>
        /// Internal so that subclasses in this assembly, such as the harvest builder, can add joins
        /// to the same buffer.
        /// </summary>
        internal Lanlavik.PV.Common.QueryBuilderHelper _helper;

        /// <summary>
        /// Exposes the helper's live buffer, so its text is whatever the last Build wrote; read it
        /// only after Build.
        /// </summary>
        public System.Text.StringBuilder Query
        {
            get { return _helper.Sb; }
        }

        public System.Collections.Generic.IList<System.Guid> ActionIds { get; set; }

        public Lanlavik.PV.Common.QueriedExpressionCollection Fields { get; private set; }

        /// <summary>
        /// Parameters collected by the helper while the clauses are written; the loaders copy each
        /// one onto their command.
        /// </summary>
        public List<SqlParameter> Params
        {
            get { return _helper.Params; }
        }

        public Lanlavik.PV.Common.QueriedExpressionCollection SortingFields { get; private set; }

        #endregion

        #region Constructors (public)

        public ActionDependencyQueryBuilder()
        {
            _helper = new Lanlavik.PV.Common.QueryBuilderHelper();
            Fields = new Lanlavik.PV.Common.QueriedExpressionCollection();
            SortingFields = new Lanlavik.PV.Common.QueriedExpressionCollection();
        }

        #endregion

        #region Methods (private)

        private void BuildSelect()
        {
            _helper.SelectClause(Fields);
        }

        #endregion

        #region Methods (protected)

        protected virtual void BuildFrom()
        {
            _helper.FromClause(TableName);
        }

        protected virtual void BuildWhere()
        {
            _helper.WhereClause(TableName);
            // Restricts rows to those whose ActionId is one of ActionIds.
            _helper.WhereCondition(TableName, "ActionId", ActionIds, false);
        }

        #endregion

        private void BuildOrderBy()
        {
            _helper.OrderByClause(SortingFields);
        }

        #region Methods (public)

        /// <summary>
        /// Reset clears the text of any earlier build so the builder can be reused. The clauses are
        /// appended in SQL order: select, from, where, order by. Calling them in any other order
        /// would produce an invalid statement.
        /// </summary>
        public void Build()
        {
            _helper.Reset();

            BuildSelect();
            BuildFrom();
            BuildWhere();
            BuildOrderBy();
        }

        #endregion
    }

    /// <summary>
    /// For each action that has rows, replaces its ActionEquipments with a new collection. The
    /// collection holds one equipment per run of rows with the same EquipmentId, and each equipment
    /// holds one support entry per row.
    /// </summary>
    public class ActionEquipmentDalLoader
    {
        private readonly ActionEquipmentQueryBuilder _queryBuilder;
        public Lanlavik.Data.ConnectBase Connect { get; set; }
        public Lanlavik.Data.BusinessResult Br { get; private set; }
        public ActionEquipmentDalLoader(Lanlavik.Data.ConnectBase connect, Lanlavik.Data.BusinessResult br)
        {
            _queryBuilder = new ActionEquipmentQueryBuilder();
            Connect = connect;
            Br = br;
        }
        /// <summary>
        /// Groups consecutive rows only, so it relies on Load sorting by ActionId. A new action id
        /// always starts a fresh collection, so rows for one action that were split apart would
        /// overwrite the earlier group. Equipment is grouped the same way: within an action sorted
        /// by SupportOrder, rows with EquipmentIds E1, E2, E1 produce three equipment entries, and
        /// the last of them repeats E1.
        /// </summary>
        private static void Read(Dictionary<Guid, Action> actions, DataAccessReaderResult reader)
        {
            ActionEquipment equipment = new ActionEquipment();
            Guid prevActionId = Guid.Empty;
            Action action = null;
            while (reader.Read())
            {
                Guid actionId = reader.GetGuidValue("ActionId");
                if (actionId != prevActionId)
                {
                    // Throws KeyNotFoundException for an action id missing from the dictionary;
                    // the WHERE clause on the same keys keeps the rows within it.
                    action = actions[actionId];
                    action.ActionEquipments = new ActionEquipmentCollection();
                    // Starting a fresh equipment object for each new action stops the EquipmentId
                    // check below from matching the previous action's last equipment. An equipment
                    // that appears under two consecutive actions therefore still gets its own
                    // entry under each.
                    equipment = new ActionEquipment
                    {
                        ActionId = actionId,
                    };
                }

                // EquipmentId assignation
                Guid equipmentId = reader.GetGuidValue("EquipmentId");
                if (equipmentId != equipment.ProdFactId)
                {
                    equipment = new ActionEquipment();
                    equipment.ProdFactId = equipmentId;
                    equipment.ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportEquipment>();
                    equipment.ActionId = actionId;
                    // The null-conditional covers a first row whose ActionId is empty, where
                    // prevActionId still matches and no action has been looked up yet.
                    action?.ActionEquipments.Add(equipment);
                }

                // ActionSupportEquipment filling
                ActionSupportEquipment support = new ActionSupportEquipment();
                // The Duration column is stored as the support's quantity.
                support.Quantity = reader.GetValue<decimal>("Duration");
                support.SupportId = reader.GetGuidValue("SupportId");
                support.ProdFactId = equipment.ProdFactId;
                // The support id is generated in memory, so it differs every time the data is
                // loaded.
                support.ActionSupportProdFactId = Guid.NewGuid();
                equipment.ActionSupportProdFacts.Add(support);
                prevActionId = actionId;
            }
        }

        private void SetQueriedFields()
        {
            _queryBuilder.Fields.Add(
                "PV.ActionSupport_Equipment.ActionId "
                , " PV.ActionSupport_Equipment.EquipmentId"
                , "PV.ActionSupport_Equipment.SupportId"
                , " PV.ActionSupport_Equipment.Duration"
            );
        }
        /// <summary>
        /// The sort by ActionId, then SupportOrder, is what Read's grouping depends on. The session
        /// is completed only when Br reports success.
        /// </summary>
        public void Load(Dictionary<Guid, Action> actions)
        {
            using (DataAccessSession<SqlDataExceptionHandlerActionSupport> session = new DataAccessSession<SqlDataExceptionHandlerActionSupport>(Connect, Br))
            {
                _queryBuilder.ActionIds = actions.Keys.ToList();
                SetQueriedFields();
                _queryBuilder.SortingFields.Set("PV.ActionSupport_Equipment.ActionId,PV.ActionSupport_Equipment.SupportOrder");
                _queryBuilder.Build();
                using (DataAccessCommand command = session.CreateSqlCommand(_queryBuilder.Query.ToString()))
                {
                    foreach (SqlParameter param in _queryBuilder.Params)
                    {
                        command.Parameters.Add(param);
                    }
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        Read(actions, reader);
                    }
                }
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
    public class ActionEquipmentQueryBuilder : ActionDependencyQueryBuilder
    {
        public ActionEquipmentQueryBuilder()
        {
            // This table name is used for the FROM clause, for the WHERE condition and in the
            // field and sort names set by the loader.
            TableName = "PV.ActionSupport_Equipment";
        }
    }
    /// <summary>
    /// Attaches harvests and their supports to actions, then attaches harvest movements to the
    /// supports and characteristic values to the movements. Harvests are grouped by an (action,
    /// harvest) key held in a dictionary, so unlike the equipment loader, the row order only
    /// affects the order of supports within a harvest.
    /// </summary>
    public class ActionHarvestDalLoader
    {
        private readonly ActionHarvestQueryBuilder _queryBuilder;
        /// <summary>
        /// Index of every support read, keyed by action, support and harvest. It outlives Read so
        /// that LoadHarvestMovement can route each movement to its support. Add throws
        /// ArgumentException on a repeated key, including when a second Load reads the same rows.
        /// </summary>
        private readonly Dictionary<IdxActionSupportHarvest, ActionSupportHarvest> _actionSupportHarvests;

        public Lanlavik.Data.ConnectBase Connect { get; set; }
        public Lanlavik.Data.BusinessResult Br { get; private set; }
        public Lanlavik.PV.Common.Action.ActionFilter Filter { get; set; }
        public Dictionary<Guid, decimal> UnitConversions { get; set; }

        public ActionHarvestDalLoader(Lanlavik.Data.ConnectBase connect, Lanlavik.Data.BusinessResult br)
        {
            _queryBuilder = new ActionHarvestQueryBuilder();
            _actionSupportHarvests = new Dictionary<IdxActionSupportHarvest, ActionSupportHarvest>();
            Connect = connect;
            Br = br;
        }
        private void Read(Dictionary<Guid, Action> actions, DataAccessReaderResult reader)
        {
            Dictionary<IdxActionHarvest, ActionHarvest> actionHarvests = new Dictionary<IdxActionHarvest, ActionHarvest>();

            while (reader.Read())
            {
                Guid actionId = reader.GetGuidValue("ActionId");
                Action action = actions[actionId];
                // Keeps any harvest collection the action already has and creates one only when it
                // is missing.
                action.ActionHarvests ??= new ActionHarvestCollection();

                Guid harvestId = reader.GetGuidValue("HarvestId");
                Guid unitId = reader.GetGuidValue("UnitId");

                // Read from db
                IdxActionHarvest idx = new IdxActionHarvest(action.Id, harvestId);
                actionHarvests.TryGetValue(idx, out ActionHarvest harvest);

                // The first row for an (action, harvest) pair creates the harvest and adds it to
                // the action; later rows reuse it.
                if (harvest == null)
                {
                    harvest = new ActionHarvest
                    {
                        ProdFactId = harvestId,
                        ActionId = actionId
                    };
                    // When the new harvest has no unit, it takes the unit of the row that created
                    // it. Later rows set their unit only on their own support.
                    if (harvest.UnitId.IsNullOrEmpty())
                    {
                        harvest.UnitId = unitId;
                    }
                    harvest.ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportHarvest>();
                    actionHarvests[idx] = harvest;

                    action.ActionHarvests.Add(harvest);
                }

                ActionSupportHarvest support = new ActionSupportHarvest
                {
                    UnitId = unitId,
                    SupportId = reader.GetGuidValue("SupportId"),
                    ProdFactId = harvest.ProdFactId
                };

                // The key matches the triple used in LoadHarvestMovement, so a movement finds its
                // support only when all three ids agree.
                IdxActionSupportHarvest idx2 = new IdxActionSupportHarvest(action.Id, support.SupportId, harvest.ProdFactId);
                _actionSupportHarvests.Add(idx2, support);

                harvest.ActionSupportProdFacts.Add(support);
            }
        }

        private void SetQueriedFields()
        {
            _queryBuilder.Fields.Add(
                "PV.ActionSupport_Harvest.ActionId",
                "PV.ActionSupport_Harvest.HarvestId",
                "PV.ActionSupport_Harvest.SupportId",
                "PV.ActionSupport_Harvest.UnitId"
                );
        }
        /// <summary>
        /// Movements are loaded after the session is disposed, by separate loaders using the same
        /// connection and business result. They are loaded only when at least one support row was
        /// read.
        /// </summary>
        public void Load(Dictionary<Guid, Action> actions)
        {
            using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(Connect, Br))
            {
                _queryBuilder.ActionIds = actions.Keys.ToList();
                SetQueriedFields();
                _queryBuilder.SortingFields.Set("PV.ActionSupport_Harvest.ActionId, PV.ActionSupport_Harvest.SupportOrder");
                _queryBuilder.Build();
                using (DataAccessCommand command = session.CreateSqlCommand(_queryBuilder.Query.ToString()))
                {
                    foreach (SqlParameter param in _queryBuilder.Params)
                    {
                        command.Parameters.Add(param);
                    }
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        Read(actions, reader);
                    }
                }
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
            if (_actionSupportHarvests.Any())
            {
                LoadHarvestMovement(actions);
                // Characteristic values are fetched only when at least one movement was matched to
                // a support.
                if (_actionSupportHarvests.SelectMany(i => i.Value.HarvestMovements).Any())
                {
                    LoadCharacteristicValue(_actionSupportHarvests.SelectMany(i => i.Value.HarvestMovements));
                }
            }
        }

        /// <summary>
        /// Sends the distinct movement ids in one request. It asks for full detail unless the
        /// filter's level is Summary; a null Filter counts as not Summary, so detail is requested.
        /// Movements with no entry in the result keep their current CharacteristicValues.
        /// </summary>
        private void LoadCharacteristicValue(IEnumerable<HarvestMovement> movements)
        {
            Dictionary<Guid, List<CharacteristicValue>> characteristics = new HarvestMovementDalLoader(Br, Connect).LoadCharacteristicValues(
                               new HashSet<Guid>(movements.Select(i => i.Id)),
                               (Filter?.FilterInfoLevels != FilterInfoLevels.Summary)
                         );
            // A null or empty result leaves every movement unchanged.
            if (characteristics == null || !characteristics.Any()) { return; }
            foreach (HarvestMovement movement in movements)
            {
                if (characteristics.TryGetValue(movement.Id, out List<CharacteristicValue> values))
                {
                    movement.CharacteristicValues = values;
                }
            }
        }

        /// <summary>
        /// Loads the movements of every action in the dictionary, passing on the caller's info
        /// level when a Filter is set. Each movement is matched by its action, support and harvest
        /// ids; movements with no matching support are dropped.
        /// </summary>
        private void LoadHarvestMovement(Dictionary<Guid, Action> actions)
        {
            HarvestMovementFilter harvestMovementFilter = new HarvestMovementFilter()
            {
                ActionIds = actions.Keys.ToList<Guid>()
            };
            if (Filter != null)
            {
                harvestMovementFilter.FilterInfoLevels = Filter.FilterInfoLevels;
            }
            foreach (HarvestMovement item in new HarvestMovementDalLoader(Br, Connect).Load(harvestMovementFilter))
            {
                IdxActionSupportHarvest idx = new IdxActionSupportHarvest(item.ActionId, item.SupportId, item.HarvestId);
                _actionSupportHarvests.TryGetValue(idx, out ActionSupportHarvest support);
                support?.HarvestMovements.Add(item);
            }
        }
    }
    /// <summary>
    /// Value key over three Guids. Equality compares each Guid and the hash combines all three
    /// through a Tuple, so two keys built from the same ids find the same dictionary entry.
    /// </summary>
    struct IdxActionSupportHarvest
    {
        readonly Guid _actionId;
        readonly Guid _supportId;
        readonly Guid _harvestId;
        public IdxActionSupportHarvest(Guid actionId, Guid supportId, Guid harvestId)
        {
            _actionId = actionId;
            _supportId = supportId;
            _harvestId = harvestId;
        }
        public override int GetHashCode()
        {
            return Tuple.Create(_actionId, _supportId, _harvestId).GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return obj is IdxActionSupportHarvest harvest && _actionId.Equals(harvest._actionId)
                && _supportId.Equals(harvest._supportId) && _harvestId.Equals(harvest._harvestId);
        }
    }
    /// <summary>
    /// Same pattern as the three-part key, over an action and a harvest, used to group rows into
    /// harvests within one Read.
    /// </summary>
    struct IdxActionHarvest
    {
        readonly Guid _actionId;
        readonly Guid _harvestId;
        public IdxActionHarvest(Guid actionId, Guid harvestId)
        {
            _actionId = actionId;
            _harvestId = harvestId;
        }
        public override int GetHashCode()
        {
            return Tuple.Create(_actionId, _harvestId).GetHashCode();
        }
        public override bool Equals(object obj)
        {
            return obj is IdxActionHarvest harvest && _actionId.Equals(harvest._actionId)
                && _harvestId.Equals(harvest._harvestId);
        }
    }
    /// <summary>
    /// Left-joins PV.ActionHarvest on both HarvestId and ActionId. Every selected field comes from
    /// PV.ActionSupport_Harvest, so support rows are returned even when no ActionHarvest row
    /// matches.
    /// </summary>
    public class ActionHarvestQueryBuilder : ActionDependencyQueryBuilder
    {
        public ActionHarvestQueryBuilder()
        {
            TableName = "PV.ActionSupport_Harvest";
        }
        protected override void BuildFrom()
        {
            base.BuildFrom();
            _helper.Join(2, Lanlavik.PV.Common.QueryBuilderJoinTypes.Left, "PV.ActionSupport_Harvest", new List<string> { "HarvestId", "ActionId" }, "PV.ActionHarvest", new List<string> { "HarvestId", "ActionId" });
        }
    }
}
