using System;
using System.Runtime.InteropServices;
using Lanlavik.PV.Core.UIEntityForm;
using System.ComponentModel;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Action;
using System.Collections.Generic;
using System.Collections.Specialized;
using Lanlavik.PV.Common.Map;
using System.Data;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.PV.Core.Map.IntraPlot;
using Lanlavik.PV.Common.Parcels;
using System.Linq;
using System.Linq.Expressions;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using System.Threading;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;
using Lanlavik.Rights;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot;
using Lanlavik.PV.Engine;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using System.Threading.Tasks.Dataflow;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Engine.Mileos;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Engine.Diagnosis;


namespace Lanlavik.PV.Core.Parcels.Plot {
	/// <summary>
	/// Lotissement
	/// </summary>
	public partial class InputPlotModule : PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, PlotView>
	{
		/// <summary>
		/// Whether the module drives its screen (set when the module is built for it): the master list then follows
		/// the crop plot the detail moves to.
		/// </summary>
		public bool IsVisual { get; set; }

	
		#region Constructors

		/// <summary>
		/// Builds the module through the parameterless constructor first, so every event
		/// subscription and command exists before the business filter is attached and the module is
		/// marked visual.
		/// </summary>
		public InputPlotModule(PlotBusinessFilterModule filterModule)
			: this()
		{
			this.BusinessFilterModule = filterModule;
			// Back-reference so the filter module can reach the screen it filters; both sides must
			// point at each other before either is used.
			this.BusinessFilterModule.HostModule = this;

			this.IsVisual = true;
		}

		public InputPlotModule()
			: base(UIModuleBaseOptions.ValidationScopeStable)
		{
			// Both views start on empty lists so that handlers attached below never meet a null
			// collection.
			this.CurrentPlots = new ExtendedListCollectionView(new List<PlotView>());
			this.CurrentMainAndSecondaryPlots = new ExtendedListCollectionView(new List<PlotView>());

			this.DiagSummary = new DiagnosisSummary();
			this.IntraPlotMapManager = new IntraPlotMapManager();

			// Manager, lazy-loading, lookup and current-item subscriptions run before the plot and
			// action subscriptions and before CurrentPlots handlers are wired, so later handlers
			// can rely on them.
			SubscribeManagerEvents();
			SubscribeLazyLoadingEvents();
			SubscribeInitializeLookupEvents();
			SubscribeCurrentItemsEvents();
			SubscribePlotEvents();
			SubscribeActionsEvents();
			// These handlers are attached to shared per-type instances rather than to this module,
			// so each constructed module adds another subscriber to the same static event.
			PlotView.PlotViewInstance.SetDefaultValues += this.PlotViewInstance_SetDefaultValues;
			PlotView.PlotViewInstance.Validating += this.PlotViewInstance_Validating;
			PlotCadastralPlotView.PlotCadastralPlotViewInstance.SetDefaultValues += PlotCadastralPlotViewInstance_SetDefaultValues;
			IsletView.IsletViewInstance.Delete += IsletViewInstance_Delete;
			CadastralPlotView.CadastralPlotViewInstance.Delete += CadastralPlotViewInstance_Delete;
			// CurrentChanging is wired next to CurrentChanged so the outgoing plot can be handled
			// before the new current plot is taken into account.
			this.CurrentPlots.CurrentChanged += this.CurrentPlots_CurrentChanged;
			this.CurrentPlots.CurrentChanging += this.CurrentPlots_CurrentChanging;
			this.CurrentMainAndSecondaryPlots.CurrentChanging += this.CurrentMainAndSecondaryPlots_CurrentChanging;
			CurrentHarvestYearProperty.Changed += this.CurrentHarvestYearProperty_Changed;
			FilterDateProperty.Changed += FilterDateProperty_Changed;
			// AddNotifier is posted to the synchronization context instead of being called here,
			// so it runs after the constructor has returned and the object is fully built.
			AsyncOperationManager.SynchronizationContext.Post(obj => AddNotifier(), null);
			// Commands are created before SelectionChanged is hooked below, because the selection
			// handler calls Refresh on them.
			this.ComputeSpeCommand = new DelegateCommand(this.ComputeSpeCommand_Execute, this.ComputeSpeCommand_CanExecute);
			this.ComputeZntCommand = new DelegateCommand(this.ComputeZntCommand_Execute, this.ComputeZntCommand_CanExecute);
			this._speSpreadingSurface = new SpeSpreadingSurface();
			this._zntSpreadingSurface = new ZntSpreadingSurface();
			this.PlantingPlotOperations = new PlantingPlotOperations();
			// Starts empty; changes queued here are meant to be applied after a save.
			this._changesToApplyAfterSave = new List<PlotChange>();

			this.DeleteIntraPlotCommand = new DelegateCommand(this.DeleteIntraPlotCommandProperty_Execute, this.DeleteIntraPlotCommandProperty_CanExecute);
			this.PACCropSubstitutionCommand = new DelegateCommand(this.PACCropSubstitutionCommandProperty_Execute, this.PACCropSubstitutionCanExecute);

			// Subscribed last: the handler touches the commands and surface objects created above,
			// which would be null if a selection event fired earlier.
			this.CurrentItems.SelectionChanged += this.CurrentItems_SelectionChanged;
			IntraPlotCategoryView.IntraPlotDataSourcesProperty.CurrentItemChange += IntraPlotDataSourcesProperty_CurrentItemChange;
		}

