/*
 * Builds skeleton Action and Plot objects that carry only identifiers, and queries a
 * BusinessResult's tree of EntityRef entries to see whether a given plot, action, supply, action
 * plot or property was reported. Each lookup starts from the top-level EntitiesRef list, matching
 * an entry whose IdEntity["Id"] equals the searched Guid. It then descends through named
 * PropertiesRef entries whose EntityChildRef holds child refs. The Create helpers funnel into the
 * three-argument CreateAction. The protected queries reuse IsActionInBusinessResult and
 * GetActionInBusinessResult, so a change to how an action is found affects every action-level
 * check.
 */
namespace Lanlavik.PV.Engine.Diagnosis
{
    using Lanlavik.Data;
    using Lanlavik.Data.Internal;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.Parcels.Plot;
    using System;
    using System.Linq;
    using Action = Lanlavik.PV.Common.Action.Action;

    public class DiagnosisBusinessResultGeneratorBase
    {
        /// <summary>
        /// Always assigns a new ActionDescription. Each nullable id that has a value adds a
        /// one-element collection, and a null id leaves that collection unassigned here. For
        /// example, phytoId set and plotId null gives one ActionSupply with that ProdFactId and no
        /// ActionPlots assignment.
        /// </summary>
        internal static Action CreateAction(Guid actionId, Guid? phytoId, Guid? plotId)
        {
            Action action = new Action { Id = actionId };
            action.ActionDescription = new ActionDescription();

            if (phytoId != null)
            {
                action.ActionSupplies = new ActionSupplyCollection()
                {
                    new ActionSupply()
                    {
                        ProdFactId = phytoId.Value
                    }
                };
            }

            if (plotId != null)
            {
                action.ActionPlots = new ActionPlotCollection()
                {
                    new ActionPlot()
                    {
                        PlotId = plotId.Value
                    }
                };
            }

            return action;
        }

        internal static Action CreateAction(Guid actionId)
        {
            return CreateAction(actionId, null, null);
        }

        internal static Action CreateActionWithPhyto(Guid actionId, Guid phytoId)
        {
            return CreateAction(actionId, phytoId, null);
        }

        internal static Action CreateActionWithPlot(Guid actionId, Guid plotId)
        {
            return CreateAction(actionId, null, plotId);
        }

        /// <summary>
        /// Unlike CreateActionWithPlot, the plot id does not go into ActionPlots. It is attached
        /// under the supply as an ActionSupportSupply whose ActionSupportProdFactId is plotId.
        /// </summary>
        internal static Action CreateActionWithPhytoAndPlot(Guid actionId, Guid phytoId, Guid plotId)
        {
            Action action = CreateAction(actionId, phytoId, null);

            // First cannot fail here, because the call above just built a supply collection
            // holding exactly one entry with this ProdFactId.
            ActionSupply supply = action.ActionSupplies.First(item => item.ProdFactId == phytoId);
            supply.ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportSupply>()
            {
                new ActionSupportSupply()
                {
                    ActionSupportProdFactId = plotId
                }
            };

            return action;
        }

        /// <summary>
        /// The plot's Actions collection gets one Action holding only actionId; nothing else on
        /// either object is set here.
        /// </summary>
        internal static Plot CreatePlot(Guid plotId, Guid actionId)
        {
            Plot plot = new Plot { Id = plotId };

            plot.Actions = new ActionCollection()
            {
                new Action()
                {
                    Id = actionId
                }
            };

            return plot;
        }

        /// <summary>
        /// Returns -1 when action is null, when its supplies are null or empty, or when no supply
        /// has ProdFactId equal to phytoId, since FindIndex also yields -1 on no match. For
        /// supplies [A, B] and phytoId B the result is 1.
        /// </summary>
        internal static int GetActionSupplyIndex(Action action, Guid phytoId)
        {
            int supplyIndex = -1;

            if ((action != null) && (action.ActionSupplies != null) && (action.ActionSupplies.Count > 0))
            {
                supplyIndex = action.ActionSupplies.FindIndex(item => item.ProdFactId == phytoId);
            }

            return supplyIndex;
        }

