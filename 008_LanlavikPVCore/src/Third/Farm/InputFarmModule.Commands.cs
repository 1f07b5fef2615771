/*
 * Registers the farm input module's view commands, each pairing a command name with a static
 * execute handler and, for some, a can-execute handler. It also implements the handler that
 * associates specifications with farms. That handler gathers the chosen farm ids and runs a modal
 * association form for the default harvest year. Only when the form reports changed farms does it
 * refresh the view and restore the selection by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Core.Third.Farm.InputFarm.Cuaderno;
using Lanlavik.PV.Core.Third.Farm.Specifications;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Third.Farm
{
	#region Partie publique

	public partial class InputFarmModule : InputThirdModule<Common.Third.Farm.Farm, InputFarm.FarmView, FarmDeleteManager, Guid>, IFarmsInfo
	{
		#region Commandes

		/// <summary>
		/// Each descriptor binds a command name to static handlers, which reach the module's view
		/// through the event arguments.
		/// </summary>
		public static readonly ViewCommandProperty<InputFarmModule> ShowFarmLaborLookupCommandProperty =
			new ViewCommandProperty<InputFarmModule>(nameof(ShowFarmLaborLookupCommand), ShowFarmLaborLookupCommandProperty_Execute);

		public static readonly ViewCommandProperty<InputFarmModule> ShowMultiSelectionFarmBenefitsCommandProperty =
			new ViewCommandProperty<InputFarmModule>(nameof(ShowMultiSelectionFarmBenefitsCommand), ShowMultiSelectionFarmBenefitsCommandProperty_Execute);

		public static readonly ViewCommandProperty<InputFarmModule> OpenPlotFromFarmCommandProperty =
			new ViewCommandProperty<InputFarmModule>(nameof(OpenPlotFromFarmCommand), OpenPlotFromFarmCommandProperty_Execute, OpenPlotFromFarmCommandProperty_CanExecute, CanExecuteTrigger.SelectionChanged);

		public static readonly ViewCommandProperty<InputFarmModule> AddFarmInFarmGroupCommandProperty =
			new ViewCommandProperty<InputFarmModule>(nameof(AddFarmInFarmGroupCommand), AddFarmInFarmGroupCommandProperty_Execute, AddFarmInFarmGroupCommandProperty_CanExecute, CanExecuteTrigger.SelectionChanged);

		public static readonly ViewCommandProperty<InputFarmModule> MergeFarmGroupCommandProperty =
			new ViewCommandProperty<InputFarmModule>(nameof(MergeFarmGroupCommand), MergeFarmGroupCommandProperty_Execute, MergeFarmGroupCommandProperty_CanExecute);

		public static readonly ViewCommandProperty<InputFarmModule> OpenFertiPlotFromFarmCommandProperty =
			new ViewCommandProperty<InputFarmModule>(nameof(OpenFertiPlotFromFarmCommand), OpenFertiPlotFromFarmCommandProperty_Execute, OpenFertiPlotFromFarmCommandProperty_CanExecute, CanExecuteTrigger.SelectionChanged);

		public static readonly ViewCommandProperty<InputFarmModule> FieldViewConsentCommandProperty =
			new ViewCommandProperty<InputFarmModule>(nameof(FieldViewConsentCommand), FieldViewConsentCommandProperty_Execute, FieldViewConsentCommandProperty_CanExecute, CanExecuteTrigger.SelectionChanged);

		public static readonly ViewCommandProperty<InputFarmModule> ShowPreventiveMeasureLookupCommandProperty =
			new ViewCommandProperty<InputFarmModule>(nameof(ShowPreventiveMeasureLookupCommand), ShowFarmLaborLookupCommandPropertyExecute);

		public static readonly ViewCommandProperty<InputFarmModule> AssociateSpecificationsCommandProperty =
			new ViewCommandProperty<InputFarmModule>(nameof(AssociateSpecificationsCommand), AssociateSpecificationsCommand_Execute, AssociateSpecificationsCommand_CanExecute);

		/// <summary>
		/// Shows the association dialog for the selected and current farms; when farms changed, it
		/// reloads the view and selects the same farms again.
		/// </summary>
		private static void AssociateSpecificationsCommand_Execute(object sender, ViewCommandExecutedEventArgs<InputFarmModule> e)
		{
			var view = e.EntityView;

			// The form is disposed when the block ends, after the changed ids have been read from
			// its module.
			using (var association = new AssociateFarmSpecificationForm())
			{
				// The HashSet drops the duplicate when the current item is also selected. For
				// example, selected A and B with current C gives {A, B, C}, while current A gives
				// {A, B}.
				var farmIds = new HashSet<Guid>(view.CurrentItems.SelectedItems.Select(item => item.Id));
				if (view.CurrentItems.CurrentItem != null)
					farmIds.Add(view.CurrentItems.CurrentItem.Id);

				// The harvest year comes from PVContextManager's default filter settings rather
				// than from anything chosen in this view.
				association.Module.LoadData(new AssociateFarmSpecificationSettings
				{
					HarvestYearId = PVContextManager.DefaultFilterSettings.HarvestYearId,
					FarmIds = farmIds.ToList()
				});

				// Cancel leaves the view untouched; any other result goes on to the change check.
				if (association.ShowDialog() == DialogResult.Cancel)
					return;

				// An empty changed list means nothing was altered, so the refresh and the
				// selection reset are skipped.
				if (association.Module.FarmChangedIds.Count == 0)
					return;

				// Refresh view
				view.RefreshData();

				// Selection
				view.CurrentItems.MoveCurrentTo(view.CurrentItems.FirstOrDefault(item => farmIds.Contains(item.Id)));
				// Items are matched by Id, so farms gathered before the refresh are found among
				// the reloaded items. The first argument holds the items in the set, the second
				// the selected items outside it.
				view.CurrentItems.UpdateSelection(
					view.CurrentItems.Where(item => farmIds.Contains(item.Id)),
					view.CurrentItems.SelectedItems.Where(item => !farmIds.Contains(item.Id)));
			}
		}

		#endregion Commandes
	}
	#endregion
}
