/*
 * Lookup list of sheets keyed by Guid: it loads entries through LookupSheetDataProvider using the
 * current Params.Entity as filter, resolves single keys through the same provider, and shows each
 * entry by its Name. Adding a sheet is a two-phase exchange with the sheet footer notifier. A
 * first notice lets listeners cancel. If not cancelled, a modal input form opens, and once a sheet
 * is actually saved a second notice carries the new id. The same notifier also decides, through
 * CanAddOverrideRightType, whether adding is allowed. Saved sort settings are restored whenever
 * the manager loads a format state.
 */
using System;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Config.Sheet.InputSheet;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Map.Config
{
	public class LookupSheetModule : UICustomLookupModule<LookupSheetModule, LookupSheet, Guid, LookupSheetFilter>
	{
		/// <summary>
		/// Filled by reference in Manager_LoadFormatState with the sort columns restored from the
		/// main format state.
		/// </summary>
		private List<SortedColumn> _sortColumns;

		public ViewCommand AddSheetCommand => (ViewCommand)GetValue(AddSheetCommandProperty);
	
		public static readonly ViewCommandProperty<LookupSheetModule> AddSheetCommandProperty = new ViewCommandProperty<LookupSheetModule>("AddSheetCommand", AddSheetCommandProperty_Execute);

		/// <summary>
		/// Runs the add flow: an InternalNotifier notice first, then the input form, then an
		/// EntityCreated notice, all sent through one shared args object.
		/// </summary>
		private static void AddSheetCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupSheetModule> e)
		{
			SheetFooterNotifierEventArgs sheetFooterNotifierEventArgs = new SheetFooterNotifierEventArgs();
			sheetFooterNotifierEventArgs.NotifierLevel = FooterNotifierLevel.InternalNotifier;
			e.EntityView.InstanceFor(MapFooterNotifierDescriptions.SheetFooterNotifierDescription).Notify(sheetFooterNotifierEventArgs);
			// Listeners of the first notice can set CancelAdd, which stops the flow before any
			// form is created.
			if (!sheetFooterNotifierEventArgs.CancelAdd)
			{
				InputSheetModule inputSheetModule = new InputSheetModule();
				inputSheetModule.NewSheet(sheetFooterNotifierEventArgs);
				InputSheetDetailControl control = new InputSheetDetailControl
				{
					DataContext = ((UIListModule<Lanlavik.PV.Common.Map.Config.Sheet.Sheet, Sheet.InputSheet.SheetView, UIListModuleManager>)inputSheetModule).CurrentItems
				};
				// The id check only runs after an Ok result, because && short-circuits. A current
				// item whose Id is still Guid.Empty counts as not created, so no EntityCreated
				// notice follows.
				if (new UIModalForm(inputSheetModule, control, ApplicationResources.Instance.GetString("Core.Map.Config.Sheet.InputSheetForm.NewSheetTitle")).ShowDialog(false) == DialogResult.Ok && ((UIListModule<Lanlavik.PV.Common.Map.Config.Sheet.Sheet, Sheet.InputSheet.SheetView, UIListModuleManager>)inputSheetModule).CurrentItems.CurrentItem.Id != Guid.Empty)
				{
					// The args object from the first notice is reused, so listeners receive
					// whatever they set earlier along with the new level and id.
					sheetFooterNotifierEventArgs.NotifierLevel = FooterNotifierLevel.EntityCreated;
					sheetFooterNotifierEventArgs.AddedEntityId = ((UIListModule<Lanlavik.PV.Common.Map.Config.Sheet.Sheet, Sheet.InputSheet.SheetView, UIListModuleManager>)inputSheetModule).CurrentItems.CurrentItem.Id;
					e.EntityView.InstanceFor(MapFooterNotifierDescriptions.SheetFooterNotifierDescription).Notify(sheetFooterNotifierEventArgs);
				}
			}
		}

		public LookupSheetModule()
		{
			// Subscribing in the constructor means sort settings are applied on every format-state
			// load for this module's manager.
			base.Manager.LoadFormatState += Manager_LoadFormatState;
		}

		private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
		{
			BusinessResult result = default(BusinessResult);
			// Violations are collected into result rather than thrown, then raised together below.
			FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref result);
			if (result.HasViolations())
			{
				ThrowBusinessResult(result);
			}
		}

		protected override IEnumerable<LookupSheet> LoadEntities()
		{
			BusinessResult outContract;
			IEnumerable<LookupSheet> entities = InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description).GetEntities(Params.Entity, out outContract);
			if (outContract.HasViolations())
			{
				ThrowBusinessResult(outContract);
			}
			return entities;
		}

		protected override LookupSheet KeyToEntity(Guid key)
		{
			return InstanceFor<LookupSheetDataProvider>(LookupSheetDataProvider.Description).GetEntity(key);
		}

		protected override string ViewToText(EntityViewBase<LookupSheet> view)
		{
			return view.Entity.Name;
		}

		/// <summary>
		/// Override when a listener of the InternalValidation notice sets CanExecute, otherwise
		/// None; each read sends a fresh notice.
		/// </summary>
		public RightType CanAddOverrideRightType
		{
			get
			{
				SheetFooterNotifierEventArgs sheetFooterNotifierEventArgs = new SheetFooterNotifierEventArgs();
				sheetFooterNotifierEventArgs.NotifierLevel = FooterNotifierLevel.InternalValidation;
				InstanceFor(MapFooterNotifierDescriptions.SheetFooterNotifierDescription).Notify(sheetFooterNotifierEventArgs);
				if (sheetFooterNotifierEventArgs.CanExecute)
				{
					return RightType.Override;
				}
				return RightType.None;
			}
		}
	}
}