        /// <summary>
        /// Matches on IdEntity["Id"] only, unboxed to Guid for each top-level entry, so any
        /// top-level ref with that id counts, whatever kind of entity it is.
        /// </summary>
        internal static bool IsPlotInBusinessResult(Guid plotId, BusinessResult businessResult)
        {
            EntityRef plotRef = businessResult.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == plotId);

            return (plotRef != null);
        }

        internal static bool IsPlotActionInBusinessResult(Guid plotId, Guid actionId, BusinessResult businessResult)
        {
            bool isPlotActionInBusinessResult = false;

            if (IsPlotInBusinessResult(plotId, businessResult))
            {
                EntityRef plotRef = businessResult.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == plotId);

                if (plotRef == null)
                {
                    return isPlotActionInBusinessResult;
                }

                // The plot's reported actions sit under its "Actions" property ref; a null
                // EntityChildRef there means no action children, and the result stays false.
                if (plotRef.PropertiesRef["Actions"].EntityChildRef != null)
                {
                    isPlotActionInBusinessResult = plotRef.PropertiesRef["Actions"].EntityChildRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == actionId) != null;
                }
            }

            return isPlotActionInBusinessResult;
        }

        /// <summary>
        /// Uses the same top-level Id match as IsPlotInBusinessResult; being protected, it serves
        /// derived classes as the guard before reading an action's children.
        /// </summary>
        protected static bool IsActionInBusinessResult(Guid actionId, BusinessResult businessResult)
        {
            EntityRef actionRef = businessResult.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == actionId);

            return (actionRef != null);
        }

        protected static EntityRef GetActionInBusinessResult(Guid actionId, BusinessResult businessResult)
        {
            EntityRef actionRef = businessResult.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == actionId);

            return actionRef;
        }

        /// <summary>
        /// Supplies are matched on the child's IdEntity["ProdFactId"], not on "Id", so supplyId is
        /// compared with the product id that CreateActionWithPhyto puts on the supply.
        /// </summary>
        protected static bool IsSupplyInBusinessResult(Guid actionId, Guid supplyId, BusinessResult businessResult)
        {
            bool isSupplyInBusinessResult = false;

            if (IsActionInBusinessResult(actionId, businessResult))
            {
                EntityRef actionRef = GetActionInBusinessResult(actionId, businessResult);

                if (actionRef.PropertiesRef["ActionSupplies"].EntityChildRef != null)
                {
                    isSupplyInBusinessResult = actionRef.PropertiesRef["ActionSupplies"].EntityChildRef.FirstOrDefault(item => (Guid)item.IdEntity["ProdFactId"] == supplyId) != null;
                }
            }

            return isSupplyInBusinessResult;
        }

        /// <summary>
        /// Returns null in three cases: the action is not reported, its ActionPlots child list is
        /// null, or no child has IdEntity["PlotId"] equal to actionPlotId.
        /// </summary>
        protected static EntityRef GetActionPlotInBusinessResult(Guid actionId, Guid actionPlotId, BusinessResult businessResult)
        {
            EntityRef actionPlotRef = null;

            if (IsActionInBusinessResult(actionId, businessResult))
            {
                EntityRef actionRef = GetActionInBusinessResult(actionId, businessResult);

                if (actionRef.PropertiesRef["ActionPlots"].EntityChildRef != null)
                {
                    actionPlotRef = actionRef.PropertiesRef["ActionPlots"].EntityChildRef.FirstOrDefault(item => (Guid)item.IdEntity["PlotId"] == actionPlotId);
                }
            }

            return actionPlotRef;
        }

        /// <summary>
        /// Takes the first ActionDescription child ref, matching the single description
        /// CreateAction assigns; null when the action or that child list is absent.
        /// </summary>
        protected static EntityRef GetActionDescriptionInBusinessResult(Guid actionId, BusinessResult businessResult)
        {
            EntityRef actionDescriptionRef = null;

            if (IsActionInBusinessResult(actionId, businessResult))
            {
                EntityRef actionRef = GetActionInBusinessResult(actionId, businessResult);

                if (actionRef.PropertiesRef["ActionDescription"].EntityChildRef != null)
                {
                    actionDescriptionRef = actionRef.PropertiesRef["ActionDescription"].EntityChildRef.FirstOrDefault();
                }
            }

            return actionDescriptionRef;
        }

        /// <summary>
        /// This is a presence test only: it is true when the matched supply ref carries any
        /// property ref named ActionSupplyTargetId, whatever that property's violations are.
        /// </summary>
        protected static bool IsPhytoTargetInBusinessResult(Guid actionId, Guid phytoId, BusinessResult businessResult)
        {
            bool isPhytoTargetInBusinessResult = false;

            if (IsActionInBusinessResult(actionId, businessResult))
            {
                EntityRef actionRef = GetActionInBusinessResult(actionId, businessResult);
                if (actionRef.PropertiesRef["ActionSupplies"].EntityChildRef != null)
                {
                    EntityRef supplyRef = actionRef.PropertiesRef["ActionSupplies"].EntityChildRef.FirstOrDefault(item => (Guid)item.IdEntity["ProdFactId"] == phytoId);
                    if (supplyRef != null)
                    {
                        isPhytoTargetInBusinessResult = (supplyRef.PropertiesRef.FirstOrDefault(item => item.PropertyName == "ActionSupplyTargetId") != null);
                    }
                }
            }

            return isPhytoTargetInBusinessResult;
        }

        /// <summary>
        /// Does the same walk as GetActionPlotInBusinessResult, then looks for a property ref named
        /// propertyName on that action plot; an unreported action or plot gives false.
        /// </summary>
        protected static bool IsPlotPropertyInBusinessResult(Guid actionId, Guid plotId, BusinessResult businessResult, string propertyName)
        {
            bool isPlotPropertyInBusinessResult = false;

            if (IsActionInBusinessResult(actionId, businessResult))
            {
                EntityRef actionRef = GetActionInBusinessResult(actionId, businessResult);
                if (actionRef.PropertiesRef["ActionPlots"].EntityChildRef != null)
                {
                    EntityRef actionPlotRef = actionRef.PropertiesRef["ActionPlots"].EntityChildRef.FirstOrDefault(item => (Guid)item.IdEntity["PlotId"] == plotId);
                    if (actionPlotRef != null)
                    {
                        isPlotPropertyInBusinessResult = (actionPlotRef.PropertiesRef.FirstOrDefault(item => item.PropertyName == propertyName) != null);
                    }
                }
            }

            return isPlotPropertyInBusinessResult;
        }

        /// <summary>
        /// Unlike the presence tests above, this needs the StartingDate property of the first
        /// ActionDescription child to hold at least one violation. The Count &gt; 0 check keeps
        /// index 0 from being read on an empty list.
        /// </summary>
        protected static bool IsStartingDateInBusinessResult(Guid actionId, BusinessResult businessResult)
        {
            bool isStartingDateInBusinessResult = false;

            if (DiagnosisBusinessResultGeneratorBase.IsActionInBusinessResult(actionId, businessResult))
            {
                EntityRef actionRef = DiagnosisBusinessResultGeneratorBase.GetActionInBusinessResult(actionId, businessResult);
                if ((actionRef.PropertiesRef["ActionDescription"].EntityChildRef != null) && (actionRef.PropertiesRef["ActionDescription"].EntityChildRef.Count > 0))
                {
                    isStartingDateInBusinessResult = actionRef.PropertiesRef["ActionDescription"].EntityChildRef[0].PropertiesRef["StartingDate"].Violations.Count > 0;
                }
            }

            return isStartingDateInBusinessResult;
        }
    }
}
