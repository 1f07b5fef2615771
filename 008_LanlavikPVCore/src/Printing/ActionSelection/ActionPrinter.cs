/*
 * Turns a print request from the action input form into one of three document dialogs: actions by
 * date, work sheet or work plan. Both Print overloads first save the module when it is editing.
 * They then build a DocumentPrintingParameters from the module's filter and current selection and
 * show the matching printing form with it. The work sheet and work plan builders require every
 * selected action to share one farm group and look up that group's company; otherwise they return
 * null and no dialog opens. All state is read through the form's Module, and the printer itself
 * holds only the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.ComponentModel;

using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Rights;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Printing.WorkPlan;

using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.BusinessFilter;

using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Printing.WorkSheet;
using Lanlavik.PV.Core.Printing.WorkPlan;
using Lanlavik.PV.Core.Printing.ActionsByDate;
using Lanlavik.PV.Engine.Printing;

namespace Lanlavik.PV.Core.Printing.ActionSelection {
	/// <summary>
	/// Coordinates printing of actions.
	/// </summary>
	/// <remarks>This printer is only solving the printing of the selection of actions. It is not aware of a context, e.g. 
	/// ActionList, ActionListTracker, TrackingRequest</remarks>
	public class ActionPrinter {
		#region Fields
		/// <summary>
		/// The form supplies both the module (selection, filter, editing state) and the format
		/// state handed to every printing form this class creates.
		/// </summary>
		readonly InputActionForm _actionForm;
		#endregion
		#region Constructors
		/// <summary>
		/// Creates an instance of <see cref="ActionPrinter" /> class.
		/// </summary>
		/// <param name="form">Form containg the module</param>
		public ActionPrinter(InputActionForm form) {
			_actionForm = form;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Read through the form on each access rather than cached, so every call works on the
		/// module the form holds at that moment.
		/// </summary>
		public InputActionModule Module {
			get { return _actionForm.Module; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Command path: each helper gathers the selection itself, and the dialog result is
		/// discarded. An ActionPrintings value that no case matches does nothing beyond the
		/// optional save.
		/// </summary>
		internal void Print(ActionPrintings actionPrintings) {
			// The save comes before the switch, so it also happens for a work sheet or work plan
			// request that the farm group check then refuses.
			if (Module.IsEditing) {
				Module.Manager.SaveExecutedDefault(_actionForm);
			}
			switch (actionPrintings) {
				case ActionPrintings.ActionByDatePrinting:
					ActionsByDatePrinting();
					break;
				case ActionPrintings.WorkSheetPrinting:
					WorkSheetPrinting();
					break;
				case ActionPrintings.WorkPlanPrinting:
					WorkPlanPrinting();
					break;
			}
		}

		#region Handle printing

		/// <summary>
		/// Returns true only when the shown dialog ends with DialogResult.OK. A refused work sheet
		/// or work plan selection never opens a dialog, so created keeps its initial Cancel and the
		/// result is false.
		/// </summary>
		public bool Print(PrintingTaskPVParameters taskParameters, List<Guid> selectedIds, bool changeFilterPreviewExecuting) {
			DialogResult created = DialogResult.Cancel;
			bool printCreated;
			if (Module.IsEditing) {
				Module.Manager.SaveExecutedDefault(_actionForm);
			}
			switch (taskParameters.ActionPrinting) {
				case ActionPrintings.ActionByDatePrinting:
					// This case takes the caller's selectedIds and the filter settings from the
					// task's document parameters instead of reading them from the module.
					created = ActionsByDatePrintingForm(taskParameters.DocumentParameters.DefaultFilterSettings).ShowDialog(ActionsByDatePrintingParameters(selectedIds, changeFilterPreviewExecuting));
					break;
				case ActionPrintings.WorkSheetPrinting:
					// A null parameter set from a mixed farm group selection skips the dialog,
					// as on the parameterless path.
					DocumentPrintingParameters workSheetParameters = WorkSheetPrintingParameters(changeFilterPreviewExecuting);
					if (workSheetParameters != null) {
						created = WorkSheetPrintingForm().ShowDialog(workSheetParameters);
					}
					break;
				case ActionPrintings.WorkPlanPrinting:
					DocumentPrintingParameters workPlanParameters = WorkPlanPrintingParameters(changeFilterPreviewExecuting);
					if (workPlanParameters != null) {
						created = WorkPlanPrintingForm().ShowDialog(workPlanParameters);
					}
					break;
			}
			// Any result other than OK, including Cancel from a dialog that was never shown, maps
			// to false.
			switch (created) {
				case DialogResult.OK:
					printCreated = true;
					break;
				default:
					printCreated = false;
					break;
			}
			return printCreated;
		}

		#endregion

		#region Print ActionsDay
		private void ActionsByDatePrinting() {
			ActionsByDatePrintingForm().ShowDialog(ActionsByDatePrintingParameters());
		}

		/// <summary>
		/// The dialog receives the form's current format state, the module's ending date override
		/// right type and the filter settings it should start from.
		/// </summary>
		private ActionsByDatePrintingForm ActionsByDatePrintingForm(DefaultFilterSettings filter) {
			return new ActionsByDatePrintingForm(_actionForm.FormatStateManager.GetFormatState(), Module.EndingDateOverrideRightType, filter);
		}
		private ActionsByDatePrintingForm ActionsByDatePrintingForm() {
			// The parameterless overload starts from a Clone of the module action filter's default
			// settings, while the task path supplies its own settings.
			return ActionsByDatePrintingForm(Module.ActionFilter.DefaultFilterSettings.Clone());
		}

		/// <summary>
		/// Gets document printing parameters for the action selection.
		/// the action are taken in Selection.SelectedItems if selection has items selected else Selection.Items are take
		/// </summary>
		/// <param name="selectedIds">guies of filtered selected actions</param>
		/// <param name="changeFilterPreviewExecuting">true for "print preview mode"</param>
		/// <returns>parameter document</returns>
		private DocumentPrintingParameters ActionsByDatePrintingParameters(IEnumerable<Guid> selectedIds, bool changeFilterPreviewExecuting) {
			DocumentPrintingParameters parametersDocument = new DocumentPrintingParameters();
			parametersDocument.DetailPrintingParameters = new ActionSelectionPrintingParameters { ActionPrinting = ActionPrintings.ActionByDatePrinting, ChangeFilterPreviewExecuting = changeFilterPreviewExecuting };
			parametersDocument.InputFilter = Module.ActionFilter;
			// A null id sequence leaves SelectedIds as DocumentPrintingParameters initialises it.
			// Otherwise the lazy sequence is materialised with ToList at this point.
			if (selectedIds != null) {
				parametersDocument.SelectedIds = selectedIds.ToList();
			}
			parametersDocument.InputKind = Lanlavik.PV.Common.Lookup.InputKinds.Selection;
			parametersDocument.DocumentCode = DocumentCodes.ActionsDayDocument;
			return parametersDocument;
		}

		/// <summary>
		/// Gets document printing parameters for the action selection.
		/// the action are taken in Selection.SelectedItems if selection has items selected else Selection.Items are take
		/// </summary>
		/// <returns>parameter document</returns>
		private DocumentPrintingParameters ActionsByDatePrintingParameters() {
			IEnumerable<Guid> selectedIds = null;
			// PrintingSelectedIds stays the result only when CurrentItems is null. Otherwise the
			// ids below replace it.
			selectedIds = Module.PrintingSelectedIds();
			if (Module.CurrentItems != null) {
				// Example: with five current items and two selected, only those two ids are
				// printed. With none selected, all five are printed.
				if (Module.CurrentItems.SelectedItems != null && Module.CurrentItems.SelectedItems.Count > 0) {
					selectedIds = Module.CurrentItems.SelectedItems.Select(item => item.Id);
				} else {
					selectedIds = Module.CurrentItems.Select(item => item.Id);
				}
			}
			return ActionsByDatePrintingParameters(selectedIds, false);
		}
		#endregion

		#region Print WorkSheet
		void WorkSheetPrinting() {
			DocumentPrintingParameters parameter = WorkSheetPrintingParameters();
			if (parameter != null) {
				WorkSheetPrintingForm().ShowDialog(parameter);
			}
		}

		private WorkSheetPrintingForm WorkSheetPrintingForm() {
			return new WorkSheetPrintingForm(_actionForm.FormatStateManager.GetFormatState(), Module.EndingDateOverrideRightType);
		}

		private DocumentPrintingParameters WorkSheetPrintingParameters() {
			return WorkSheetPrintingParameters(false);
		}

		/// <summary>
		/// check uniqueness of farm group, and get company id
		/// Gets document printing parameters for the action selection.
		/// the action are taken in Selection.SelectedItems if selection has items selected else Selection.Items are take
		/// </summary>
		/// <param name="changeFilterPreviewExecuting">true for "print preview mode"</param>
		/// <returns>parameter document</returns>
		private DocumentPrintingParameters WorkSheetPrintingParameters(bool changeFilterPreviewExecuting) {

			IEnumerable<Guid> selectedIds = null;
			Guid selectionFarmGroupId = Guid.Empty;
			Guid selectionCompanyId = Guid.Empty;

			selectedIds = Module.PrintingSelectedIds();
			// Without a non-empty selection, the farm group stays Guid.Empty, so the method falls
			// through to the final null return and no dialog opens, with no message shown.
			if (Module.CurrentItems != null && Module.CurrentItems.SelectedItems != null && Module.CurrentItems.SelectedItems.Count > 0) {
				// The first selected action's farm group is the reference that every other
				// selected action must match.
				selectionFarmGroupId = Module.CurrentItems.SelectedItems[0].ActionDescription.FarmGroupId;
				foreach (var action in Module.CurrentItems.SelectedItems) {
					// Example: for selected actions in groups A, A and B, the third one differs.
					// An information violation is raised through the module and null is returned
					// before any farm lookup.
					if (action.ActionDescription.FarmGroupId != selectionFarmGroupId) {
						BusinessResult businessResult = new BusinessResult();
						string message = string.Empty;
						// The message key shown depends on whether function "19" is granted with
						// RightType.ReadWrite.
						if (FunctionManager.Instance.GetFunction("19").RightType == Lanlavik.Rights.RightType.ReadWrite) {
							message = "Core.Action.Message.WorkSheetWarningWithRight19";
						} else {
							message = "Core.Action.Message.WorkSheetWarningWithoutRight19";
						}
						businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Information, message);
						Module.ThrowBusinessResult(businessResult);
						return null;
					}
				}
				// If the shared group is empty (every selected action has an empty FarmGroupId),
				// the lookup is skipped and the method ends in the final null return.
				if (!GuidHelper.IsNullOrEmpty(selectionFarmGroupId)) {
					LookupFarmDataProvider provider = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description);
					LookupFarmFilter filterForLookupFarm = new LookupFarmFilter {
						LoadingLevel = LoadingLevel.Full,
						FarmGroupIds = new List<Guid> { selectionFarmGroupId }
					};
					BusinessResult result;
					// The farms of the group are loaded at full level. The first farm returned
					// supplies the company, and with no farms the company id stays Guid.Empty.
					IEnumerable<LookupFarm> entities = provider.GetEntities(filterForLookupFarm, out result);
					if (!EnumerableHelper.IsNullOrEmpty(entities)) {
						selectionCompanyId = entities.First().CompanyId;
					}

					// Once the whole selection shares a farm group, its ids replace those from
					// PrintingSelectedIds.
					selectedIds = Module.CurrentItems.SelectedItems.Select(item => item.Id);
				}
			}
			if (!GuidHelper.IsNullOrEmpty(selectionFarmGroupId)) {
				DocumentPrintingParameters parametersDocument = new DocumentPrintingParameters();
				// The detail parameters carry the farm group, its company and the preview flag to
				// the work sheet form.
				parametersDocument.DetailPrintingParameters = new WorkSheetPrintingParameters { SelectionFarmGroupId = selectionFarmGroupId, SelectionCompanyId = selectionCompanyId, ActionPrinting = ActionPrintings.WorkSheetPrinting, ChangeFilterPreviewExecuting = changeFilterPreviewExecuting };
				parametersDocument.InputFilter = Module.ActionFilter;
				if (selectedIds != null) {
					parametersDocument.SelectedIds = selectedIds.ToList();
				}
				parametersDocument.InputKind = Lanlavik.PV.Common.Lookup.InputKinds.Selection;
				return parametersDocument;
			}
			return null;
		}

		#endregion

		#region Print WorkPlan
		/// <summary>
		/// Follows the work sheet flow: a null parameter set from the farm group check means no
		/// dialog is shown.
		/// </summary>
		void WorkPlanPrinting() {
			DocumentPrintingParameters parameter = WorkPlanPrintingParameters();
			if (parameter != null) {
				WorkPlanPrintingForm().ShowDialog(parameter);
			}
		}

		private WorkPlanPrintingForm WorkPlanPrintingForm() {
			return new WorkPlanPrintingForm(_actionForm.FormatStateManager.GetFormatState(), Module.EndingDateOverrideRightType);
		}

		private DocumentPrintingParameters WorkPlanPrintingParameters() {
			return WorkPlanPrintingParameters(false);
		}

		/// <summary>
		/// check uniqueness of farm group, and get company id
		/// Gets document printing parameters for the action selection.
		/// the action are taken in Selection.SelectedItems if selection has items selected else Selection.Items are take
		/// </summary>
		/// <param name="changeFilterPreviewExecuting">true for "print preview mode"</param>
		/// <returns>parameter document</returns>
		private DocumentPrintingParameters WorkPlanPrintingParameters(bool changeFilterPreviewExecuting) {

			IEnumerable<Guid> selectedIds = null;
			Guid selectionFarmGroupId = Guid.Empty;
			Guid selectionCompanyId = Guid.Empty;

			selectedIds = Module.PrintingSelectedIds();
			// Applies the same single farm group rule as the work sheet builder. Only the message
			// keys and the detail parameter type differ.
			if (Module.CurrentItems != null && Module.CurrentItems.SelectedItems != null && Module.CurrentItems.SelectedItems.Count > 0) {
				selectionFarmGroupId = Module.CurrentItems.SelectedItems[0].ActionDescription.FarmGroupId;
				foreach (var action in Module.CurrentItems.SelectedItems) {
					if (action.ActionDescription.FarmGroupId != selectionFarmGroupId) {
						BusinessResult businessResult = new BusinessResult();
						string message = string.Empty;
						if (FunctionManager.Instance.GetFunction("19").RightType == Lanlavik.Rights.RightType.ReadWrite) {
							message = "Core.Action.Message.WorkPlanWarningWithRight19";
						} else {
							message = "Core.Action.Message.WorkPlanWarningWithoutRight19";
						}
						businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Information, message);
						Module.ThrowBusinessResult(businessResult);
						return null;
					}
				}
				if (!GuidHelper.IsNullOrEmpty(selectionFarmGroupId)) {
					LookupFarmDataProvider provider = Module.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description);
					LookupFarmFilter filterForLookupFarm = new LookupFarmFilter {
						LoadingLevel = LoadingLevel.Full,
						FarmGroupIds = new List<Guid> { selectionFarmGroupId }
					};
					BusinessResult result;
					IEnumerable<LookupFarm> entities = provider.GetEntities(filterForLookupFarm, out result);
					// A null or empty farm list again leaves the company id at Guid.Empty.
					if (entities != null && entities.Any()) {
						selectionCompanyId = entities.First().CompanyId;
					}
					selectedIds = Module.CurrentItems.SelectedItems.Select(item => item.Id);

				}
			}
			if (!GuidHelper.IsNullOrEmpty(selectionFarmGroupId)) {
				DocumentPrintingParameters parametersDocument = new DocumentPrintingParameters();
				// The detail parameters hand the farm group, company and preview flag to the work
				// plan form.
				parametersDocument.DetailPrintingParameters = new WorkPlanPrintingParameters { SelectionFarmGroupId = selectionFarmGroupId, SelectionCompanyId = selectionCompanyId, ActionPrinting = ActionPrintings.WorkPlanPrinting, ChangeFilterPreviewExecuting = changeFilterPreviewExecuting };
				parametersDocument.InputFilter = Module.ActionFilter;
				if (selectedIds != null) {
					parametersDocument.SelectedIds = selectedIds.ToList();
				}
				parametersDocument.InputKind = Lanlavik.PV.Common.Lookup.InputKinds.Selection;
				return parametersDocument;
			}
			return null;
		}

		#endregion

		#endregion

	}

}
