/*
 * Runs a step-by-step export wizard over an ExportParameters entity. The constructor loads the
 * chosen export's name and sets up a WizardManager for navigation. It also creates two
 * WizardWaitManager instances, one for the export treatment and one for the diagnosis treatment.
 * It then subscribes to an IEVisualCommunication object, which decides which step comes next and
 * answers through NeedDisplayStep, mapped here to a WizardStepId. Pressing Next copies the current
 * selection into the edited item and validates the step's own data (missing SIRET, missing PACAGE,
 * export parameters); only if every check passes is the communication object asked to advance. The
 * Can*Execute handlers enable buttons by step name, lookup initialisers and view-property handlers
 * keep recipient third, directory and transport kind consistent with the exported farms, and the
 * report command prints an export report and raises ReportClosed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Documents;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Wizard;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using WizardImport = Lanlavik.PV.Core.Import.WizardImport;

namespace Lanlavik.PV.Core.Export
{
	/// <summary>
	/// Module associé à la fenêtre de saisie de WizardExport
	/// </summary>
	public class WizardExportModule : UIItemModule<ExportParameters, WizardExport.ExportParametersView>
	{
		#region Fields


		/// <summary>
		/// Backing field of WizardExportFormTitle; the setter raises the change notification by
		/// hand because this value is a plain field rather than a view value property.
		/// </summary>
		string _wizardExportFormTitle;
		/// <summary>
		/// View value property behind ExportId; SelectedPlotRightType and CueRightType declare
		/// DependOn("ExportId"), so they are tied to changes made through this property.
		/// </summary>
		public static readonly ItemOfEntity<ExportParameters>.ViewValueProperty<WizardExportModule, System.Guid> ExportIdProperty = new ViewValueProperty<WizardExportModule, System.Guid>("ExportId");
		public static readonly ItemOfEntity<ExportParameters>.ViewValueProperty<WizardExportModule, string> ExportNameProperty = new ViewValueProperty<WizardExportModule, string>("ExportName");
		/// <summary>
		/// Copied from the form parameters in the constructor.
		/// </summary>
		private LaunchMode _launchMode;
		/// <summary>
		/// Snapshot of ExportName taken in InitStepSelectedPlotOrFarm; it feeds the titled form
		/// caption set on Next and the cancel confirmation text.
		/// </summary>
		private string _exportName;
		private Concept _conceptId;
		/// <summary>
		/// Object that owns the step sequence: this module forwards Next, Previous and Cancel to
		/// it, asks it for farm infos, report data and treatment callbacks, and reacts to its
		/// NeedDisplayStep and NeedWizardStart events.
		/// </summary>
		private IEVisualCommunication _exportVisualCommunication;
		private SelectionParameter _selectionParameter;
		/// <summary>
		/// Lets the missing SIRET/PACAGE checks stop the first Next press on empty values, then let
		/// a later press through unless the result fails; AfterPrevious resets it to false.
		/// </summary>
		private bool _nextButtonIsAlreadyClicked;

		/// <summary>
		/// The strings given to these ids are the names switched on in
		/// ExportVisualCommunication_NeedDisplayStep and in the Can*Execute handlers; note that
		/// SelectedPlot is named "SelectedField".
		/// </summary>
		public static readonly WizardStepId SelectedPlot = new WizardStepId("SelectedField");
		public static readonly WizardStepId SelectedFarm = new WizardStepId("SelectedFarm");
		public static readonly WizardStepId SelectedExport = new WizardStepId("SelectedExport");
		public static readonly WizardStepId SelectedSecondaryObject = new WizardStepId("SelectedSecondaryObject");
		public static readonly WizardStepId SelectedEquipment = new WizardStepId("SelectedEquipment");
		public static readonly WizardStepId MissingSiret = new WizardStepId("MissingSiret");
		public static readonly WizardStepId MissingPacage = new WizardStepId("MissingPacage");
		public static readonly WizardStepId ExportParameter = new WizardStepId("ExportParameter");
		public static readonly WizardStepId WaitExport = new WizardStepId("WaitExport");
		public static readonly WizardStepId Log = new WizardStepId("Log");
		public static readonly WizardStepId WaitDiagnosis = new WizardStepId("WaitDiagnosis");

		/// <summary>
		/// Both values are written by SetChoiceDataElementsToSecondaryObjectExport when the
		/// secondary object step is displayed.
		/// </summary>
		public static readonly ItemOfEntity<ExportParameters>.ViewValueProperty<WizardExportModule, string> SecondaryObjectExportTitleProperty = new ItemOfEntity<ExportParameters>.ViewValueProperty<WizardExportModule, string>("SecondaryObjectExportTitle");
		public static readonly ItemOfEntity<ExportParameters>.ViewValueProperty<WizardExportModule, string> SecondaryObjectNumberByTypeProperty = new ItemOfEntity<ExportParameters>.ViewValueProperty<WizardExportModule, string>("SecondaryObjectNumberByType");
		/// <summary>
		/// Command bound to the static ShowDialogCommandProperty_Execute, which receives this
		/// module as e.EntityView.
		/// </summary>
		public static readonly ItemOfEntity<ExportParameters>.ViewCommandProperty<WizardExportModule> ShowDialogCommandProperty = new ItemOfEntity<ExportParameters>.ViewCommandProperty<WizardExportModule>("ShowDialogCommand", ShowDialogCommandProperty_Execute);

		#endregion

		#region Public properties

		/// <summary>
		/// Titre du WizardExport
		/// </summary>
		public string WizardExportFormTitle
		{
			get { return _wizardExportFormTitle; }
			set
			{
				_wizardExportFormTitle = value;
				RaisePropertyChanged("WizardExportFormTitle");
			}
		}


		/// <summary>
		/// Mode de lancement de l'export
		/// </summary>
		public LaunchMode LaunchMode
		{
			get { return _launchMode; }
			set { _launchMode = value; }
		}

		/// <summary>
		/// Concept
		/// </summary>
		public Concept ConceptId
		{
			get { return _conceptId; }
			set { _conceptId = value; }
		}

		/// <summary>
		/// Identifiant de l'export
		/// </summary>
		public System.Guid ExportId
		{
			// Stored through ExportIdProperty rather than a field, so the view value machinery
			// sees each change.
			get { return GetValue(ExportIdProperty); }
			set { SetValue(ExportIdProperty, value); }
		}

		/// <summary>
		/// Nom de l'export
		/// </summary>
		public string ExportName
		{
			get { return GetValue(ExportNameProperty); }
			set { SetValue(ExportNameProperty, value); }
		}

		/// <summary>
		/// Manager du Wizard
		/// </summary>
		public WizardManager WizardManager { get; set; }

		/// <summary>
		/// Module pour la selection des objets à exporter
		/// </summary>
		public ISelectionModule SelectionModule { get; set; }

		/// <summary>
		/// Paramètres de la sélection en cours.
		/// </summary>
		public SelectionParameter SelectionParameter
		{
			get { return _selectionParameter; }
			set { _selectionParameter = value; }
		}

		/// <summary>
		/// Manager d'attente du Wizard
		/// </summary>
		public WizardWaitManager WizardWaitManager { get; set; }

		/// <summary>
		/// Manager d'attente de diagnostic du Wizard
		/// </summary>
		public WizardWaitManager WizardWaitDiagnosticManager { get; set; }

		#region RightType

		/// <summary>
		/// Obtient le mode droit pour la parcelle / exploitation sélectionnée en fonction de l'export sélectionné par l'utilisateur.
		/// </summary>
		[DependOn("ExportId")]
		public RightType SelectedPlotRightType
		{
			get
			{
				// For these two export ids the plot/farm selection right is RightType.None; every
				// other id, including Guid.Empty, gives ReadWrite.
				if (ExportId == new Guid("0D1F27D8-67EA-49E4-B489-CF5F42D13CDD") || ExportId == new Guid("FDE2AA5B-9E11-4714-8553-93EFD14496A6"))
					return RightType.None;
				return RightType.ReadWrite;
			}
		}

		/// <summary>
		/// Obtient le mode droit pour l'export de données CUE en fonction de l'export sélectionné par l'utilisateur.
		/// </summary>
		[DependOn("ExportId")]
		public RightType CueRightType
		{
			get
			{
				// ReadWrite for a single export id; this value gates InitExportCueParameters and
				// the CUE date checks in SaveParamExport.
				if (ExportId == new Guid("60C0D45E-8E44-48DC-9B40-089559279C08"))
					return RightType.ReadWrite;
				return RightType.None;
			}
		}

		/// <summary>
		/// Obtient le mode droit pour l'export de données FarmStar en fonction de l'export sélectionné par l'utilisateur.
		/// </summary>
		public RightType FarmStarRightType
		{
			get
			{
				// Same id as the second one in SelectedPlotRightType, so for that export the
				// plot/farm right is None while this one is ReadWrite.
				if (ExportId == new Guid("FDE2AA5B-9E11-4714-8553-93EFD14496A6"))
					return RightType.ReadWrite;
				return RightType.None;
			}
		}
		#endregion

		#endregion

		/// <summary>
		/// Filled once by GetHarvestYear at the end of InitStepExportParamater; stays empty when no
		/// single harvest year is found, which flows into both harvest year messages.
		/// </summary>
		private string _yearId = string.Empty;

		#region Constructor

		/// <summary>
		/// Constructeur
		/// </summary>
		public WizardExportModule()
		{
		}

		/// <summary>
		/// Constructeur des paramètres génériques d'export
		/// </summary>
		public WizardExportModule(IEFormParameters param)
		{
			// Order matters here: ExportId must be set before InitStepSelectedPlotOrFarm copies it
			// into CurrentItem.Id, and CurrentEntity must come from the communication object
			// before that method calls CurrentItem.BeginEdit.
			LaunchMode = param.LaunchMode;
			ConceptId = param.Concept;
			ExportId = param.ExportId;
			// Loads just this export at Full level to read its name; when nothing comes back
			// ExportName is left unset and _exportName follows it.
			var lookupExports = ServiceProviderHelper<ILoadIEService>.Instance.LoadExport(new LookupExportFilter { IdsToLoad = new HashSet<Guid> { param.ExportId }, LoadingLevel = LoadingLevel.Full });
			var export = lookupExports.Value.FirstOrDefault();
			if (export != null)
			{
				ExportName = export.Name;
			}

			_exportVisualCommunication = param.VisualCommunication;
			SelectionParameter = param.Selection;

			// Caption without the export name; NextExecuted switches to the variant that includes
			// _exportName, and AfterPrevious restores this one when back on plot or farm
			// selection.
			WizardExportFormTitle = ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.FormTitle");

			// The manager has to exist before the communication object can raise NeedDisplayStep,
			// whose handler calls WizardManager.GotoStep.
			InitWizardManager();

			if (_exportVisualCommunication != null)
			{
				_exportVisualCommunication.NeedWizardStart += ExportVisualCommunication_NeedWizardStart;
				_exportVisualCommunication.NeedDisplayStep += ExportVisualCommunication_NeedDisplayStep;

				// The edited entity comes from the communication object; its SelectedConcept is
				// taken from the selection so it is already set before the first Next.
				CurrentEntity = _exportVisualCommunication.GetExportParameters();
				CurrentEntity.SelectedConcept = SelectionParameter.SelectedConcept;
			}

			InitStepSelectedPlotOrFarm();

			// Static view property event: the farm list is filled from the communication object's
			// farm infos when that view part becomes visible.
			WizardExport.ExportParametersView.FarmExportsProperty.LoadingValueOnVisible += FarmExportsProperty_LoadingValueOnVisible;

			// Registers the export parameter step's view and lookup handlers and computes _yearId
			// from the selection's harvest year.
			InitStepExportParamater();

			// Export wait manager: its single treatment is the communication object's
			// IETreatmentCallback, and finishing asks the communication object for the next step.
			WizardWaitManager = new WizardWaitManager();
			WizardWaitManager.UniqueTreatmentCallback = ExportTreatmentCallback;
			WizardWaitManager.TreatmentFinished += WizardWaitManager_TreatmentFinished;
			// The manager keeps the delegate read at assignment time, so it is re-read whenever
			// the communication object reports a new callback.
			_exportVisualCommunication.IETreatmentCallbackChanged += ExportVisualCommunication_IETreatmentCallbackChanged;

			// Diagnosis counterpart, using DiagnosisTreatmentCallback and the same
			// finish-then-next behaviour.
			WizardWaitDiagnosticManager = new WizardWaitManager();
			WizardWaitDiagnosticManager.UniqueTreatmentCallback = DiagnosticTreatmentCallback;
			WizardWaitDiagnosticManager.TreatmentFinished += WizardWaitDiagnosticManager_TreatmentFinished;
			_exportVisualCommunication.DiagnosisTreatmentCallbackChanged += ExportVisualCommunication_DiagnosisTreatmentCallbackChanged;
		}

		/// <summary>
		/// Creates a fresh manager and wires all its navigation events; the Can* handlers decide
		/// button state per step name and the executed handlers forward actions.
		/// </summary>
		private void InitWizardManager()
		{
			WizardManager = new WizardManager();
			WizardManager.CanCancelExecute += WizardManager_CanCancelExecute;
			WizardManager.PreviewCancelExecuted += WizardManager_PreviewCancelExecuted;
			WizardManager.CancelExecuted += WizardManager_CancelExecuted;
			WizardManager.CanFinishExecute += WizardManager_CanFinishExecute;
			WizardManager.CanNextExecute += WizardManager_CanNextExecute;
			WizardManager.CanPreviousExecute += WizardManager_CanPreviousExecute;
			WizardManager.FinishExecuted += WizardManager_FinishExecuted;
			WizardManager.NextExecuted += WizardManager_NextExecuted;
			WizardManager.AfterPrevious += WizardManager_AfterPrevious;
		}

		/// <summary>
		/// The step that follows the wait step is announced by the communication object through
		/// NeedDisplayStep, not chosen here; the diagnosis handler below does the same.
		/// </summary>
		private void WizardWaitManager_TreatmentFinished(object sender, System.EventArgs e)
		{
			_exportVisualCommunication.NextStep();
		}

		private void WizardWaitDiagnosticManager_TreatmentFinished(object sender, System.EventArgs e)
		{
			_exportVisualCommunication.NextStep();
		}

		private void FarmExportsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<WizardExport.ExportParametersView> e)
		{
			// Assigns the farm infos to the parent view's entity each time the event fires,
			// replacing any previous list.
			e.ParentView.Entity.FarmExports = _exportVisualCommunication.GetFarmInfos();
		}

		/// <summary>
		/// A notification arriving while no wait manager is set is ignored; otherwise the new
		/// callback replaces the old one.
		/// </summary>
		private void ExportVisualCommunication_IETreatmentCallbackChanged(object sender, EventArgs e)
		{
			if (WizardWaitManager != null)
				WizardWaitManager.UniqueTreatmentCallback = ExportTreatmentCallback;
		}

		private void ExportVisualCommunication_DiagnosisTreatmentCallbackChanged(object sender, EventArgs e)
		{
			if (WizardWaitDiagnosticManager != null)
				WizardWaitDiagnosticManager.UniqueTreatmentCallback = DiagnosticTreatmentCallback;
		}

		/// <summary>
		/// Evènement pour le lancement du WizardExport
		/// </summary>
		public event EventHandler<System.EventArgs> NeedWizardStart;

		/// <summary>
		/// Relays the communication object's request as this module's own NeedWizardStart, with
		/// this module as sender.
		/// </summary>
		private void ExportVisualCommunication_NeedWizardStart(object sender, System.EventArgs e)
		{
			if (NeedWizardStart != null)
				NeedWizardStart(this, new System.EventArgs());
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Titre de l'export sélectionné pour les éléments secondaires
		/// </summary>
		public string SecondaryObjectExportTitle
		{
			get { return GetValue(SecondaryObjectExportTitleProperty); }
			set { SetValue(SecondaryObjectExportTitleProperty, value); }
		}

		/// <summary>
		/// Résumé du nombre d'objets secondaires exportable par type
		/// </summary>
		public string SecondaryObjectNumberByType
		{
			get { return GetValue(SecondaryObjectNumberByTypeProperty); }
			set { SetValue(SecondaryObjectNumberByTypeProperty, value); }
		}

		/// <summary>
		/// Counts the secondary objects of the selection's sheet by geometry type, then pages
		/// through their ids in chunks of 10000, sets the step title and per-type summary, and
		/// replaces SelectedIds with the collected ids.
		/// </summary>
		public void SetChoiceDataElementsToSecondaryObjectExport()
		{
			try
			{
				Wait.EnableWaitStatus();

				// The early returns still pass through finally, so the wait status is always
				// released.
				if (SelectionParameter == null)
					return;

				// Threshold is off and LastLoadedId starts at Guid.Empty; after each chunk the
				// filter's LastLoadedId is moved to the last id received.
				var secondaryFilter = new SecondaryObjectFilter
				{
					SheetId = SelectionParameter.SheetId,
					DefaultFilterSettings = new DefaultFilterSettings
					{
						FarmGroupIds = GetFarmGroupIdsFromSelectionParameter(),
						CompanyIds = null,
						FarmIds = null,
					},
					RespectThreshold = false,
					LastLoadedId = System.Guid.Empty,
				};

				// With an explicit user selection the filter is limited to those ids; without one
				// it covers the sheet for the selection's farm groups.
				if (SelectionParameter.SelectedIds.IsNotNullOrEmpty())
					secondaryFilter.Ids = new HashSet<Guid>(SelectionParameter.SelectedIds);

				// A failed count stops here, leaving title, summary and SelectedIds unchanged.
				var resultCount = InstanceOf<IInputSecondaryObjectService>().DetailedCount(secondaryFilter);
				if (!CheckBusinessResult(resultCount))
					return;

				// The total bounds the loop: for 25000 objects i takes 0, 10000 and 20000, so at
				// most three GetIds calls; an empty chunk ends it sooner.
				var total = resultCount.Value.PolygonCount + resultCount.Value.LineCount + resultCount.Value.PointCount;
				var allIds = new List<Guid>();
				var chunkSize = 10000;
				for (int i = 0; total - i > 0; i += chunkSize)
				{
					var chunkIdsResult = InstanceOf<IInputSecondaryObjectService>().GetIds(secondaryFilter, chunkSize);
					if (CheckBusinessResult(chunkIdsResult))
						resultCount.Merge(chunkIdsResult);

					if (chunkIdsResult.Value.Count == 0)
						break;

					allIds.AddRange(chunkIdsResult.Value);
					secondaryFilter.LastLoadedId = allIds[allIds.Count - 1];
				}

				// Computed before SelectedIds is replaced below, so the title still tells whether
				// the user started with an explicit selection.
				SecondaryObjectExportTitle = GetSecondaryObjectExportTitle();
				SecondaryObjectNumberByType = GetDataChoiceSecondaryObjectMessage(resultCount.Value).ToString();
				// An empty result keeps the previous SelectedIds instead of clearing them.
				if (allIds.IsNotNullOrEmpty())
					SelectionParameter.SelectedIds = allIds;
			}
			finally
			{
				Wait.DisableWaitStatus();
			}
		}

		/// <summary>
		/// Falls back to a new empty list when the selection has no filter or no default settings.
		/// </summary>
		List<Guid> GetFarmGroupIdsFromSelectionParameter()
		{
			var farmGroupIds = new List<Guid>();
			if (SelectionParameter.Filter != null && SelectionParameter.Filter.DefaultFilterSettings != null)
			{
				farmGroupIds = SelectionParameter.Filter.DefaultFilterSettings.FarmGroupIds;
			}
			return farmGroupIds;
		}

		string GetSecondaryObjectExportTitle()
		{
			if (SelectionParameter.SelectedIds.IsNotNullOrEmpty())
				return ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.SelectedSecondaryObjectExportTitle");
			return ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.AllSecondaryObjectExportTitle");
		}

		/// <summary>
		/// Builds the per-type summary in the order lines, points, polygons, each number formatted
		/// with the invariant culture and followed by its resource label.
		/// </summary>
		static StringBuilder GetDataChoiceSecondaryObjectMessage(GeometryTypeCount geometryTypeCount)
		{
			var message = new StringBuilder();
			// All three counts zero prints three "0" entries so the summary is never blank.
			if (geometryTypeCount.LineCount == 0 && geometryTypeCount.PointCount == 0 && geometryTypeCount.PolygonCount == 0)
			{
				var count = 0;
				message.Append((count).ToString(CultureInfo.InvariantCulture) + " " + ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.LinesNumber"));
				message.AppendLine("\t");
				message.Append((count).ToString(CultureInfo.InvariantCulture) + " " + ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.PointsNumber"));
				message.AppendLine("\t");
				message.Append((count).ToString(CultureInfo.InvariantCulture) + " " + ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.PolygonesNumber"));
			}
			else
			{
				// Otherwise only non-zero types appear; lines and points end with a tab and line
				// break, polygons with nothing. For 3 lines, 0 points and 5 polygons the text is
				// "3 <lines>\t", a break, then "5 <polygons>".
				if (geometryTypeCount.LineCount != 0)
				{
					message.Append((geometryTypeCount.LineCount).ToString(CultureInfo.InvariantCulture) + " " + ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.LinesNumber"));
					message.AppendLine("\t");
				}
				if (geometryTypeCount.PointCount != 0)
				{
					message.Append((geometryTypeCount.PointCount).ToString(CultureInfo.InvariantCulture) + " " + ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.PointsNumber"));
					message.AppendLine("\t");
				}
				if (geometryTypeCount.PolygonCount != 0)
				{
					message.Append((geometryTypeCount.PolygonCount).ToString(CultureInfo.InvariantCulture) + " " + ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.PolygonesNumber"));
				}
			}
			return message;
		}

		#endregion

		#region Methods


		/// <summary>
		/// Maps a step name from the communication object to a WizardStepId, navigates there and
		/// starts the matching wait manager; a name matching no case leaves wizardStepId null when
		/// GotoStep is called.
		/// </summary>
		private void ExportVisualCommunication_NeedDisplayStep(System.Object sender, StepIdEventArgs e)
		{
			WizardStepId wizardStepId = null;

			switch (e.StepId)
			{
				case ("SelectedField"):

					// With DetailHidden set, every selection step (field, farm, secondary object,
					// equipment) is shown as SelectedExport instead.
					if (SelectionParameter.DetailHidden)
					{
						wizardStepId = SelectedExport;
					}
					else
					{
						wizardStepId = SelectedPlot;
					}
					break;
				case ("SelectedFarm"):
					if (SelectionParameter.DetailHidden)
					{
						wizardStepId = SelectedExport;
					}
					else
					{
						wizardStepId = SelectedFarm;
					}
					break;
				case ("SelectedSecondaryObject"):
					if (SelectionParameter.DetailHidden)
					{
						wizardStepId = SelectedExport;
					}
					else
					{
						// Loads counts and ids before the step is shown, so its bound title and
						// summary are current.
						SetChoiceDataElementsToSecondaryObjectExport();
						wizardStepId = SelectedSecondaryObject;
					}
					break;
				case ("SelectedEquipment"):
					if (SelectionParameter.DetailHidden)
					{
						wizardStepId = SelectedExport;
					}
					else
					{
						wizardStepId = SelectedEquipment;
					}
					break;
				case ("MissingSiret"):
					wizardStepId = MissingSiret;
					break;
				case ("MissingPacage"):
					wizardStepId = MissingPacage;
					break;
				case ("ExportParameter"):
					wizardStepId = ExportParameter;
					break;
				case ("WaitDiagnosis"):
					wizardStepId = WaitDiagnosis;
					break;
				case ("WaitExport"):
					wizardStepId = WaitExport;
					break;
				case ("Log"):
					// Both wait managers are stopped before showing the log, and the item's report
					// infos are computed from the communication object's report.
					WizardWaitManager.Stop();
					WizardWaitDiagnosticManager.Stop();
					wizardStepId = Log;
					CurrentItem.ComputeReportInfos(_exportVisualCommunication.OnNeedReport());
					break;
			}

			// The second argument is false only for WaitDiagnosis.
			WizardManager.GotoStep(wizardStepId, wizardStepId != WaitDiagnosis);

			// Wait steps start their manager after navigation: not automatic, indeterminate
			// progress, cancel button hidden, with the current mobility mode passed as the
			// treatment argument.
			if (wizardStepId == WaitExport)
			{
				WizardWaitManager.IsAutomatic = false;
				WizardWaitManager.IsWaitIndeterminate = true;
				WizardWaitManager.VisibilityButtonCancel = System.Windows.Visibility.Hidden;
				WizardWaitManager.ArgumentTreatmentCallback = OrganismMobilityModeManager.CurrentMode;
				WizardWaitManager.Start();
			}

			if (wizardStepId == WaitDiagnosis)
			{
				WizardWaitDiagnosticManager.IsAutomatic = false;
				WizardWaitDiagnosticManager.IsWaitIndeterminate = true;
				WizardWaitDiagnosticManager.VisibilityButtonCancel = System.Windows.Visibility.Hidden;
				WizardWaitDiagnosticManager.ArgumentTreatmentCallback = OrganismMobilityModeManager.CurrentMode;
				WizardWaitDiagnosticManager.Start();
			}
		}

		/// <summary>
		/// Executer l'action Next
		/// </summary>
		public void NextStep()
		{
			// Forwards straight to the communication object, without the copy and Save* checks
			// that WizardManager_NextExecuted performs.
			_exportVisualCommunication.NextStep();
		}

		/// <summary>
		/// Back on plot or farm selection, the caption loses the export name and the third lookup
		/// cache is cleared.
		/// </summary>
		private void WizardManager_AfterPrevious(object sender, System.EventArgs e)
		{
			if (WizardManager.CurrentStep.Id == SelectedPlot || WizardManager.CurrentStep.Id == SelectedFarm)
			{
				WizardExportFormTitle = ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.FormTitle");
				InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).ClearCache();
			}

			// Tells the communication object which step is now current, by its string name.
			_exportVisualCommunication.PreviousStep(WizardManager.CurrentStep.Id.Id);

			// Reset so the missing SIRET/PACAGE check can again stop the first Next press on this
			// pass.
			_nextButtonIsAlreadyClicked = false;
		}

		private void WizardManager_NextExecuted(object sender, System.EventArgs e)
		{
			// From the first Next on, the caption carries the export name captured in _exportName.
			WizardExportFormTitle = ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.FormTitleWithExportName", _exportName);

			// For plot, farm and equipment steps the ids come from the SelectionModule and are
			// written to both the item and the selection; other steps read them from
			// SelectionParameter.
			if (WizardManager.CurrentStep.Id == SelectedPlot || WizardManager.CurrentStep.Id == SelectedFarm || WizardManager.CurrentStep.Id == SelectedEquipment)
			{
				if ((CurrentItem != null) && (SelectionModule != null))
				{
					CurrentItem.SelectedIds = SelectionModule.SelectedIds;
					SelectionParameter.SelectedIds = SelectionModule.SelectedIds;

					if ((CurrentItem != null) && (SelectionParameter != null))
					{
						CurrentItem.SelectedConcept = SelectionParameter.SelectedConcept;
						CurrentItem.OADFertilizingId = SelectionParameter.OADFertilizingId;
					}
				}
			}
			else if (WizardManager.CurrentStep.Id == SelectedSecondaryObject)
			{
				// Secondary object ids were loaded by
				// SetChoiceDataElementsToSecondaryObjectExport; sheet name and id are copied with
				// them.
				CurrentItem.SelectedIds = SelectionParameter.SelectedIds;
				CurrentItem.SelectedConcept = SelectionParameter.SelectedConcept;
				CurrentItem.SheetName = SelectionParameter.SheetName;
				CurrentItem.SheetId = SelectionParameter.SheetId;
			}
			else if (WizardManager.CurrentStep.Id == SelectedExport)
			{
				CurrentItem.SelectedIds = SelectionParameter.SelectedIds;
				CurrentItem.SelectedConcept = SelectionParameter.SelectedConcept;
				CurrentItem.OADFertilizingId = SelectionParameter.OADFertilizingId;
			}

			((UIModuleManager)Manager).SaveExecutedDefault(this);

			// Each Save* returns true unless the current step is its own, so in effect only the
			// current step's check runs; && stops at the first false and the wizard does not
			// advance.
			if (SaveMissingSiret() && SaveMissingPacage() && SaveParamExport())
			{
				try
				{
					// The wait status wraps the NextStep call and is released by finally even if
					// it throws.
					Wait.EnableWaitStatus();
					_exportVisualCommunication.NextStep();
				}
				finally
				{
					Wait.DisableWaitStatus();
				}
			}
		}

		/// <summary>
		/// Finishing only stops the wizard; nothing further is saved here.
		/// </summary>
		void WizardManager_FinishExecuted(object sender, WizardFinishEventArgs e)
		{
			WizardManager.Stop();
		}

		/// <summary>
		/// On steps other than the five listed, cancelling needs confirmation: OK cancels the edit
		/// and lets it proceed, any other answer sets e.Cancel to stop it. On the listed steps the
		/// edit is cancelled directly.
		/// </summary>
		void WizardManager_PreviewCancelExecuted(object sender, CancelEventArgs e)
		{
			if (WizardManager.CurrentStep.Id != SelectedExport && WizardManager.CurrentStep.Id != SelectedPlot && WizardManager.CurrentStep.Id != SelectedFarm && WizardManager.CurrentStep.Id != SelectedSecondaryObject && WizardManager.CurrentStep.Id != WaitDiagnosis)
			{
				if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.CancelConfirmationText", _exportName)) == System.Windows.MessageBoxResult.OK)
				{
					e.Cancel = false;
					CancelEdit();
				}
				else
				{
					e.Cancel = true;
				}
			}
			else
			{
				e.Cancel = false;
				CancelEdit();
			}
		}

		/// <summary>
		/// The communication object is told first; on a wait step the matching manager is also
		/// flagged as canceled and stopped.
		/// </summary>
		void WizardManager_CancelExecuted(object sender, WizardFinishEventArgs e)
		{
			_exportVisualCommunication.WizardCanceled();
			if (WizardManager.CurrentStep.Id == WaitExport)
			{
				WizardWaitManager.IsCanceled = true;
				WizardWaitManager.Stop();
			}
			if (WizardManager.CurrentStep.Id == WaitDiagnosis)
			{
				WizardWaitDiagnosticManager.IsCanceled = true;
				WizardWaitDiagnosticManager.Stop();
			}
		}

		/// <summary>
		/// Previous is enabled only on MissingSiret, MissingPacage and ExportParameter; every other
		/// step, and no current step, disables it.
		/// </summary>
		void WizardManager_CanPreviousExecute(object sender, WizardCanExecuteEventArgs e)
		{
			if ((WizardManager.CurrentStep != null) && (WizardManager.CurrentStep.Id != null))
			{
				switch (WizardManager.CurrentStep.Id.Id)
				{
					case ("MissingSiret"):
					case ("MissingPacage"):
					case ("ExportParameter"):
						e.CanExecute = true;
						break;

					case ("SelectedEquipment"):
					case ("WaitExport"):
					case ("Log"):
					default:
						e.CanExecute = false;
						break;
				}
			}
			else
			{
				e.CanExecute = false;
			}
		}

		/// <summary>
		/// Next needs a non-empty CurrentItem.Id (set from ExportId at start) and at least one
		/// selected id; where the ids come from depends on the step.
		/// </summary>
		void WizardManager_CanNextExecute(object sender, WizardCanExecuteEventArgs e)
		{
			if ((WizardManager.CurrentStep != null) && (WizardManager.CurrentStep.Id != null))
			{
				switch (WizardManager.CurrentStep.Id.Id)
				{
					case ("SelectedField"):
					case ("SelectedFarm"):
					case ("SelectedEquipment"):
						if (!GuidHelper.IsNullOrEmpty(CurrentItem.Id)
							&& SelectionModule != null
							&& SelectionModule.SelectedIds.Count > 0)
						{
							e.CanExecute = true;
						}
						else
						{
							e.CanExecute = false;
						}
						break;

					case ("SelectedSecondaryObject"):
						if (!GuidHelper.IsNullOrEmpty(CurrentItem.Id)
							&& SelectionParameter != null
							&& SelectionParameter.SelectedIds.Count > 0)
						{
							e.CanExecute = true;
						}
						else
						{
							e.CanExecute = false;
						}
						break;

					// Here SelectedIds is also checked for null before its Count is read.
					case ("SelectedExport"):
						if (!GuidHelper.IsNullOrEmpty(CurrentItem.Id)
							&& SelectionParameter.SelectedIds != null
							&& SelectionParameter.SelectedIds.Count > 0)
						{
							e.CanExecute = true;
						}
						else
						{
							e.CanExecute = false;
						}
						break;

					// These three steps always allow Next; their real validation runs in the Save*
					// methods after the press.
					case ("MissingPacage"):
					case ("MissingSiret"):
					case ("ExportParameter"):
						e.CanExecute = true;
						break;

					case ("WaitExport"):
					case ("Log"):
					default:
						e.CanExecute = false;
						break;
				}
			}
			else
			{
				e.CanExecute = false;
			}
		}

		/// <summary>
		/// Finish is enabled only on the Log step.
		/// </summary>
		void WizardManager_CanFinishExecute(object sender, WizardCanExecuteEventArgs e)
		{
			if ((WizardManager.CurrentStep != null) && (WizardManager.CurrentStep.Id != null))
			{
				switch (WizardManager.CurrentStep.Id.Id)
				{

					case ("Log"):
						e.CanExecute = true;
						break;

					case ("SelectedField"):
					case ("MissingPacage"):
					case ("WaitDiagnosis"):
					case ("SelectedFarm"):
					case ("MissingSiret"):
					case ("SelectedEquipment"):
					case ("ExportParameter"):
					case ("WaitExport"):
					default:
						e.CanExecute = false;
						break;
				}
			}
			else
			{
				e.CanExecute = false;
			}
		}

		/// <summary>
		/// Cancel is enabled on every step except Log, and disabled when there is no current step.
		/// </summary>
		void WizardManager_CanCancelExecute(object sender, WizardCanExecuteEventArgs e)
		{
			if ((WizardManager.CurrentStep != null) && (WizardManager.CurrentStep.Id != null))
			{
				switch (WizardManager.CurrentStep.Id.Id)
				{
					case ("Log"):
						e.CanExecute = false;
						break;
					case ("SelectedField"):
					case ("MissingPacage"):
					case ("WaitDiagnosis"):
					case ("SelectedFarm"):
					case ("MissingSiret"):
					case ("SelectedEquipment"):
					case ("ExportParameter"):
					case ("WaitExport"):
					default:
						e.CanExecute = true;
						break;
				}
			}
			else
			{
				e.CanExecute = false;
			}
		}

		/// <summary>
		/// Must run after CurrentEntity is set; it opens the edit, ties the item to the chosen
		/// export and captures its name.
		/// </summary>
		void InitStepSelectedPlotOrFarm()
		{
			CurrentItem.BeginEdit();
			CurrentItem.Id = ExportId;
			_exportName = ExportName;
		}

		/// <summary>
		/// Subscribes to view property change events, the footer notifier and view initialisation
		/// events, then registers lookup initialisers.
		/// </summary>
		void InitStepExportParamater()
		{
			WizardExport.FarmInfoExportView.IdProperty.Changed += IdProperty_Changed;
			WizardImport.FileTransportParametersView.FilePathProperty.Changed += FilePathProperty_Changed;
			InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += WizardExportModule_Notified;

			WizardImport.FileTransportParametersView.FileTransportParametersViewInstance.Initialized += FileTransportParametersViewInstance_Initialized;
			WizardExport.FarmInfoExportView.FarmInfoExportViewInstance.Initialized += FarmInfoExportViewInstance_Initialized;

			InitLookupExportParameter();

			_yearId = GetHarvestYear();
		}

		/// <summary>
		/// For an existing entity with a recipient third, preloads that third into the lookup
		/// provider using a filter narrowed by the exported farms.
		/// </summary>
		void FarmInfoExportViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<FarmInfoExport, WizardExport.FarmInfoExportView> e)
		{
			if (e.Trigger == EntityInstancePropertyInitializedTrigger.NewEntity)
				return;

			if (CurrentItem.IESettings.RecipientThird.HasValue)
			{
				BusinessResult businessResult;
				var lookupCompanyFilter = new LookupThirdFilter { LoadingLevel = LoadingLevel.FullPlus, ThirdCategories = ThirdCategories.Recipient, ThirdKinds = ThirdKinds.None, SelectedKeys = new HashSet<Guid>() };
				lookupCompanyFilter.SelectedKeys.Add(CurrentEntity.RecipientThird.Id);

				// Farms are compared with the first one: different groups but one company filter
				// by company; different groups and companies drop to Full level and clear the
				// recipient id; one group filters by that group.
				if (CurrentItem.FarmExports.Any(farmExport => farmExport.FarmGroupId != CurrentItem.FarmExports[0].FarmGroupId))
				{
					if (!CurrentItem.FarmExports.Any(farmExport => farmExport.CompanyId != CurrentItem.FarmExports[0].CompanyId))
					{
						lookupCompanyFilter.CompanyId = CurrentItem.FarmExports[0].CompanyId;
					}
					else
					{
						// La destination du transfert par défaut ne fait pas partie du filtre. On la masque donc du champ Destinataire.
						lookupCompanyFilter.LoadingLevel = LoadingLevel.Full;
						CurrentEntity.RecipientThird.Id = Guid.Empty;
					}
				}
				else
				{
					lookupCompanyFilter.FarmGroupId = CurrentItem.FarmExports[0].FarmGroupId;
				}

				InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).GetEntities(lookupCompanyFilter, out businessResult);
			}
		}

		/// <summary>
		/// Overload resolution picks the WizardExportModule_Initialize matching each lookup's
		/// filter type, transport kind and third.
		/// </summary>
		void InitLookupExportParameter()
		{
			LookupTransportKindModule.LookupEvents[WizardImport.IESettingsView.TransportKindIdProperty].Initialize += WizardExportModule_Initialize;
			LookupThirdModule.LookupEvents[WizardExport.FarmInfoExportView.IdProperty].Initialize += WizardExportModule_Initialize;
		}

		/// <summary>
		/// For an existing entity, restores the export directory from the saved file path, defaults
		/// the transport kind, copies the recipient's identification and applies CUE defaults.
		/// </summary>
		void FileTransportParametersViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<FileTransportParameters, WizardImport.FileTransportParametersView> e)
		{
			if (e.Trigger == EntityInstancePropertyInitializedTrigger.NewEntity)
				return;

			CurrentItem.IESettings.BeginEdit();

			// The directory falls back to the user's Personal folder below when it is empty or
			// does not exist.
			CurrentItem.IESettings.FileTransportParameters.ExportDirectory = Path.GetDirectoryName(e.EntityView.FilePath);

			if (String.IsNullOrEmpty(CurrentItem.IESettings.FileTransportParameters.ExportDirectory) || !Directory.Exists(CurrentItem.IESettings.FileTransportParameters.ExportDirectory))
			{
				CurrentItem.IESettings.FileTransportParameters.ExportDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			}
			// A transport kind of 0 is treated as unset and replaced by 1.
			if (CurrentItem.IESettings.TransportKindId == 0)
			{
				CurrentItem.IESettings.TransportKindId = 1;
			}
			if (CurrentItem.IESettings.RecipientThird.HasValue)
			{
				// The recipient's national identification and country code are copied only when
				// the lookup finds the third.
				var lookupThird = InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).GetEntity(CurrentEntity.RecipientThird.Id);
				if (lookupThird != null)
				{
					CurrentItem.RecipientThird.BeginEdit();
					CurrentItem.RecipientThird.Siret = lookupThird.NationalIdentification;
					CurrentItem.RecipientThird.CountryCodeISO = lookupThird.CountryCodeISO;
				}
			}

			InitExportCueParameters();
		}

		/// <summary>
		/// CUE defaults are applied only for the export where CueRightType is ReadWrite.
		/// </summary>
		void InitExportCueParameters()
		{
			if (CueRightType == RightType.ReadWrite)
			{
				WizardExportModuleRules.InitializeExportCueParameters(this);
			}
		}

		/// <summary>
		/// Retourne l'année agricole associé aux paramètres de la sélection.
		/// </summary>
		/// <returns>L'année agricole associé aux paramètres de la sélection.</returns>
		public string GetHarvestYear()
		{
			// Loads the harvest year whose id is in the selection filter and returns its YearId
			// formatted with the current culture; a missing filter, failed call or result count
			// other than one gives an empty string.
			if ((SelectionParameter != null) && (SelectionParameter.Filter != null) && (SelectionParameter.Filter.DefaultFilterSettings != null))
			{
				var filter = new LookupHarvestYearFilter
				{
					LoadingLevel = LoadingLevel.BaseLoading,
					IdsToLoad = new HashSet<Guid> { SelectionParameter.Filter.DefaultFilterSettings.HarvestYearId }
				};

				var lookupYearCollection = InstanceOf<ILoadListService>().LoadHarvestYears(filter, out BusinessResult br);
				if (CheckBusinessResult(br) && lookupYearCollection != null && lookupYearCollection.Count == 1)
				{
					return lookupYearCollection[0].YearId.ToString(CultureInfo.CurrentCulture);
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Retourne le libellé pour le message d'information lié à l'année agricole de la sélection.
		/// </summary>
		/// <returns>Le libellé pour le message d'information lié à l'année agricole de la sélection.</returns>
		public string GetAllCurrentHarvestYearMessage
		{
			// Formatted with _yearId, so the placeholder gets an empty value when the year was not
			// resolved; the next message works the same way.
			get { return ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.AllCurrentHarvestYear", _yearId); }
		}

		/// <summary>
		/// Retourne le libellé pour le message d'information lié à l'année agricole de la sélection.
		/// </summary>
		/// <returns>Le libellé pour le message d'information lié à l'année agricole de la sélection.</returns>
		public string GetAPartOfCurrentHarvestYearMessage
		{
			get { return ApplicationResources.Instance.GetString("Core.Export.WizardExportForm.APartOfCurrentHarvestYear", _yearId); }
		}

		/// <summary>
		/// Each edit of the file path immediately resets the export directory to that path's
		/// directory part.
		/// </summary>
		void FilePathProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FileTransportParameters, WizardImport.FileTransportParametersView, string> e)
		{
			CurrentItem.IESettings.FileTransportParameters.ExportDirectory = Path.GetDirectoryName(e.CurrentValue);
		}

		/// <summary>
		/// Answers the external third footer: it decides whether an action is allowed, passes the
		/// farm group context for the list, and selects a newly inserted third as recipient.
		/// </summary>
		void WizardExportModule_Notified(object sender, ExternalThirdFooterNotifierEventArgs e)
		{
			if (e == null)
				return;

			switch (e.NotifierLevel)
			{
				case FooterNotifierLevel.NoCompanyDeactivated:
					// Both flags compare each farm with the first: for groups A, A, B and
					// companies C, C, C, isOnlyCompanyThird is true and companyDeactivated false,
					// so CanExecute depends on function "22" existing with a right other than
					// None.
					var isOnlyCompanyThird = CurrentItem.FarmExports.Any(farmExport => farmExport.FarmGroupId != CurrentItem.FarmExports[0].FarmGroupId);
					var companyDeactivated = CurrentItem.FarmExports.Any(farmExport => farmExport.CompanyId != CurrentItem.FarmExports[0].CompanyId);

					if (isOnlyCompanyThird)
					{
						e.CanExecute = !companyDeactivated
								   && Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("22") != null
								   && Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("22").RightType != RightType.None;
					}
					else
					{
						e.CanExecute = true;
					}
					break;
				case FooterNotifierLevel.ExternalThirdList:
					// The first farm's group is passed on and locked.
					e.FarmGroupId = CurrentItem.FarmExports[0].FarmGroupId;
					e.IsOnlyCompanyThird = CurrentItem.FarmExports.Any(farmExport => farmExport.FarmGroupId != CurrentItem.FarmExports[0].FarmGroupId);
					e.LockFarmGroup = true;
					break;
				case FooterNotifierLevel.ExternalThirdInsert:
					var lookupThirdFilter = new LookupThirdFilter { IdsToLoad = new HashSet<Guid> { e.AddedEntityId }, LoadingLevel = LoadingLevel.Full, ThirdCategories = ThirdCategories.Recipient, ThirdKinds = ThirdKinds.None };
					BusinessResult businessResult;
					// The new third is loaded as a recipient; it becomes the item's recipient only
					// when the load reports no violations.
					InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).GetEntities(lookupThirdFilter, out businessResult);
					CheckBusinessResult(businessResult);

					if (!businessResult.HasViolations())
					{
						CurrentItem.RecipientThird.BeginEdit();
						CurrentItem.RecipientThird.Id = e.AddedEntityId;
					}
					break;
			}
		}

		/// <summary>
		/// Picking another recipient third copies its national identification and country code; an
		/// id the provider cannot find leaves the previous values.
		/// </summary>
		void IdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FarmInfoExport, WizardExport.FarmInfoExportView, Guid> e)
		{
			var currentThird = InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).GetEntity(e.CurrentValue);
			if (currentThird != null)
			{
				CurrentItem.RecipientThird.BeginEdit();
				CurrentItem.RecipientThird.Siret = currentThird.NationalIdentification;
				CurrentItem.RecipientThird.CountryCodeISO = currentThird.CountryCodeISO;
			}
		}

		public RightType SpecificRightType
		{
			get
			{
				// ReadOnly when the communication object reports a specific export, otherwise
				// ReadWrite.
				if (!_exportVisualCommunication.GetIsSpecific())
					return RightType.ReadWrite;
				return RightType.ReadOnly;
			}
		}

		public RightType RecipientRightType
		{
			get
			{
				// None hides the recipient when the communication object says not to display it;
				// the same test gates CheckThirdRecipient and the recipient SIRET update.
				if (!_exportVisualCommunication.DisplayRecipientThird())
					return RightType.None;
				return RightType.ReadWrite;
			}
		}

		/// <summary>
		/// Export lookup: FullPlus level, limited to the module's concept, and to the current
		/// export alone when DisplayCurrentOnly is set.
		/// </summary>
		void WizardExportModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupExportFilter> e)
		{
			e.Params.LoadingLevel = LoadingLevel.FullPlus;
			e.Params.ConceptId = ConceptId;

			if (SelectionParameter.DisplayCurrentOnly)
			{
				e.Params.IdsToLoad = new HashSet<Guid> { ExportId };
			}
		}

		/// <summary>
		/// Third lookup: recipients only, preselecting the current recipient, then narrowed by the
		/// farms the same way as FarmInfoExportViewInstance_Initialized; with differing groups and
		/// companies the preselection is dropped. An empty farm list means no narrowing.
		/// </summary>
		void WizardExportModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupThirdFilter> e)
		{
			e.Params.ThirdCategories = ThirdCategories.Recipient;
			e.Params.LoadingLevel = LoadingLevel.FullPlus;
			e.Params.ThirdKinds = ThirdKinds.None;
			if (CurrentEntity.IESettings.RecipientThird.HasValue)
			{
				e.Params.SelectedKeys = new HashSet<Guid> { CurrentEntity.IESettings.RecipientThird.Value };
			}

			if (CurrentItem.FarmExports.Any())
			{
				if (CurrentItem.FarmExports.Any(farmExport => farmExport.FarmGroupId != CurrentItem.FarmExports[0].FarmGroupId))
				{
					if (!CurrentItem.FarmExports.Any(farmExport => farmExport.CompanyId != CurrentItem.FarmExports[0].CompanyId))
					{
						e.Params.CompanyId = CurrentItem.FarmExports[0].CompanyId;
					}
					else
					{
						e.Params.LoadingLevel = LoadingLevel.Full;
						e.Params.SelectedKeys = null;
					}
				}
				else
				{
					e.Params.FarmGroupId = CurrentItem.FarmExports[0].FarmGroupId;
				}
			}
		}

		void WizardExportModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupTransportKindFilter> e)
		{
			e.Params.LoadingLevel = LoadingLevel.FullPlus;
			// Preselects the current transport kind, or 0 when none is set.
			e.Params.SelectedKeys = new HashSet<Int32> { CurrentEntity.IESettings.TransportKindId.GetValueOrDefault() };
		}

		/// <summary>
		/// Acts only on the MissingSiret step: warns on each farm without SIRET, adds the server's
		/// unicity errors and shows them all. The first press with missing values sorts the list
		/// and stops; later presses stop only when the result is not a success.
		/// </summary>
		bool SaveMissingSiret()
		{
			if (WizardManager.CurrentStep.Id.Id == "MissingSiret")
			{
				var result = new BusinessResult();
				var isMissingInformation = false;
				for (var i = 0; i < CurrentItem.FarmExports.Count; i++)
				{
					if (String.IsNullOrEmpty(CurrentItem.FarmExports[i].Siret))
					{
						// A copy of the loop variable is captured by the lambda, so the expression
						// can be evaluated after the loop has moved on.
						var index = i;
						result.AddWarning(() => CurrentItem.FarmExports[index].Siret, BusinessErrorKindsPV.FieldRef.Required, "Core.Export.WizardExportForm.NationalIdentificationNeededForExport");
						isMissingInformation = true;
					}
				}

				// The server update runs on every press on this step, including the first one that
				// is then stopped for missing values.
				var resultCheckSiretUnicityAndUpdate = CheckSiretUnicityAndUpdate();
				result.Merge(resultCheckSiretUnicityAndUpdate);

				CheckBusinessResult(result);

				if (isMissingInformation && (_nextButtonIsAlreadyClicked == false))
				{
					SortMissingSiretOrPacage(MissingKind.Siret);
					_nextButtonIsAlreadyClicked = true;
					return false;
				}

				if (!result.IsSuccess)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Only with function "20" at ReadWrite: sends every farm export to UpdateSiret and
		/// attaches each returned violation to the Siret of the row found through its EntityRefKey.
		/// </summary>
		Data.BusinessResult CheckSiretUnicityAndUpdate()
		{
			var businessResult = new BusinessResult();

			if (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("20") != null &&
				Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("20").RightType == RightType.ReadWrite)
			{
				var businessViolations = ServiceProviderHelper<IExportService>.Instance.UpdateSiret(CurrentEntity.FarmExports).AllErrors();

				foreach (var businessViolation in businessViolations)
				{
					var editedElementView = (WizardExport.FarmInfoExportView)CurrentItem.FarmExports.GetViewFromEntityKey(businessViolation.EntityRefKey);
					// The index is declared inside the loop body, so each lambda keeps its own
					// row.
					var index = CurrentItem.FarmExports.IndexOf(editedElementView);
					businessResult.AddError(() => CurrentItem.FarmExports[index].Siret, businessViolation.ErrorKind, businessViolation.Message);
				}
			}

			return businessResult;
		}

		/// <summary>
		/// Sorts ascending on the property named by the enum value, e.g. MissingKind.Siret gives
		/// "Siret", which puts empty values at the top of the list.
		/// </summary>
		void SortMissingSiretOrPacage(MissingKind missingKind)
		{
			CurrentItem.FarmExports.SortDescriptions.Clear();
			CurrentItem.FarmExports.SortDescriptions.Add(new SortDescription(missingKind.ToString(), ListSortDirection.Ascending));
		}

		/// <summary>
		/// Same flow as SaveMissingSiret, on the MissingPacage step and the Pacage field.
		/// </summary>
		bool SaveMissingPacage()
		{
			if (WizardManager.CurrentStep.Id.Id == "MissingPacage")
			{
				var result = new BusinessResult();
				var isMissingInformation = false;
				for (var i = 0; i < CurrentItem.FarmExports.Count; i++)
				{
					if (String.IsNullOrEmpty(CurrentItem.FarmExports[i].Pacage))
					{
						var index = i;
						result.AddWarning(() => CurrentItem.FarmExports[index].Pacage, BusinessErrorKindsPV.FieldRef.Required, "Core.Export.WizardExportForm.PACIdentificationNeededForExport");
						isMissingInformation = true;
					}
				}

				var resultCheckPacageUnicityAndUpdate = CheckPacageUnicityAndUpdate();
				result.Merge(resultCheckPacageUnicityAndUpdate);

				CheckBusinessResult(result);

				if (isMissingInformation && (_nextButtonIsAlreadyClicked == false))
				{
					SortMissingSiretOrPacage(MissingKind.Pacage);
					_nextButtonIsAlreadyClicked = true;
					return false;
				}

				if (!result.IsSuccess)
				{
					return false;
				}
			}
			return true;
		}

		Data.BusinessResult CheckPacageUnicityAndUpdate()
		{
			var businessResult = new BusinessResult();
			if (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("20") != null && Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("20").RightType == RightType.ReadWrite)
			{
				// The solution's managed country id is cast to ManagedCountry and passed with the
				// farms to UpdatePacage.
				var solutionOriginCountryId = (ManagedCountry)FunctionManagerClientHelper.GetSolutionManagedCountryId(Lanlavik.Windows.Rights.FunctionManager.Instance);
				var businessViolations = ServiceProviderHelper<IExportService>.Instance.UpdatePacage(CurrentEntity.FarmExports, solutionOriginCountryId).AllErrors();

				foreach (var businessViolation in businessViolations)
				{
					var editedElementView = (WizardExport.FarmInfoExportView)CurrentItem.FarmExports.GetViewFromEntityKey(businessViolation.EntityRefKey);
					var index = CurrentItem.FarmExports.IndexOf(editedElementView);
					businessResult.AddError(() => CurrentItem.FarmExports[index].Pacage, businessViolation.ErrorKind, businessViolation.Message);
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Acts only on the ExportParameter step: builds the file path, then checks recipient,
		/// directory, file name, CUE dates and finally the recipient SIRET update; any error keeps
		/// the wizard on this step.
		/// </summary>
		bool SaveParamExport()
		{
			if (WizardManager.CurrentStep.Id.Id == "ExportParameter")
			{
				var businessResult = new BusinessResult();
				try
				{
					// ArgumentNullException derives from ArgumentException, so a null directory or
					// file name also lands in the catch and returns this single error at once.
					CurrentEntity.IESettings.FileTransportParameters.FilePath = Path.Combine(CurrentItem.IESettings.FileTransportParameters.ExportDirectory, CurrentItem.IESettings.FileTransportParameters.FileName);
				}
				catch (ArgumentException)
				{
					businessResult.AddError(() => CurrentItem.IESettings.FileTransportParameters.FileName, BusinessErrorKinds.IORef.ArgumentError, "Core.Export.WizardExportForm.ExportFileNameInvalidChars");
					return CheckBusinessResult(businessResult);
				}

				businessResult.Merge(CheckThirdRecipient());

				if (String.IsNullOrEmpty(CurrentItem.IESettings.FileTransportParameters.ExportDirectory))
				{
					businessResult.AddError(() => CurrentItem.IESettings.FileTransportParameters.ExportDirectory, BusinessErrorKindsPV.FieldRef.Required, "Core.Export.WizardExportForm.ExportDirectoryRequired");
				}

				if (String.IsNullOrEmpty(CurrentItem.IESettings.FileTransportParameters.FileName))
				{
					businessResult.AddError(() => CurrentItem.IESettings.FileTransportParameters.FileName, BusinessErrorKindsPV.FieldRef.Required, "Core.Export.WizardExportForm.ExportFileNameRequired");
				}

				// Date checks run only for the CUE export, with filter data present and
				// IsDiferential set to true.
				if (CueRightType == RightType.ReadWrite && CurrentItem.ExportFilterDatas != null)
				{
					if (CurrentItem.ExportFilterDatas.IsDiferential.HasValue)
					{
						if (CurrentItem.ExportFilterDatas.IsDiferential.Value)
						{
							businessResult.Merge(WizardExportModuleRules.CheckConsistencyDatesForExportCUE(CurrentItem));
							businessResult.Merge(WizardExportModuleRules.CheckMissingDatesForExportCUE(CurrentItem));
						}
					}

				}

				// && short-circuits, so the server SIRET update runs only when every earlier check
				// passed and the recipient is displayed.
				if (businessResult.IsSuccess && _exportVisualCommunication.DisplayRecipientThird() && UpdateSiretParameter().HasViolations())
				{
					businessResult.AddError(() => CurrentItem.RecipientThird.Siret, BusinessErrorKindsPV.FieldRef.Unicity, "Core.Export.WizardExportForm.NationalIdentUnicity", CurrentItem.RecipientThird.Siret);
				}

				return CheckBusinessResult(businessResult);
			}
			return true;
		}

		/// <summary>
		/// When the recipient is displayed, it requires an id and a SIRET, and checks the SIRET
		/// format against the country code in a separate result, reported as one format error.
		/// </summary>
		Data.BusinessResult CheckThirdRecipient()
		{
			var result = new BusinessResult();
			if (_exportVisualCommunication.DisplayRecipientThird())
			{
				if (GuidHelper.IsNullOrEmpty(CurrentItem.RecipientThird.Id))
				{
					result.AddError(() => CurrentItem.RecipientThird.Id, BusinessErrorKindsPV.FieldRef.Required, "Core.Export.WizardExportForm.RecipientThirdRequired");
				}

				if (String.IsNullOrEmpty(CurrentItem.RecipientThird.Siret))
				{
					result.AddError(() => CurrentItem.RecipientThird.Siret, BusinessErrorKindsPV.FieldRef.Required, "Core.Export.WizardExportForm.NationalIdentRequired");
				}
				else
				{
					var formatRule = new FormatRule();
					var localResult = new BusinessResult();

					formatRule.CheckIdentificationFormat(CurrentItem.RecipientThird.Siret, CurrentItem.RecipientThird.CountryCodeISO, localResult);

					if (localResult.HasViolations())
					{
						result.AddError(() => CurrentItem.RecipientThird.Siret, BusinessErrorKindsPV.FieldRef.InputFormat, "Common.Message.NationalIdentificationFormatError");
					}
				}
			}
			return result;
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so the update runs when function "22" or function "23"
		/// exists at ReadWrite; otherwise an empty result comes back.
		/// </summary>
		Data.BusinessResult UpdateSiretParameter()
		{
			var businessResult = new BusinessResult();

			if (Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("22") != null && Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("22").RightType == RightType.ReadWrite
				|| Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("23") != null && Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("23").RightType == RightType.ReadWrite)
			{
				var farmInfoExports = new List<FarmInfoExport> { CurrentItem.RecipientThird.UpdatingEntity };
				businessResult = ServiceProviderHelper<IExportService>.Instance.UpdateSiret(farmInfoExports);
			}
			return businessResult;
		}

		/// <summary>
		/// Null when there is no communication object; the constructor assigns this to the export
		/// wait manager.
		/// </summary>
		public DoWorkEventHandler ExportTreatmentCallback
		{
			get { return _exportVisualCommunication == null ? null : _exportVisualCommunication.IETreatmentCallback; }
		}

		public DoWorkEventHandler DiagnosticTreatmentCallback
		{
			get { return _exportVisualCommunication == null ? null : _exportVisualCommunication.DiagnosisTreatmentCallback; }
		}

		#endregion

		#region Methods called outside

		/// <summary>
		/// Obtient la commande 'Show dialog'.
		/// </summary>
		public ViewCommand ShowDialogCommand
		{
			get { return GetValue(ShowDialogCommandProperty); }
		}

		/// <summary>
		/// Opens a directory picker at the current export directory; only a different path opens an
		/// edit and is written back.
		/// </summary>
		static void ShowDialogCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<WizardExportModule> e)
		{
			var path = OpenDialogHelper.OpenDirectoryDialog(e.EntityView.CurrentItem.IESettings.FileTransportParameters.ExportDirectory);
			if (path != e.EntityView.CurrentItem.IESettings.FileTransportParameters.ExportDirectory)
			{
				e.EntityView.CurrentItem.IESettings.FileTransportParameters.BeginEdit();
				e.EntityView.CurrentItem.IESettings.FileTransportParameters.ExportDirectory = path;
			}
		}

		#endregion

		#region Rapport après export

		/// <summary>
		/// Command bound to the static ReportButtonCommandProperty_Execute, which receives this
		/// module as e.EntityView.
		/// </summary>
		public static readonly ItemOfEntity<ExportParameters>.ViewCommandProperty<WizardExportModule> ReportButtonCommandProperty = new ItemOfEntity<ExportParameters>.ViewCommandProperty<WizardExportModule>("ReportButtonCommand", ReportButtonCommandProperty_Execute);

		/// <summary>
		/// Obtient la commande pour boutton rapport
		/// </summary>
		public ViewCommand ReportButtonCommand
		{
			get { return GetValue(ReportButtonCommandProperty); }
		}

		/// <summary>
		/// Évènemnent déclenché à la fermeture du rapport
		/// </summary>
		public event EventHandler<System.EventArgs> ReportClosed;

		/// <summary>
		/// Raised only after the report task has been launched in
		/// ReportButtonCommandProperty_Execute.
		/// </summary>
		private void OnReportClosed()
		{
			// S'il y a un abonné, on déclenche l'évènement ReportClosed
			if (ReportClosed != null)
			{
				// On crée les arguments
				var e = new System.EventArgs();
				// On déclenche l'évènement
				ReportClosed(this, e);
			}
		}

		/// <summary>
		/// Builds print parameters for the export report of the current item, filling unique fields
		/// from the file name, report text, user, command line and application version, then runs
		/// the print task by the report document's id.
		/// </summary>
		private static void ReportButtonCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<WizardExportModule> e)
		{
			BusinessResult businessResult;
			var documentParametersBase = new DocumentParametersBase();
			var selectedConceptParameters = new SelectedConceptParameters
			{
				ReportConceptKind = ReportConceptKinds.Export,
				SelectedIds = new List<Guid> { e.EntityView.CurrentItem.Id },
				SortedColumns = null
			};
			documentParametersBase.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
			documentParametersBase.SelectedConceptDictionary.Add(ReportConceptKinds.Export, selectedConceptParameters);
			documentParametersBase.DataContext = null;

			var uniqueFieldsParameters = new UniqueFieldsParameters();
			var exportFileName = e.EntityView.CurrentItem.IESettings.FileTransportParameters.FilePath;

			// A pending edit is cancelled before the report values are read.
			if (e.EntityView.EditState == EditState.Edit)
			{
				e.EntityView.CancelEdit();
			}
			// The report text is the plain text of the whole report document, from ContentStart to
			// ContentEnd.
			var text = new TextRange(e.EntityView.CurrentItem.ReportDocument.ContentStart, e.EntityView.CurrentItem.ReportDocument.ContentEnd).Text;
			// Only the file name without folder or extension is kept, e.g. "out/data.xml" gives
			// "data".
			uniqueFieldsParameters.ExportFileName = Path.GetFileNameWithoutExtension(exportFileName);
			uniqueFieldsParameters.ExportStatut = text;
			uniqueFieldsParameters.UserFullName = string.Format(CultureInfo.InvariantCulture, "{0} {1}", PVContextManager.AuthenticatedUser.FirstName, PVContextManager.AuthenticatedUser.LastName);
			uniqueFieldsParameters.PageNumberDisplayed = 1;
			uniqueFieldsParameters.ExportName = e.EntityView.ExportName;

			// Any command line argument equal to "/R:SetSystemDateTime" sets SetSystemDateTime to
			// 1.
			string[] commandLineParameters = Environment.GetCommandLineArgs();
			if (commandLineParameters != null)
			{
				foreach (String value in commandLineParameters)
				{
					if (value == "/R:SetSystemDateTime")
					{
						uniqueFieldsParameters.SetSystemDateTime = 1;
					}
				}
			}

			var applicationVersion = ((ApplicationBase)Lanlavik.Progiciel.Windows.Application.Current).ApplicationVersion;
			// Only the major and minor parts of the application version are kept, joined by a dot.
			uniqueFieldsParameters.ApplicationVersion = applicationVersion.Major.ToString(CultureInfo.CurrentCulture) + "." + applicationVersion.Minor.ToString(CultureInfo.CurrentCulture);

			documentParametersBase.UniqueFieldsParameters = uniqueFieldsParameters;

			var printingParameters = new PrintingTaskPVParameters();
			var documentId = e.EntityView.InstanceFor<LookupDocumentDataProvider>(Core.Printing.LookupDocumentDataProvider.ContextDescription).CodeToKey(EnumHelperPV.StringValueOf(DocumentCodes.ExportReport), out businessResult);

			// When the document code cannot be resolved, nothing is printed and ReportClosed is
			// not raised.
			if (!businessResult.HasViolations())
			{
				var documentName = e.EntityView.InstanceFor<LookupDocumentDataProvider>(Core.Printing.LookupDocumentDataProvider.ContextDescription).GetEntity(documentId).Name;

				//Init DocumentParameters
				documentParametersBase.DocumentIds = new List<Guid> { documentId };

				//Init TaskPVLauncherParameters
				printingParameters.DocumentParameters = documentParametersBase;
				printingParameters.TaskPVId = documentId;
				printingParameters.DocumentName = documentName;

				//Init PrintingTaskPVParameters
				printingParameters.PrintingKind = PrintingKinds.Print;
				printingParameters.DocumentKind = DocumentKinds.Report;

				businessResult = TaskPVLauncherManager.ExecuteTaskPV(printingParameters.TaskPVId, printingParameters);

				// The event is raised on the module passed as sender.
				var wizardExportViewModule = sender as WizardExportModule;
				wizardExportViewModule.OnReportClosed();
			}
		}

		#endregion
	}
}
