/*
 * Runs the plot module's SPE and ZNT computations and its action generation over the selected
 * plots, and works out the override right for action generation. Each compute command first saves
 * pending edits, requires map mode and a single farm across the selection, then fills a tool
 * object from this module. It runs the tool against a fresh BusinessResult, reports the outcome,
 * refreshes the sheets the tool names, and puts the processed plots back into the selection.
 * ReloadPlots refreshes data while keeping the current item and selection by Id. The override
 * right combines a function right, the selection counters and a botanical-species check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using static Lanlavik.PV.Common.Third.Third;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Core.Parcels.Plot.ActionGeneration;
using Lanlavik.PV.Core.Parcels.Plot.InputGroupedPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;
using System.Windows.Threading;
using Lanlavik.IC.Common;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	/// <exclude />
	public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>
	{
		/// <summary>
		/// Reloads plots and restores the selection. When addedPlotsIds is given, it also marks the
		/// new plots visible in the master list.
		/// </summary>
		private void ReloadPlots(HashSet<Guid> selectedPlots, HashSet<Guid> addedPlotsIds)
		{
			// The current Id is read before RefreshData so the current item can be restored
			// afterwards; it stays Guid.Empty when there is no current item.
			Guid currenttId = Guid.Empty;
			if (CurrentItems != null && CurrentItems.CurrentItem != null)
				currenttId = CurrentItems.CurrentItem.Id;

			var lookupSheetToShow = new List<Common.Map.Config.Sheet.LookupSheet>();
			// The plot lookup sheet is refreshed only when a map engine exists; otherwise
			// RefreshData gets an empty sheet list.
			if (PVMapEngine != null)
			{
				lookupSheetToShow.Add(SheetModule.FindSheet(SheetBusinessKindKind.Plot).LookupSheet);
			}

			RefreshData(null, lookupSheetToShow, true, false, false);
			if (addedPlotsIds != null)
			{
				// ParcourOFA plots are left out, and Refresh runs only when SetIsVisibleInMaster
				// returns true.
				if (SetIsVisibleInMaster(
						CurrentItems.Where(item => addedPlotsIds.Contains(item.Id)).Where(item => item.PlotCrop.PVPlotKind is not PVPlotKinds.ParcourOFA).ToList(),
						true
				))
				{
					Refresh();
				}
			}

			// Selection is matched by plot Id, so it survives the item objects being replaced by
			// the refresh.
			SetSelection(selectedPlots, currenttId, item => item.Id);
		}

		/// <summary>
		/// Builds the grouped-plot form title from the count and the total surface, with the
		/// surface rounded to the decimals set for the HA plot kind. For example, two plots of
		/// 1.234 and 2.5 with 2 decimals give a total of 3.734, which is shown as 3.73.
		/// </summary>
		private static string CalculateInputGroupedPlotTitle(GroupedPlotInfoLevel infoLevel, ReadOnlyObservableCollection<InputPlot.PlotView> selectedItems, string surfaceUnitSymbol)
		{

			int overallCount = selectedItems.Count;
			string resourcePartLabel = string.Empty;
			// A single selection uses the resource key ending in SingleSelection; any other count
			// uses the plain key for the info level.
			if (overallCount == 1)
			{
				resourcePartLabel = $"Core.Parcels.Plot.InputGroupedPlotForm.FormTitle{infoLevel.ResourceValueOf()}SingleSelection";
			}
			else
			{
				resourcePartLabel = $"Core.Parcels.Plot.InputGroupedPlotForm.FormTitle{infoLevel.ResourceValueOf()}";
			}

			decimal overallSurface = selectedItems.Sum(item => item.PlotSurfaces.Surface.Value);

			// The unit settings entry is the one whose PlotKindId equals the HA value parsed as an
			// int; when there is none, decimalsCount stays 0 and the total is rounded to a whole
			// number.
			var decimals = SettingsManager.GetSettings<UnitSettings>().PlotKindSurfaceUnitCollection.FirstOrDefault(item => item.PlotKindId == Convert.ToInt32(PlotKindSurfaceUnitType.HA.StringValueOf(), CultureInfo.CurrentCulture));

			var decimalsCount = 0;
			if (decimals != null)
				decimalsCount = decimals.DecimalNumber;

			overallSurface = Math.Round(Math.RoundKind.ToNearest, overallSurface, decimalsCount);

			// The localized title is padded with two spaces on each side.
			return "  " + ApplicationResources.Instance.GetString(resourcePartLabel, overallCount, overallSurface, surfaceUnitSymbol) + "  ";
		}

		/// <exclude />
		public static RightType ComputeSpeRightType => SpeToolHelper.IsSpeToolAvailable() ? RightType.Write : RightType.None;

		/// <exclude />
		public DelegateCommand ComputeSpeCommand { get; private set; }

		/// <exclude />
		public PlantingPlotOperations PlantingPlotOperations { get; set; }


		/// <summary>
		/// The save must succeed before anything else runs; a failed save aborts the command.
		/// </summary>
		private void ComputeSpeCommand_Execute(object parameter)
		{
			if (!Manager.SaveExecutedDefault(this))
				return;
			if (!IsMapMode)
			{
				DialogBox.Warning("Core.Map.Spreading.SpeToolMessage.NotInsideMap");
				return;
			}

			if (!SpeToolConditionsChecker.SelectionSameFarm(this))
			{
				DialogBox.Warning("Core.Map.Spreading.SpeToolMessage.UniqueFarmError");
				return;
			}

			// SelectionSameFarm has passed, so the first selected plot's farm stands for every
			// selected plot.
			var farmId = SpeTool.SelectedPlots(this).Select(item => item.PlotDescription.FarmId).First();
			// When all advices for that farm are closed, the user may update from the spreading
			// plan instead. Yes runs that path and stops; any other answer falls through to
			// ComputeSpe.
			if (UpdatePlotSpeTool.AllAdvicesClosed([farmId]))
			{
				using (var confirmFormAdviceAreClosed = new ConfirmUpdatePlotSpeForm())
				{

					confirmFormAdviceAreClosed.Farm = LookupFarmDataProvider.GetEntity(farmId);
					var speSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadSpeSettings([farmId], SPESettingsKind.Master);
					// Settings were loaded for one farm only, so index 0 holds that farm's entry.
					confirmFormAdviceAreClosed.HandleSna = speSettings.Value[0].IsSNATakenAccount;
					if (confirmFormAdviceAreClosed.ShowDialog(DialogHostButton.YesNo) == DialogResult.Yes)
					{

						UpdateSpeFromSpreadingPlan(confirmFormAdviceAreClosed.HandleSna);
						return;
					}

				}

			}

			ComputeSpe();
		}

		/// <summary>
		/// Checks the exclusion-cause sheet, shows the SPE settings dialog, then runs SpeTool on
		/// the selected plots. Cancel in the dialog aborts before SetupSettings or Run.
		/// </summary>
		private void ComputeSpe()
		{

			if (!SpeToolConditionsChecker.ExclusionCauseFarmGroupExist(SheetModule))
			{
				DialogBox.Warning("Core.Map.Spreading.SpeToolMessage.ExclusionCauseSheetNotFound");
				return;
			}
			var module = new SpeTool();
			module.PlotModule = this;

			using (var speSelectForm = new SpeToolForm(this, this))
			{
				speSelectForm.Farm = LookupFarmDataProvider.GetEntity(module.SelectedPlots().First().PlotDescription.FarmId);
				speSelectForm.FieldCount = module.SelectedPlots().Count();
				speSelectForm.SpeSettingsKind = SPESettingsKind.Concrete;

				if (speSelectForm.ShowDialog(DialogHostButton.OkCancel) == DialogResult.Cancel)
					return;
			}

			module.SetupSettings();

			// IsSNATakenAccount is read after SetupSettings, and the run is blocked when SNA is
			// taken into account but its sheet is not visible.
			if (module.IsSNATakenAccount && !SpeToolConditionsChecker.SnsSheetVisible(SheetModule))
			{
				DialogBox.Warning("Core.Map.Spreading.SpeToolMessage.SnaSheetNotVisible");
				return;
			}
			module.Br = new Lanlavik.Data.BusinessResult();
			module.Run();

			CheckBusinessResult(module.Br);
			// The processed Ids are captured before RefreshData so the same plots can be selected
			// after the refresh.
			var plotIds = new HashSet<Guid>(module.SelectedPlots().Select(item => item.Id));
			DialogBox.ShowMessage("Core.Map.Spreading.SpeToolMessage.Updated", MessageBoxButton.OK, module.SelectedPlots().Count());

			RefreshData(null, module.GetSheetsRefresh().ToList(), true, false, false);
			SpeToolHelper.EnsureSheetVisible(SheetModule.FindSheet(SheetBusinessKindKind.FarmSolEpandage));

			// The first argument holds the processed plots; the second holds the other selected
			// items.
			CurrentItems.UpdateSelection(CurrentItems.Where(item => plotIds.Contains(item.Id)), CurrentItems.SelectedItems.Where(item => !plotIds.Contains(item.Id)));
		}

		/// <summary>
		/// Runs UpdatePlotSpeTool over the selected plots, using the SNA choice made in the
		/// confirmation form.
		/// </summary>
		private void UpdateSpeFromSpreadingPlan(bool handleSna)
		{
			var module = new UpdatePlotSpeTool();
			var plotViews = SpeTool.SelectedPlots(this).ToList();
			// The sheet module is handed over only when a map engine exists.
			if (MapEngine != null)
			{
				module.SheetModule = SheetModule;
			}
			module.ObjectProvider = this;
			module.ObjectBusinessKinds = ObjectBusinessKindDataProvider.Content;
			module.SpeKinds = InstanceFor<SpeKindDataProvider>(SpeKindDataProvider.Description).Content;
			// Farm Ids are deduplicated, so plots sharing a farm add that farm once.
			module.FarmIds = plotViews.Select(item => item.PlotDescription.FarmId).Distinct().ToList();
			module.PlotIds = plotViews.Select(item => item.Id).ToList();
			// The harvest year comes from the module's default filter, not from the plots.
			module.HarvestYearId = DefaultFilter.HarvestYearId;
			module.HandleSna = handleSna;
			module.Br = new Lanlavik.Data.BusinessResult();
			module.Run();

			CheckBusinessResult(module.Br);

			DialogBox.ShowMessage("Core.Map.Spreading.SpeToolMessage.Updated", MessageBoxButton.OK, plotViews.Count);

			RefreshData(null, module.GetSheetsRefresh().ToList(), true, false, false);
			SpeToolHelper.EnsureSheetVisible(SheetModule.FindSheet(SheetBusinessKindKind.FarmSolEpandage));
			var plotIds = new HashSet<Guid>(module.PlotIds);
			CurrentItems.UpdateSelection(CurrentItems.Where(item => plotIds.Contains(item.Id)), CurrentItems.SelectedItems.Where(item => !plotIds.Contains(item.Id)));
		}

		private bool ComputeSpeCommand_CanExecute(object parameter)
		{
			return SpeTool.CanExecute(this);
		}


		/// <exclude />
		public static RightType ComputeZntRightType => SpeToolHelper.IsZntToolAvailable() ? RightType.Write : RightType.None;

		/// <exclude />
		public DelegateCommand ComputeZntCommand { get; private set; }

		private bool ComputeZntCommand_CanExecute(object parameter)
		{
			return ZntTool.CanExecute(this);
		}

		/// <summary>
		/// Checks save, map mode and a single farm, runs ZntTool on the selected plots, then shows
		/// the spot ZNT sheet.
		/// </summary>
		private void ComputeZntCommand_Execute(object parameter)
		{
			if (!Manager.SaveExecutedDefault(this))
				return;

			if (!IsMapMode)
			{
				DialogBox.Warning("Core.Map.Znt.ZntTool.NotInsideMap");
				return;
			}

			if (!SpeToolConditionsChecker.SelectionSameFarm(this))
			{
				DialogBox.Warning("Core.Map.Znt.ZntTool.UniqueFarmError");
				return;
			}

			var plotViews = ZntTool.SelectedPlots(this).ToList();
			var module = new ZntTool();
			module.SheetModule = SheetModule;
			module.ObjectProvider = this;
			module.ZntKinds = InstanceFor<ZntKindDataProvider>(ZntKindDataProvider.Description).Content;
			// All selected plots share one farm, so the farm and harvest year are taken from the
			// first plot.
			module.FarmId = plotViews.Select(item => item.PlotDescription.FarmId).First();
			module.HarvestYearId = plotViews.Select(item => item.PlotDescription.HarvestYearId).First();
			module.PlotIds = plotViews.Select(item => item.Id).ToList();

			// HandleSna is set from the settings form only when SNA subtraction is available;
			// otherwise the tool keeps its own value.
			if (SpeToolHelper.IsSubstractSnaAvailable())
			{
				using (var speToolForm = new ZntToolSettingsForm())
				{
					speToolForm.Module.Load(module.FarmId, module.PlotIds);
					if (speToolForm.ShowDialog(DialogHostButton.OkCancel) == DialogResult.Cancel)
						return;

					module.HandleSna = speToolForm.Module.CurrentItem.HandleSna;
				}
			}

			// The soil sheet is made visible before the run, and the waste sheet only when SNA is
			// handled.
			SpeToolHelper.EnsureSheetVisible(SheetModule.FindSheet(SheetBusinessKindKind.Soil));
			if (module.HandleSna)
				SpeToolHelper.EnsureSheetVisible(SheetModule.FindSheet(SheetBusinessKindKind.Waste));

			module.Br = new Lanlavik.Data.BusinessResult();
			module.Run();

			CheckBusinessResult(module.Br);
			DialogBox.ShowMessage("Core.Map.Znt.ZntTool.Updated", MessageBoxButton.OK, plotViews.Count);

			RefreshData(null, module.GetSheetsRefresh().ToList(), true, false, false);
			SpeToolHelper.EnsureSheetVisible(SheetModule.FindSheet(SheetBusinessKindKind.FarmSolSpotZnt));

			var plotIds = new HashSet<Guid>(module.PlotIds);
			CurrentItems.UpdateSelection(CurrentItems.Where(item => plotIds.Contains(item.Id)), CurrentItems.SelectedItems.Where(item => !plotIds.Contains(item.Id)));
		}

		/// <exclude />
		public ViewCommand ActionGenerationCommand => GetValue<ViewCommand>(ActionGenerationCommandProperty);

		/// <summary>
		/// Static handler; the module instance comes from e.EntityView. A failed save stops the
		/// handler, and only an OK result registers the selected plots with the Mileos helper.
		/// </summary>
		private static void ActionGenerationCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
		{
			if (!e.EntityView.Save(false))
				return;

			var module = new ActionGenerationModule(e.EntityView);
			using (var actionGenerationForm = new ActionGenerationForm())
			using (var modalForm = new UIModalForm(module, actionGenerationForm, ResourcesString.GetString("Core.Parcels.Plot.ActionGeneration.Title")))
			{
				actionGenerationForm.DataContext = module;
				if (modalForm.ShowDialog(false) == DialogResult.OK)
					e.EntityView.AddSelectedPlotIdsToMileosHelper();
			}
		}

		private void AddSelectedPlotIdsToMileosHelper()
		{
			AddPlotIdsToMileosHelper(CurrentItems.SelectedItems.Select(i => i.Id));
		}

		/// <summary>
		/// Does nothing when no Mileos helper is present; otherwise the Ids are added for the
		/// current harvest year.
		/// </summary>
		internal void AddPlotIdsToMileosHelper(IEnumerable<Guid> plotIds)
		{
			if (_mileosUIHelper != null)
				_mileosUIHelper.AddPlotIds(plotIds, CurrentHarvestYear);
		}

		/// <exclude />
		public RightType ActionGenerationOverrideRightType
		{
			get { return _actionGenerationOverrideRightType; }
			// PropertyChanged is raised only when the value actually changes.
			set
			{
				if (_actionGenerationOverrideRightType != value)
				{
					_actionGenerationOverrideRightType = value;
					RaisePropertyChanged(nameof(ActionGenerationOverrideRightType));
				}
			}
		}

		/// <summary>
		/// Returns None without the creation right for function "99". It returns Read for an adding
		/// item, an empty selection, mixed farm groups, or selection counters that do not add up to
		/// the selection count. Write needs one botanical species. For example, three plots in one
		/// farm group with counters summing to 3 and two crops of the same species give Write.
		/// </summary>
		private RightType EvalActionGenerationOverrideRightType()
		{
			if (!FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "99"))
				return RightType.None;
			if (CurrentItems.CurrentItem?.IsAdding ?? false)
				return RightType.Read;
			if (CurrentItems.SelectedItems.Count == 0)
				return RightType.Read;
			if (CurrentItems.SelectedItems.Select(i => i.FarmGroupId).Distinct().Count() > 1)
				return RightType.Read;
			if (_countPreviousPlotSelected + _countMainPlotSelected + _countSecondaryPlotSelected != CurrentItems.SelectedItems.Count)
				return RightType.Read;
			if (HasSameBotanicalSpecy(CurrentItems.SelectedItems))
				return RightType.Write;
			return RightType.Read;
		}

		/// <summary>
		/// Mixing plots with and without a crop gives false. Plots that all lack a crop, or that
		/// share one crop Id, give true without a lookup.
		/// </summary>
		private bool HasSameBotanicalSpecy(IEnumerable<PlotView> plotViews)
		{
			var cropIds = new HashSet<Guid>();
			var plotsWithoutCrops = 0;
			foreach (var plotView in plotViews)
			{
				if (plotView.PlotCrop.CropId.HasValue)
					cropIds.Add(plotView.PlotCrop.CropId.Value);
				else
					plotsWithoutCrops++;
			}

			if (plotsWithoutCrops > 0 && cropIds.Count > 0)
				return false;

			if (plotsWithoutCrops > 0)
				return true;

			if (cropIds.Count == 1)
				return true;

			// Only when several crop Ids remain are the crops loaded at species level, so their
			// botanical species can be compared.
			var crops = LookupCropDataProvider.GetEntities(new LookupCropFilter
			{
				IdsToLoad = cropIds,
				LoadingLevel = LoadingLevel.Business,
				CropInfoLevels = LookupCropInfoLevels.Specie,
				DataKinds = DataKinds.Standard,
			}).Value;
			if (crops.Select(c => c.BotanicalSpeciesId).Distinct().Count() == 1)
				return true;
			return false;
		}

		/// <summary>
		/// Finds the view for a plot by building an EntityKey from its Id; the cast goes through
		/// object because the returned view is typed more generally.
		/// </summary>
		public PlotView GetPlotView(Guid plotId)
		{
			var plotKey = new EntityKey(typeof(Common.Parcels.Plot.Plot));
			plotKey.AddValue(nameof(Common.Parcels.Plot.Plot.Id), plotId);
			return (PlotView)(object)CurrentItems.GetViewFromEntityKey(plotKey);
		}
	}
}
