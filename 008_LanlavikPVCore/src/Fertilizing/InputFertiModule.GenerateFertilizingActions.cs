/*
 * Handles the fertilizing input module's commands. These show the potassium (K2O) soil information
 * for the focused plot, clear the diagnosis column, and generate fertilizing actions for the
 * selected plots from either realized intakes or the previous advice's intakes. Generation runs in
 * stages: save pending edits, filter the selected plots in PreGenerateFertilizingActions, let the
 * user pick source actions in a modal form via RetakeRealizedIntake or RetakePreviousIntake, then
 * apply the result in PostGenerateFertilizingActions. A stopwatch starts only when the user
 * confirms the modal form, and its elapsed seconds are tracked as a metric together with the error
 * flag and the number of generated actions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Fertilizing
{
	/// <summary>
	/// Input Fertilizing module.
	/// </summary>
	public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
	{
		#region GetKEMCInfoCommandProperty
		/// <summary>
		/// Composes three text fragments from the focused plot's K result (crop demand, years
		/// without K2O intake, soil-content band) and shows them in one information dialog.
		/// </summary>
		private static void GetKEMCInfoCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
		{
			string information = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.NoEMCInfo");

			var focusedItem = e.EntityView.CurrentItems.CurrentItem;
			// Any missing piece (no focused row, no description or K result, or no K2O content,
			// soil kind or content unit) leaves the default no-information message and stops here.
			if (focusedItem == null || focusedItem.FertiPlotDescription == null || focusedItem.FertiPlotDescription.FertiPlotKResult == null || !focusedItem.FertiPlotDescription.K2OSoilContent.HasValue || !focusedItem.FertiPlotDescription.SoilKindId.HasValue || !focusedItem.FertiPlotDescription.K2OSoilContentUnitId.HasValue)
			{
				DialogBox.ShowInformation(information, MessageBoxButton.OK);
				return;
			}

			// Each fragment stays empty when its source value is null or matches no branch, so the
			// final format call always receives three strings.
			string cropRequirementInfo = string.Empty;
			string yearsWithoutK2OIntake = string.Empty;
			string emcCultureInfo = string.Empty;

			if (focusedItem.FertiPlotDescription.FertiPlotKResult.CropRequirement != null)
			{
				// CropRequirement 1, 2, and 3 or more map to undemanding, moderately demanding and
				// very demanding; a value of 0 or below leaves the fragment empty.
				if (focusedItem.FertiPlotDescription.FertiPlotKResult.CropRequirement.Value == 1)
				{
					cropRequirementInfo = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.UndemandingCropMessage");
				}
				else if (focusedItem.FertiPlotDescription.FertiPlotKResult.CropRequirement.Value == 2)
				{
					cropRequirementInfo = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.ModeratelyDemandingCropMessage");
				}
				else if (focusedItem.FertiPlotDescription.FertiPlotKResult.CropRequirement.Value >= 3)
				{
					cropRequirementInfo = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.VeryDemandingCropMessage");
				}
			}

			if (focusedItem.FertiPlotDescription.FertiPlotKResult.YearsWithoutK2OIntake != null)
			{
				// A value of 0 selects the previous-year intake message. A value of 1 selects the
				// singular message and anything above 1 the plural one, each with the count
				// rounded to zero decimals inserted, so 3 yields the plural message with 3.
				if (focusedItem.FertiPlotDescription.FertiPlotKResult.YearsWithoutK2OIntake.Value == 0)
				{
					yearsWithoutK2OIntake = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.PreviousYearIntakeMessage");
				}
				else if (focusedItem.FertiPlotDescription.FertiPlotKResult.YearsWithoutK2OIntake.Value == 1)
				{
					yearsWithoutK2OIntake = string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Fertilizing.Message.NoPreviousYearIntakeMessage"), Math.Round(Math.RoundKind.MidpointRounding, focusedItem.FertiPlotDescription.FertiPlotKResult.YearsWithoutK2OIntake.Value, 0));
				}
				else if (focusedItem.FertiPlotDescription.FertiPlotKResult.YearsWithoutK2OIntake.Value > 1)
				{
					yearsWithoutK2OIntake = string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Fertilizing.Message.NoPreviousYearsIntakeMessage"), Math.Round(Math.RoundKind.MidpointRounding, focusedItem.FertiPlotDescription.FertiPlotKResult.YearsWithoutK2OIntake.Value, 0));
				}
			}

			// The bands are tested in this fixed order and only the first non-null flag is used,
			// so if several flags are set the earlier one wins; the greater-than-max-content flag
			// is tested before the greater-than-3x flag.
			if (focusedItem.FertiPlotDescription.FertiPlotKResult.LessThanReinfTreshContentEMC != null)
			{
				emcCultureInfo = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.LessThanReinfTreshContentEMCMessage");
			}
			else if (focusedItem.FertiPlotDescription.FertiPlotKResult.BetwReinfAndImpassMinus10EMC != null)
			{
				emcCultureInfo = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.BetwReinfAndImpassMinus10EMCMessage");
			}
			else if (focusedItem.FertiPlotDescription.FertiPlotKResult.BetwImpassMinus10AndImpassEMC != null)
			{
				emcCultureInfo = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.BetwImpassMinus10AndImpassEMCMessage");
			}
			else if (focusedItem.FertiPlotDescription.FertiPlotKResult.BetwImpassAndImpassAnd10EMC != null)
			{
				emcCultureInfo = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.BetwImpassAndImpassAnd10EMCMessage");
			}
			else if (focusedItem.FertiPlotDescription.FertiPlotKResult.BetwImpassAnd10And2xImpassEMC != null)
			{
				emcCultureInfo = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.BetwImpassAnd10And2xImpassEMCMessage");
			}
			else if (focusedItem.FertiPlotDescription.FertiPlotKResult.Betw2xImpassAnd3xImpassEMC != null)
			{
				emcCultureInfo = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.Betw2xImpassAnd3xImpassEMCMessage");
			}
			else if (focusedItem.FertiPlotDescription.FertiPlotKResult.GreaterMaxSoilContentEMC != null)
			{
				emcCultureInfo = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.GreaterMaxSoilContentEMCMessage");
			}
			else if (focusedItem.FertiPlotDescription.FertiPlotKResult.Greater3xImpassEMC != null)
			{
				emcCultureInfo = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.Greater3xImpassEMCMessage");
			}
			else if (focusedItem.FertiPlotDescription.FertiPlotKResult.NullEMC != null)
			{
				emcCultureInfo = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.NullK2OEMCMessage");
			}

			// The EMCInfo resource receives the crop, years and band fragments as its three format
			// arguments, in that order.
			information = string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.EMCInfo"), cropRequirementInfo, yearsWithoutK2OIntake, emcCultureInfo);

			DialogBox.ShowInformation(information, MessageBoxButton.OK);
		}
		#endregion

		#region CloseCurrentDiagnosisCommand Property

		/// <summary>
		/// Gets the close current diagnosis command.
		/// </summary>
		public ViewCommand CloseCurrentDiagnosisCommand
		{
			get { return GetValue(CloseCurrentDiagnosisCommandProperty); }
		}
		#endregion

		#region CloseCurrentDiagnosisCommandProperty
		/// <summary>
		/// Execution of <see cref="CloseCurrentDiagnosisCommandProperty"/>
		/// </summary>
		private static void CloseCurrentDiagnosisExecute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
		{
			// Only the diagnosis column of the view is cleared; no data is saved here.
			e.EntityView.ClearDiagnosisColumn();
		}

		#endregion

		#region GenerateFertilizingActionsCommand Property

		/// <summary>
		/// Gets the GenerateFertilizingActionsCommand.
		/// </summary>
		public ViewCommand GenerateFertilizingActionsCommand
		{
			get { return GetValue(GenerateFertilizingActionsCommandProperty); }
		}
		#endregion

		/// <summary>
		/// Show dialog box with message.
		/// </summary>
		/// <param name="resource"></param>
		private void OnShowMessageGenerateFertilizingActionsDialogBox(string resource)
		{
			// The message is raised only when a handler is subscribed; with no subscriber it is
			// dropped without notice.
			if (ShowMessageGenerateFertilizingActionsDialogBox != null)
			{
				var dialogBoxEventArgs = new DialogBoxEventArgs { Resource = resource };
				ShowMessageGenerateFertilizingActionsDialogBox(this, dialogBoxEventArgs);
			}
		}

		#region GenerateFertilizingActionsCommandProperty

		/// <summary>
		/// Execution of <see cref="GenerateFertilizingActionsCommandProperty"/>
		/// </summary>
		private static void GenerateFertilizingActionsCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
		{
			// Pending edits are saved first; if that save does not succeed, no actions are
			// generated.
			if (!e.EntityView.Manager.SaveExecutedDefault(sender))
			{
				return;
			}
			Wait.ShowWaitStatus();

			// The command parameter must be a RetakeActionData value, otherwise this cast throws.
			var retakeActionType = (RetakeActionData)e.Parameter;

			FertiPlotCollection fertiPlots = PreGenerateFertilizingActions(e.EntityView, retakeActionType);
			// An empty collection means PreGenerateFertilizingActions has already shown the reason
			// to the user.
			if (fertiPlots.IsNullOrEmpty())
			{
				return;
			}

			// The stopwatch stays null when the user cancels or the modal form is never shown,
			// which skips the metric below.
			Stopwatch chrono = null;
			// The metric name gets a suffix per retake mode, giving one name for realized intakes
			// and another for previous-advice intakes.
			var spanName = "Fumure_Reprise_Interventions_";
			BusinessResult<ActionCollection> actionsBusinessResult;
			if (retakeActionType == RetakeActionData.RealizedIntake)
			{
				spanName = spanName + "Realisees";
				actionsBusinessResult = RetakeRealizedIntake(e.EntityView, fertiPlots, ref chrono);
			}
			else if (retakeActionType == RetakeActionData.PreviousIntake)
			{
				spanName = spanName + "PPF_N-1";
				actionsBusinessResult = RetakePreviousIntake(e.EntityView, fertiPlots, ref chrono);
			}
			else
			{
				// Any other RetakeActionData value ends the command without generating anything.
				return;
			}

			// addedCount is the number of actions returned by the service, or zero when the result
			// failed or was empty.
			var addedCount = PostGenerateFertilizingActions(sender, e.EntityView, fertiPlots, actionsBusinessResult);

			if (chrono != null)
			{
				chrono.Stop();
				var properties = new TraceMetricParameters();
				// Metric property values are invariant-culture strings. ErreursMetiers reflects
				// the result after the merges made in PostGenerateFertilizingActions.
				properties.SetProperty("ErreursMetiers", (!actionsBusinessResult.IsSuccess).ToString(CultureInfo.InvariantCulture));
				properties.SetProperty("NombreInterventions", addedCount.ToString(CultureInfo.InvariantCulture));
				Lanlavik.Diagnostics.Trace.TrackMetric(spanName, chrono.Elapsed.TotalSeconds, properties);
			}
		}

		/// <summary>
		/// On a failed result, all violation messages are shown. On a successful result with
		/// actions, the plots are updated in blocks, display and main plots are refreshed, effluent
		/// stock is reloaded and the module saves again. The returned count is the number of
		/// service actions even when later steps add violations.
		/// </summary>
		internal static int PostGenerateFertilizingActions(object sender, InputFertiModule inputFertiModule, FertiPlotCollection fertiPlots, BusinessResult<ActionCollection> actionsBusinessResult)
		{
			var addedCount = 0;
			if (!actionsBusinessResult.IsSuccess)
			{
				inputFertiModule.OnShowMessageGenerateFertilizingActionsDialogBox(actionsBusinessResult.GetAllViolationMessages());
			}
			else if (EnumerableHelper.IsNotNullOrEmpty(actionsBusinessResult.Value))
			{
				addedCount = actionsBusinessResult.Value.Count;
				// The block update returns the updated main plots plus its own violations; they
				// are checked for display, then merged into the overall result.
				var resultStockLoadData = UpdateFertilizingActionsByBlock(inputFertiModule, actionsBusinessResult.Value, fertiPlots);
				inputFertiModule.CheckBusinessResult(resultStockLoadData);
				var retMainFertiPlots = resultStockLoadData.Value;

				//merge : error + update
				actionsBusinessResult.Merge(resultStockLoadData);

				if (EnumerableHelper.IsNotNullOrEmpty(retMainFertiPlots))
				{
					RefreshActionsDisplay(inputFertiModule, retMainFertiPlots);

					inputFertiModule.UpdateMainFertiPlots(retMainFertiPlots);
				}

				// The effluent stock reload joins the same merged result, so a failure there also
				// prevents the save below.
				actionsBusinessResult.Merge(inputFertiModule.LoadEffluentStockData());

				if (actionsBusinessResult.IsSuccess)
				{
					var currentItemView = inputFertiModule.CurrentItems.CurrentItem;
					// Before saving, every selected row other than the current one is deselected,
					// leaving at most the current row selected.
					foreach (var fertiPlotView in inputFertiModule.CurrentItems)
					{
						if (fertiPlotView.IsSelected && !fertiPlotView.Equals(currentItemView))
						{
							fertiPlotView.IsSelected = false;
						}
					}

					// The flag is true only for the duration of this save call and is reset right
					// after it.
					inputFertiModule._saveAfterActionAdded = true;
					inputFertiModule.Manager.SaveExecutedDefault(sender);
					inputFertiModule._saveAfterActionAdded = false;
				}

				// Tab index 10 is selected whenever the service returned actions, even when the
				// save was skipped.
				inputFertiModule.CurrentTabControlIndex = 10;
			}
			return addedCount;
		}

		/// <summary>
		/// Loads the realized actions of the selected plots' plot ids under the default filter and
		/// checks them against the current advice. It then lets the user choose actions and
		/// supports in a modal form and asks IFertiService to generate actions for the selected
		/// plots.
		/// </summary>
		private static BusinessResult<ActionCollection> RetakeRealizedIntake(InputFertiModule inputFertiModule, FertiPlotCollection fertiPlots, ref Stopwatch chrono)
		{
			var resultGlobal = new BusinessResult<ActionCollection>();
			Wait.ShowWaitStatus();
			var retakeRealizedIntakeModule = new RetakeRealizedIntakeModule();
			// The set removes duplicate plot ids when several selected fertilizing plots share one
			// plot.
			var plotIds = new HashSet<Guid>(fertiPlots.Select(item => item.FertiPlotDescription.PlotId));
			resultGlobal.Merge(retakeRealizedIntakeModule.LoadData(plotIds, inputFertiModule.FertiPlotFilter.DefaultFilterSettings));
			var result = FertilizingRule.CheckGenerateFertilizingActions(inputFertiModule.CurrentAdvice, new ActionCollection(retakeRealizedIntakeModule.CurrentItems.SelectMany(plotView => plotView.Entity.Actions)));
			resultGlobal.Merge(result);

			// A failed load or rule check is returned before any form is shown, and the caller
			// then reports its messages.
			if (!resultGlobal.IsSuccess)
			{
				return resultGlobal;
			}

			Dictionary<Guid, HashSet<Guid>> actionIdSupportIds = null;
			if (inputFertiModule.CheckBusinessResult(resultGlobal))
			{
				// Even when CheckBusinessResult accepts the result, any remaining violation ends
				// the process before the modal form.
				if (resultGlobal.Violations.Count > 0)
				{
					return resultGlobal;
				}

				using (var form = new UIModalForm(retakeRealizedIntakeModule, new RetakeRealizedIntakeControl(), ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.RetakeRealizedFertiActionModalTitle")))
				{
					// A cancelled dialog returns a successful result with no actions, which
					// PostGenerateFertilizingActions treats as nothing to add.
					if (form.ShowDialog(false) != DialogResult.Ok)
					{
						return resultGlobal;
					}
					chrono = Stopwatch.StartNew();
					// The selection is copied while the form is still open; it stays null whenever
					// the dialog path was not completed.
					actionIdSupportIds = new Dictionary<Guid, HashSet<Guid>>(retakeRealizedIntakeModule.SelectedActionsAndSupportsIds);
				}
			}
			if (actionIdSupportIds == null)
			{
				return resultGlobal;
			}
			Wait.ShowWaitStatus();
			return ServiceProviderHelper<IFertiService>.Instance.GenerateFertilizingActions(inputFertiModule.FertiPlotFilter.DefaultFilterSettings, inputFertiModule.ActionSettings.ActionDomainSettings, fertiPlots, actionIdSupportIds);
		}

		/// <summary>
		/// Loads the plots of the previous advice for the current harvest year, preselects a row,
		/// lets the user pick actions in a modal form, and hands them to PostRetakePreviousIntake.
		/// </summary>
		private static BusinessResult<ActionCollection> RetakePreviousIntake(InputFertiModule inputFertiModule, FertiPlotCollection fertiPlots, ref Stopwatch chrono)
		{
			Wait.ShowWaitStatus();

			var resultGlobal = new BusinessResult<ActionCollection>();
			var retakePrevIntakeModule = new RetakePreviousIntakeModule();
			resultGlobal.Merge(retakePrevIntakeModule.LoadData(inputFertiModule._previousAdvice, inputFertiModule.FertiPlotFilter.DefaultFilterSettings, inputFertiModule.CurrentHarvestYear));

			FertiPlotView selecteditem = null;
			// When all selected plots share one crop, the first previous plot by name with that
			// crop is preselected; otherwise, or when none matches, the first row is used.
			if (FertilizingRule.HasSameCrop(fertiPlots))
			{
				selecteditem = retakePrevIntakeModule.CurrentItems.OrderBy(n => n.FertiPlotDescription.Name).FirstOrDefault(x => x.FertiPlotDescription.CropId.IsEqual(fertiPlots[0].FertiPlotDescription.CropId.Value));
			}
			if (selecteditem != null)
			{
				retakePrevIntakeModule.CurrentItems.MoveCurrentTo(selecteditem);
			}
			else
			{
				retakePrevIntakeModule.CurrentItems.MoveCurrentToFirst();
			}

			var gatheredActions = new ActionCollection();
			var firstPrevCultivationPlot = Guid.Empty;

			if (inputFertiModule.CheckBusinessResult(resultGlobal))
			{
				if (resultGlobal.Violations.Count > 0)
				{
					return resultGlobal;
				}

				var control = new RetakePreviousIntakeControl();
				using (var form = new UIModalForm(retakePrevIntakeModule, control, ApplicationResources.Instance.GetString("Core.Fertilizing.%Activity%.InputFertiForm.RetakePreviousFertiActionModalTitle")))
				{
					if (form.ShowDialog(false) != DialogResult.Ok)
					{
						return resultGlobal;
					}

					chrono = Stopwatch.StartNew();
					// The plot support of the row that is current when the user confirms is passed
					// on as the previous cultivation plot.
					firstPrevCultivationPlot = retakePrevIntakeModule.CurrentItems.CurrentItem.FertiPlotDescription.PlotSupportId;
					gatheredActions.AddRange(retakePrevIntakeModule.SelectedActions);
				}
			}

			// No chosen actions, whether from cancelling, rejection or an empty selection, returns
			// the result without calling the generation step.
			if (gatheredActions.IsNullOrEmpty())
			{
				return resultGlobal;
			}

			Wait.ShowWaitStatus();
			return PostRetakePreviousIntake(inputFertiModule, fertiPlots, firstPrevCultivationPlot, gatheredActions);
		}

		/// <summary>
		/// Keeps only the selected plots that pass HasFertiMainFormulaCode with FertiElements.None.
		/// It shows a warning and returns an empty collection when none remain, or when
		/// previous-intake mode has no previous advice.
		/// </summary>
		internal static FertiPlotCollection PreGenerateFertilizingActions(InputFertiModule inputFertiModule, RetakeActionData retakeActionData)
		{
			var fertiPlots = new FertiPlotCollection();
			foreach (var plotView in inputFertiModule.CurrentItems.SelectedItems)
			{
				var fertiPlot = plotView.Entity;
				if (FertilizingRule.HasFertiMainFormulaCode(fertiPlot, FertiElements.None))
				{
					fertiPlots.Add(fertiPlot);
				}
			}

			if (fertiPlots.Count <= 0)
			{
				inputFertiModule.OnShowMessageGenerateFertilizingActionsDialogBox(ApplicationResources.Instance.GetString("Core.Fertilizing.Message.GenerateFertilizingActionsWarning"));
				return fertiPlots;
			}

			if (retakeActionData == RetakeActionData.PreviousIntake && inputFertiModule._previousAdvice == null)
			{
				inputFertiModule.OnShowMessageGenerateFertilizingActionsDialogBox(ApplicationResources.Instance.GetString("Core.Fertilizing.%Activity%.InputFertiForm.NoPreviousAdvice"));
				return new FertiPlotCollection();
			}
			return fertiPlots;
		}

		#endregion
	}
}