		/// <summary>
		/// Starts true, so surfaces are computed on the first pass.
		/// </summary>
		private bool _isSurfacesToCalculate = true;
		private List<Guid> _plotPACIdsToDelete = new List<Guid>();
		

		/// <summary>
		/// Dictionnaire bien que ses données seront toujours traitées dans l'ensemble des CurrentItems.
		/// Ceci en vue de l'implantation de l'AdditionalModifiedPlots = SelectedItems auquels on ne soustrait pas le CurrentItem.
		/// </summary>
		private Dictionary<Guid, Lanlavik.PV.Common.Parcels.Plot.Plot> _additionalModifiedPlots = new Dictionary<Guid, Common.Parcels.Plot.Plot>();
		/// <summary>
		/// Keyed by plot id, each entry holding a list of secondary plot ids.
		/// </summary>
		private Dictionary<Guid, List<Guid>> _cuttedSecondaryPlots = new Dictionary<Guid, List<Guid>>();

		/// <summary>
		/// Ensemble des PlotIds ainsi que resultantPlotId dont le RSH doit être mise à jour
		/// </summary>
		private HashSet<Guid> _mergedPlotIds = new HashSet<Guid>();
		#endregion

		#region Initialization

		/// <summary>
		/// Initialise Mileos UI Helper
		/// </summary>
		/// <param name="mileosManagerService"></param>
		public void InitializeMileosUIHelper(IMileosManagerService mileosManagerService)
		{
			// Only the first call creates the helper; later calls keep the existing instance and
			// ignore the service passed in.
			if (this._mileosUIHelper == null)
			{
				this._mileosUIHelper = new MileosUIHelper(this.LookupHarvestYearDataProvider, mileosManagerService);
			}
		}

		/// <summary>
		/// Récupère un module initialisé
		/// </summary>
		/// <returns></returns>
		public static InputPlotModule GetInitializedModule(PlotBusinessFilterModule filterModule)
		{
			// Factory that gives a module with the Mileos helper already set, resolving the
			// service from the module itself.
			InputPlotModule module = new InputPlotModule(filterModule);
			module.InitializeMileosUIHelper(module.InstanceOf<IMileosManagerService>());
			return module;
		}

		public override void InitializeMap(PVMapEngine mapEngine)
		{
			// The base map setup runs first so the intra-plot state and diagnosis labels are
			// applied to an initialized engine.
			base.InitializeMap(mapEngine);

			this.SetCurrentIntraPlot();

			// Labels are drawn only when a diagnosis is active and plots are loaded, and only for
			// plots visible in the master list.
			if (this.CurrentDiagnosis != DiagnosisKind.None && this.CurrentItems.IsNotNullOrEmpty())
			{
				this.UpdateDiagMapLabels(this.CurrentItems.Where(item => item.IsVisibleInMaster));
			}
		}
		#endregion

		#region OnCurrentModuleChanged

