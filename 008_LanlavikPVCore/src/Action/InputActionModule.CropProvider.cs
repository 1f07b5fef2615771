/*
 * Reacts to edits on the current action's phyto-diagnostic exclusion flag, Cuaderno good
 * practices, supply target, drench volume, weather values and harvest deletions, and checks that
 * the starting date agrees with the chosen plots. As crop provider it loads plots and crops
 * through data providers. Each of those loads runs its result through CheckBusinessResult before
 * the values are used. The exclusion handler makes its changes inside BeginEdit/EndEdit and then
 * traces an event. StartingDateChecker is handed this module as its CropProvider, and harvest
 * invoice notifications only set _forceRefreshHarvest.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Linq.Expressions;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.Action.HarvestMovement.InputHarvestMovement;
using Lanlavik.PV.Common.Action.Cuaderno;

namespace Lanlavik.PV.Core.Action
{
	/// <summary>
	/// Base class for grid input based modules.
	/// </summary>
	public partial class InputActionModule : PVModule<Common.Action.Action, PV.Core.Action.InputAction.ActionView>, ICropProvider
	{
		#region Events

		/// <summary>
		/// When the flag turns true, the user must confirm. Cancel puts the flag back to false and
		/// clears the exclusion date and user. Any other answer stamps the UTC time and the current
		/// user. A false or null value clears both fields.
		/// </summary>
		private void IsDiagPhytoExcludedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Action.ActionDescription, PV.Core.Action.InputAction.ActionDescriptionView, bool?> e)
		{
			// Without a current item nothing is changed and no trace is sent, since the trace
			// below reads the current item's Id.
			if (CurrentItems.CurrentItem == null)
			{
				return;
			}

			if (e.CurrentValue.HasValue)
			{
				if (e.CurrentValue.Value.Equals(true))
				{
					MessageBoxResult messageResult = DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ConfirmIsDiagPhytoExcluded"));
					// Only Cancel undoes the exclusion, so any other dialog result keeps it.
					if (messageResult.Equals(MessageBoxResult.Cancel))
					{
						e.EntityView.BeginEdit();

						e.EntityView.IsDiagPhytoExcluded = false;
						e.EntityView.DiagPhytoExcludedDate = null;
						e.EntityView.DiagPhytoExcludedUserId = null;

						e.EntityView.EndEdit();
					}
					else
					{
						e.EntityView.BeginEdit();

						e.EntityView.DiagPhytoExcludedDate = DateTime.UtcNow;

						Guid userIdGuid;
						// When ClientContext's user id does not parse as a Guid, the date is still
						// stamped but the user id stays null.
						if (Guid.TryParse(ClientContext.Current.UserId, out userIdGuid))
						{
							e.EntityView.DiagPhytoExcludedUserId = userIdGuid;
						}
						else
						{
							e.EntityView.DiagPhytoExcludedUserId = null;
						}

						e.EntityView.EndEdit();
					}
				}
				else
				{
					e.EntityView.BeginEdit();

					e.EntityView.DiagPhytoExcludedDate = null;
					e.EntityView.DiagPhytoExcludedUserId = null;

					e.EntityView.EndEdit();
				}
			}
			else
			{
				e.EntityView.BeginEdit();

				e.EntityView.DiagPhytoExcludedDate = null;
				e.EntityView.DiagPhytoExcludedUserId = null;

				e.EntityView.EndEdit();
			}

			// The trace runs for every value, true, false or null, as long as a current item
			// exists.
			Diagnostics.Tracing.TraceEventParameters traceParameters = new Diagnostics.Tracing.TraceEventParameters();
			traceParameters.SetProperty("IsDiagPhytoExcluded", e.CurrentValue.ToString());
			traceParameters.SetProperty("ActionId", CurrentItems.CurrentItem.Id.ToString());
			Diagnostics.Trace.TrackEvent("Lanlavik.PV.Core.Action.InputActionModule.IsDiagPhytoExcludedProperty_Changed", traceParameters);
		}

		/// <summary>
		/// Validation of CuadernoActionView properties.
		/// </summary>
		private void CuadernoActionViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Action.Cuaderno.CuadernoAction, PV.Core.Action.Cuaderno.CuadernoActionView> e)
		{
			// The lookup and the rule run only when the updating entity has at least one good
			// practice id. With none, validation adds nothing.
			if (e.EntityView != null && e.EntityView.UpdatingEntity != null && e.EntityView.UpdatingEntity.GoodPracticeIds != null && e.EntityView.UpdatingEntity.GoodPracticeIds.Any())
			{
				BusinessResult businessResult = new BusinessResult();

				// Recuperate current operation.
				var lookupOperation = CurrentItems.CurrentItem.CurrentOperation;

				// Recuperate national operation from current operation
				Common.List.Operation.LookupOperation lookupOperationForCuaderno = null;
				// The national operation is looked up only when the current operation has a
				// NationalId. Otherwise null goes to the rule as the Cuaderno operation.
				if (lookupOperation != null && !lookupOperation.NationalId.IsNullOrEmpty())
				{
					lookupOperationForCuaderno = LookupOperationDataProviderDescription.GetEntity(lookupOperation.NationalId.Value);
				}

				// Loading "déconnectés" LookupGoodPractices
				var lookupGoodPracticesResult = LookupGoodPracticeDataProviderDescription.GetEntities
					(
						new LookupGoodPracticeFilter
						{
							IdsToLoad =  new HashSet<short>(e.EntityView.UpdatingEntity.GoodPracticeIds)
						}
					);

				// The load result goes through CheckBusinessResult before its Value is handed to
				// the rule below.
				CheckBusinessResult(lookupGoodPracticesResult);

				businessResult.Merge(lookupGoodPracticesResult);

				// The rule's result replaces the merged business result, so only the rule's own
				// messages reach the second check. Without a current operation there is no practice
				// kind to check the good practices against.
				if (lookupOperation != null)
				{
					businessResult = PV.Core.Action.CuadernoAction.CuadernoActionRule.CheckGoodPracticesValues(e.EntityView.UpdatingEntity, lookupOperation, lookupOperationForCuaderno, lookupGoodPracticesResult.Value.ToList());

					CheckBusinessResult(businessResult);
				}
			}
		}

		private void HarvestInvoice_Notified(object sender, EventArgs e)
		{
			_forceRefreshHarvest = true;
		}

		#endregion Events

		#region Methods

		/// <summary>
		/// Controls consistency between starting date and BBCH list.
		/// </summary>
		/// <param name="actionView">Action to control.</param>
		/// <param name="businessResult">Business result to feed with consistency errors.</param>
		public void CheckStartingDateConsistency(PV.Core.Action.InputAction.ActionView actionView, BusinessResult businessResult)
		{
			// When CheckStartingDate is false, the check is skipped and businessResult is left as
			// it was.
			if (this.CheckStartingDate)
			{
				StartingDateChecker checker = new StartingDateChecker();
				// With no status id, the checker's ActionStatus keeps its default value.
				if (actionView.ActionDescription.ActionStatusId.HasValue)
				{
					checker.ActionStatus = (ActionStatuses)actionView.ActionDescription.ActionStatusId.Value;
				}
				checker.StartingDate = actionView.ActionDescription.StartingDate;
				// Plot ids come from the action's plots. GetPlots removes duplicates through its
				// HashSet.
				checker.Plots = GetPlots(actionView.ActionPlots.Select(ap => ap.PlotId));

				// The kind id is written as an invariant-culture string and parsed back as
				// OperationKinds. With no current operation the ?. operator makes that string
				// null.
				checker.IsHarvestOperation = EnumHelperPV.EnumValueOf<Common.List.Operation.OperationKinds>(actionView.CurrentOperation?.OperationKindId.ToString(System.Globalization.CultureInfo.InvariantCulture)) == Common.List.Operation.OperationKinds.Harvesting;
				checker.CropProvider = this;

				// Without a current operation, IsPostTreatment keeps the checker's default.
				if (actionView.CurrentOperation != null)
				{
					checker.IsPostTreatment = actionView.CurrentOperation.IsPostTreatment;
				}


				checker.Execute();
				// A failed check adds a warning, not an error, on StartingDate with the
				// Consistency kind.
				if (!checker.Result)
				{
					businessResult.AddWarning(() => actionView.ActionDescription.StartingDate, BusinessErrorKindsPV.FieldRef.Consistency, ApplicationResources.Instance.GetString("Core.Action.InputActionForm.StartingDateConsistency"));
				}

			
			}
		}

		#region ICropProvider Members

		/// <summary>
		/// Loads the plots at Plant info level with Detail loading. A null plotIds makes the
		/// HashSet constructor throw ArgumentNullException. An empty sequence still sends a query,
		/// unlike GetCrops.
		/// </summary>
		public IEnumerable<LookupPlot> GetPlots(IEnumerable<Guid> plotIds)
		{
			var plotsResult = LookupPlotDataProviderDescription.GetEntities(
				new LookupPlotFilter
				{
					IdsToLoad = new HashSet<Guid>(plotIds),
					PlotInfoLevels = PlotInfoLevels.Plant,
					LoadingLevel = LoadingLevel.Detail
				});
			CheckBusinessResult(plotsResult);
			return plotsResult.Value;
		}

		public IEnumerable<Common.Parcels.Plot.LookupPlot> GetPlots(Guid plotId)
		{
			// Wraps the single id in a list so it goes through the same loading path.
			return this.GetPlots(new List<Guid> { plotId });
		}

		public IEnumerable<LookupCrop> GetCrops(IEnumerable<Guid> cropIds)
		{
			// Null ids throw here, and an empty sequence returns an empty list without querying
			// the provider.
			if (cropIds == null)
			{
				throw new ArgumentNullException(nameof(cropIds));
			}

			if (!cropIds.Any())
			{
				return new List<LookupCrop>();
			}

			// Crops are loaded as reference data at Summary level with CurrentAllPlantRotation
			// info. Duplicate ids collapse in the HashSet.
			var cropsResult = this.InstanceFor<PV.Core.List.Crop.LookupCropDataProvider>().GetEntities(
				new LookupCropFilter()
				{
					IdsToLoad = new HashSet<Guid>(cropIds),
					LoadingLevel = LoadingLevel.Summary,
					DataKinds = DataKinds.Reference,
					CropInfoLevels = LookupCropInfoLevels.CurrentAllPlantRotation
				});
			this.CheckBusinessResult(cropsResult);
			return cropsResult.Value;
		}

		#endregion

		private void ActionSupplyTargetIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Action.ActionSupply, PV.Core.Action.InputAction.ActionSupplyView, EntityKey> e)
		{
			// A supply target change and a drench volume change both trigger the same
			// UpdateActionIsBellatroPreco recomputation.
			this.UpdateActionIsBellatroPreco();
		}

		private void DrenchVolumeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Action.ActionDescription, PV.Core.Action.InputAction.ActionDescriptionView, decimal?> e)
		{
			this.UpdateActionIsBellatroPreco();
		}

		private void ActionHarvestsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<PV.Core.Action.InputAction.ActionHarvestView> e)
		{
			// Flattens the harvest movements of every harvest being deleted, going through their
			// support production facts. Harvests without production facts are skipped.
			var lockedHarvestMovements = from item in e.DeleteItems
					where item.ActionSupportProdFacts.IsNotNullOrEmpty()
					from actionSupportProdFact in item.ActionSupportProdFacts
					where actionSupportProdFact.Entity.HarvestMovements.IsNotNullOrEmpty()
					from harvestMovement in actionSupportProdFact.HarvestMovements
					select harvestMovement;

			// Each invoiced movement sets the same message, so several invoiced movements produce
			// one message, not a list.
			foreach (var item in lockedHarvestMovements.ToList())
			{
				if (item.Entity.IsInvoiced)
				{
					e.Message = ApplicationResources.Instance.GetString("Core.Action.HarvestMovement.InputHarvestMovementControl.HarvestMovementsAreInvoiced");
				}
			}
		}

		private static void RefreshFertiCoefficientsForAllSupportIds()
		{
		}

		private void TemperatureProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Action.ActionWeather, PV.Core.Action.InputAction.ActionWeatherView, System.Decimal?> e)
		{
			RefreshFertiCoefficientsForAllSupportIds();
		}

		private void HygrometryProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Action.ActionWeather, PV.Core.Action.InputAction.ActionWeatherView, System.Decimal?> e)
		{
			RefreshFertiCoefficientsForAllSupportIds();
		}

		private void ThreeDaysPrecipitationProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Action.ActionWeather, PV.Core.Action.InputAction.ActionWeatherView, System.Decimal?> e)
		{
			RefreshFertiCoefficientsForAllSupportIds();
		}

		private void InitVVPCalendar()
		{
			// Centres the timeline on today's local date at midnight, with
			// DateTimeKind.Unspecified.
			TimeLineCentralDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0, DateTimeKind.Unspecified);
			// The timeline bounds come from the filter's starting and ending dates. A missing
			// filter, missing settings or missing date leaves that bound null, so that side is
			// unbounded.
			TimeLineMinDate = (ActionFilter != null && ActionFilter.ActionFilterSettings != null && ActionFilter.ActionFilterSettings.StartingFilterDate.HasValue) ? ActionFilter.ActionFilterSettings.StartingFilterDate.Value : (DateTime?)null;
			TimeLineMaxDate = (ActionFilter != null && ActionFilter.ActionFilterSettings != null && ActionFilter.ActionFilterSettings.EndingFilterDate.HasValue) ? ActionFilter.ActionFilterSettings.EndingFilterDate.Value : (DateTime?)null;
			CanCurrentItemChange = true;
		}

		#endregion Methods
	}
}
