/*
 * Loads the actions of a set of plots in batches behind a wait panel, then hands the per-plot
 * action collections to a UI helper and re-runs action diagnosis when the diagnosis column is
 * allowed. It also recomputes a merged plot's realized yield from its source plots and rescales a
 * locked realized yield when a plot's surface changes. Its handlers fill a PER view's standard
 * yield, N, P and unit labels from the chosen norm crop. The settings accessors read from
 * SettingsManager or a lazily cached service load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Analysis;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.Map.Spreading;
using System.Collections;
using System.Windows;
using Color = System.Windows.Media.Color;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <summary>
	/// Module de gestion des parcelles
	/// </summary>
	public partial class InputPlotModule : PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, InputPlot.PlotView>
	{
		#region Action

		#region LoadActionData
		
		/// <summary>
		/// Permet de charger les actions des parcelles passées
		/// </summary>
		/// <param name="plotIds">Les ids des parcelles</param>
		/// <param name="businessResult">Le businessResult</param>
		/// <param name="showProgressBar">booléen définissant si la progressBar doit s'afficher ou non durant les traitements (Non si appel enchainé a l'affichage des résultats)</param>
		private void LoadActionData(IEnumerable<Guid> plotIds, BusinessResult businessResult, bool showProgressBar = true)
		{
			// With no ids it returns before any wait panel is opened.
			if (!plotIds.Any())
				return;
			// Batches hold at most 20 ids, so 45 ids are loaded as 20, 20 and then 5.
			int subListElementCount = 20; //important : on limite à 20 éléments par sous liste, sinon wait panel streatch au nombre d'éléments, width trop grand => plante
			var allPlotIDAsList = plotIds.ToList();
			// count is the smaller of 20 and the number of remaining ids, so GetRange stays in
			// bounds.
			var count = allPlotIDAsList.Count >= subListElementCount ? subListElementCount : allPlotIDAsList.Count;
			// The HashSet drops duplicate ids within a batch, while count keeps the full range
			// length that RemoveRange later consumes.
			var plotSubList = new HashSet<Guid>(allPlotIDAsList.GetRange(0, count));
			var loadingMessage = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.LoadingMessage");
			// Keyed by plot id and filled by LoadActionDataInternal across all batches.
			var dicPlotActionCollection = new Dictionary<Guid, ActionCollection>();
			// The panel's total is the full id count, and the panel is disposed when the loop ends
			// or an exception leaves it.
			using (var wait = new Wait(allPlotIDAsList.Count, loadingMessage, showProgressBar))
			{
				// Ends when every id has been consumed or a batch makes the result fail, so
				// batches after a failure are not loaded.
				while (plotSubList.Count > 0 && businessResult.IsSuccess)
				{
					// Errors merge into the caller's result, which is the one the loop condition
					// checks.
					businessResult.Merge(LoadActionDataInternal(plotSubList, dicPlotActionCollection));

					// consommation de la sous liste de parel contenues dans la liste des parcelles chargées
					allPlotIDAsList.RemoveRange(0, count);
					// The progress advances by the number of distinct ids in the batch just
					// loaded.
					try
					{
						wait.Position += plotSubList.Count;
					}
					catch (System.Exception ex)
					{
						// When moving the progress fails, it records each wait hoster's status,
						// the input and remaining ids, and the counters as a trace event before
						// rethrowing.
						try
						{
							//Using Reflection pour extraire WPFHoster
							var hosters = typeof(WaitService).GetProperty("WaitHosters", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(wait.WaitService) as System.Windows.Controls.UIElementCollection;
							// i numbers the status keys so each hoster gets its own property.
							int i = 0;
							var traceEventParameters = new Lanlavik.Diagnostics.Tracing.TraceEventParameters();
							foreach (WPFModalHoster host in hosters)
							{
								traceEventParameters.SetProperty("WaitHostersSatus_" + i, host.Status);
								i++;
							}
							// Ids are joined with a trailing "_" after each one.
							var plotIdsStr = new System.Text.StringBuilder();
							var localPlotIdsStr = new System.Text.StringBuilder();
							foreach (Guid plotId in plotIds)
							{
								plotIdsStr.Append(plotId.ToString() + "_");
							}
							// The current batch is already removed here, so this lists only the
							// ids still waiting.
							foreach (Guid localPlotId in allPlotIDAsList)
							{
								localPlotIdsStr.Append(localPlotId.ToString() + "_");
							}


							traceEventParameters.SetProperty("subListCount", plotSubList.Count.ToString());
							traceEventParameters.SetProperty("plotIdsCount", plotIds.Count().ToString());
							traceEventParameters.SetProperty("plotIds", plotIdsStr.ToString());
							traceEventParameters.SetProperty("localPlotIdsCount", allPlotIDAsList.Count.ToString());
							traceEventParameters.SetProperty("localPlotIds", localPlotIdsStr.ToString());
							traceEventParameters.SetProperty("count", count.ToString());
							traceEventParameters.SetProperty("waitPosition", wait.Position.ToString());

							Lanlavik.Diagnostics.Trace.TrackEvent("Problème de WaitService", traceEventParameters);
						}
						catch (System.Exception innerException)
						{
							// If building or sending the trace fails, only that failure's message
							// is tracked.
							Lanlavik.Diagnostics.Tracing.TraceEventParameters traceEventInnerParameters = new Lanlavik.Diagnostics.Tracing.TraceEventParameters();
							traceEventInnerParameters.SetProperty("exception", innerException.Message);
							Lanlavik.Diagnostics.Trace.TrackEvent("Problème de log de la trace APPInsight WaitService", traceEventInnerParameters);
						}

						// Rethrows the original exception with its stack, which leaves the loop
						// and disposes the wait panel.
						throw;
					}

					// Once no ids remain, GetRange(0, 0) yields an empty set and the loop ends.
					count = allPlotIDAsList.Count >= subListElementCount ? subListElementCount : allPlotIDAsList.Count;
					plotSubList = new HashSet<Guid>(allPlotIDAsList.GetRange(0, count));
				}
			}

			// Nothing is passed to the helper after a failure or when no plot returned actions.
			if (!businessResult.IsSuccess || !dicPlotActionCollection.Any())
				return;
			(new ActionSupportUIHelper()).LoadActionData<Lanlavik.PV.Common.Parcels.Plot.Plot, InputPlot.PlotView, InputPlotModule>(dicPlotActionCollection, DelegateRaiseActionsProperty, CurrentHarvestYearId, PlotInfoLevels.Fertilizations, this, businessResult);

			// Diagnosis refresh is skipped unless the diagnosis column is allowed.
			if (DisplayDiagnosisColumn != Rights.RightType.Allowed) return;

			// Warnings on the current item's actions are cleared first, so diagnosis starts from a
			// clean state.
			if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.Diagnosis != null && CurrentItems.CurrentItem.Actions != null)
			{
				foreach (Lanlavik.PV.Core.Action.InputAction.ActionView item in CurrentItems.CurrentItem.Actions)
				{
					item.HasWarning = DiagnosisInfoLevel.None;
				}
			}

			// For these diagnosis kinds validation is not rerun here, so the cleared warnings stay
			// cleared.
			if (CurrentDiagnosis != DiagnosisKind.NExportedByPredecessorCrop
				&& CurrentDiagnosis != DiagnosisKind.NExportedByPredecessorLegume
				&& CurrentDiagnosis != DiagnosisKind.NMinInSoilLate
				&& CurrentDiagnosis != DiagnosisKind.PrecedingCropActionTooLate
				&& CurrentDiagnosis != DiagnosisKind.PrecedingMasterActionNotDefinedCatchCrop
				&& CurrentDiagnosis != DiagnosisKind.PrecedingMasterActionNotDefinedLastCrop)
			    DisplayDiagnosisBusinessResult(DiagnosisContext.ValidateActionView);
		}
		#endregion
		/// <summary>
		/// Passed to the helper as the callback that raises the Actions property change on a plot
		/// view.
		/// </summary>
		public static void DelegateRaiseActionsProperty(IActionSupportInfo view)
		{
			InputPlot.PlotView.ActionsProperty.RaiseProperty(view as InputPlot.PlotView);
		}

		/// <summary>
		/// Mise à jour du rendement réalisé lors des fusions de plusieurs parcelles
		/// </summary>
		/// <param name="mergePlot">La parcelle fusionnée</param>
		/// <param name="plotViews">Les parcelles fusionnées</param>
		private void UpdateMergedRealizedYield(InputPlot.PlotView mergePlot, IEnumerable<InputPlot.PlotView> plotViews)
		{
			// Source plots are grouped by crop id to check that they share one crop.
			IEnumerable<IGrouping<Guid?, InputPlot.PlotView>> group = plotViews.GroupBy(item => item.PlotCrop.CropId);

			// The yield is merged only when every plot has the same non-null crop id.
			if (group.Count() > 1 || group.First().Key ==null) return;

			bool isAnyRealizedYieldSetted = false;
			decimal? plotRealizedYield;
			LookupUnit unit;
			LookupUnit mergedPlotUnitYield;
			// The reference is the first plot's yield in base units; 50 in a unit with conversion
			// 100 gives 5000.
			plotRealizedYield = LookupUnitDataProvider.GetEntity(plotViews.First().PlotCrop.RealizedYieldUnitId.Value).Conversion * plotViews.First().PlotCrop.RealizedYield;
			// The flag ends up true only if some plot's converted yield differs from the
			// reference.
			foreach (var plot in plotViews)
			{
				unit = LookupUnitDataProvider.GetEntity(plot.PlotCrop.RealizedYieldUnitId.Value);
				isAnyRealizedYieldSetted = plotRealizedYield != unit.Conversion * plot.PlotCrop.RealizedYield;
				if (isAnyRealizedYieldSetted)
					break;
			}
			// The merged plot reports its realized yield in its own yield unit.
			mergePlot.PlotCrop.RealizedYieldUnitId = mergePlot.PlotCrop.YieldUnitId;
			// The merged yield is locked if any source plot was locked.
			if (plotViews.Any(plot => plot.PlotCrop.IsRealizedYieldLocked == 1))
				mergePlot.Entity.PlotCrop.IsRealizedYieldLocked = 1;

			// When the yields differ, a surface-weighted average is built from the source plots
			// reloaded from the service.
			if (isAnyRealizedYieldSetted)
			{
				BusinessResult bs = new BusinessResult();
				int count;
				decimal? result = null;
				var plotFilterRealizedYield = new PlotFilter();
				plotFilterRealizedYield.LoadingLevel = LoadingLevel.Simple;
				plotFilterRealizedYield.Ids = new HashSet<Guid>(plotViews.Select(item => item.Id));
				PlotInfoLevels levels = PlotInfoLevels.Harvest;
				// Reloads the source plots at Harvest level by id; the returned count is not used.
				var businessPlots = ServiceProviderHelper<IInputPlotService>.Instance.LoadPlots(plotFilterRealizedYield, levels, out count);
				PlotCollection oPlots = businessPlots.Value;
				bs.Merge(businessPlots);

				if (bs.IsSuccess && !EnumerableHelper.IsNullOrEmpty<Lanlavik.PV.Common.Parcels.Plot.Plot>(oPlots))
				{
					foreach (Lanlavik.PV.Common.Parcels.Plot.Plot plot in (List<Lanlavik.PV.Common.Parcels.Plot.Plot>)oPlots)
					{
						// Only plots with a yield and a lock contribute yield times conversion
						// times surface; 6 on 10 ha and 9 on 5 ha at conversion 1 sum to 105.
						if (plot.PlotCrop.RealizedYield != null && plot.PlotCrop.IsRealizedYieldLocked == 1)
							result = ((result?? decimal.Zero)+(plot.PlotCrop.RealizedYield.Value * LookupUnitDataProvider.GetEntity(plot.PlotCrop.RealizedYieldUnitId.Value).Conversion * plot.PlotSurfaces.Surface));
					}
					if (result != null)
					{
						mergedPlotUnitYield = LookupUnitDataProvider.GetEntity(mergePlot.PlotCrop.RealizedYieldUnitId.Value);
						// Divides by the merged surface and the merged unit's conversion, so 105
						// over 15 ha gives 7.
						mergePlot.PlotCrop.RealizedYield = (result.Value / mergePlot.PlotSurfaces.Surface) / mergedPlotUnitYield.Conversion;
					}
				}
			}
			else
			{
				// When all yields are equal, the common base value is converted into the merged
				// unit, skipped when the conversion is zero to avoid dividing by zero.
				mergedPlotUnitYield = LookupUnitDataProvider.GetEntity(mergePlot.PlotCrop.RealizedYieldUnitId.Value);
				if (mergedPlotUnitYield.Conversion != decimal.Zero)
					mergePlot.PlotCrop.RealizedYield = plotRealizedYield / mergedPlotUnitYield.Conversion;
			}
			// Raised so that bindings on the yield and lock fields refresh.
			InputPlot.PlotCropView.RealizedYieldProperty.RaiseProperty(mergePlot.PlotCrop);
			InputPlot.PlotCropView.IsRealizedYieldLockedProperty.RaiseProperty(mergePlot.PlotCrop);
		}

		/// <summary>
		/// Mise à jour du rendement réalisé lors de la modification de la surface
		/// </summary>
		/// <param name="e">Les propriétés de la surface</param>
		private void UpdateRealizedYieldSurfaces(UpdatablePropertyChangedEventArgs<PlotSurfaces, InputPlot.PlotSurfacesView, decimal?> e)
		{
			// Keeps a locked realized yield's total production constant when the surface changes.
			InputPlot.PlotView plot = e.EntityView.ParentView as InputPlot.PlotView;
			LookupUnit mergedPlotUnitYield;
			decimal plotRealizedYield;
			// Needs a yield, both surfaces, a nonzero new surface and a lock; 8 on 10 ha becomes 8
			// × 10 / 16 = 5 on 16 ha, since the conversion cancels out.
			if (plot.PlotCrop.RealizedYield != null && e.OldValue != null && e.CurrentValue != null && e.CurrentValue != decimal.Zero && plot.PlotCrop.IsRealizedYieldLocked == 1)
			{
				mergedPlotUnitYield = LookupUnitDataProvider.GetEntity(plot.PlotCrop.RealizedYieldUnitId.Value);
				plotRealizedYield = plot.PlotCrop.RealizedYield.Value * mergedPlotUnitYield.Conversion * e.OldValue.Value;
				// The crop view is put in edit mode before its yield is changed.
				plot.PlotCrop.BeginEdit();
				plot.PlotCrop.RealizedYield = (plotRealizedYield / e.CurrentValue) / mergedPlotUnitYield.Conversion;
			}
		}

		#endregion

		#region PlotSettings

		/// <summary>
		/// Settings are fetched from SettingsManager on every access, not cached here.
		/// </summary>
		public PlotSettings PlotSettings { get { return SettingsManager.GetSettings<PlotSettings>(); } }


		public static DiagnosisSettings DiagnosisSettings { get { return SettingsManager.GetSettings<DiagnosisSettings>(); } }

		public ActionSettings ActionSettings { get { return SettingsManager.GetSettings<ActionSettings>(); } }

		#endregion

		public AmountKind AmountKind { get { return GetValue<AmountKind>(AmountKindProperty); } set { SetValue<AmountKind>(AmountKindProperty, value); } } 
		
		public ActionFilterSettings ActionFilterSettings
		{
			get
			{
				// Loaded from the service on first access and cached; a null load is retried on
				// the next access.
				if (_actionFilterSettings == null)
				{
					BusinessResult businessResult;
					_actionFilterSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadActionFilter(PVContextLevel.ConnectedShared, out businessResult);
					// The result is checked right after the load, before the settings are
					// returned.
					CheckBusinessResult(businessResult);
				}
				return _actionFilterSettings;
			}
		}

		/// <summary>
		/// A norm crop change copies standard yield, N, P and unit labels, or clears the values
		/// when none is chosen; custom yield and IsNCalculated are reset in both cases.
		/// </summary>
		void NormCropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PlotPER, InputPlot.PlotPERView, System.Nullable<System.Guid>> e)
		{
			e.EntityView.BeginEdit();
#pragma warning disable S3655 // Optional values should be checked before being used semantics - le hasValue est vérifié
			if (e.EntityView.NormCropId.HasValue) {  //comportement après avoir fait un reset sur la catégorie de couvert
				var normCrop = InstanceFor<LookupNormCropDataProvider>().GetEntity(e.EntityView.NormCropId.Value);
				if (normCrop != null)
				{
					e.EntityView.StandardYield = normCrop.StandardYield;
					e.EntityView.N= normCrop.N;
					e.EntityView.P = normCrop.P;
					// An NType of "AREA" gets the area label, and any other value gets the weight
					// label; PType follows the same rule.
					e.EntityView.NTypeUnitLabel= (normCrop.NType.Equals("AREA")) ? ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitAreaType") : ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitWeightType");
					e.EntityView.PTypeUnitLabel = (normCrop.PType.Equals("AREA")) ? ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitAreaType") : ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitWeightType");
				}
			} else {
				// Reached after the cover category is reset, so the norm values no longer apply.
				e.EntityView.StandardYield = null;
				e.EntityView.N = null;
				e.EntityView.P = null;
			}
#pragma warning restore S3655 // Optional values should be checked before being used semantics
			e.EntityView.CustomYield = null; 
			e.EntityView.IsNCalculated = false;
		}
		/// <summary>
		/// On view initialization only the unit labels are derived, and the loaded yield, N and P
		/// values are kept.
		/// </summary>
		private void PlotPERViewInstance_Initialized(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyInitializedEventArgs<Lanlavik.PV.Common.Parcels.Plot.PlotPER, InputPlot.PlotPERView> e)
		{
#pragma warning disable S3655 // Optional values should be checked before being used semantics - le hasValue est vérifié
			if (e.EntityView.NormCropId.HasValue)
			{
				var normCrop = InstanceFor<LookupNormCropDataProvider>().GetEntity(e.EntityView.NormCropId.Value);
				if (normCrop != null)
				{
					e.EntityView.NTypeUnitLabel = (normCrop.NType.Equals("AREA")) ? ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitAreaType") : ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitWeightType");
					e.EntityView.PTypeUnitLabel = (normCrop.PType.Equals("AREA")) ? ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitAreaType") : ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotPERUnitWeightType");
				}
			}
#pragma warning restore S3655 // Optional values should be checked before being used semantics
		}
	}
}
