/*
 * Loads the supply rows of a set of already loaded actions and attaches them to each action as
 * ActionSupply objects, each holding one ActionSupportSupply per support row with its quantity and
 * fertilizer element values. Load gives the query builder the action ids, the column list and a
 * sort order, builds and runs the query, then hands the reader to Read. Read depends on all rows
 * of one action arriving together, which the leading ActionId sort key provides. When
 * UnitConversions is set and the filter is absent or in DisplayArableArea mode, quantities and
 * fertilizer contents are converted from the reference unit. The session is completed only when Br
 * reports success.
 */
using Lanlavik.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Fertilizing;

namespace Lanlavik.PV.Core.Action
{
    public class ActionSupplyDalLoader
    {
        #region FIELDS

        /// <summary>
        /// Receives the action ids, columns and sort order that Load sets before building and
        /// running the query.
        /// </summary>
        private readonly ActionSupplyQueryBuilder _queryBuilder;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Connection
        /// </summary>
        public Lanlavik.Data.ConnectBase Connect { get; set; }

        /// <summary>
        /// BusinessResult
        /// </summary>
        public Lanlavik.Data.BusinessResult Br { get; private set; }

        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>
        /// The filter.
        /// </value>
        public ActionFilter Filter { get; set; }


        /// <summary>
        /// Gets or sets the unit conversions.
        /// </summary>
        /// <value>
        /// The unit conversions.
        /// </value>
        public Dictionary<Guid, decimal> UnitConversions { get; set; }

        #endregion

        #region CTOR