		/// <summary>
		/// Lorsque le module n'est plus le module courant, masque les étiquettes diagnostic
		/// </summary>
		public override void WasCurrentModule()
		{
			// Ici on efface les étiquettes de la carte maîtresse et les informations diagnostic des parcelles
			if (this.CurrentDiagnosis != DiagnosisKind.None)
			{
				// Only plots that carry a diagnosis have labels to hide.
				this.HideDiagMapLabels(this.CurrentItems.Where(plot => plot.Diagnosis != null));

				// The main module keeps its diagnosis column; other modules clear it when they
				// lose focus.
				if (!this.IsMainModule)
				{
					this.ClearDiagnosisColumn();
				}
			}

			// Labels are hidden before the base class gives up the current-module state.
			base.WasCurrentModule();
		}

		/// <summary>
		/// Lorsque le module devient module courant, il réaffiche les étiquettes diagnostic
		/// </summary>
		public override void BecomeCurrentModule()
		{
			// Si le module devient module principal, on restaure les étiquettes diagnostic des parcelles (si diagnostic)
			if (this.IsMainModule && CurrentDiagnosis != DiagnosisKind.None)
			{
				// Restores only for plots that still hold a diagnosis, mirroring what
				// WasCurrentModule hid.
				this.UpdateDiagMapLabels(this.CurrentItems.Where(plot => plot.Diagnosis != null));
			}

			base.BecomeCurrentModule();
		}
		#endregion
		
		#region Common
	
		/// <summary>
		/// Every right type and command state depends on the selection, so all are re-evaluated
		/// together whenever it changes.
		/// </summary>
		private void CurrentItems_SelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			this.SetAssociableFontWeight();
			this.ComputeTotalSurfaceSelected();
			this.RefreshGroupedPlotOverrideRightType();
			this.HarvestOperationOverrideRightType = EvalHarvestOperationOverrideRightType();
			this.IntraPlotDataSourceRightType = this.EvalIntraPlotDataSourceRightType();
			this.ActionGenerationOverrideRightType = this.EvalActionGenerationOverrideRightType();
			// Command refreshes come after the right types are set, so CanExecute reads the
			// updated values.
			this.ComputeSpeCommand.Refresh();
			this.ComputeZntCommand.Refresh();
			this.PACCropSubstitutionCommand.Refresh();
		}

		public void RefreshIntraAfterImport()
		{
			foreach (var plotView in this.CurrentItems)
			{
				// Setting the categories to null drops the cached intra-plot data, and the raised
				// property lets bindings pick up the re-imported values.
				plotView.Entity.IntraPlotDataCategories = null;
				PlotView.IntraPlotDataCategoriesProperty.RaiseProperty(plotView);
			}

			// With no current plot there is nothing to refresh.
			if (this.CurrentItems.CurrentItem != null)
			{
				this.CurrentItems.CurrentItem.Refresh();
			}

			// Map aspects are redrawn only in map mode with the intra-plot theme active, since no
			// other theme shows this data.
			if (this.IsMapMode && this.CurrentTheme.ThemeKind == ThemeKind.Intraparcellaire)
			{
				this.RefreshMapAspects(this.CurrentIMapObjectViews.Select(item => item.MapObjectId).ToList());
			}
		}

		/// <summary>
		/// Recomputes every grouped-plot override right from the current selection; each value is
		/// read by the matching field on screen.
		/// </summary>
		private void RefreshGroupedPlotOverrideRightType()
		{
			this.GroupedPlotdMainCropOverrideRightType = this.EvalGroupedPlotMainCropRightType();
			this.GroupedPlotSecondaryCropOverrideRightType = this.EvalGroupedPlotSecondaryCropRightType();
			this.GroupedPlotPreviousUndersownCropOverrideRightType = this.EvalGroupedPlotPreviousUndersownCropRightType();
			this.GroupedPlotNextCropOverrideRightType = this.EvalGroupedPlotNextUndersownCropRightType();
			this.GroupedPlotDescriptionOverrideRightType = this.EvalGroupedPlotDescriptionRightType();
			this.GroupedPlotCuadernoDeCampoOverrideRightType = this.EvalGroupedPlotCuadernoDeCampoRightType();
			this.GroupedPlotFarmBookOverrideRightType = this.EvalGroupedPlotFarmBookRightType();
			this.GroupedPlotFertiCeilingOverrideRightType = EvalGroupedPlotFertiCeilingRightType();
			this.GroupedPlotAdditionalInfoOverrideRightType = this.EvalGroupedPlotAdditionalInfoRightType();
			this.GroupedPlotSpecificationOverrideRightType = EvalGroupedPlotSpecificationOverrideRightType();
			this.GroupedPlotPACOverrideRightType = EvalGroupedPlotPACRightType();
			this.GroupedPlotPEROverrideRightType = EvalGroupedPlotPERRightType();
			this.GroupedPlotSoilOverrideRightType = EvalGroupedPlotSoilRightType();
			this.GroupedPlotMileosOverrideRightType = EvalGroupedPlotMileosRightType();
			this.GroupedPlotUpdateRSHOverrideRightType = this.EvalGroupedPlotUpdateRSHOverrideRightType();
		}

