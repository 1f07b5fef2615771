namespace Lanlavik.PV.Core.Action {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using PV.Common.Parcels;
	using Lanlavik.Data;
	using Lanlavik.Data.Internal;
	using Lanlavik.PV.Common;
	using Lanlavik.PV.Common.Action;
	using Lanlavik.PV.Common.Action.Cuaderno;
	using Lanlavik.PV.Common.Parcels.Plot;
	using Lanlavik.PV.Common.Supply;
	using Lanlavik.PV.Common.Fertilizing;
	using Lanlavik.PV.Core.Parcels.Plot;
	using Lanlavik.PV.Core.Supply.Fertilizer;
	using Lanlavik.PV.Core.Fertilizing;
	using Lanlavik.PV.Common.List.Operation;
	using Lanlavik.PV.Common.Settings;
	using Lanlavik.PV.Common.List.Unit;
	using Action = Lanlavik.PV.Common.Action.Action;

	/// <summary>
	/// Action business rules.
	/// </summary>
	public class ActionRule {

		/// <summary>
		/// Determines whether [is action ActionProdFactIsDetail] [the specified action].
		/// </summary>
		/// <typeparam name="TSupportEntity">The type of the prod fact supports</typeparam>
		/// <param name="action">The action.</param>
		/// <param name="actionProdFact">The action prod fact.</param>
		/// <returns>
		///   <c>true</c> if the ActionProdFact is detail of the specified action; otherwise, <c>false</c>.
		/// </returns>
		public bool ActionProdFactIsDetail<TSupportEntity>(Action action, ActionProdFact<TSupportEntity> actionProdFact) where TSupportEntity : ActionSupportProdFact {
			// An item counts as "detail" when its quantity per hectare is not the same on every
			// plot. The reference is total quantity / total worked surface, and a plot differs
			// when its own ratio falls outside ±0.01% of that reference. For example, 20 on 2 ha
			// and 30 on 3 ha both give 10/ha, so the item is not detail. 20 on 2 ha and 40 on 3 ha
			// give 10/ha against a reference of 12/ha, so it is detail. The result is false when
			// there are no lines or the total surface is 0.
			bool response = false;
			if (actionProdFact.ActionSupportProdFacts != null) {
				// The tolerance is relative to the per-hectare ratio. It is not a share of the
				// surface.
				decimal precisionPercent = 0.0001M; // Pour la précision numérique il ne faut pas se baser sur le pourcentage de surface
				decimal workedSurfaceTotal = action.ActionPlots.Select(actionPlot => actionPlot.WorkedSurface).Sum();
				decimal quantityTotal = actionProdFact.ActionSupportProdFacts.Select(item => item.Quantity).Sum();
				if (workedSurfaceTotal == 0) {
					response = false;
				}
				else {
					decimal workedSurfacePercent = quantityTotal / workedSurfaceTotal;
					// le TSupportEntity doit passer par un contenu en 1ha avant de pouvoir comparer les deux percentage
					foreach (var actionSupportProdFact in actionProdFact.ActionSupportProdFacts) {
						decimal workedSurface = action.ActionPlots.Where(actionPlot => actionPlot.SupportId == actionSupportProdFact.SupportId).Select(actionPlot => actionPlot.WorkedSurface).FirstOrDefault();
						// Lines whose support has no plot, or has a zero surface, are skipped
						// instead of being divided by zero.
						if (workedSurface > 0) {
							if (actionSupportProdFact.Quantity / workedSurface > workedSurfacePercent * (1 + precisionPercent) || actionSupportProdFact.Quantity / workedSurface < workedSurfacePercent * (1 - precisionPercent)) {
								response = true;
								break;
							}
						}
					}
				}
			}
			return response;
		}

		#region Update piece work quantity

		/// <summary>
		/// Updates the piece work quantity.
		/// </summary>
		/// <typeparam name="TSupportEntity">The type of the support entity.</typeparam>
		/// <param name="action">The action.</param>
		/// <param name="actionSupportProdFacts">The action support prod facts.</param>
		/// <param name="workedSurfaceTotal">The worked surface total.</param>
		/// <param name="quantityTotal">The quantity total.</param>
		public void UpdateActionSupportThirdsPieceWorkQuantity<TSupportEntity>(Action action, ActionSupportProdFactCollection<TSupportEntity> actionSupportProdFacts, decimal workedSurfaceTotal, decimal quantityTotal) where TSupportEntity : ActionSupportThird {
			foreach (var actionSupportProdFact in actionSupportProdFacts) {
				decimal workedSurface = action.ActionPlots.Where(actionPlot => actionSupportProdFact.SupportId == actionPlot.SupportId).Select(actionPlot => actionPlot.WorkedSurface).FirstOrDefault();
				if (workedSurfaceTotal != 0) {
					// This is the same proportional rule applied to PieceWorkQuantity. The
					// quantity itself is left unchanged.
					actionSupportProdFact.PieceWorkQuantity = workedSurface * quantityTotal / workedSurfaceTotal;
				}
				else {
					actionSupportProdFact.PieceWorkQuantity = 0;
				}
			}
		}

		/// <summary>
		/// Updates the action support prod facts quantity.
		/// </summary>
		/// <typeparam name="TSupportEntity">The type of the support entity.</typeparam>
		/// <param name="action">The action.</param>
		/// <param name="actionSupportProdFacts">The action support prod facts.</param>
		/// <param name="workedSurfaceTotal">The worked surface total.</param>
		/// <param name="quantityTotal">The quantity total.</param>
		public void UpdateActionSupportProdFactsQuantity<TSupportEntity>(Action action, ActionSupportProdFactCollection<TSupportEntity> actionSupportProdFacts, decimal workedSurfaceTotal, decimal quantityTotal) where TSupportEntity : ActionSupportProdFact {
			foreach (var actionSupportProdFact in actionSupportProdFacts) {
				decimal workedSurface = action.ActionPlots.Where(actionPlot => actionSupportProdFact.SupportId == actionPlot.SupportId).Select(actionPlot => actionPlot.WorkedSurface).FirstOrDefault();
				if (workedSurfaceTotal != 0) {
					// Each line receives the share of quantityTotal that matches its plot's share
					// of workedSurfaceTotal. For example, a total of 30 with 3 ha out of 5 ha
					// gives 18. A support without a plot gets 0. If workedSurfaceTotal is 0, every
					// line is set to 0.
					actionSupportProdFact.Quantity = workedSurface * quantityTotal / workedSurfaceTotal;
				}
				else {
					actionSupportProdFact.Quantity = 0;
				}
			}
		}
		#endregion


		#region Initialize default value

		/// <summary>
		/// Initializes the default values.
		/// </summary>
		/// <param name="newAction">The new action.</param>
		/// <param name="defaultValuesToInitialize">The default values to initialize.</param>
		public static void InitializeActionDefaultValues(Action newAction, ActionInitializeDefaultValues defaultValuesToInitialize) {
			// A null action is ignored. Operation-related defaults are applied only when an
			// operation id is given, and the ending date starts out equal to the starting date.
			if (newAction != null) {
				newAction.ActionDescription = new ActionDescription();
				newAction.Id = Guid.NewGuid();
				if (defaultValuesToInitialize.OperationId != Guid.Empty) {
					newAction.ActionDescription.OperationId = defaultValuesToInitialize.OperationId;
					newAction.ActionDescription.DrenchVolumeByHa = defaultValuesToInitialize.DrenchVolumeByHa;
					newAction.ActionDescription.SupportKindId = defaultValuesToInitialize.SupportKindId;
					newAction.ActionDescription.MotivationId = defaultValuesToInitialize.MotivationId;
				}
				newAction.ActionDescription.Duration = 0;
				newAction.ActionDescription.StartingDate = defaultValuesToInitialize.StartingDate;
				newAction.ActionDescription.ActionStatusId = defaultValuesToInitialize.StatusId;
				newAction.ActionDescription.HarvestYearId = defaultValuesToInitialize.HarvestYearId;
				newAction.ActionDescription.EndingDate = defaultValuesToInitialize.StartingDate;
				newAction.ActionDescription.AdviceId = defaultValuesToInitialize.AdviceId;
				newAction.ActionDescription.LastUserModificationOrigin = ActionOrigins.Pv;
				newAction.ActionDescription.LastUserModificationUTCDate = DateTime.UtcNow;
				newAction.ActionPlots = new ActionPlotCollection();
				newAction.ActionThirds = new ActionThirdCollection();
				newAction.ActionEquipments = new ActionEquipmentCollection();
				newAction.ActionHarvests = new ActionHarvestCollection();
				newAction.ActionSupplies = new ActionSupplyCollection();
				newAction.ActionDocuments = new List<ActionDocument>();
				newAction.ActionWeather = InitializeActionWeatherDefaultValues();
				newAction.ActionDescription.IsVisible = (short)ActionDescription.VisibleKindActionDescription.IsVisible;
				// A Cuaderno record is created only when the defaults ask for it.
				if (defaultValuesToInitialize.HasCuadernoData) {
					newAction.CuadernoAction = new Common.Action.Cuaderno.CuadernoAction();
				}
			}
		}

		/// <summary>
		/// Initializes the default values.
		/// </summary>
		/// <param name="newActionPlot">The new action plot.</param>
		/// <param name="actionId">The action id.</param>
		public void InitializeActionPlotDefaultValues(ActionPlot newActionPlot, Guid actionId) {
			newActionPlot.ActionId = actionId;
			newActionPlot.ActionSupportId = Guid.NewGuid();

		}
		#endregion

		#region Creation

		/// <summary>
		/// Creates the action harvest.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="actionPlot">The action plot.</param>
		/// <param name="actionHarvest">The action harvest.</param>
		/// <returns></returns>
		public static ActionSupportHarvest CreateActionSupportHarvest(Action action, ActionPlot actionPlot, ActionHarvest actionHarvest) {

			// The new support harvest starts with one movement whose third party and code are not
			// filled in, in the harvest's default unit.
			ActionSupportHarvest actionSupportHarvest = new ActionSupportHarvest();
			actionSupportHarvest.ProdFactId = actionHarvest.ProdFactId;
			actionSupportHarvest.SupportId = actionPlot.SupportId;
			actionSupportHarvest.UnitId = actionHarvest.UnitId;

			// Ajout d'un mouvement de récolte "non renseigné"
			HarvestMovement harvestMovement = new HarvestMovement();
			harvestMovement.Id = Guid.NewGuid();
			harvestMovement.ActionId = action.Id;
			harvestMovement.SupportId = actionPlot.SupportId;
			harvestMovement.HarvestId = actionHarvest.ProdFactId;
			harvestMovement.UnitId = actionHarvest.UnitId; // Unité de récolte par défaut
			harvestMovement.ThirdId = null; // non renseigné
			harvestMovement.Code = string.Empty; // non renseigné
			actionSupportHarvest.HarvestMovements.Add(harvestMovement);

			return actionSupportHarvest;
		}
		#endregion

		#region Check

		/// <summary>
		/// Checks the action.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="businessResult">The business result.</param>
		public void CheckAction(Action action, bool isEndingDateRequiredField, BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(action, "action");
			// A null businessResult is replaced locally, so the caller never sees the violations
			// recorded in it.
			if (businessResult == null) {
				businessResult = new BusinessResult();
			}
			CheckActionRequiredFields(action, isEndingDateRequiredField, businessResult);
			// Date order is checked only when the required fields passed. This avoids comparing
			// missing dates.
			if (!businessResult.HasViolations()) {
				ConsistencyRule.CheckNullableDateConsistency(action.ActionDescription.StartingDate, action.ActionDescription.EndingDate, action.ActionDescription, "StartingDate", "EndingDate", "Core.Action.Message.ErrorEndingDate", businessResult);
			}

			foreach (ActionPlot actionPlot in action.ActionPlots) {
				// Plots are checked without requiring a surface kind.
				CheckActionPlotRequiredFields(actionPlot, false, businessResult);
			}
		}

		/// <summary>
		/// Return a list that respects settings count threshold.
		/// </summary>
		public static List<Action> RespectThreshold(
			List<Action> src, int plotThreshold, int actionThreshold, out List<Guid> errorActionIds
		) {
			// Splits actions that are too large in two passes. The first pass cuts any action with
			// more than plotThreshold plots into chunks of at most plotThreshold plots. The second
			// pass re-cuts any chunk whose total size, plots × (1 + number of prod facts), is
			// still above actionThreshold. Chunks that still exceed it after that are dropped from
			// the result, and their ids are returned in errorActionIds.
			errorActionIds = new List<Guid>();
			var result = new List<Action>();
			var cutByPlot = new List<Action>();
			foreach (var action in src) {
				if (CheckPlotSize(action, plotThreshold)) {
					result.Add(action);
				}
				else {
					result.AddRange(CutByPlot(action, plotThreshold));
				}
			}

			// The loop runs backwards so that RemoveAt(i) does not shift the indexes still to be
			// visited.
			for (int i = result.Count - 1; i >= 0; i--) {
				if (!CheckTotalSize(result[i], actionThreshold)) {
					// The plot budget is divided by the same factor that CheckTotalSize multiplies
					// by. For example, with plotThreshold 100, 2 supplies and 1 equipment, chunks
					// get 100 / 4 = 25 plots. The division is integer division; when it comes out
					// as 0, the action cannot be cut, so it is dropped and its id is returned in
					// errorActionIds.
					int newPlotThreshold = plotThreshold / (
						1
						+ result[i].ActionEquipments.Count
						+ result[i].ActionHarvests.Count
						+ result[i].ActionSupplies.Count
						+ result[i].ActionThirds.Count);
					if (newPlotThreshold == 0) {
						errorActionIds.Add(result[i].Id);
						result.RemoveAt(i);
						continue;
					}
					cutByPlot.AddRange(CutByPlot(result[i], newPlotThreshold));
					result.RemoveAt(i);
				}
			}

			// Re-cut chunks are added only after the loop, so the backward walk never visits them.
			// The final check below is what validates them.
			result.AddRange(cutByPlot);
			for (int i = result.Count - 1; i >= 0; i--) {
				if (!CheckTotalSize(result[i], actionThreshold)) {
					errorActionIds.Add(result[i].Id);
					result.RemoveAt(i);
				}
			}

			return result;
		}

		/// <summary>
		/// Return a list of action that respects plot threshold. 
		/// </summary>
		private static List<Action> CutByPlot(Action src, int threshold) {
			// A threshold of 0 would make Take(0) return nothing, so the while loop below would
			// never end. Returning an empty list prevents that.
			if (threshold == 0) {
				return new List<Action>();
			}

			// The surface is captured before any plots are moved out. Each chunk's DrenchVolume
			// and Duration are scaled by (chunk surface / initial surface). For example, 10 ha
			// initially and a 4 ha chunk receive 40% of each. Duration is truncated to an int, so
			// the chunks' durations can add up to less than the original.
			decimal initialWorkedSurface = src.ActionPlots.Sum(item => item.WorkedSurface);
			var result = new List<Action>();
			// The source action is consumed. Its plots, and the per-support lines of every prod
			// fact, are moved into the chunks, so src ends with no plots.
			while (src.ActionPlots.Count != 0) {
				Action temp = new Action();
				temp.Id = Guid.NewGuid();
				temp.ActionDescription = CloneableManager.DeepCopy(src.ActionDescription);
				// Actionplots
				temp.ActionPlots = new ActionPlotCollection();
				// supportIds must be captured before RemoveRange. It is used afterwards to pull
				// the matching per-support lines out of every prod fact.
				var supportIds = new HashSet<Guid>(src.ActionPlots.Take(threshold).Select(item => item.SupportId));
				temp.ActionPlots.AddRange(src.ActionPlots.Take(threshold));
				src.ActionPlots.RemoveRange(0, Math.Min(threshold, src.ActionPlots.Count));
				// Action description
				temp.ActionDescription.DrenchVolume = src.ActionDescription.DrenchVolume / initialWorkedSurface * temp.ActionPlots.Sum(item => item.WorkedSurface);
				temp.ActionDescription.Duration = (int)(src.ActionDescription.Duration.Value / initialWorkedSurface * temp.ActionPlots.Sum(item => item.WorkedSurface));
				// Actionplots
				foreach (var plot in temp.ActionPlots) {
					// Moved plots are re-pointed to the chunk's new id.
					plot.ActionId = temp.Id;
				}
				// Main thirds
				temp.ActionThirds = new ActionThirdCollection();
				foreach (var item in src.ActionThirds) {
					var newItem = new ActionThird();
					newItem.ProdFactId = item.ProdFactId;
					newItem.ActionId = temp.Id;
					newItem.ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportThird>();
					// Each prod fact is copied into every chunk, keeping only the lines for this
					// chunk's supports. Those lines are then removed from the source so the next
					// chunk cannot take them again.
					newItem.ActionSupportProdFacts.AddRange(item.ActionSupportProdFacts.Where(item => supportIds.Contains(item.SupportId)));
					item.ActionSupportProdFacts.RemoveAll(item => supportIds.Contains(item.SupportId));
					temp.ActionThirds.Add(newItem);
				}
				// Supply
				temp.ActionSupplies = new ActionSupplyCollection();
				foreach (var item in src.ActionSupplies) {
					var newItem = new ActionSupply();
					newItem.ProdFactId = item.ProdFactId;
					newItem.ActionSupplyBatchNumberIds = item.ActionSupplyBatchNumberIds;
					newItem.ActionSupplyTargetId = item.ActionSupplyTargetId;
					newItem.Comment = item.Comment;
					newItem.Pmg = item.Pmg;
					newItem.TargetId = item.TargetId;
					newItem.TreatmentKindId = item.TreatmentKindId;
					newItem.ActionId = temp.Id;
					newItem.ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportSupply>();
					newItem.ActionSupportProdFacts.AddRange(item.ActionSupportProdFacts.Where(item => supportIds.Contains(item.SupportId)));
					item.ActionSupportProdFacts.RemoveAll(item => supportIds.Contains(item.SupportId));
					temp.ActionSupplies.Add(newItem);
				}
				// Equipment
				temp.ActionEquipments = new ActionEquipmentCollection();
				foreach (var item in src.ActionEquipments) {
					var newItem = new ActionEquipment();
					newItem.ProdFactId = item.ProdFactId;
					newItem.ActionId = temp.Id;
					newItem.ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportEquipment>();
					newItem.ActionSupportProdFacts.AddRange(item.ActionSupportProdFacts.Where(item => supportIds.Contains(item.SupportId)));
					item.ActionSupportProdFacts.RemoveAll(item => supportIds.Contains(item.SupportId));
					temp.ActionEquipments.Add(newItem);
				}
				// Harvest
				temp.ActionHarvests = new ActionHarvestCollection();
				foreach (var item in src.ActionHarvests) {
					var newItem = new ActionHarvest();
					newItem.ProdFactId = item.ProdFactId;
					newItem.UnitId = item.UnitId;
					newItem.ActionId = temp.Id;
					newItem.ActionSupportProdFacts = new ActionSupportProdFactCollection<ActionSupportHarvest>();
					newItem.ActionSupportProdFacts.AddRange(item.ActionSupportProdFacts.Where(item => supportIds.Contains(item.SupportId)));
					// Harvest movements carry their own ActionId, so they are re-pointed as well.
					foreach (var movement in newItem.ActionSupportProdFacts.Select(item => item.HarvestMovements)) {
						foreach (var m in movement) {
							m.ActionId = temp.Id;
						}
					}
					item.ActionSupportProdFacts.RemoveAll(item => supportIds.Contains(item.SupportId));
					temp.ActionHarvests.Add(newItem);
				}

				result.Add(temp);
			}
			return result;
		}

		/// <summary>
		/// Checks the action times.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="businessResult">The business result.</param>
		/// <exception cref="System.ArgumentNullException">action</exception>
		static public void CheckActionTimes(Action action, BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(action, "action");
			if (businessResult == null) {
				businessResult = new BusinessResult();
			}

			int? start = action.ActionDescription.StartTime;
			int? end = action.ActionDescription.FinishTime;
			DateTime? startingDate = action.ActionDescription.StartingDate;
			DateTime? endingDate = action.ActionDescription.EndingDate;
			//Si les deux heures ne sont pas renseignées, aucun controle n'est effectué.
			if (start == null && end == null) {
				return;
			}

			// The method stops at the first invalid time, so at most one time error is reported.
			if (start != null && !CheckTime(start)) {
				BusinessResult BR = new BusinessResult();
				BR.EntitiesRef[action.ActionDescription].PropertiesRef["StartTime"].Violations.Add(
					BusinessErrorKinds.FieldRef.Required,
					BusinessViolationLevel.Error,
					"Core.Action.Message.ActionTimeError");
				businessResult.Merge(BR);
				return;
			}

			if (end != null && !CheckTime(end)) {
				BusinessResult BR = new BusinessResult();
				BR.EntitiesRef[action.ActionDescription].PropertiesRef["FinishTime"].Violations.Add(
					BusinessErrorKinds.FieldRef.Required,
					BusinessViolationLevel.Error,
					"Core.Action.Message.ActionTimeError");
				businessResult.Merge(BR);
				return;
			}

			//S'il s'agit de la même journée, on vérifie que la date de début est inférieure à la date de fin.
			if (startingDate.HasValue && endingDate.HasValue && startingDate.Equals(endingDate) && start.HasValue && end.HasValue) {
				if (start.Value > end.Value) {
					BusinessResult BR = new BusinessResult();
					BR.EntitiesRef[action.ActionDescription].PropertiesRef["FinishTime"].Violations.Add(
						BusinessErrorKinds.FieldRef.Required,
						BusinessViolationLevel.Error,
						"Core.Action.Message.ActionFinishTimeGreatherThanStartTimeError");
					BR.EntitiesRef[action.ActionDescription].PropertiesRef["StartTime"].Violations.Add(
						BusinessErrorKinds.FieldRef.Required,
						BusinessViolationLevel.Error,
						"Core.Action.Message.ActionStartTimeGreatherThanFinishTimeError");
					businessResult.Merge(BR);
				}
			}
		}

		/// <summary>
		/// Determines wherever an hour is in a correct expression
		/// </summary>
		/// <param name="heure">The hour as an integer (HH : Rest of the number in base 60)</param>
		/// <returns></returns>
		static private bool CheckTime(int? heure) {
			// Times are minutes since midnight, so 0 to 1439 covers 00:00 to 23:59. Null fails the
			// comparison and returns false.
			if (heure >= 0 && heure <= 1439) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Checks the action required fields.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="businessResult">The business result.</param>
		/// <exception cref="PV.Common.ParameterHelper.NullParameterException">action</exception>
		public void CheckActionRequiredFields(Action action, bool isEndingDateRequiredField, BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(action, "action");
			if (businessResult == null) {
				businessResult = new BusinessResult();
			}

			if (GuidHelper.IsNullOrEmpty(action.ActionDescription.OperationId)) {
				businessResult.EntitiesRef[action.ActionDescription].PropertiesRef["OperationId"].Violations.Add(
					BusinessErrorKinds.FieldRef.Required,
					BusinessViolationLevel.Error,
					"Core.Action.Message.OperationIdRequired");
			}

			// A DateTime.MinValue date counts as missing. The message differs depending on whether
			// the ending date is required.
			if ((action.ActionDescription.StartingDate == null) || ((action.ActionDescription.StartingDate != null) && (action.ActionDescription.StartingDate == DateTime.MinValue))) {
				if (isEndingDateRequiredField) {
					businessResult.EntitiesRef[action.ActionDescription].PropertiesRef["StartingDate"].Violations.Add(
						BusinessErrorKinds.FieldRef.Required,
						BusinessViolationLevel.Error,
						"Core.Action.Message.StartingDateRequired");
				}
				else {
					businessResult.EntitiesRef[action.ActionDescription].PropertiesRef["StartingDate"].Violations.Add(
						BusinessErrorKinds.FieldRef.Required,
						BusinessViolationLevel.Error,
						"Core.Action.Message.DateRequired");
				}
			}

			// An ending date of MinValue is always rejected. A null ending date is rejected only
			// when isEndingDateRequiredField is set.
			if ((isEndingDateRequiredField == true && action.ActionDescription.EndingDate == null) || (action.ActionDescription.EndingDate != null && action.ActionDescription.EndingDate == DateTime.MinValue)) {
				businessResult.EntitiesRef[action.ActionDescription].PropertiesRef["EndingDate"].Violations.Add(
					BusinessErrorKinds.FieldRef.Required,
					BusinessViolationLevel.Error,
					"Core.Action.Message.EndingDateRequired");
			}

			if (action.ActionDescription.ActionStatusId == 0) {
				businessResult.EntitiesRef[action.ActionDescription].PropertiesRef["ActionStatusId"].Violations.Add(
					BusinessErrorKinds.FieldRef.Required,
					BusinessViolationLevel.Error,
					"Core.Action.Message.ActionStatusIdRequired");
			}

			// Individual supports need at least one plot. A single plot with an empty SupportId
			// counts as having none.
			if (action.ActionDescription.SupportKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(Common.Action.Support.SupportKinds.Individual), CultureInfo.InvariantCulture)) {
				if ((action.ActionPlots == null) || ((action.ActionPlots != null) && (action.ActionPlots.Count == 0)) || (action.ActionPlots != null) && (action.ActionPlots.Count == 1) && GuidHelper.IsNullOrEmpty(action.ActionPlots[0].SupportId)) {
					businessResult.Violations.Add(
						BusinessErrorKinds.EntityRef.EntityRefBase,
					BusinessViolationLevel.Error,
					"Core.Action.Message.SupportIdRequired");
				}
			}
		}

		/// <summary>
		/// Checks the action.
		/// </summary>
		/// <param name="actionPlot">The action plot.</param>
		/// <param name="businessResult">The business result.</param>
		public void CheckActionPlot(ActionPlot actionPlot, bool isSurfaceKindRequiredField, BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(actionPlot, "actionSupport");
			if (businessResult == null) {
				businessResult = new BusinessResult();
			}
			CheckActionPlotRequiredFields(actionPlot, isSurfaceKindRequiredField, businessResult);
		}

		/// <summary>
		/// Checks the action plot required fields.
		/// </summary>
		/// <param name="actionPlot">The action support.</param>
		/// <param name="businessResult">The business result.</param>
		/// <exception cref="PV.Common.ParameterHelper.NullParameterException">actionPlot</exception>
		public void CheckActionPlotRequiredFields(ActionPlot actionPlot, bool isSurfaceKindRequiredField, BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(actionPlot, "actionPlot");
			if (businessResult == null) {
				businessResult = new BusinessResult();
			}

			if (GuidHelper.IsNullOrEmpty(actionPlot.PlotId)) {
				businessResult.EntitiesRef[actionPlot].PropertiesRef["PlotId"].Violations.Add(
				BusinessErrorKindsPV.FieldRef.Required,
				BusinessViolationLevel.Error,
				"Core.Action.Message.ActionPlotRequiredSupportId");
			}

			if (isSurfaceKindRequiredField && GuidHelper.IsNullOrEmpty(actionPlot.SurfaceKindId)) {
				businessResult.EntitiesRef[actionPlot].PropertiesRef["PlotSurfaceId"].Violations.Add(
				BusinessErrorKindsPV.FieldRef.Required,
				BusinessViolationLevel.Error,
				"Core.Action.Message.ActionPlotRequiredSurfaceKindId");
			}

			if (actionPlot.WorkedSurface <= 0) {
				businessResult.EntitiesRef[actionPlot].PropertiesRef["WorkedSurface"].Violations.Add(
				BusinessErrorKindsPV.FieldRef.Required,
				BusinessViolationLevel.Error,
				"Core.Action.Message.ActionPlotRequiredWorkedSurface");
			}
		}

		/// <summary>
		/// Checks the action harvest.
		/// </summary>
		/// <param name="actionHarvest">The action harvest.</param>
		/// <param name="businessResult">The business result.</param>
		public void CheckActionHarvest(ActionHarvest actionHarvest, BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(actionHarvest, "actionHarvest");
			if (businessResult == null) {
				businessResult = new BusinessResult();
			}
			CheckActionHarvestRequiredField(actionHarvest, businessResult);
		}

		/// <summary>
		/// Checks the action third.
		/// </summary>
		/// <param name="actionEquipment">The action equipment.</param>
		/// <param name="businessResult">The business result.</param>
		public void CheckActionEquipment(ActionEquipment actionEquipment, BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(actionEquipment, "actionEquipment");
			if (businessResult == null) {
				businessResult = new BusinessResult();
			}
			CheckActionEquipmentRequiredField(actionEquipment, businessResult);
		}

		/// <summary>
		/// Checks the action third.
		/// </summary>
		/// <param name="actionEquipment">The action equipment.</param>
		/// <param name="businessResult">The business result.</param>
		public void CheckActionEquipmentRequiredField(ActionEquipment actionEquipment, BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(actionEquipment, "actionEquipment");
			if (businessResult == null) {
				businessResult = new BusinessResult();
			}
			if (GuidHelper.IsNullOrEmpty(actionEquipment.ProdFactId)) {
				businessResult.EntitiesRef[actionEquipment].PropertiesRef["ProdFactId"].Violations.Add(
					BusinessErrorKindsPV.FieldRef.Required,
					BusinessViolationLevel.Error,
					"Core.Action.Message.EquipmentIdRequired");
			}
		}

		/// <summary>
		/// Return the distinct plot ids referenced by the specified actions,
		/// restricted to the specified support ids when they are given.
		/// </summary>
		public List<Guid> GetPlotIds(ActionCollection actions, List<Guid> supportIds, BusinessResult businessResult) {
			List<Guid> plotIds = null;
			if (actions != null) {
				// Plot ids are returned without duplicates. A null supportIds keeps every plot,
				// while null actions give null rather than an empty list.
				plotIds = actions.SelectMany(item => item.ActionPlots)
								.Where(item => supportIds == null || supportIds.Contains(item.SupportId))
								.Select(item => item.PlotId)
								.Distinct()
								.ToList();
			}
			return plotIds;
		}

		/// <summary>
		/// Deletes the action supports.
		/// </summary>
		/// <param name="actions">The actions.</param>
		/// <param name="supportIds">The support ids.</param>
		/// <param name="deleteKinds">The delete kinds.</param>
		/// <param name="actionDomainSettings">The action domain settings.</param>
		/// <returns></returns>
		/// <exception cref="PV.Common.ParameterHelper.NullParameterException">actions
		/// or
		/// supportIds</exception>
		public ActionCollection DeleteActionSupports(ActionCollection actions, List<Guid> supportIds, DeleteKinds deleteKinds, ActionDomainSettings actionDomainSettings) {
			ParameterHelper.CheckNullParameter(actions, "actions");
			ParameterHelper.CheckNullParameter(supportIds, "supportIds");
			ParameterHelper.CheckNullParameter(actionDomainSettings, "actionDomainSettings");
			if (actions.Any() && supportIds.Any()) {
				foreach (Action actionItem in actions) {
					// The remaining surface counts only the plots that are kept. It is computed
					// before any plot is removed, and it becomes the denominator when quantities
					// are redistributed.
					decimal workedSurfaceTotal = actionItem.ActionPlots.Where(item => !supportIds.Contains(item.SupportId)).Select(item => item.WorkedSurface).Sum();
					if (actionItem.ActionEquipments != null) {
						DeleteActionSupportEquipments(actionItem, supportIds, deleteKinds, workedSurfaceTotal);
					}

					if (actionItem.ActionThirds != null) {
						DeleteActionSupportFarmLabors(actionItem, supportIds, deleteKinds, workedSurfaceTotal);
					}

					if (actionItem.ActionHarvests != null) {
						DeleteActionSupportHarvests(actionItem, supportIds, deleteKinds, workedSurfaceTotal, actionDomainSettings);
					}

					if (actionItem.ActionSupplies != null) {
						DeleteActionSupportSupplies(actionItem, supportIds, deleteKinds, workedSurfaceTotal, actionDomainSettings);
					}

					// Plots are removed last. The Delete* helpers still need the full plot list to
					// compute isDetail and to look up each remaining line's surface.
					actionItem.ActionPlots.RemoveAll(item => supportIds.Contains(item.SupportId));
				}
			}
			return actions;
		}

		/// <summary>
		/// Deletes the action support supplies.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="supportIds">The support ids.</param>
		/// <param name="deleteKinds">The delete kinds.</param>
		/// <param name="workedSurfaceTotal">The worked surface total.</param>
		/// <param name="actionDomainSettings">The action domain settings.</param>
		private void DeleteActionSupportSupplies(Action action, List<Guid> supportIds, DeleteKinds deleteKinds, decimal workedSurfaceTotal, ActionDomainSettings actionDomainSettings) {
			// Removes the deleted supports' lines from each supply. For DetailedPropagation, when
			// the supply has a uniform per-hectare rate and its yield is not kept, the original
			// total quantity is redistributed over the remaining supports in proportion to their
			// surface. The total and isDetail are read before the removal, because both depend on
			// the lines about to go.
			foreach (ActionSupply actionSupplyItem in action.ActionSupplies) {
				bool isDetail = ActionProdFactIsDetail(action, actionSupplyItem);
				decimal quantityTotal = actionSupplyItem.ActionSupportProdFacts.Select(item => item.Quantity).Sum();
				actionSupplyItem.ActionSupportProdFacts.RemoveAll(item => supportIds.Contains(item.SupportId));
				if (deleteKinds == DeleteKinds.DetailedPropagation && !isDetail && actionDomainSettings.IsSupplyYieldKept == 0) {
					UpdateActionSupportProdFactsQuantity(action, actionSupplyItem.ActionSupportProdFacts, workedSurfaceTotal, quantityTotal);
				}
			}
		}

		/// <summary>
		/// Deletes the action support harvests.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="supportIds">The support ids.</param>
		/// <param name="deleteKinds">The delete kinds.</param>
		/// <param name="workedSurfaceTotal">The worked surface total.</param>
		/// <param name="actionDomainSettings">The action domain settings.</param>
		private void DeleteActionSupportHarvests(Action action, List<Guid> supportIds, DeleteKinds deleteKinds, decimal workedSurfaceTotal, ActionDomainSettings actionDomainSettings) {
			// The rule is the same as for supplies, but gated by IsHarvestYieldKept.
			foreach (ActionHarvest actionHarvestItem in action.ActionHarvests) {
				bool isDetail = ActionProdFactIsDetail(action, actionHarvestItem);
				if (deleteKinds == DeleteKinds.DetailedPropagation && !isDetail && actionDomainSettings.IsHarvestYieldKept == 0) {
					decimal quantityTotal = actionHarvestItem.ActionSupportProdFacts.Select(item => item.Quantity).Sum();
					actionHarvestItem.ActionSupportProdFacts.RemoveAll(item => supportIds.Contains(item.SupportId));
					UpdateActionSupportProdFactsQuantity(action, actionHarvestItem.ActionSupportProdFacts, workedSurfaceTotal, quantityTotal);
				}
				else {
					actionHarvestItem.ActionSupportProdFacts.RemoveAll(item => supportIds.Contains(item.SupportId));
				}
			}
		}

		/// <summary>
		/// Deletes the action support farm labors.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="supportIds">The support ids.</param>
		/// <param name="deleteKinds">The delete kinds.</param>
		/// <param name="workedSurfaceTotal">The worked surface total.</param>
		private void DeleteActionSupportFarmLabors(Action action, List<Guid> supportIds, DeleteKinds deleteKinds, decimal workedSurfaceTotal) {
			// Labour and equipment are always redistributed under DetailedPropagation when not
			// detail. No domain setting is consulted.
			foreach (ActionThird actionThirdItem in action.ActionThirds) {
				bool isDetail = ActionProdFactIsDetail(action, actionThirdItem);
				if (deleteKinds == DeleteKinds.DetailedPropagation && !isDetail) {
					decimal quantityTotal = actionThirdItem.ActionSupportProdFacts.Select(item => item.Quantity).Sum();
					actionThirdItem.ActionSupportProdFacts.RemoveAll(item => supportIds.Contains(item.SupportId));
					UpdateActionSupportProdFactsQuantity(action, actionThirdItem.ActionSupportProdFacts, workedSurfaceTotal, quantityTotal);
				}
				else {
					actionThirdItem.ActionSupportProdFacts.RemoveAll(item => supportIds.Contains(item.SupportId));
				}
			}
		}

		/// <summary>
		/// Deletes the action supports equipments.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="supportIds">The support ids.</param>
		/// <param name="deleteKinds">The delete kinds.</param>
		/// <param name="workedSurfaceTotal">The worked surface total.</param>
		private void DeleteActionSupportEquipments(Action action, List<Guid> supportIds, DeleteKinds deleteKinds, decimal workedSurfaceTotal) {
			foreach (ActionEquipment actionEquipmentItem in action.ActionEquipments) {
				bool isDetail = ActionProdFactIsDetail(action, actionEquipmentItem);
				if (deleteKinds == DeleteKinds.DetailedPropagation && !isDetail) {
					decimal quantityTotal = actionEquipmentItem.ActionSupportProdFacts.Select(item => item.Quantity).Sum();
					actionEquipmentItem.ActionSupportProdFacts.RemoveAll(item => supportIds.Contains(item.SupportId));
					UpdateActionSupportProdFactsQuantity(action, actionEquipmentItem.ActionSupportProdFacts, workedSurfaceTotal, quantityTotal);
				}
				else {
					actionEquipmentItem.ActionSupportProdFacts.RemoveAll(item => supportIds.Contains(item.SupportId));
				}
			}
		}

		/// <summary>
		/// Checks the action third.
		/// </summary>
		/// <param name="actionThird">The action third.</param>
		/// <param name="businessResult">The business result.</param>
		public void CheckActionThird(ActionThird actionThird, BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(actionThird, "actionThird");
			if (businessResult == null) {
				businessResult = new BusinessResult();
			}
			CheckActionThirdRequiredFields(actionThird, businessResult);
		}

		/// <summary>
		/// Checks the action third required fields.
		/// </summary>
		/// <param name="actionThird">The action third.</param>
		/// <param name="businessResult">The business result.</param>
		public void CheckActionThirdRequiredFields(ActionThird actionThird, BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(actionThird, "actionThird");
			if (businessResult == null) {
				businessResult = new BusinessResult();
			}

			if (GuidHelper.IsNullOrEmpty(actionThird.ProdFactId)) {
				businessResult.EntitiesRef[actionThird].PropertiesRef["ProdFactId"].Violations.Add(
					BusinessErrorKindsPV.FieldRef.Required,
					BusinessViolationLevel.Error,
					"Core.Action.Message.ThirdIdRequired");
			}
		}

		/// <summary>
		/// Checks the action supply.
		/// </summary>
		/// <param name="actionSupply">The action supply.</param>
		/// <param name="businessResult">The business result.</param>
		public void CheckActionSupply(ActionSupply actionSupply, BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(actionSupply, "actionSupply");
			if (businessResult == null) {
				businessResult = new BusinessResult();
			}
			CheckActionSupplyRequiredFields(actionSupply, businessResult);
		}

		/// <summary>
		/// Checks the action supply required fields.
		/// </summary>
		/// <param name="actionSupply">The action supply.</param>
		/// <param name="businessResult">The business result.</param>
		public void CheckActionSupplyRequiredFields(ActionSupply actionSupply, BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(actionSupply, "actionSupply");
			if (businessResult == null) {
				businessResult = new BusinessResult();
			}

			if (GuidHelper.IsNullOrEmpty(actionSupply.ProdFactId)) {
				businessResult.EntitiesRef[actionSupply].PropertiesRef["ProdFactId"].Violations.Add(
					BusinessErrorKindsPV.FieldRef.Required,
					BusinessViolationLevel.Error,
					"Core.Action.Message.SupplyIdRequired");
			}
		}

		/// <summary>
		/// Checks the action harvest required field.
		/// </summary>
		/// <param name="actionHarvest">The action support harvest.</param>
		/// <param name="businessResult">The business result.</param>
		public void CheckActionHarvestRequiredField(ActionHarvest actionHarvest, BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(actionHarvest, "actionSupportHarvest");
			if (businessResult == null) {
				businessResult = new BusinessResult();
			}

			if (GuidHelper.IsNullOrEmpty(actionHarvest.ProdFactId)) {
				businessResult.EntitiesRef[actionHarvest].PropertiesRef["ProdFactId"].Violations.Add(
					BusinessErrorKindsPV.FieldRef.Required,
					BusinessViolationLevel.Error,
					"Core.Action.Message.HarvestIdRequired");
			}

			if (GuidHelper.IsNullOrEmpty(actionHarvest.UnitId)) {
				businessResult.EntitiesRef[actionHarvest].PropertiesRef["UnitId"].Violations.Add(
					BusinessErrorKindsPV.FieldRef.Required,
					BusinessViolationLevel.Error,
					"Core.Action.Message.UnitIdRequired");
			}
		}

		/// <summary>
		/// Checks the action filter settings.
		/// </summary>
		/// <param name="actionFilterSettings">The action filter settings.</param>
		/// <param name="businessResult">The business result.</param>
		/// <exception cref="PV.Common.ParameterHelper.NullParameterException">actionFilterSettings</exception>
		public void CheckActionFilterSettings(ActionFilterSettings actionFilterSettings, BusinessResult businessResult) {
			ParameterHelper.CheckNullParameter(actionFilterSettings, "actionFilterSettings");
			if (businessResult == null) {
				businessResult = new BusinessResult();
			}

			if (actionFilterSettings.StartingFilterDate.HasValue) {
				if (actionFilterSettings.EndingFilterDate.HasValue) {
					// The error is reported on both dates when the start date is later than the
					// end date.
					if (DateTime.Compare(actionFilterSettings.StartingFilterDate.Value, actionFilterSettings.EndingFilterDate.Value) == 1) {
						businessResult.EntitiesRef[actionFilterSettings].PropertiesRef["StartingFilterDate"].Violations.Add(
							BusinessErrorKinds.ApplicationBase,
							BusinessViolationLevel.Error,
							"Core.Action.Message.ActionFilterDatesError");
						businessResult.EntitiesRef[actionFilterSettings].PropertiesRef["EndingFilterDate"].Violations.Add(
						BusinessErrorKinds.ApplicationBase,
						BusinessViolationLevel.Error,
						"Core.Action.Message.ActionFilterDatesError");
					}
				}
			}
		}

		/// <summary>
		/// Gets Actions Statuts According The Actions status propertie,returns ActionStatuses
		/// </summary>
		/// <param name="actions">The actions.</param>
		/// <returns>ActionStatuses on an action collection.</returns>
		public ActionStatuses GetActionStatuses(ActionCollection actions) {
			ActionStatuses foundStatuses = ActionStatuses.Undefined;
			if (actions != null && actions.Any()) {
				// The result is Undefined when any action lacks a description or has an undefined
				// status. Otherwise it is the bitwise OR of all distinct statuses.
				if (!actions.Exists(item => item.ActionDescription == null || item.ActionDescription.ActionStatusId == (int)ActionStatuses.Undefined)) {
					foreach (int temp in actions.Select(item => item.ActionDescription.ActionStatusId).Distinct()) {
						foundStatuses |= EnumHelperPV.EnumValueOf<ActionStatuses>(temp.ToString());
					}
				}
			}
			return foundStatuses;
		}
		#endregion


		/// <summary>
		/// Check if the actions has the need to call fertilizing calculus.
		/// </summary>
		/// <param name="actions">List of actions to check.</param>
		/// <returns>List of actions to call fertilizing calculus.</returns>
		public static BusinessResult<ActionCollection> CheckFertiCalcNeed(ActionCollection actions) {
			// Only actions with at least one supply are returned. The input collection is left
			// unchanged.
			ParameterHelper.CheckNullParameter(actions, "actions");
			var response = new BusinessResult<ActionCollection>();
			response.Value = new ActionCollection();
			foreach (var action in actions) {
				if (action.ActionSupplies != null && action.ActionSupplies.Any()) {
					response.Value.Add(action);
				}
			}
			return response;
		}

		/// <summary>
		/// Initialize all id of the composition of action
		/// </summary>
		/// <param name="action">Action to initialize id</param>
		public static void InitializeActionId(Action action) {
			// Every child is given the new action id, and each plot gets a fresh ActionSupportId.
			// Harvest movements are re-pointed individually.
			action.Id = Guid.NewGuid();
			action.ActionPlots?.ForEach(a => {
				a.ActionId = action.Id;
				a.ActionSupportId = Guid.NewGuid();
			});
			action.ActionSupplies?.ForEach(a => a.ActionId = action.Id);
			action.ActionEquipments?.ForEach(a => {
				a.ActionId = action.Id;
			});
			if (action.ActionHarvests != null) {
				foreach (var harvest in action.ActionHarvests) {
					harvest.ActionId = action.Id;
					if (harvest.ActionSupportProdFacts != null) {
						foreach (var supportHarvest in harvest.ActionSupportProdFacts) {
							foreach (var movementHarvest in supportHarvest.HarvestMovements) {
								movementHarvest.ActionId = action.Id;
							}
						}
					}
				}
			}
			action.ActionThirds?.ForEach(a => {
				a.ActionId = action.Id;
			});
			action.ActionDocuments?.ForEach(a => a.ActionId = action.Id);
		}

		/// <summary>
		/// Compute new id for all element of the action.
		/// </summary>
		/// <param name="newAction"></param>
		/// <param name="defaultStartingDate"></param>
		/// <param name="dateTimeSpan"></param>
		public static void CompleteDuplicateAction(Action newAction, DateTime? defaultStartingDate, double? dateTimeSpan) {
			if (newAction == null) {
				return;
			}

			if (newAction.ActionHarvests != null) {
				foreach (var harvest in newAction.ActionHarvests) {
					if (harvest.ActionSupportProdFacts != null) {
						foreach (var supportHarvest in harvest.ActionSupportProdFacts) {
							foreach (var movementHarvest in supportHarvest.HarvestMovements) {
								movementHarvest.Id = Guid.NewGuid();
								movementHarvest.IsInvoiced = false;
							}
						}
					}
				}
			}

			// Weather is replaced by an empty record with a new id rather than shared with the
			// source.
			if (newAction.ActionWeather != null) {
				newAction.ActionWeather = new ActionWeather();
				newAction.ActionWeather.Id = Guid.NewGuid();
			}

			// Dates are reset to defaultStartingDate. When dateTimeSpan is given, the ending date
			// is that many days later, which requires a starting date.
			newAction.ActionDescription.StartingDate = defaultStartingDate;
			newAction.ActionDescription.EndingDate = newAction.ActionDescription.StartingDate;
			// Dans la duplication d'intervention, on ne duplique pas les propriétés indiquant que l'intervention est précoce, 
			// on clean de ces propriétés au cas où elle soit encore dans l'intervention d'origine
			newAction.ActionDescription.IsBellatroPreco = 0;
			newAction.ActionDescription.IsDiagPhytoExcluded = false;
			newAction.ActionDescription.DiagPhytoExcludedDate = null;
			newAction.ActionDescription.DiagPhytoExcludedUserId = null;
			newAction.ActionDescription.SourceId = null;
			if (dateTimeSpan != null) {
				DateTime? endingDate = newAction.ActionDescription.StartingDate;

				newAction.ActionDescription.EndingDate = endingDate.Value.AddDays((double)dateTimeSpan);
			}

			if (newAction.CuadernoAction != null) {
				newAction.CuadernoAction = new Common.Action.Cuaderno.CuadernoAction();
			}

			newAction.ActionDescription.AgronomistThirdId = null;
			newAction.ActionDescription.AgronomicJustification = null;

			if (newAction.ActionSupplies.IsNotNullOrEmpty()) {
				foreach (var actionSupply in newAction.ActionSupplies.Where(item => item.ActionSupportProdFacts.IsNotNullOrEmpty())) {
					// Persistence is cleared on every supply line.
					foreach (var elt in actionSupply.ActionSupportProdFacts.Where(item => item.Persistence != null)) {
						elt.Persistence = null;
					}
				}
			}
		}

		public static string ConcatFertiElement(List<string> columns) {
			var list = new List<string>();
			// One ", " prefixed entry is produced per element and per column. Each column is a
			// format string whose {0} receives the element code.
			foreach (var fertiElement in FertilizingHelper.GetAllFertiElements()) {
				foreach (var column in columns) {
					list.Add(", " + string.Format(CultureInfo.InvariantCulture, column, FertilizingHelper.GetFertiElementCode(fertiElement)));
				}
			}
			return String.Join("", list);
		}

		/// <summary>
		/// Is the action advised?
		/// </summary>
		/// <param name="actionStatusId">The action status id.</param>
		/// <returns>True if it is, false if not.</returns>
		public static bool IsActionAdvised(int actionStatusId) {
			return IsActionAdvised(EnumHelperPV.EnumValueOf<ActionStatuses>(actionStatusId.ToString(CultureInfo.InvariantCulture)));
		}

		/// <summary>
		/// Is the action advised?
		/// </summary>
		/// <param name="actionStatus">The action status.</param>
		/// <returns>True if it is, false if not.</returns>
		public static bool IsActionAdvised(ActionStatuses actionStatus) {
			return actionStatus == ActionStatuses.Advised;
		}

		/// <summary>
		/// Determines if the fertilizer equivalence coefficient need to be memorized.
		/// </summary>
		/// <param name="actionSupportSupply">Action support supply to check.</param>
		/// <param name="fertiElement">The ferti element.</param>
		/// <param name="actionStatusId">The action status id.</param>
		/// <param name="lookupSupply">Lookup supply to check.</param>
		public static bool IsMemorizedCoeff(ActionSupportSupply actionSupportSupply, FertiElements fertiElement, int actionStatusId, LookupSupply lookupSupply) {
			// An N coefficient is memorized only for a non-advised action with an uncoated or
			// coated mineral nitrogen supply that already holds a value.
			if (lookupSupply == null || actionSupportSupply == null) {
				return false;
			}

			if (!IsActionAdvised(actionStatusId) && FertilizerRule.IsMineralSupply(lookupSupply.SupplyKindId)) {
				if (lookupSupply.NitrogenFertilizerKindId == (int)FertilizerNitrogenKinds.Uncoated || lookupSupply.NitrogenFertilizerKindId == (int)FertilizerNitrogenKinds.Coated) {
					return GetFertilizerEquivalenceCoeff(fertiElement, actionSupportSupply).HasValue;
				}
			}
			return false;
		}

		/// <summary>
		/// Indicates if intake dose calculation is possible.
		/// </summary>
		/// <param name="fertiElement"></param>
		/// <param name="lookupSupply"></param>
		/// <param name="fertilizerEquivalenceCoeff"></param>
		/// <param name="useApparentCoeff"></param>
		/// <param name="neutralizingContent"></param>
		/// <returns>False if the ferti element is none or if a dose parameter is empty.</returns>
		public bool IsActionIntakeDosePossible(FertiElements fertiElement, LookupSupply lookupSupply, decimal? fertilizerEquivalenceCoeff, decimal? useApparentCoeff, decimal? neutralizingContent) {
			if (fertiElement != FertiElements.None && !HasEmptyActionDoseParameters(fertiElement, lookupSupply, fertilizerEquivalenceCoeff, useApparentCoeff, neutralizingContent)) {
				return true;
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// Determine if all necessary coefficients are at least zero to calculate the dose.
		/// </summary>
		/// <param name="fertiElement"></param>
		/// <param name="lookupSupply"></param>
		/// <param name="fertilizerEquivalenceCoeff"></param>
		/// <param name="useApparentCoeff"></param>
		/// <param name="neutralizingContent"></param>
		/// <returns></returns>
		public bool HasEmptyActionDoseParameters(FertiElements fertiElement, LookupSupply lookupSupply, decimal? fertilizerEquivalenceCoeff, decimal? useApparentCoeff, decimal? neutralizingContent) {
			// The test treats a coefficient of 0 as empty, while a null coefficient is allowed
			// because it counts as 1 later. A positive neutralizing content makes the element
			// content irrelevant, so the check stops there.
			if ((fertiElement == FertiElements.None) || (fertilizerEquivalenceCoeff == 0 || useApparentCoeff == 0) || (lookupSupply == null)) {
				return true;
			}

			if (neutralizingContent > 0) {
				return false;
			}

			decimal? fertilizerContent = GetFertilizerDataSet(fertiElement, lookupSupply);
			if (fertilizerContent == null || fertilizerContent == 0) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets the action intake dose.
		/// </summary>
		/// <param name="fertiElement">The fertiElement.</param>
		/// <param name="ratio">The planned ratio.</param>
		/// <param name="fertilizerEquivalenceCoeff">The fertilizer equivalence coeff memorized.</param>
		/// <param name="useApparentCoeff">The corrected coefficient for apparent utilization.</param>
		/// <param name="neutralizingContent"></param>
		/// <param name="lookupSupply">The lookup supply.</param>
		/// <param name="fieldLookupUnit">Lookup unit of the field.</param>
		/// <param name="supplyLookupUnit">Lookup unit of the supply.</param>
		/// <returns>The intake doses.</returns>
		public decimal? GetActionIntakeDose(FertiElements fertiElement, decimal? ratio, decimal? fertilizerEquivalenceCoeff,
				decimal? useApparentCoeff, decimal? neutralizingContent, LookupSupply lookupSupply,
				LookupUnit fieldLookupUnit, LookupUnit supplyLookupUnit) {
			// Computes the dose of one element per field unit, or returns null when
			// IsActionIntakeDosePossible is false. First, the ratio is converted from the supply
			// unit to the field unit. It is then multiplied either by the neutralizing content, or
			// by the element content × 0.01 (0.001 for permil supplies) × the equivalence
			// coefficient × the apparent-use coefficient, with a missing coefficient counting as
			// 1. The result is finally multiplied by 10000. For example, ratio 2, both conversions
			// 1, content 27 and no coefficients give 2 × 27 × 0.01 × 10000 = 5400.
			int defaultCoef = 1;
			int conversionFactorPerHectare = 10000;
			decimal? actionIntakeDose = null;

			if (IsActionIntakeDosePossible(fertiElement, lookupSupply, fertilizerEquivalenceCoeff, useApparentCoeff, neutralizingContent)) {
				decimal? dataset = GetFertilizerDataSet(fertiElement, lookupSupply);
				decimal distributionCoef;

				if (new FertilizerRule().IsPermilSupply(lookupSupply.SupplyKindId)) {
					distributionCoef = 0.001M;
				}
				else {
					distributionCoef = 0.01M;
				}
				decimal? ratioDeductReference = ratio * supplyLookupUnit.Conversion;
				actionIntakeDose = ratioDeductReference / fieldLookupUnit.Conversion;
				//
				// Si neutralizing content : ActionDose = ActionIntakeDose*NeutralizingContent
				// Sinon :
				// Actiondose = PlannedRatio * FertilizerDataset * DistributionCoef * FertilizerEquivalenceCoeff * UseApparent
				//
				if (neutralizingContent != null && neutralizingContent > 0) {
					actionIntakeDose = actionIntakeDose * neutralizingContent;
				}
				else {
					actionIntakeDose = actionIntakeDose * dataset * distributionCoef * (fertilizerEquivalenceCoeff ?? defaultCoef) * (useApparentCoeff ?? defaultCoef);
				}

				actionIntakeDose = actionIntakeDose * conversionFactorPerHectare;
			}
			return actionIntakeDose;
		}

		/// <summary>
		/// Calculate dose for N before winter.
		/// </summary>
		/// <param name="fertiElement">The ferti element.</param>
		/// <param name="ratio">The planned ratio.</param>
		/// <param name="autumnAppCoeffUse">Coeff to apply.</param>
		/// <param name="lookupSupply">The lookup supply.</param>
		/// <param name="fieldLookupUnit">Lookup unit of the field.</param>
		/// <param name="supplyLookupUnit">Lookup unit of the supply.</param>
		/// <returns>The intake doses before winter.</returns>
		public decimal? GetActionIntakeDoseBeforeWinter(FertiElements fertiElement, decimal? ratio, decimal? autumnAppCoeffUse, LookupSupply lookupSupply, LookupUnit fieldLookupUnit, LookupUnit supplyLookupUnit) {
			// The before-winter dose exists only for N. It reuses the general formula with
			// AutumnAppCoeffUse in place of the equivalence coefficient, and with no apparent-use
			// coefficient or neutralizing content.
			if (fertiElement == FertiElements.N) {
				return GetActionIntakeDose(fertiElement, ratio, autumnAppCoeffUse, null, null, lookupSupply, fieldLookupUnit, supplyLookupUnit);
			}
			else {
				return null;
			}
		}

		/// <summary>
		/// Gets the fertilizer content.
		/// </summary>
		/// <param name="fertiElement">The fertiElement.</param>
		/// <param name="actionSupportSupply">The action support supply.</param>
		/// <returns>the fertilizer content according to the fertiElement.</returns>
		public static decimal? GetFertilizerContent(FertiElements fertiElement, ActionSupportSupply actionSupportSupply) {
			decimal? fertilizerElementContent = null;
			switch (fertiElement) {
				case FertiElements.N:
					fertilizerElementContent = actionSupportSupply.FertilizerNContent;
					break;
				case FertiElements.P:
					fertilizerElementContent = actionSupportSupply.FertilizerPContent;
					break;
				case FertiElements.K:
					fertilizerElementContent = actionSupportSupply.FertilizerKContent;
					break;
				case FertiElements.Ca:
					fertilizerElementContent = actionSupportSupply.FertilizerCaContent;
					break;
				case FertiElements.Mg:
					fertilizerElementContent = actionSupportSupply.FertilizerMGContent;
					break;
				case FertiElements.S:
					fertilizerElementContent = actionSupportSupply.FertilizerSContent;
					break;
			}
			return fertilizerElementContent;
		}

		/// <summary>
		/// Gets the fertilizer content.
		/// </summary>
		/// <param name="fertiElement">The fertiElement.</param>
		/// <param name="lookupSupply">The  lookup support supply.</param>
		/// <returns>The fertilizer content according to the fertiElement.</returns>
		public static decimal? GetFertilizerContent(FertiElements fertiElement, LookupSupply lookupSupply) {
			decimal? fertilizerElementContent = null;
			switch (fertiElement) {
				case FertiElements.N:
					fertilizerElementContent = lookupSupply.FertilizerComponentDataSet.Description.N;
					break;
				case FertiElements.P:
					fertilizerElementContent = lookupSupply.FertilizerComponentDataSet.Description.P2O5;
					break;
				case FertiElements.K:
					fertilizerElementContent = lookupSupply.FertilizerComponentDataSet.Description.K2O;
					break;
				case FertiElements.Ca:
					fertilizerElementContent = lookupSupply.FertilizerComponentDataSet.Description.CaO;
					break;
				case FertiElements.Mg:
					fertilizerElementContent = lookupSupply.FertilizerComponentDataSet.Description.MgO;
					break;
				case FertiElements.S:
					fertilizerElementContent = lookupSupply.FertilizerComponentDataSet.Description.SO3;
					break;
			}
			return fertilizerElementContent;
		}

		/// <summary>
		/// Sets the fertilizer content.
		/// </summary>
		/// <param name="fertiElement">The fertiElement.</param>
		/// <param name="actionSupportSupply">The action support supply .</param>
		/// <param name="value">The new value.</param>
		public static void SetFertilizerContent(FertiElements fertiElement, ActionSupportSupply actionSupportSupply, decimal? value) {
			switch (fertiElement) {
				case FertiElements.N:
					actionSupportSupply.FertilizerNContent = value;
					break;
				case FertiElements.P:
					actionSupportSupply.FertilizerPContent = value;
					break;
				case FertiElements.K:
					actionSupportSupply.FertilizerKContent = value;
					break;
				case FertiElements.Ca:
					actionSupportSupply.FertilizerCaContent = value;
					break;
				case FertiElements.Mg:
					actionSupportSupply.FertilizerMGContent = value;
					break;
				case FertiElements.S:
					actionSupportSupply.FertilizerSContent = value;
					break;
			}
		}

		/// <summary>
		/// Update intake doses for fertilizing supply.
		/// </summary>
		/// <param name="action">The action to update.</param>
		/// <param name="lookupSupplies">The lookup supplies.</param>
		/// <param name="fieldLookupUnit">Lookup unit of the field.</param>
		/// <param name="supplyLookupUnits">Lookup units of the supplies.</param>
		/// <param name="harvestYear">Harvest year.</param>
		/// <param name="convertToReferenceUnit">Indicates that the quantity shall be converted to the reference unit.</param>
		/// <param name="lookupSupplyKinds">The lookup supply kinds.</param>
		/// <returns>The updated action.</returns>
		public Action UpdateIntakeDose(Action action, LookupSupplyCollection lookupSupplies, LookupUnit fieldLookupUnit, LookupUnitCollection supplyLookupUnits, int harvestYear, bool convertToReferenceUnit = false, LookupSupplyKindCollection lookupSupplyKinds = null) {
			// Recomputes, for every fertilizer supply and every one of its support lines, the
			// per-element intake dose and content, and the N dose before winter. Supplies that are
			// not found in lookupSupplies, or that are not fertilizers, are left untouched.
			if (action.ActionSupplies == null) {
				return action;
			}
			var fertiElements = FertilizingHelper.GetAllFertiElements();
			foreach (var actionSupply in action.ActionSupplies) {
				LookupSupply lookupSupply = lookupSupplies.FirstOrDefault(item => item.Id == actionSupply.ProdFactId);
				if (lookupSupply != null && lookupSupply.SupplyCategory == Common.Supply.SupplyCategories.Fertilizer) {
					foreach (var actionSupportSupply in actionSupply.ActionSupportProdFacts) {
						// First() throws if a line's unit is missing from supplyLookupUnits, or if
						// its support has no plot in the action.
						var supplyLookupUnit = supplyLookupUnits.First(item => item.Id == actionSupportSupply.UnitId);
						// The ratio is quantity per worked surface of the line's own plot. A zero
						// surface makes this decimal division throw.
						var ratio = actionSupportSupply.Quantity / action.ActionPlots.First(item => item.SupportId == actionSupportSupply.SupportId).WorkedSurface;

						decimal conversionToContent = 1;

						// Converting to the reference unit scales the ratio by the field unit's
						// conversion. It also scales the stored content by the conversion of the
						// supply kind's component data unit.
						if (convertToReferenceUnit) {
							if (fieldLookupUnit != null) {
								ratio *= fieldLookupUnit.Conversion;
							}

							if (lookupSupplyKinds.IsNotNullOrEmpty()) {
								conversionToContent = GetConversionToContent(lookupSupplyKinds, supplyLookupUnits, lookupSupply.SupplyKindId);
							}
						}

						bool isMineralSupply = FertilizerRule.IsMineralSupply(lookupSupply.SupplyKindId);
						decimal? fertilizerContent;
						foreach (var fertiElement in fertiElements) {
							var intakeDose = GetActionIntakeDose(
								fertiElement,
								ratio,
								GetFertilizerEquivalenceCoeff(fertiElement, actionSupportSupply),
								GetUseApparentCoeff(fertiElement, actionSupportSupply),
								GetNeutralizingContent(fertiElement, actionSupportSupply),
								lookupSupply,
								fieldLookupUnit,
								supplyLookupUnit
							);
							// The dose goes into either the mineral or the organic fields, never
							// both. The other set keeps its previous values.
							if (isMineralSupply) {
								SetMineralActionIntakeDose(fertiElement, actionSupportSupply, intakeDose);
							}
							else {
								SetOrganicActionIntakeDose(fertiElement, actionSupportSupply, intakeDose);
							}

							fertilizerContent = GetFertilizerContent(fertiElement, lookupSupply);

							if (fertilizerContent != null) {
								fertilizerContent = fertilizerContent * conversionToContent;
							}

							SetFertilizerContent(fertiElement, actionSupportSupply, fertilizerContent);
						}

						// The before-winter N dose is kept only when an autumn coefficient is
						// present and the action starts before winter. Otherwise it is cleared, so
						// that a value from an earlier computation does not linger.
						if (actionSupportSupply.AutumnAppCoeffUse != null && ActionIsBeforeWinter(action.ActionDescription.StartingDate, harvestYear)) {
							actionSupportSupply.IntakeDoseBeforeWinterN = GetActionIntakeDoseBeforeWinter(FertiElements.N, ratio, actionSupportSupply.AutumnAppCoeffUse, lookupSupply, fieldLookupUnit, supplyLookupUnit);
						}
						else {
							actionSupportSupply.IntakeDoseBeforeWinterN = null;
						}
					}
				}
			}
			return action;
		}

		/// <summary>
		/// Gets the conversion value applied on content to deduce the quantity.
		/// </summary>
		/// <param name="lookupSupplyKinds">Lookup of supply kind.</param>
		/// <param name="lookupUnits">Lookup of units.</param>
		/// <param name="supplyKindId">The supply kind id.</param>
		/// <returns>The conversion factor.</returns>
		private static decimal GetConversionToContent(LookupSupplyKindCollection lookupSupplyKinds, LookupUnitCollection lookupUnits, int supplyKindId) {
			// Falls back to 1 when the kind, its component unit, or that unit's lookup is missing,
			// so the content stays unchanged.
			int defaultConversion = 1;

			if (lookupSupplyKinds.IsNullOrEmpty()) {
				return defaultConversion;
			}

			var supplyKind = lookupSupplyKinds.FirstOrDefault(lsk => lsk.Id.Equals(supplyKindId));

			Guid? componentDataUnitId = supplyKind?.ComponentDataUnitId;

			if (componentDataUnitId == null) {
				return defaultConversion;
			}

			var concernedUnit = lookupUnits.FirstOrDefault(slu => slu.Id.Equals(componentDataUnitId));

			if (concernedUnit == null) {
				return defaultConversion;
			}

			return concernedUnit.Conversion;
		}

		/// <summary>
		/// Determines if approved (realized) start action date is before winter.
		/// </summary>
		/// <param name="startingDate">Action starting date.</param>
		/// <param name="harvestYear">Harvest year.</param>
		/// <returns>True if it is, false if not.</returns>
		public static bool ActionIsBeforeWinter(DateTime? startingDate, int harvestYear) {
			// "Before winter" means strictly before January 15 of the harvest year, ignoring the
			// time of day. A missing date is never before winter.
			if (startingDate == null) {
				return false;
			}
			else if (DateHelper.IsGreaterThanOrEqualTo(startingDate, new DateTime(harvestYear, 01, 15), DateComparisonType.IgnoreHours)) {
				return false;
			}
			else {
				return true;
			}
		}

		/// <summary>
		/// Gets the Action ratio.
		/// </summary>
		/// <returns>The Action ratio if everything is filled in, zero if not.</returns>
		public decimal? GetActionRatio(FertiElements fertiElement, decimal? actionIntakeDose, decimal? fertilizerEquivalenceCoeff, decimal? useApparentCoeffN, decimal? neutralizingContentCa, LookupSupply lookupSupply, LookupUnit fieldLookupUnit, LookupUnit supplyLookupUnit) {
			// This is the inverse of GetActionIntakeDose: it recovers the applied ratio from a
			// dose. For example, a dose of 5400 with both conversions 1 and content 27 gives
			// 0.0001 × 5400 / 1 / (27 × 0.01) = 2. It returns 0, not null, when any divisor or
			// input is missing or zero.
			decimal? plannedRatio = 0;
			const int defaultCoef = 1;
			decimal distributionCoef;
			decimal? dataset = GetFertilizerDataSet(fertiElement, lookupSupply);

			if (new FertilizerRule().IsPermilSupply(lookupSupply.SupplyKindId)) {
				distributionCoef = 0.001M;
			}
			else {
				distributionCoef = 0.01M;
			}

			// && binds tighter than ||. A zero content is therefore accepted only when a
			// neutralizing content is present, which then replaces the content in the division.
			if (dataset == 0 && neutralizingContentCa == null || (dataset == null || actionIntakeDose == null || supplyLookupUnit.Conversion == 0 || fieldLookupUnit.Conversion == 0
				|| fertilizerEquivalenceCoeff == 0 || useApparentCoeffN == 0)) {
				plannedRatio = 0;
			}
			else {
				plannedRatio = 0.0001M * actionIntakeDose / (supplyLookupUnit.Conversion / fieldLookupUnit.Conversion);

				if (neutralizingContentCa != null) {
					plannedRatio = plannedRatio / neutralizingContentCa;
				}
				else {
					plannedRatio = plannedRatio / (dataset * distributionCoef * (fertilizerEquivalenceCoeff ?? defaultCoef) * (useApparentCoeffN ?? defaultCoef));
				}
			}
			return plannedRatio;
		}

		/// <summary>
		/// Gets the fertilizer Dataset (component of the fertilizer) according to a fertiElement.
		/// </summary>
		/// <param name="fertiElement">The fertiElement.</param>
		/// <param name="lookupSupply">the lookup supply.</param>
		/// <returns>Dataset of the fertiElement.</returns>
		public decimal? GetFertilizerDataSet(FertiElements fertiElement, LookupSupply lookupSupply) {
			ParameterHelper.CheckNullParameter(lookupSupply, "lookupSupply");
			decimal? fertilizerElementContent = null;
			if (lookupSupply.SupplyCategory == Common.Supply.SupplyCategories.Fertilizer && lookupSupply.FertilizerComponentDataSet != null && lookupSupply.FertilizerComponentDataSet.Description != null) {
				switch (fertiElement) {
					case FertiElements.N:
						fertilizerElementContent = lookupSupply.FertilizerComponentDataSet.Description.N;
						break;
					case FertiElements.P:
						fertilizerElementContent = lookupSupply.FertilizerComponentDataSet.Description.P2O5;
						break;
					case FertiElements.K:
						fertilizerElementContent = lookupSupply.FertilizerComponentDataSet.Description.K2O;
						break;
					case FertiElements.Ca:
						fertilizerElementContent = lookupSupply.FertilizerComponentDataSet.Description.CaO;
						break;
					case FertiElements.Mg:
						fertilizerElementContent = lookupSupply.FertilizerComponentDataSet.Description.MgO;
						break;
					case FertiElements.S:
						fertilizerElementContent = lookupSupply.FertilizerComponentDataSet.Description.SO3;
						break;
				}
			}
			return fertilizerElementContent;
		}

		/// <summary>
		/// Gets dose after intake.
		/// </summary>
		/// <param name="fertiElement">Fertilizer element.</param>
		/// <param name="lookupPlot">The information about plot.</param>
		/// <param name="actionStatus">The action status.</param>
		/// <returns></returns>
		public static decimal? GetDoseAfterIntake(FertiElements fertiElement, LookupPlot lookupPlot, ActionStatuses actionStatus) {
			// The dose left to apply depends on the status. Advised actions read the stored
			// advised value, and a missing value becomes 0. Planned actions subtract both realized
			// and planned intakes. Realized actions subtract only realized intakes. Any other
			// status returns null.
			decimal? doseAfterIntake = null;

			if (lookupPlot != null && lookupPlot.FertiDescription != null) {
				PlotResult plotResult = null;
				lookupPlot.FertiDescription.PlotResults.TryGetValue(fertiElement, out plotResult);
				FertiPlotResult fertiPlotResult = null;
				lookupPlot.FertiDescription?.FertiPlotResults.TryGetValue(fertiElement, out fertiPlotResult);

				switch (actionStatus) {
					case ActionStatuses.Advised:
						if (fertiPlotResult != null) {
							doseAfterIntake = fertiPlotResult.DoseAfterIntake ?? 0;
						}
						break;
					case ActionStatuses.Planned:
						doseAfterIntake = GetDoseAfterIntake(fertiElement, lookupPlot, true, plotResult, fertiPlotResult);
						break;
					case ActionStatuses.Realized:
						doseAfterIntake = GetDoseAfterIntake(fertiElement, lookupPlot, false, plotResult, fertiPlotResult);
						break;
				}
			}

			return doseAfterIntake;
		}

		private static decimal? GetDoseAfterIntake(FertiElements fertiElement, LookupPlot lookupPlot, bool isPlannedAction, PlotResult plotResult, FertiPlotResult fertiPlotResult) {
			// A missing dose before intake counts as 0, so the result can be negative once intakes
			// are subtracted.
			decimal? beforeIntakeDose = fertiPlotResult?.DoseBeforeIntake ?? 0;
			decimal? doseAfterIntake;
			// For N, with corrected remains and a method that uses remains, the starting dose is
			// first corrected by PlotRule.
			if (fertiElement == FertiElements.N && lookupPlot.CorrectedRemains != null && plotResult != null && FertiMethodRule.IsMethodUsedRemains(plotResult.MainFormulaCode)) {
				doseAfterIntake = (decimal)PlotRule.CalcCorrectedDoseBeforeIntake(beforeIntakeDose, lookupPlot.FertiDescription.RemainsAfterWinter, lookupPlot.CorrectedRemains, lookupPlot.FertiDescription.AppCoeffUse);
			}
			else {
				doseAfterIntake = beforeIntakeDose;
			}
			if (plotResult != null) {
				doseAfterIntake = doseAfterIntake - (plotResult.RealizedMineralIntakeDose + plotResult.RealizedOrganicIntakeDose);
				if (isPlannedAction) {
					doseAfterIntake = doseAfterIntake - (plotResult.PlannedMineralIntakeDose + plotResult.PlannedOrganicIntakeDose);
				}
			}

			return doseAfterIntake;
		}

		/// <summary>
		/// Gets the fertilizer equivalence coeff memorized.
		/// </summary>
		/// <param name="fertiElement">The fertiElement.</param>
		/// <param name="actionSupportSupply">The action support supply.</param>
		/// <returns>The fertilizer equivalence coeff memorized.</returns>
		public static decimal? GetFertilizerEquivalenceCoeff(FertiElements fertiElement, ActionSupportSupply actionSupportSupply) {
			decimal? fertilizerEquivalenceCoeff = null;
			switch (fertiElement) {
				case FertiElements.N:
					fertilizerEquivalenceCoeff = actionSupportSupply.FertilizerEquivalenceCoeffN;
					break;
				case FertiElements.P:
					fertilizerEquivalenceCoeff = actionSupportSupply.FertilizerEquivalenceCoeffP;
					break;
				case FertiElements.K:
					fertilizerEquivalenceCoeff = actionSupportSupply.FertilizerEquivalenceCoeffK;
					break;
				case FertiElements.Ca:
					fertilizerEquivalenceCoeff = actionSupportSupply.FertilizerEquivalenceCoeffCa;
					break;
				case FertiElements.Mg:
					fertilizerEquivalenceCoeff = actionSupportSupply.FertilizerEquivalenceCoeffMG;
					break;
				case FertiElements.S:
					fertilizerEquivalenceCoeff = actionSupportSupply.FertilizerEquivalenceCoeffS;
					break;
			}
			return fertilizerEquivalenceCoeff;
		}

		/// <summary>
		/// Sets the fertilizer equivalence coeff memorized.
		/// </summary>
		/// <param name="fertiElement">The fertiElement.</param>
		/// <param name="actionSupportSupply">The action support supply.</param>
		/// <param name="value">The value to set.</param>
		public static void SetFertilizerEquivalenceCoeff(FertiElements fertiElement, ActionSupportSupply actionSupportSupply, decimal? value) {
			switch (fertiElement) {
				case FertiElements.N:
					actionSupportSupply.FertilizerEquivalenceCoeffN = value;
					break;
				case FertiElements.P:
					actionSupportSupply.FertilizerEquivalenceCoeffP = value;
					break;
				case FertiElements.K:
					actionSupportSupply.FertilizerEquivalenceCoeffK = value;
					break;
				case FertiElements.Ca:
					actionSupportSupply.FertilizerEquivalenceCoeffCa = value;
					break;
				case FertiElements.Mg:
					actionSupportSupply.FertilizerEquivalenceCoeffMG = value;
					break;
				case FertiElements.S:
					actionSupportSupply.FertilizerEquivalenceCoeffS = value;
					break;
			}
		}

		/// <summary>
		/// Gets corrected coefficient for apparent utilization.
		/// </summary>
		/// <param name="actionSupportSupply">The action support supply.</param>
		/// <returns>The corrected coefficient for apparent utilization.</returns>
		public static decimal? GetUseApparentCoeff(FertiElements fertiElement, ActionSupportSupply actionSupportSupply) {
			decimal? useApparentCoeff = null;
			if (fertiElement == FertiElements.N) {
				useApparentCoeff = actionSupportSupply.UseApparentCoeffN;
			}
			return useApparentCoeff;
		}

		/// <summary>
		/// Gets remains after winter coef.
		/// </summary>
		/// <param name="actionSupportSupply">The action support supply.</param>
		/// <returns>The remains of after winter coef.</returns>
		public static decimal? GetRemainsAfterWinterCoef(FertiElements fertiElement, ActionSupportSupply actionSupportSupply) {
			decimal? remains = null;
			if (fertiElement == FertiElements.N) {
				remains = actionSupportSupply.RemainsAfterWinterCoef;
			}
			return remains;
		}

		/// <summary>
		/// Gets auutumn app coeff use.
		/// </summary>
		/// <param name="actionSupportSupply">The action support supply.</param>
		/// <returns>The auutumn app coeff use.</returns>
		public static decimal? GetAutumnAppCoeffUse(FertiElements fertiElement, ActionSupportSupply actionSupportSupply) {
			decimal? autumn = null;
			if (fertiElement == FertiElements.N) {
				autumn = actionSupportSupply.AutumnAppCoeffUse;
			}
			return autumn;
		}

		/// <summary>
		/// Sets remains after winter coef.
		/// </summary>
		/// <param name="actionSupportSupply">The action support supply.</param>
		/// <param name="value">The value to set.</param>
		public static void SetRemainsAfterWinterCoef(FertiElements fertiElement, ActionSupportSupply actionSupportSupply, decimal? value) {
			if (fertiElement == FertiElements.N) {
				actionSupportSupply.RemainsAfterWinterCoef = value;
			}
		}

		/// <summary>
		/// Sets auutumn app coeff use.
		/// </summary>
		/// <param name="actionSupportSupply">The action support supply.</param>
		/// <param name="value">The value to set.</param>
		public static void SetAutumnAppCoeffUse(FertiElements fertiElement, ActionSupportSupply actionSupportSupply, decimal? value) {
			if (fertiElement == FertiElements.N) {
				actionSupportSupply.AutumnAppCoeffUse = value;
			}
		}

		/// <summary>
		/// Gets the action intake dose for a mineral supply.
		/// </summary>
		/// <param name="fertiElement">The fertiElement.</param>
		/// <param name="actionSupportSupply">The action support supply.</param>
		/// <returns>The action intake dose for a mineral supply.</returns>
		public static decimal? GetMineralActionIntakeDose(FertiElements fertiElement, ActionSupportSupply actionSupportSupply) {
			decimal? actionMineralIntakeDose = null;
			switch (fertiElement) {
				case FertiElements.N:
					actionMineralIntakeDose = actionSupportSupply.ActionMineralIntakeDoseN;
					break;
				case FertiElements.P:
					actionMineralIntakeDose = actionSupportSupply.ActionMineralIntakeDoseP;
					break;
				case FertiElements.K:
					actionMineralIntakeDose = actionSupportSupply.ActionMineralIntakeDoseK;
					break;
				case FertiElements.Ca:
					actionMineralIntakeDose = actionSupportSupply.ActionMineralIntakeDoseCa;
					break;
				case FertiElements.Mg:
					actionMineralIntakeDose = actionSupportSupply.ActionMineralIntakeDoseMG;
					break;
				case FertiElements.S:
					actionMineralIntakeDose = actionSupportSupply.ActionMineralIntakeDoseS;
					break;
			}
			return actionMineralIntakeDose;
		}

		/// <summary>
		/// Sets the mineral action intake dose.
		/// </summary>
		/// <param name="fertiElement">The ferti element.</param>
		/// <param name="actionSupportSupply">The action support supply.</param>
		/// <param name="value">The dose to set</param>
		public static void SetMineralActionIntakeDose(FertiElements fertiElement, ActionSupportSupply actionSupportSupply, decimal? value) {
			switch (fertiElement) {
				case FertiElements.N:
					actionSupportSupply.ActionMineralIntakeDoseN = value;
					break;
				case FertiElements.P:
					actionSupportSupply.ActionMineralIntakeDoseP = value;
					break;
				case FertiElements.K:
					actionSupportSupply.ActionMineralIntakeDoseK = value;
					break;
				case FertiElements.Ca:
					actionSupportSupply.ActionMineralIntakeDoseCa = value;
					break;
				case FertiElements.Mg:
					actionSupportSupply.ActionMineralIntakeDoseMG = value;
					break;
				case FertiElements.S:
					actionSupportSupply.ActionMineralIntakeDoseS = value;
					break;
			}
		}

		/// <summary>
		/// Gets the action intake dose for an organic supply.
		/// </summary>
		/// <param name="fertiElement">The fertiElement.</param>
		/// <param name="actionSupportSupply">The action support supply.</param>
		/// <returns>The action intake dose for an organic supply.</returns>
		public static decimal? GetOrganicActionIntakeDose(FertiElements fertiElement, ActionSupportSupply actionSupportSupply) {
			decimal? actionOrganicIntakeDose = null;
			switch (fertiElement) {
				case FertiElements.N:
					actionOrganicIntakeDose = actionSupportSupply.ActionOrganicIntakeDoseN;
					break;
				case FertiElements.P:
					actionOrganicIntakeDose = actionSupportSupply.ActionOrganicIntakeDoseP;
					break;
				case FertiElements.K:
					actionOrganicIntakeDose = actionSupportSupply.ActionOrganicIntakeDoseK;
					break;
				case FertiElements.Ca:
					actionOrganicIntakeDose = actionSupportSupply.ActionOrganicIntakeDoseCa;
					break;
				case FertiElements.Mg:
					actionOrganicIntakeDose = actionSupportSupply.ActionOrganicIntakeDoseMG;
					break;
				case FertiElements.S:
					actionOrganicIntakeDose = actionSupportSupply.ActionOrganicIntakeDoseS;
					break;
			}
			return actionOrganicIntakeDose;
		}

		/// <summary>
		/// Sets the organic action intake dose.
		/// </summary>
		/// <param name="fertiElement">The ferti element.</param>
		/// <param name="actionSupportSupply">The action support supply.</param>
		/// <param name="value">The dose to set</param>
		public static void SetOrganicActionIntakeDose(FertiElements fertiElement, ActionSupportSupply actionSupportSupply, decimal? value) {
			switch (fertiElement) {
				case FertiElements.N:
					actionSupportSupply.ActionOrganicIntakeDoseN = value;
					break;
				case FertiElements.P:
					actionSupportSupply.ActionOrganicIntakeDoseP = value;
					break;
				case FertiElements.K:
					actionSupportSupply.ActionOrganicIntakeDoseK = value;
					break;
				case FertiElements.Ca:
					actionSupportSupply.ActionOrganicIntakeDoseCa = value;
					break;
				case FertiElements.Mg:
					actionSupportSupply.ActionOrganicIntakeDoseMG = value;
					break;
				case FertiElements.S:
					actionSupportSupply.ActionOrganicIntakeDoseS = value;
					break;
			}
		}

		/// <summary>
		/// Clears the doses and contents for every element and resets the equivalence coefficients
		/// to 1. An N coefficient that must stay memorized is left untouched. For a non-mineral
		/// supply without a neutralizing content, the Ca coefficient is set to 0.
		/// </summary>
		private static void ResetActionSupportSupplyFertiData(ActionSupportSupply actionSupportSupply, LookupSupply lookupSupply, bool isMemorizedNCoeff, bool isEmptyCrop) {
			foreach (var fertiElement in FertilizingHelper.GetAllFertiElements()) {
				SetMineralActionIntakeDose(fertiElement, actionSupportSupply, null);
				SetOrganicActionIntakeDose(fertiElement, actionSupportSupply, null);
				SetFertilizerContent(fertiElement, actionSupportSupply, null);
				if (!(fertiElement == FertiElements.N && isMemorizedNCoeff)) {
					var coeff = 1;
					if (fertiElement == FertiElements.Ca && !FertilizerRule.IsMineralSupply(lookupSupply.SupplyKindId)) {
						var caNeutralContent = actionSupportSupply.NeutralizingContentCa;
						if (caNeutralContent == null) {
							coeff = 0;
						}
					}
					SetFertilizerEquivalenceCoeff(fertiElement, actionSupportSupply, coeff);
				}
			}
			actionSupportSupply.UseApparentCoeffN = null;
			actionSupportSupply.RemainsAfterWinterCoef = null;
			actionSupportSupply.AutumnAppCoeffUse = null;
			// The neutralizing content is cleared only for an empty crop. Otherwise the user's
			// value is kept.
			if (isEmptyCrop) {
				actionSupportSupply.NeutralizingContentCa = null;
			}
			actionSupportSupply.IntakeDoseBeforeWinterN = null;
		}

		/// <summary>
		/// Determines if we can calculate the coeffs
		/// It cannot if associated plot's parcel fertilizing method is "inclusive".
		/// </summary>
		/// <param name="fertiMainFormulaCode">fertiMainFormulaCode</param>
		/// <returns></returns>
		public static bool CheckIsCoeffComputable(string fertiMainFormulaCode) {
			return !FertiMethodRule.IsInclusiveDoseMainFormula(fertiMainFormulaCode);
		}

		/// <summary>
		/// Initializes the fertilizer equivalence coeffs if they are null.
		/// </summary>
		/// <param name="initCoeffCaAsZero">if set to <c>true</c> [initialize coeff ca as zero].</param>
		/// <param name="actionSupportSupply">The action support supply.</param>
		/// <returns></returns>
		public static ActionSupportSupply InitFertiEquivalenceCoeffAsOne(bool initCoeffCaAsZero, ActionSupportSupply actionSupportSupply) {
			if (actionSupportSupply == null) {
				actionSupportSupply = new ActionSupportSupply();
			}
			// Only null coefficients are set. Existing values, including 0, are kept.
			foreach (var fertiElement in FertilizingHelper.GetAllFertiElements()) {
				var coeff = 1;
				if (fertiElement == FertiElements.Ca && initCoeffCaAsZero) {
					coeff = 0;
				}
				if (!GetFertilizerEquivalenceCoeff(fertiElement, actionSupportSupply).HasValue) {
					SetFertilizerEquivalenceCoeff(fertiElement, actionSupportSupply, coeff);
				}
			}
			return actionSupportSupply;
		}

		/// <summary>
		/// Resets the coeffs (will remove any memorized coeff and masks them all in case where action type does not count supply).
		/// </summary>
		/// <param name="actionSupportSupply">The action support supply.</param>
		/// <param name="actionStatusId">The action status id.</param>
		/// <param name="lookupSupply">Lookup supply to check</param>
		/// <param name="isEmptyCrop"></param>
		/// <returns></returns>
		public static ActionSupportSupply ResetCoeffs(ActionSupportSupply actionSupportSupply, int actionStatusId, LookupSupply lookupSupply, bool isEmptyCrop) {
			bool isMemorizedNCoeff = IsMemorizedCoeff(actionSupportSupply, FertiElements.N, actionStatusId, lookupSupply);
			ResetActionSupportSupplyFertiData(actionSupportSupply, lookupSupply, isMemorizedNCoeff, isEmptyCrop);
			return actionSupportSupply;
		}

		/// <summary>
		/// Gets the neutralizing content.
		/// </summary>
		/// <param name="fertiElement">The fertiElement.</param>
		/// <param name="actionSupportSupply">The action support supply.</param>
		/// <returns>The neutralizing content.</returns>
		public static decimal? GetNeutralizingContent(FertiElements fertiElement, ActionSupportSupply actionSupportSupply) {
			decimal? neutralizing = null;
			if (fertiElement == FertiElements.Ca) {
				neutralizing = actionSupportSupply.NeutralizingContentCa;
			}
			return neutralizing;
		}

		/// <summary>
		/// Initializes the default values.
		/// </summary>
		/// <returns>A new action weather with a new id.</returns>
		public static ActionWeather InitializeActionWeatherDefaultValues() {
			ActionWeather actionWeatherToInitialize = new ActionWeather();

			actionWeatherToInitialize.Id = Guid.NewGuid();
			return actionWeatherToInitialize;
		}

		/// <summary>
		/// Determines whether [is action size compatible with settings].
		/// </summary>
		/// <param name="action">The action to test.</param>
		/// <param name="maxSize">The max size allowed.</param>
		/// <returns>True if action size is compatible with the settings > maxsize.</returns>
		public static bool CheckTotalSize(Action action, int maxSize) {
			// The size is counted as plots × (1 + all prod facts). For example, 30 plots with 3
			// prod facts give 120. Every collection must be non-null here.
			return (action.ActionPlots.Count *
				(1
				+ action.ActionSupplies.Count
				+ action.ActionEquipments.Count
				+ action.ActionThirds.Count
				+ action.ActionHarvests.Count))
				<= maxSize;
		}

		/// <summary>
		/// Determines whether [is action prod fact size compatible with settings].
		/// </summary>
		/// <param name="action">The action to test.</param>
		/// <param name="maxSize">The max size allowed.</param>
		/// <returns>True if action prod fact size is compatible with the settings > maxsize.</returns>
		public static bool CheckProdFactorSize(Action action, int maxSize) {
			// The limit applies to each prod fact list separately, not to their sum.
			return action.ActionSupplies.Count <= maxSize
				&& action.ActionEquipments.Count <= maxSize
				&& action.ActionThirds.Count <= maxSize
				&& action.ActionHarvests.Count <= maxSize;
		}

		/// <summary>
		/// Determines whether [is action plot size compatible with settings].
		/// </summary>
		/// <param name="action">The action to test.</param>
		/// <param name="maxSize">The max size allowed.</param>
		/// <returns>True if action plot size is compatible with the settings > maxsize.</returns>
		private static bool CheckPlotSize(Action action, int maxSize) {
			return action.ActionPlots.Count <= maxSize;
		}

		/// <summary>
		/// Return settings check
		/// </summary>
		public static bool CheckSize(Action action, ActionDomainSettings settings) {
			// All three limits must hold. This is the same rule that RespectThreshold enforces
			// when it splits actions.
			return CheckProdFactorSize(action, settings.ProdFactorCountThreshold)
				&& CheckPlotSize(action, settings.PlotCountThreshold)
				&& CheckTotalSize(action, settings.TotalSizeThreshold);
		}

		/// <summary>
		/// Updates the piece work quantity of support list.
		/// </summary>
		/// <param name="action">The action.</param>
		/// <param name="actionSupportProdFacts">The action support prod facts.</param>
		/// <param name="totalWorkedSurface">The total worked surface.</param>
		/// <param name="totalPieceQuantity">Total piece quantity.</param>
		public static void UpdatePieceWorkQuantity(Action action, ActionSupportProdFactCollection<ActionSupportThird> actionSupportProdFacts, decimal totalWorkedSurface, decimal totalPieceQuantity) {
			foreach (var actionSupportProdFact in actionSupportProdFacts) {
				decimal workedSurface = action.ActionPlots.Where(actionPlot => actionSupportProdFact.SupportId == actionPlot.SupportId).Select(actionPlot => actionPlot.WorkedSurface).FirstOrDefault();
				if (totalWorkedSurface != 0) {
					// This is the same proportional split of PieceWorkQuantity as
					// UpdateActionSupportThirdsPieceWorkQuantity, exposed as a static method.
					actionSupportProdFact.PieceWorkQuantity = workedSurface * totalPieceQuantity / totalWorkedSurface;
				}
				else {
					actionSupportProdFact.PieceWorkQuantity = 0;
				}
			}
		}

		/// <summary>
		/// Filters list by support ids.
		/// </summary>
		/// <param name="actions">The actions.</param>
		/// <param name="supportIds">The supports ids.</param>
		/// <returns>The action list filtered by support ids.</returns>
		public static ActionCollection FilterActionsBySupportIds(ActionCollection actions, HashSet<Guid> supportIds) {
			if (supportIds != null) {
				// Support lines are removed from each supply, and plots outside supportIds are
				// removed too. Equipment, labour and harvest lines are left untouched.
				foreach (var action in actions) {
					foreach (var supply in action.ActionSupplies) {
						supply.ActionSupportProdFacts.RemoveAll(actionSupportProdFact => supportIds.Contains(actionSupportProdFact.SupportId) == false);
						if (action.ActionPlots != null) {
							action.ActionPlots.RemoveAll(actionPlot => supportIds.Contains(actionPlot.SupportId) == false);
						}
					}
				}
			}
			return actions;
		}

		/// <summary>
		/// Filters list by supplies ids.
		/// </summary>
		/// <param name="actions">The actions.</param>
		/// <param name="supplyIds">The supplies ids.</param>
		/// <returns>The action list filtered by supplies ids.</returns>
		public static ActionCollection FilterActionsBySupplyIds(ActionCollection actions, HashSet<Guid> supplyIds) {
			if (supplyIds != null) {
				foreach (var action in actions) {
					if (action.ActionSupplies != null) {
						// Supplies whose product is not in supplyIds are removed. A null set
						// leaves the actions unchanged.
						action.ActionSupplies.RemoveAll(actionSupply => supplyIds.Contains(actionSupply.ProdFactId) == false);
					}
				}
			}
			return actions;
		}

		/// <summary>
		/// Checks action plot consistency
		/// </summary>
		public static void CheckActionPlotConsistency(
			Action action,
			LookupPlotCollection plots,
			BusinessResult br
		) {
			// Plots that use more than one surface unit are reported as an error on the status.
			var setOfUnits = new HashSet<Guid>(plots.Select(item => item.SurfaceUnitId));
			if (setOfUnits.Count > 1) {
				br.AddError<int>(
				   () => action.ActionDescription.ActionStatusId,
				   BusinessErrorKindsPV.FieldRef.Consistency,
				   "Core.ACtion.Message.ActionStatusChangingConsistencyError"
				);
			}
		}

		/// <summary>
		/// Check operation / plot unit consistency.
		/// </summary>
		public static Lanlavik.Data.BusinessResult CheckUnitPlotOperation(
			Action action,
			bool isAdding,
			LookupOperation oldOperation,
			LookupOperation newOperation,
			UnitSettings unitSettings,
			IEnumerable<LookupPlot> plots,
			IEnumerable<LookupUnit> units
		) {
			var br = new BusinessResult();
			if (oldOperation != null && plots.Any()) {

				var plotUnitId = unitSettings.PlotKindSurfaceUnitCollection
					.FirstOrDefault(unit => unit.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.Classic), CultureInfo.InvariantCulture))
					?.UnitId;

				var kindsSurfaceOperation = new List<int> {
					Int32.Parse(Common.List.Operation.OperationKinds.SurfaceByFarmLabor.GetDataValue()),
					Int32.Parse(Common.List.Operation.OperationKinds.SurfaceByMaterial.GetDataValue()),
				};
				// The unit check applies only when some plot's surface unit differs from the unit
				// set for classic plots. It then reports an error when the operation switches
				// between surface-based and other kinds. That happens only on a non-realized
				// action that is being added, or that already has a supply or harvest.
				if (plots.Any(item => {
					Guid temp = item.SurfaceUnitId;
					return !(plotUnitId is null) && temp != plotUnitId;
					})) {
					var isNewOperationInHa = kindsSurfaceOperation.Contains(newOperation.OperationKindId);
					var isOldOperationInHa = kindsSurfaceOperation.Contains(oldOperation.OperationKindId);
					if (
						(!isOldOperationInHa && isNewOperationInHa)
						|| (isOldOperationInHa && !isNewOperationInHa)
					) {
						if (
							(action == null || action.ActionDescription?.ActionStatusId != (int)ActionStatuses.Realized)
							&& (isAdding
								|| ((action?.ActionSupplies?.Count(item => !GuidHelper.IsNullOrEmpty(item.ProdFactId)) ?? 0) > 0)
								|| ((action?.ActionHarvests?.Count(item => !GuidHelper.IsNullOrEmpty(item.ProdFactId)) ?? 0) > 0)
							)
						) {
							AddChangingOperationError(action, oldOperation, newOperation, plots, units, br, plotUnitId, isNewOperationInHa);
						}
					}
				}
			}
			return br;
		}

		private static void AddChangingOperationError(Action action, LookupOperation oldOperation, LookupOperation newOperation, IEnumerable<LookupPlot> plots, IEnumerable<LookupUnit> units, BusinessResult businessResult, Guid? plotUnitId, bool isNewOperationInHa) {
			var unit1symbol = units.FirstOrDefault(item => {
				Guid temp = item.Id;
				return temp == (plots.FirstOrDefault()
					?.SurfaceUnitId);
			})
				?.Symbol;
			var unit2symbol = units.FirstOrDefault(item => {
				Guid temp = item.Id;
				return temp == plotUnitId;
			})
				?.Symbol;
			businessResult.AddError(
				() => action.ActionDescription.OperationId,
				BusinessErrorKindsPV.FieldRef.Consistency,
				"Core.Action.Message.OperationUnitIdChangingError",
				isNewOperationInHa ? unit1symbol : unit2symbol, oldOperation.Name,
				isNewOperationInHa ? unit2symbol : unit1symbol, newOperation.Name
			);
		}

		private class QuantitySurface {
			public decimal Surface { get; set; }
			public decimal Quantity { get; set; }
		}

		/// <summary>
		/// Spreads totalQty over the surfaces in proportion to each surface, rounding every share
		/// to decimalCount decimals. The last share is not rounded; it takes whatever is left, so
		/// the returned shares always add up to totalQty exactly. For example, 10 over surfaces [1,
		/// 1, 1] with 2 decimals gives 3.33, 3.33 and 3.34. The result is in the same order as
		/// surfaces.
		/// </summary>
		public static decimal[] DispatchQuantity(decimal totalQty, decimal totalSurface, decimal[] surfaces, int decimalCount) {
			var temp = new List<QuantitySurface>(surfaces.Length);
			for (int i = 0; i < surfaces.Length; i++) {
				var item = new QuantitySurface();
				item.Surface = surfaces[i];
				temp.Add(item);
			}
			int count = 0;
			decimal tempSum = default;
			// Walking the surfaces from smallest to largest puts the rounding remainder on the
			// largest surface, where it weighs least per unit of area. OrderBy is a stable sort,
			// so equal surfaces keep their input order.
			foreach (var item in temp.OrderBy(item => item.Surface)) {
				// The last item in the sorted order gets totalQty minus what has been handed out
				// so far. It gets this even when its surface is zero.
				if (count == surfaces.Length - 1) {
					item.Quantity = totalQty - tempSum;
				}
				else if (item.Surface != 0) {
					item.Quantity = Math.Round(totalQty * item.Surface / totalSurface, decimalCount);
				}
				tempSum += item.Quantity;
				++count;
			}
			return temp.Select(item => item.Quantity).ToArray();
		}

		/// <summary>
		/// Check if an action is realized.
		/// </summary>
		/// <param name="action">The action to check.</param>
		/// <returns>True if realized False if not.</returns>
		public static bool IsRealized(Action action) {
			return action.ActionDescription.ActionStatusId == (int)ActionStatuses.Realized;
		}

		/// <summary>
		/// Return the utc starting date.
		/// </summary>
		/// <param name="item">An action.</param>
		public static DateTime GetUtcStartingDate(Action item) {
			// StartTime is added as minutes to the starting date. The result is converted from
			// local time, and an empty StartingDate throws.
			return item.ActionDescription.StartingDate!.Value.AddMinutes(item.ActionDescription.StartTime ?? 0).ToUniversalTime();
		}

		/// <summary>
		/// Compute the global persistence of a field.
		/// </summary>
		/// <param name="persistences">The action persistences.</param>
		/// <param name="workedSurfaces">The worked surfaces.</param>
		/// <returns>The global persistence.</returns>
		public static decimal? ComputeGlobalPersistence(
			IEnumerable<Tuple<Guid, int>> persistences,
			IEnumerable<Tuple<Guid, decimal>> workedSurfaces
		) {
			// This is a persistence weighted by worked surface, rounded to 2 decimals. Only
			// positive persistences and surfaces count, and a duplicate id makes ToDictionary
			// throw. For example, 10 on 2 ha and 20 on 3 ha give (20 + 60) / 5 = 16. The method
			// returns null when no persistence is positive, and a plain average when no surface is
			// positive.
			var positivePersistences = persistences.Where(item => item.Item2 > 0).ToDictionary(item => item.Item1, item => item.Item2);
			if (positivePersistences.Count == 0) {
				return null;
			}

			var positiveSurfaces = workedSurfaces.Where(item => item.Item2 > 0).ToDictionary(item => item.Item1, item => item.Item2);
			if (!positiveSurfaces.Any()) {
				return decimal.Round((decimal)positivePersistences.Values.Sum() / positivePersistences.Count, 2);
			}
			decimal temp = 0;
			decimal sumSurfaces = 0;
			foreach (var pair in positivePersistences) {
				decimal workedSurface;
				if (positiveSurfaces.TryGetValue(pair.Key, out workedSurface)) {
					temp += workedSurface * pair.Value;
					sumSurfaces += workedSurface;
				}
			}

			// When no positive persistence has a matching surface, the result is 0. This guard
			// also avoids dividing by a zero sum.
			if (temp > 0) {
				temp = temp / sumSurfaces;
			}

			return decimal.Round(temp, 2);
		}

		/// <summary>
		/// Return an actividad.
		/// </summary>
		public static short? Actividad(Guid? operationId) {
			// The two known operation ids map to 1 and 0. Any other id, including null, gives
			// null.
			if (GuidHelper.IsEqual(operationId, new Guid("115F1227-1A5B-40A6-9DA8-E568B6D9AB23"))) {
				return 1;
			}
			if (GuidHelper.IsEqual(operationId, new Guid("41BAB7BC-27EC-4474-9BFA-9C8759BB5BCA"))) {
				return 0;
			}
			return null;
		}

	}
}
