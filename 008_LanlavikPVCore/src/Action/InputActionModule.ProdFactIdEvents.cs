/*
 * Reacts to a change of ProdFactId on the equipment, third and harvest rows of the current action
 * and keeps each row's per-support breakdown (ActionSupportProdFacts) in step with it. When a row
 * first gets an id, its supports are built with one entry per plot of the action, and
 * TotalActionQuantity is taken from the action Duration. An equipment row can instead copy the
 * supports of the action's only third. When an existing row gets a new id, every support is moved
 * to the new id. Harvest rows also take their unit from the harvest lookup, get one
 * HarvestMovement per support, record replaced harvest ids in _oldHarvestIds and refresh the
 * lookup and UpdateActionIsBellatroPreco.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.Action.InputAction;

namespace Lanlavik.PV.Core.Action
{
	/// <summary>
	/// La classe gérant un module de saisie d'actions.
	/// </summary>
	public partial class InputActionModule : ICropProvider
	{
		/// <summary>
		/// Builds the supports only when the equipment row has none yet; otherwise it moves the
		/// existing ones to the new id.
		/// </summary>
		private void ProdFactId_ActionEquipment_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionEquipment, ActionEquipmentView, Guid> e)
		{
			if (e.EntityView == null) return;
			if (e.EntityView.ActionSupportProdFacts == null || !e.EntityView.ActionSupportProdFacts.Any())
			{
				// The thirds are loaded on demand because the copy test below reads them; the
				// BusinessResult passed in is not inspected afterwards.
				if (CurrentItems.CurrentItem.ActionThirds==null) LoadActionDetail(CurrentItems.CurrentItem, ActionInfoLevels.ActionThirds, null, new BusinessResult());

				// Starts from an empty collection so that the AddEntity calls below have a target.
				ActionEquipmentView.ActionSupportProdFactsProperty.CreateViewFromEntity(e.EntityView, (IList<ActionSupportEquipment>)new ActionSupportProdFactCollection<ActionSupportEquipment>());
				var supportsCopiedFromThird = false;
				// Supports are copied only when there is exactly one third.
				if (CurrentItems.CurrentItem.ActionThirds != null && CurrentItems.CurrentItem.ActionThirds.Count == 1)
				{
					// The third's total is rounded before it is compared with Duration, so a
					// fractional total can still match.
					var totalActionQuantity = Math.Round(Math.RoundKind.Nearest, this.CurrentItems.CurrentItem.ActionThirds[0].TotalActionQuantity, 0);
					if (totalActionQuantity== CurrentItems.CurrentItem.ActionDescription.Duration && this.CurrentItems.CurrentItem.ActionThirds[0].IsDetailed)
					{
						// The unrounded total of the third is kept, not Duration.
						e.EntityView.TotalActionQuantity = CurrentItems.CurrentItem.ActionThirds[0].TotalActionQuantity;
						foreach (var actionSupportProdFact in this.CurrentItems.CurrentItem.ActionThirds[0].ActionSupportProdFacts)
						{
							var newSupportView = e.EntityView.ActionSupportProdFacts;
							// The (int) cast drops any fractional part of the third's quantity.
							var newSupport = new ActionSupportEquipment
							{
								Quantity = (int)actionSupportProdFact.Quantity,
								ProdFactId = e.EntityView.ProdFactId,
								SupportId = actionSupportProdFact.SupportId
							};
							newSupportView.AddEntity(newSupport);
						}
						supportsCopiedFromThird = true;
					}
				}
				// Fallback: one support per plot with no quantity set, and a total of Duration, or
				// 0 when Duration is null.
				if (!supportsCopiedFromThird)
				{
					foreach (ActionPlotView actionPlotView in CurrentItems.CurrentItem.ActionPlots)
					{
						var newSupportView = e.EntityView.ActionSupportProdFacts;
						var newSupport = new ActionSupportEquipment
						{
							ProdFactId = e.EntityView.ProdFactId,
							SupportId = actionPlotView.SupportId
						};
						newSupportView.AddEntity(newSupport);
					}
					e.EntityView.TotalActionQuantity = CurrentItems.CurrentItem.ActionDescription.Duration ?? 0;
				}
			}
			else if (e.CurrentValue != Guid.Empty && e.EntityView.ActionSupportProdFacts != null)
			{
				foreach (var item in e.EntityView.ActionSupportProdFacts)
				{
					item.BeginEdit();
					item.ProdFactId = e.CurrentValue;
				}
			}
			// On the first assignment, the selection moves to the first support of the current
			// equipment row, not of e.EntityView.
			if (e.OldValue == Guid.Empty)
			{
				this.CurrentItems.CurrentItem.ActionEquipments.CurrentItem.ActionSupportProdFacts.MoveCurrentToFirst();
			}

		}

		private void ProdFactId_ActionThird_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionThird, ActionThirdView, Guid> e)
		{
			if (e.EntityView == null) return;

			// Read only by the selection step at the end.
			ActionView actionView = e.EntityView.GetActionView();

			// A row being added gets a fresh collection, which is then filled from the plots.
			if (e.EntityView.IsAdding)
			{
				ActionThirdView.ActionSupportProdFactsProperty.CreateViewFromEntity(e.EntityView, (IList<ActionSupportThird>)new ActionSupportProdFactCollection<ActionSupportThird>());
				InitializeActionSupportProdFact(e.EntityView);
			}
			else if (e.CurrentValue != Guid.Empty)
			{
				// An existing row without supports is filled from the plots rather than moved to
				// the new id.
				if (e.EntityView.ActionSupportProdFacts == null)
				{
					InitializeActionSupportProdFact(e.EntityView);
				}
				else
				{
					foreach (var item in e.EntityView.ActionSupportProdFacts)
					{
						item.BeginEdit();
						item.ProdFactId = e.CurrentValue;
					}
				}
			}
			if (e.OldValue == Guid.Empty)
			{
				// Makes sure a collection exists before selecting its first entry.
				if (e.EntityView.ActionSupportProdFacts == null)
				{
					InitializeActionSupportProdFact(e.EntityView);
				}
				actionView.ActionThirds.CurrentItem.ActionSupportProdFacts.MoveCurrentToFirst();
			}
		}

        /// <summary>
        /// Fills the row's supports with one ActionSupportThird per plot, whatever the type
        /// parameters, then sets the total from Duration. Nothing happens when the view or its
        /// action view is null.
        /// </summary>
        private static void InitializeActionSupportProdFact<TEntity, TEntityView, TSupportEntity, TSupportEntityView>(ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView> actionProdFactView)
		where TEntity : ActionProdFact<TSupportEntity>
		where TEntityView : ActionProdFactView<TEntity, TEntityView, TSupportEntity, TSupportEntityView>
		where TSupportEntity : ActionSupportProdFact, new()
		where TSupportEntityView : ActionSupportProdFactView<TSupportEntity, TSupportEntityView>
		{
			if (actionProdFactView != null)
			{
				ActionView actionView = actionProdFactView.GetActionView();
				if (actionView != null)
				{
                    // Only third views get a collection created here; other view types must
                    // already have one.
                    if (actionProdFactView.ActionSupportProdFacts == null)
                    {
                        if (actionProdFactView is ActionThirdView type)
                        {
                            ActionThirdView.ActionSupportProdFactsProperty.CreateViewFromEntity(type, (IList<ActionSupportThird>)new ActionSupportProdFactCollection<ActionSupportThird>());
                        }
                    }
                    foreach (var actionPlotView in actionView.ActionPlots)
					{
						var newSupportView = actionProdFactView.ActionSupportProdFacts;
						var newSupport = new ActionSupportThird
						{
							ProdFactId = actionProdFactView.ProdFactId,
							SupportId = actionPlotView.SupportId
						};
						newSupportView.AddEntity(newSupport);
					}
                    if (actionView.ActionDescription.Duration.HasValue)
                    {
                        actionProdFactView.TotalActionQuantity = actionView.ActionDescription.Duration.Value;
                    }
                    else
                    {
                        actionProdFactView.TotalActionQuantity = 0;
                    }
                    // The new entries set no Quantity, so unless their defaults already add up to
                    // the total, CopyToActionProdFactQuantity runs.
                    if (actionProdFactView.TotalActionQuantity != actionProdFactView.ActionSupportProdFacts.Sum(item => item.Quantity))    // si écart entre durée action et sup plots.
					{
                        actionProdFactView.CopyToActionProdFactQuantity();
					}
				}
			}
		}

		private void ProdFactId_ActionHarvest_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionHarvest, ActionHarvestView, Guid> e)
		{
			// First pick of a harvest on a row that is being added.
			if (e.OldValue.IsNullOrEmpty() && CurrentItems.CurrentItem.ActionHarvests.CurrentItem.IsAdding)
			{
				// The collection is set without starting an edit on the row.
				e.EntityView.SetValueWithoutEdit(ActionHarvestView.ActionSupportProdFactsProperty, (IList<ActionSupportHarvest>)new ActionSupportProdFactCollection<ActionSupportHarvest>());
				var harvest = this.LookupHarvestDataProviderDescription.GetEntity(e.CurrentValue);
				if (harvest != null)
				{
					// The unit of the current harvest row follows the chosen harvest.
					this.CurrentItems.CurrentItem.ActionHarvests.CurrentItem.UnitId = harvest.UnitId;
				}
				// Supports are created only when the harvest is found; each gets one movement with
				// a new Id, no third, an empty Code and HarvestId equal to the row's ProdFactId.
				if (harvest != null)
				foreach (var actionPlotView in CurrentItems.CurrentItem.ActionPlots)
				{
					var newSupport = new ActionSupportHarvest
					{
						ProdFactId = e.EntityView.ProdFactId,
						SupportId = actionPlotView.SupportId,
						UnitId = harvest.UnitId,
                        HarvestMovements =
                        {
                            new global::Lanlavik.PV.Common.Action.HarvestMovement {
                                Id = Guid.NewGuid(),
                                ActionId = e.EntityView.ActionId,
                                SupportId = actionPlotView.SupportId,
                                HarvestId = e.EntityView.ProdFactId,
                                UnitId = harvest.UnitId,
                                ThirdId = null,
                                Code = ""}
                        }
                    };
					e.EntityView.ActionSupportProdFacts.AddEntity(newSupport);
				}
			}
			else if (e.CurrentValue != Guid.Empty && e.EntityView.ActionSupportProdFacts != null)
			{
				// On a change of an existing harvest, the unit is again taken from the looked-up
				// harvest.
				var harvest = this.LookupHarvestDataProviderDescription.GetEntity(e.CurrentValue);
				this.CurrentItems.CurrentItem.ActionHarvests.CurrentItem.UnitId = harvest.UnitId;
				foreach (var item in e.EntityView.ActionSupportProdFacts)
				{
					item.BeginEdit();
					item.ProdFactId = e.CurrentValue;
					item.UnitId = harvest.UnitId;
					// Every movement gets a fresh Id and the new HarvestId, each inside its own
					// BeginEdit/EndEdit.
					foreach (var harvestMovement in item.HarvestMovements)
					{
						harvestMovement.BeginEdit();
						harvestMovement.Id = Guid.NewGuid();
						harvestMovement.HarvestId = e.CurrentValue;
						harvestMovement.EndEdit();
					}
					item.EndEdit();
				}
			}

			// Replaced harvest ids are kept in _oldHarvestIds.
			if (e.OldValue != Guid.Empty)
				_oldHarvestIds.Add(e.OldValue);

			// Notifies the lookup with an empty id and null after every change, whichever branch
			// ran.
			this.LookupHarvestDataProviderDescription.HarvestUsageChanged(Guid.Empty, null);

			this.UpdateActionIsBellatroPreco();
		}
	}
}