		#region Grouped plot sections' override rights

		/// <summary>
		/// The right on the main crop section of the grouped plot input (raised only on a real change).
		/// </summary>
		public RightType GroupedPlotdMainCropOverrideRightType
		{
			get { return _groupedPlotMainCropRightType; }
			private set
			{
				if (_groupedPlotMainCropRightType == value)
					return;
				_groupedPlotMainCropRightType = value;
				RaisePropertyChanged(nameof(GroupedPlotdMainCropOverrideRightType));
			}
		}

		/// <summary>
		/// The right on the secondary crop section of the grouped plot input (raised only on a real change).
		/// </summary>
		public RightType GroupedPlotSecondaryCropOverrideRightType
		{
			get { return _groupedPlotSecondaryCropRightType; }
			private set
			{
				if (_groupedPlotSecondaryCropRightType == value)
					return;
				_groupedPlotSecondaryCropRightType = value;
				RaisePropertyChanged(nameof(GroupedPlotSecondaryCropOverrideRightType));
			}
		}

		/// <summary>
		/// The right on the previous undersown crop section of the grouped plot input (raised only on a real change).
		/// </summary>
		public RightType GroupedPlotPreviousUndersownCropOverrideRightType
		{
			get { return _groupedPlotPrevUndersownCropRightType; }
			private set
			{
				if (_groupedPlotPrevUndersownCropRightType == value)
					return;
				_groupedPlotPrevUndersownCropRightType = value;
				RaisePropertyChanged(nameof(GroupedPlotPreviousUndersownCropOverrideRightType));
			}
		}

		/// <summary>
		/// The right on the next crop section of the grouped plot input (raised only on a real change).
		/// </summary>
		public RightType GroupedPlotNextCropOverrideRightType
		{
			get { return _groupedPlotNextCropOverrideRightType; }
			private set
			{
				if (_groupedPlotNextCropOverrideRightType == value)
					return;
				_groupedPlotNextCropOverrideRightType = value;
				RaisePropertyChanged(nameof(GroupedPlotNextCropOverrideRightType));
			}
		}

		/// <summary>
		/// The right on the description section of the grouped plot input (raised only on a real change).
		/// </summary>
		public RightType GroupedPlotDescriptionOverrideRightType
		{
			get { return _groupedPlotDescriptionRightType; }
			private set
			{
				if (_groupedPlotDescriptionRightType == value)
					return;
				_groupedPlotDescriptionRightType = value;
				RaisePropertyChanged(nameof(GroupedPlotDescriptionOverrideRightType));
			}
		}

		/// <summary>
		/// The right on the Cuaderno de campo section of the grouped plot input (raised only on a real change).
		/// </summary>
		public RightType GroupedPlotCuadernoDeCampoOverrideRightType
		{
			get { return _groupedPlotCuadernoDeCampoRightType; }
			private set
			{
				if (_groupedPlotCuadernoDeCampoRightType == value)
					return;
				_groupedPlotCuadernoDeCampoRightType = value;
				RaisePropertyChanged(nameof(GroupedPlotCuadernoDeCampoOverrideRightType));
			}
		}

		/// <summary>
		/// The right on the farm book section of the grouped plot input (raised only on a real change).
		/// </summary>
		public RightType GroupedPlotFarmBookOverrideRightType
		{
			get { return _groupedPlotFarmBookRightType; }
			private set
			{
				if (_groupedPlotFarmBookRightType == value)
					return;
				_groupedPlotFarmBookRightType = value;
				RaisePropertyChanged(nameof(GroupedPlotFarmBookOverrideRightType));
			}
		}