        /// <summary>
        /// Filter and UnitConversions stay null until the caller sets them, and a null
        /// UnitConversions turns off all unit conversion in Read.
        /// </summary>
        public ActionSupplyDalLoader(Lanlavik.Data.ConnectBase connect, Lanlavik.Data.BusinessResult br)
        {
            _queryBuilder = new ActionSupplyQueryBuilder();
            Connect = connect;
            Br = br;
        }
        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Maps each reader row, which is one supply on one support of one action, onto the actions
        /// dictionary. Every ActionId read must be a key in actions, or the dictionary indexer
        /// throws KeyNotFoundException.
        /// </summary>
        private void Read(Dictionary<Guid, Common.Action.Action> actions, DataAccessReaderResult reader)
        {
            ActionSupply actionSupply;
            Guid prevActionId = Guid.Empty;
            Common.Action.Action action = null;
            // Per-action lookup from SupplyId to the ActionSupply already created, so that several
            // support rows of the same supply share one object.
            Dictionary<Guid, ActionSupply> actionSupplies = new Dictionary<Guid, ActionSupply>();

            while (reader.Read())
            {
                var currentActionId = reader.GetGuidValue("ActionId");
                // Because rows are sorted by ActionId, a change of id marks the start of a new
                // action's rows; its ActionSupplies is replaced, dropping anything attached
                // before, and the supply lookup is reset.
                if (currentActionId != prevActionId)
                {
                    action = actions[currentActionId];
                    action.ActionSupplies = new ActionSupplyCollection();
                    actionSupplies = new Dictionary<Guid, ActionSupply>();
                }

                Guid supplyId = reader.GetGuidValue("SupplyId");

                // Example: rows (A, S1, support 1), (A, S1, support 2), (A, S2, support 1) give
                // action A two ActionSupply objects, S1 with two support entries and S2 with one.
                if (actionSupplies.ContainsKey(supplyId))
                    actionSupply = actionSupplies[supplyId];
                else
                {
                    
                    // Supply-level columns are taken from the first row seen for this supply;
                    // later rows of the same supply only add support-level values.
                    actionSupply = new ActionSupply();
                    actionSupply.ActionSupplyBatchNumberIds = new System.Collections.Generic.List<Guid>();
                    actionSupply.ProdFactId = supplyId;
                    
                    actionSupply.Pmg = reader.GetNullableValue<decimal>("Pmg");
                    actionSupply.TargetId = reader.GetNullableValue<Guid>("TargetId");
                    actionSupply.TreatmentKindId = reader.GetNullableValue<Guid>("TreatmentKindId");
                    actionSupply.Comment = reader.GetStringValue("Comment");
                    actionSupply.FertilizerApplicationMethodId = reader.GetNullableValue<short>("FertilizerApplicationMethodId");
                    actionSupply.R10Waste = reader.GetStringValue("R10Waste");
                    actionSupply.SludgeApplication = reader.GetNullableBoolValue("SludgeApplication", "ES");
                    actionSupply.ProducerId = reader.GetNullableValue<Guid>("ProducerId");
                    actionSupply.TreatmentOriginId = reader.GetNullableValue<short>("TreatmentOriginId");
                    actionSupply.TreatmentDate = reader.GetNullableValue<DateTime>("TreatmentDate");
                    actionSupply.EffluentTreatmentId = reader.GetNullableValue<short>("EffluentTreatmentId");
                    actionSupply.DelayAfterApplication = reader.GetNullableValue<int>("DelayAfterApplication");
                    
                    actionSupply.ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportSupply>();
                    actionSupply.ActionId = currentActionId;
                    if (action != null)
                        action.ActionSupplies.Add(actionSupply);
                    
                    actionSupplies.Add(supplyId, actionSupply);
                }

                var actionSupportSupply = new ActionSupportSupply();
                Guid supplyUnitId=reader.GetGuidValue("UnitId");
                // Quantity is read as a non-nullable decimal and wrapped, because the conversion
                // takes and returns a nullable value.
                var quantity = new decimal?(reader.GetValue<decimal>("Quantity"));
                // Conversion applies when UnitConversions is set and either no filter is given or
                // its mode is DisplayArableArea; it depends only on loader state, so every row
                // gets the same answer.
                var isDisplayArableArea = ((this.Filter == null || Filter.UnitConversionMode == Lanlavik.PV.Common.List.Unit.UnitConversionMode.DisplayArableArea) && this.UnitConversions != null);
                if (isDisplayArableArea)
                {
                    quantity = CommonUnitRuleDalService.ConvertFromReferenceUnit(supplyUnitId, quantity, UnitConversions);
                }

                // A null result from the conversion is stored as a quantity of zero.
                if (quantity != null)
                {
                    actionSupportSupply.Quantity = quantity.Value;
                }
                else
                {
                    actionSupportSupply.Quantity = new decimal(0);
                }
				
				
                actionSupportSupply.UnitId = supplyUnitId;
                actionSupportSupply.SupportId = reader.GetGuidValue("SupportId");
                actionSupportSupply.ProdFactId = actionSupply.ProdFactId;


                // Fertilizer contents are converted with the supply kind's ComponentDataUnitId,
                // while the quantity above uses the supply's own UnitId.
                var compDataUnitId = reader.GetGuidValue("ComponentDataUnitId");
                // Column names are built as a prefix followed by the element code, such as
                // ActionOrganicIntakeDose plus the code; they correspond to the columns added from
                // the same templates in SetQueriedFields.
                foreach (Lanlavik.PV.Common.Fertilizing.FertiElements fertiElement in FertilizingHelper.GetAllFertiElements())
                {
                    string fertiCode = FertilizingHelper.GetFertiElementCode(fertiElement);
                    
                    ActionRule.SetOrganicActionIntakeDose(fertiElement, actionSupportSupply, reader.GetNullableValue<decimal>(string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}{1}", "ActionOrganicIntakeDose", fertiCode)));
                    ActionRule.SetMineralActionIntakeDose(fertiElement, actionSupportSupply, reader.GetNullableValue<decimal>(string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}{1}", "ActionMineralIntakeDose", fertiCode)));
                    ActionRule.SetFertilizerEquivalenceCoeff(fertiElement, actionSupportSupply, reader.GetNullableValue<decimal>(string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}{1}", "FertilizerEquivalenceCoeff", fertiCode)));
                    var fertiContent = reader.GetNullableValue<decimal>(string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}{1}{2}", "Fertilizer", fertiCode, "Content"));
					// Only contents go through the conversion; intake doses and equivalence
					// coefficients are stored as read, and null contents stay null.
					if(isDisplayArableArea && fertiContent.HasValue)
                    	fertiContent = CommonUnitRuleDalService.ConvertFromReferenceUnit(compDataUnitId, fertiContent, UnitConversions);
                    
                    ActionRule.SetFertilizerContent(fertiElement, actionSupportSupply, fertiContent);
                }
                actionSupportSupply.UseApparentCoeffN = reader.GetNullableValue<decimal>("UseApparentCoeffN");
                actionSupportSupply.RemainsAfterWinterCoef = reader.GetNullableValue<decimal>("RemainsAfterWinterCoef");
                actionSupportSupply.AutumnAppCoeffUse = reader.GetNullableValue<decimal>("AutumnAppCoeffUse");
                actionSupportSupply.NeutralizingContentCa = reader.GetNullableValue<decimal>("NeutralizingContentCa");
                actionSupportSupply.IntakeDoseBeforeWinterN = reader.GetNullableValue<decimal>("IntakeDoseBeforeWinterN");
                actionSupportSupply.Persistence = reader.GetNullableValue<int>("Persistence");
                // Unlike the other support values, which stay nullable, a null
                // PostTreatmentQuantity is stored as zero.
                actionSupportSupply.PostTreatmentQuantity = reader.GetNullableValue<decimal>("PostTreatmentQuantity")?? 0;
                
                actionSupply.ActionSupportProdFacts.Add(actionSupportSupply);

                // Remembering this row's action lets the next row detect where the action changes.
                prevActionId = currentActionId;
            }
        }

        #endregion

        /// <summary>
        /// Adds the query columns to the builder. The four templates are expanded by
        /// ActionRule.ConcatFertiElement into one comma-separated string, which is split and
        /// stripped of empty entries before being added.
        /// </summary>
        private void SetQueriedFields()
        {
            var fertiElements = ActionRule.ConcatFertiElement(new List<string>
            {
                "PV.ActionSupport_Supply.ActionOrganicIntakeDose{0}",
                "PV.ActionSupport_Supply.ActionMineralIntakeDose{0}",
                "PV.ActionSupport_Supply.FertilizerEquivalenceCoeff{0}",
                "PV.ActionSupport_Supply.Fertilizer{0}Content"
            }).Split(',');

            var newComponentPropertyNames = fertiElements.Where(item => !Lanlavik.Data.EnumerableHelper.IsNullOrEmpty(item)).ToArray();

            // Each column named here is read by its short name in Read, so the two lists must be
            // kept in step.
            _queryBuilder.Fields.Add(
                "PV.ActionSupport_Supply.ActionId",
                "PV.ActionSupport_Supply.SupplyId",
                "PV.ActionSupply.TargetId",
                "PV.ActionSupply.TreatmentKindId",
                "PV.ActionSupply.Pmg",
                "PV.ActionSupply.Comment",
                "PV.ActionSupport_Supply.SupportId",
                "PV.ActionSupport_Supply.Quantity",
                "PV.Supply.UnitId",
                "PV.ActionSupport_Supply.RemainsAfterWinterCoef",
                "PV.ActionSupport_Supply.AutumnAppCoeffUse",
                "PV.ActionSupport_Supply.UseApparentCoeffN",
                "PV.ActionSupport_Supply.NeutralizingContentCa",
                "PV.ActionSupport_Supply.IntakeDoseBeforeWinterN",
                "PV_System.SupplyKind.ComponentDataUnitId",
                "PV.ActionSupply.FertilizerApplicationMethodId",
                "PV.ActionSupply.R10Waste",
                "PV.ActionSupply.SludgeApplication",
                "PV.ActionSupply.ProducerId",
                "PV.ActionSupport_Supply.Persistence",
                "PV.ActionSupply.TreatmentOriginId",
                "PV.ActionSupply.TreatmentDate",
                "PV.ActionSupply.EffluentTreatmentId",
                "PV.ActionSupport_Supply.PostTreatmentQuantity",
                "PV.ActionSupply.DelayAfterApplication"
                );


            _queryBuilder.Fields.Add(newComponentPropertyNames);
        }

        #region PUBLIC METHODS

        /// <summary>
        /// Executes the request and map the results
        /// </summary>
        /// <param name="actions">To load</param>
        public void Load(Dictionary<Guid, Common.Action.Action> actions)
        {
            // The session wraps Connect and Br; it is completed at the end only if Br still
            // reports success.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerAction>(Connect, Br))
            {
                // Restricts the query to the actions passed in.
                _queryBuilder.ActionIds = actions.Keys.ToList();
                SetQueriedFields();
                // With AddSupplyOrder, SupplyId is placed between ActionId and SupportOrder so the
                // rows of one supply come together; both orders keep ActionId first, which Read
                // needs to group rows by action.
                if (Filter != null && Filter.AddSupplyOrder)
                    _queryBuilder.SortingFields.Set("PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupplyId, PV.ActionSupport_Supply.SupportOrder");
                else
                    _queryBuilder.SortingFields.Set("PV.ActionSupport_Supply.ActionId, PV.ActionSupport_Supply.SupportOrder");
                
                
                _queryBuilder.Build();

                using (DataAccessCommand cmd = session.CreateSqlCommand(_queryBuilder.Query.ToString()))
                {
                    // Copies the parameters produced by Build onto the command so the query's
                    // placeholders are bound.
                    foreach (var item in _queryBuilder.Params)
                    {
                        cmd.Parameters.Add(item);
                    }

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        Read(actions, reader);
                    }
                }
                // On failure the session is disposed without being completed.
                if (Br.IsSuccess)
                    session.Complete();
            }
        }

        #endregion
    }
}
