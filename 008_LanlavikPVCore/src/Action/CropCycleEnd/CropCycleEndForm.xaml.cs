using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Core.Action.SelectedPlot;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Lanlavik.PV.Core.Action.CropCycleEnd
{
	/// <summary>
	/// Logique d'interaction pour CropCycleEndForm.xaml
	/// </summary>
	public partial class CropCycleEndForm : Progiciel.Windows.UIForm
	{
		/// <summary>
		/// Here is the scope of the CropCycleEndModule that wrap this View
		/// </summary>
		public new CropCycleEndModule Module
		{
			get
			{
				return (CropCycleEndModule)base.InternalModule;
			}

			private set
			{
				base.InternalModule = value;
			}
		}

		#region Constructeur de Window

		public CropCycleEndForm(InputActionModule actionModule)
		{
			InitializeComponent();

			DefaultDialogHostButton = DialogHostButton.Close;
			// Adds a Validate button; any dialog button click saves and closes with OK.
			SpecificButtonDescriptions.Add(new DialogButtonDescription() { Button = DialogHostFlags.ButtonOk, Content = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.Validate"), Icon = (ImageSource)Progiciel.Windows.Application.Current.FindResource("IconeValide") });
			DialogButtonClick += CropCycleEndForm_DialogButtonClick;

			// The module is obtained from the action module so it shares its scope.
			Module = actionModule.InstanceFor<CropCycleEndModule>(CropCycleEndModule.Description);

			xSelectedPlots.AllDecimalsSurfaceFormat = ActionSelectedPlotsHelper.AllDecimalsSurfaceFormat;
		}

		public BusinessResult LoadData(Common.Action.Action action)
		{
			var br = Module.LoadData(action);

			if (!br.IsSuccess)
			{
				return br;
			}

			// The header needs the surface unit of the loaded item, so it is set only after a
			// successful load.
			xSelectedPlots.xColumnWorkedSurface.Header = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.WorkedSurfaceWithUnit", Module.CurrentItem.SurfaceUnit.Symbol);

			return br;
		}

		private void CropCycleEndForm_DialogButtonClick(object sender, DialogHostButtonClickEventArgs e)
		{
			// Save runs before the dialog result is set, so an exception here leaves the dialog
			// open.
			Module.Save();

			e.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Validate and run the form for the given action, if the action is valid.
		/// </summary>
		/// <param name="actionModule">The module to load this form</param>
		/// <param name="action">The action to close</param>
		public static void Run(InputActionModule actionModule, Common.Action.Action action)
		{
			// Users with no right on function "305" get no form and no message.
			if (FunctionManager.Instance.GetFunction("305").RightType == RightType.None) return;

			if (!IsValid(action, actionModule))
			{
				return;
			}

			using (var form = new CropCycleEndForm(actionModule))
			{
				var br = form.LoadData(action);
				actionModule.CheckBusinessResult(br);
				if (!br.IsSuccess)
				{
					return;
				}
				
				form.ShowDialog();
			}
		}

		/// <summary>
		/// Load missing plots on each action;
		/// Is used when receiving full actions from a projection sync.
		/// </summary>
		/// <param name="actions">Actions to check for missing plots</param>
		/// <param name="br">Business results where to push errors, and so on, if needed</param>
		private static void LoadMissingPlots(IEnumerable<Common.Action.Action> actions, BusinessResult br)
        {
			// Only actions received without plots are reloaded; those already carrying plots are
			// left untouched.
			var actionsWithoutPlots = actions.Where(item => item.ActionPlots == null).ToList();

			var loadedActions = ServiceProviderHelper<IInputActionService>.Instance.LoadActions(actionsWithoutPlots.Select(item => item.Id).ToList(), LoadingLevel.DataWithDependants, ActionInfoLevels.Simple, new ActionFilter(), out BusinessResult propagatedResult).ToDictionary(item => item.Id);
			br.Merge(propagatedResult);

			// On reporte les infos en mémoire
			foreach (var action in actionsWithoutPlots)
            {
				// The indexer throws if the service did not return one of the requested actions.
				action.ActionPlots = loadedActions[action.Id].ActionPlots;
            }
		}

		public static void Run(InputActionModule actionModule, IReadOnlyCollection<Common.Action.Action> actions, DateTime minActionDateUtc)
		{
			if (FunctionManager.Instance.GetFunction("305").RightType == RightType.None) return;

			// Actions are cloned so filling in plots never alters the caller's instances; only
			// realized harvests starting on or after minActionDateUtc are kept.
			var validActions = actions.Where(item => IsValid(item, actionModule)).Where(item => ActionRule.GetUtcStartingDate(item) >= minActionDateUtc).Select(item => item.Clone()).ToList();
			if (validActions.Count == 0)
			{
				return;
			}

			var br = new BusinessResult();
			LoadMissingPlots(validActions, br);

			// Load errors are reported, but the form still opens with the plots that were found.
			actionModule.CheckBusinessResult(br);

			// On s'assure que chaque parcelle n'est traitée qu'une seule fois, pour la clôturer
			var workedSurfaces = new ActionPlotCollection(validActions.SelectMany(item => item.ActionPlots).Distinct(new LambdaEqualityComparer<ActionPlot>((a, b) => a.PlotId == b.PlotId, a => a.PlotId.GetHashCode())));

			// On reprends pour chaque action, la dernière date de fin de chaque action pour chaque ActionPlot
			var endDatesByPlotId = validActions.SelectMany(item => item.ActionPlots.Select(plot => Tuple.Create(plot.PlotId, item.ActionDescription.EndingDate.Value))).GroupBy(item => item.Item1, item => item.Item2).ToDictionary(group => group.Key, group => group.Max());

			// A synthetic action groups every distinct plot; its operation comes from the first
			// valid action, which exists because the empty case returned earlier.
			var action = new Common.Action.Action();
			action.ActionDescription = new ActionDescription();
			action.ActionDescription.OperationId = validActions[0].ActionDescription.OperationId;
			action.ActionPlots = workedSurfaces;

			using (var form = new CropCycleEndForm(actionModule))
			{
				br = form.LoadData(action);
				// Set after LoadData, which puts the default end date back. Each plot closes on its
				// latest end date: harvests ending on 3 and 10 June on the same plot give 10 June.
				form.Module.GetPlotEndDate = plotId => endDatesByPlotId[plotId];
				actionModule.CheckBusinessResult(br);
				if (!br.IsSuccess)
				{
					return;
				}

				form.ShowDialog();
			}
		}

		/// <summary>
		/// Check if an action is valid to create a CropCycleEnd
		/// </summary>
		/// <param name="action">Action to check</param>
		/// <param name="actionModule">Module to load operations from</param>
		/// <returns>True if the action is valid, else false</returns>
		private static bool IsValid(Common.Action.Action action, InputActionModule actionModule)
        {
			// Only realized actions can close a crop cycle.
			if (!ActionRule.IsRealized(action))
            {
				return false;
            }

			var operation = actionModule.LookupOperationDataProviderDescription.GetEntity(action.ActionDescription.OperationId);
			// The kind id is formatted as invariant text and parsed as an enum; only harvesting
			// operations qualify.
			if (EnumHelperPV.EnumValueOf<OperationKinds>(FormattableString.Invariant($"{operation.OperationKindId}")) != OperationKinds.Harvesting)
			{
				return false;
			}

			return true;
		}
		#endregion
	}
}