		/// <summary>
		/// The right on the fertilizing ceiling section of the grouped plot input (raised only on a real change).
		/// </summary>
		public RightType GroupedPlotFertiCeilingOverrideRightType
		{
			get { return _groupedPlotFertiCeilingRightType; }
			private set
			{
				if (_groupedPlotFertiCeilingRightType == value)
					return;
				_groupedPlotFertiCeilingRightType = value;
				RaisePropertyChanged(nameof(GroupedPlotFertiCeilingOverrideRightType));
			}
		}

		/// <summary>
		/// The right on the additional information section of the grouped plot input (raised only on a real change).
		/// </summary>
		public RightType GroupedPlotAdditionalInfoOverrideRightType
		{
			get { return _groupedPlotAdditionalInfoRightType; }
			private set
			{
				if (_groupedPlotAdditionalInfoRightType == value)
					return;
				_groupedPlotAdditionalInfoRightType = value;
				RaisePropertyChanged(nameof(GroupedPlotAdditionalInfoOverrideRightType));
			}
		}

		/// <summary>
		/// The right on the soil section of the grouped plot input (raised only on a real change).
		/// </summary>
		public RightType GroupedPlotSoilOverrideRightType
		{
			get { return _groupedPlotSoilRightType; }
			private set
			{
				if (_groupedPlotSoilRightType == value)
					return;
				_groupedPlotSoilRightType = value;
				RaisePropertyChanged(nameof(GroupedPlotSoilOverrideRightType));
			}
		}

		/// <summary>
		/// The right on the Mileos section of the grouped plot input (raised only on a real change).
		/// </summary>
		public RightType GroupedPlotMileosOverrideRightType
		{
			get { return _groupedPlotMileosRightType; }
			private set
			{
				if (_groupedPlotMileosRightType == value)
					return;
				_groupedPlotMileosRightType = value;
				RaisePropertyChanged(nameof(GroupedPlotMileosOverrideRightType));
			}
		}

		/// <summary>
		/// The right on the RSH update section of the grouped plot input (raised only on a real change).
		/// </summary>
		public RightType GroupedPlotUpdateRSHOverrideRightType
		{
			get { return _groupedPlotUpdateRSHOverrideRightType; }
			private set
			{
				if (_groupedPlotUpdateRSHOverrideRightType == value)
					return;
				_groupedPlotUpdateRSHOverrideRightType = value;
				RaisePropertyChanged(nameof(GroupedPlotUpdateRSHOverrideRightType));
			}
		}

		/// <summary>
		/// The main crop section is read-write for a selection of main plots only (or no selection: new plots); a selection
		/// holding other kinds gives read-only.
		/// </summary>
		private RightType EvalGroupedPlotMainCropRightType()
		{
			if (CurrentItems.SelectedItems.Count > 0 && _countMainPlotSelected != CurrentItems.SelectedItems.Count)
				return RightType.Read;

			return RightType.ReadWrite;
		}

		/// <summary>
		/// The secondary crop section is read-write for a selection of secondary plots only (or no selection: new plots); a selection
		/// holding other kinds gives read-only.
		/// </summary>
		private RightType EvalGroupedPlotSecondaryCropRightType()
		{
			if (CurrentItems.SelectedItems.Count > 0 && _countSecondaryPlotSelected != CurrentItems.SelectedItems.Count)
				return RightType.Read;

			return RightType.ReadWrite;
		}

		/// <summary>
		/// The previous undersown crop section is read-write for a selection of previous undersown plots only (or no selection: new plots); a selection
		/// holding other kinds gives read-only.
		/// </summary>
		private RightType EvalGroupedPlotPreviousUndersownCropRightType()
		{
			if (CurrentItems.SelectedItems.Count > 0 && _countPreviousPlotSelected != CurrentItems.SelectedItems.Count)
				return RightType.Read;

			return RightType.ReadWrite;
		}

		/// <summary>
		/// The next crop section is read-write for a selection of main plots only (or no selection: new plots); a selection
		/// holding other kinds gives read-only.
		/// </summary>
		private RightType EvalGroupedPlotNextUndersownCropRightType()
		{
			if (CurrentItems.SelectedItems.Count > 0 && _countMainPlotSelected != CurrentItems.SelectedItems.Count)
				return RightType.Read;

			return RightType.ReadWrite;
		}

		/// <summary>
		/// The description section is read-write whatever the selection (any kind of plot, or new plots when none is
		/// selected), as the PAC section is with no selection.
		/// </summary>
		private RightType EvalGroupedPlotDescriptionRightType()
		{
			return RightType.ReadWrite;
		}

		/// <summary>
		/// The Cuaderno de campo section is read-write whatever the selection (any kind of plot, or new plots when none is
		/// selected), as the PAC section is with no selection.
		/// </summary>
		private RightType EvalGroupedPlotCuadernoDeCampoRightType()
		{
			return RightType.ReadWrite;
		}

		/// <summary>
		/// The farm book section is read-write whatever the selection (any kind of plot, or new plots when none is
		/// selected), as the PAC section is with no selection.
		/// </summary>
		private RightType EvalGroupedPlotFarmBookRightType()
		{
			return RightType.ReadWrite;
		}

		/// <summary>
		/// The fertilizing ceiling section is read-write whatever the selection (any kind of plot, or new plots when none is
		/// selected), as the PAC section is with no selection.
		/// </summary>
		private RightType EvalGroupedPlotFertiCeilingRightType()
		{
			return RightType.ReadWrite;
		}

		/// <summary>
		/// The additional information section is read-write whatever the selection (any kind of plot, or new plots when none is
		/// selected), as the PAC section is with no selection.
		/// </summary>
		private RightType EvalGroupedPlotAdditionalInfoRightType()
		{
			return RightType.ReadWrite;
		}

		/// <summary>
		/// The soil section is read-write whatever the selection (any kind of plot, or new plots when none is
		/// selected), as the PAC section is with no selection.
		/// </summary>
		private RightType EvalGroupedPlotSoilRightType()
		{
			return RightType.ReadWrite;
		}

		/// <summary>
		/// The Mileos section is read-write whatever the selection (any kind of plot, or new plots when none is
		/// selected), as the PAC section is with no selection.
		/// </summary>
		private RightType EvalGroupedPlotMileosRightType()
		{
			return RightType.ReadWrite;
		}

		/// <summary>
		/// The RSH update section is read-write whatever the selection (any kind of plot, or new plots when none is
		/// selected), as the PAC section is with no selection.
		/// </summary>
		private RightType EvalGroupedPlotUpdateRSHOverrideRightType()
		{
			return RightType.ReadWrite;
		}

		#endregion

		#endregion

		#region Actions

		private void SubscribeActionsEvents()
		{
			PlotView.ActionsProperty.PreviewDeleteItems += ActionsProperty_PreviewDeleteItems;
			PlotView.ActionsProperty.DeleteItems += ActionsProperty_DeleteItems;
		}
		#endregion

		private void SubscribePlotEvents()
		{
			PlotCropView.PVPlotKindIdProperty.Changing += PVPlotKindIdProperty_Changing;
			PlotCropView.PVPlotKindIdProperty.Changed += PVPlotKindIdProperty_Changed;
			PlotView.IsSelectedProperty.Changed += IsSelectedProperty_Changed;
			PlotPACView.PACNumberProperty.Changed += PACNumberProperty_Changed;
			PlotPACView.PACNumberProperty.Changing += PACNumberProperty_Changing;
			// ParcelsGenerationLabelOverrideRightType depends on EditState, so a change of
			// EditState raises it too.
			this.PropertyChanged += (_, e) =>
				{
					if (e.PropertyName == nameof(this.EditState))
					{
						RaisePropertyChanged(nameof(ParcelsGenerationLabelOverrideRightType));
					}
				};

			this.SubscribePlotDescriptionEvents();
			this.SubscribeSurfacesEvents();
			this.SubscribePlotCropEvents();

			// These subscriptions cover norms, yields, traceability validation and leaf analysis
			// in child views, and are shared static property events.
			PlotPERView.NormCropIdProperty.Changed += NormCropIdProperty_Changed;
			PlotPERView.PlotPERViewInstance.Initialized += PlotPERViewInstance_Initialized;
			PlotPERView.CustomYieldProperty.Changed += CustomYieldProperty_Changed;
			TracabilityValidationView.IsValidProperty.Changed += IsValidProperty_Changed;
			PlotPtAnalysisView.LeafAnalysisIdProperty.Changed += LeafAnalysisIdProperty_Changed;
		}
	}
}
