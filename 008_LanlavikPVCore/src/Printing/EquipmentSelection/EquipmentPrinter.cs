/*
 * Turns a request to print equipment documents from the equipment input form into a modal printing
 * dialog. Both Print overloads first save pending grid edits, then build
 * DocumentPrintingParameters from the requested printing kind and the module's selected ids, then
 * pick the maintenance or report printing form by document code. The interactive overload stops
 * with a warning when the default filter or the selected rows span more than one farm group; the
 * warning text depends on the user's rights and on whether a maintenance document was requested.
 * The task overload takes its selected ids, preview flag and document code from the caller, skips
 * the farm-group check, and reports whether the dialog closed with Save.
 */
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using Lanlavik.PV.Core.Printing.EquipmentMaintenance;
using Lanlavik.PV.Core.Printing.Equipment;

namespace Lanlavik.PV.Core.Printing.EquipmentSelection
{
    internal class EquipmentPrinter
    {
        /// <summary>
        /// The form whose Module supplies the edit state, selection and default filter, and whose
        /// format state is handed to each printing form.
        /// </summary>
        private readonly InputEquipmentForm _equipmentForm;

        public EquipmentPrinter(InputEquipmentForm form)
        {
            _equipmentForm = form;
        }

        public InputEquipmentModule Module
        {
            get { return _equipmentForm.Module; }
        }

        /// <summary>
        /// HasFlag is used below for the maintenance test, but DocumentCode matches only exact
        /// single members, so a combined value maps to code 0 and opens the report form.
        /// </summary>
        internal void Print(EquipmentPrintings equipmentPrintings)
        {
            // Sauvegarder la grille avant d'ouvrir le formulaires d'impression
            if (Module.IsEditing)
            {
                // Pending grid edits are saved before anything else, so they are saved even when
                // the farm-group warning then cancels the print.
                Module.Manager.SaveExecutedDefault(_equipmentForm);
            }

            bool isMaintenance = false;
            string message;
            // Affiche un message indiquant l'impossibilité d'imprimer si le nombre de groupes de services est supérieur à 1
            if (Module.DefaultFilter.FarmGroupIds.Count > 1 || IsSeveralFarmGroup())
            {
                //Verifier si c'est l'impression de la maintenance
                isMaintenance = equipmentPrintings.HasFlag(EquipmentPrintings.EquipmentMaintenanceReceipt) ||
                    equipmentPrintings.HasFlag(EquipmentPrintings.EquipmentMaintenanceTechEcoManager);

                // The group-level wording is used only when both the equipment report and the
                // equipment maintenance functions exist and are ReadOnly. If either is missing or
                // has another right type, the farm-level wording is shown instead. GetFunction is
                // called twice per function, once for the null test and once to read RightType.
                if (FunctionManager.Instance.GetFunction(PVRightFonctionnality.EquipmentReport.FunctionId) != null &&
                    FunctionManager.Instance.GetFunction(PVRightFonctionnality.EquipmentReport.FunctionId).RightType == RightType.ReadOnly &&
                    FunctionManager.Instance.GetFunction(PVRightFonctionnality.EquipmentMaintenance.FunctionId) != null &&
                    FunctionManager.Instance.GetFunction(PVRightFonctionnality.EquipmentMaintenance.FunctionId).RightType == RightType.ReadOnly)
                {
                    if (!isMaintenance)
                    {
                        message = ApplicationResources.Instance.GetString("Core.Equipment.Message.EquipmentReportFarmGroupWarning");
                    }
                    else
                    {
                        message = ApplicationResources.Instance.GetString("Core.Equipment.Maintenance.Message.EquipmentMaintenanceReportFarmGroupWarning");
                    }
                }
                else
                {
                    if (!isMaintenance)
                    {
                        message = ApplicationResources.Instance.GetString("Core.Equipment.Message.EquipmentReportFarmWarning");
                    }
                    else
                    {
                        message = ApplicationResources.Instance.GetString("Core.Equipment.Maintenance.Message.EquipmentMaintenanceReportFarmWarning");
                    }
                }
                // After the warning the method returns, so no parameters are built and no form is
                // opened.
                DialogBox.Warning(message);
                return;
            }

            // Affichage de la fenêtre de sélection de l'impression
            DocumentPrintingParameters parameters = BuildPrintingParameters(equipmentPrintings);

            using (var formPrint = BuildPrintForm(Module.DefaultFilter, parameters))
            {
                formPrint.ShowDialog(parameters);
            }
        }

        /// <summary>
        /// Determine si la liste des equipements selectionnes contiennent plus d'un groupe des services
        /// </summary>
        /// <returns></returns>
        private bool IsSeveralFarmGroup()
        {
            // Guid.Empty marks that no group has been seen yet, and rows with a null FarmGroupId
            // are skipped. For example, groups A, null, A return false, while A, B returns true as
            // soon as B is reached.
            System.Guid idfarmGroup = System.Guid.Empty;
            if (Module.CurrentItems != null && Module.CurrentItems.SelectedItems != null
                && Module.CurrentItems.SelectedItems.Count > 0)
            {

                foreach (var item in Module.CurrentItems.SelectedItems)
                {
                    if (item.FarmGroupId != null)
                    {
                        if (idfarmGroup == System.Guid.Empty)
                        {
                            idfarmGroup = item.FarmGroupId.Value;
                        }

                        if (item.FarmGroupId != idfarmGroup)
                        {
                            return true;
                        }

                    }

                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the dialog closes with DialogResult.Save; any other result gives
        /// false. The filter settings come from taskParameters rather than from the module's
        /// DefaultFilter.
        /// </summary>
        internal bool Print(PrintingTaskPVParameters taskParameters, List<System.Guid> selectedIds, bool changeFilterPreviewExecuting)
        {
            bool isPrint = false;
            // Sauvegarder la grille avant d'ouvrir le formulaires d'impression
            if (Module.IsEditing)
            {
                Module.Manager.SaveExecutedDefault(_equipmentForm);
            }

            // Affichage de la fenêtre de sélection de l'impression
            DocumentPrintingParameters parameters = BuildPrintingParameters(taskParameters.EquipmentPrinting);
            // The caller's ids replace the ones taken from Module.PrintingSelectedIds, and the
            // preview flag travels inside the detail parameters to the printing form.
            parameters.SelectedIds = selectedIds;
            parameters.DetailPrintingParameters.ChangeFilterPreviewExecuting = changeFilterPreviewExecuting;

            //Ajout de le codage du document issu du format standard ou personnalise
            parameters.DocumentCode = taskParameters.DocumentCode;

            DialogResult result;
            using (var formPrint = BuildPrintForm(taskParameters.DocumentParameters.DefaultFilterSettings, parameters))
            {
                result = formPrint.ShowDialog(parameters);
            }
            if (result == DialogResult.Save)
            {
                isPrint = true;
            }
            else
            {
                isPrint = false;
            }
            return isPrint;
        }

        /// <summary>
        /// Construit la fiche d'impression
        /// </summary>
        /// <param name="defaultFilterSettings"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private Progiciel.Windows.UIForm BuildPrintForm(DefaultFilterSettings defaultFilterSettings, DocumentPrintingParameters parameters)
        {
            // The printing form receives a clone rather than the caller's DefaultFilterSettings
            // instance.
            DefaultFilterSettings clonedDefaultFilterSettings = defaultFilterSettings.Clone();
            MainFormatState formatState = _equipmentForm.FormatStateManager.GetFormatState();
            Progiciel.Windows.UIForm uiFormReturn;

            // Only the two maintenance codes select the maintenance form. Every other code,
            // including 0 from an unmapped printing kind, opens the report form.
            switch (parameters.DocumentCode)
            {
                case DocumentCodes.EquipmentMaintenanceReceipt:
                case DocumentCodes.EquipmentMaintenanceTechEcoManager:
                    uiFormReturn =
                        new EquipmentMaintenancePrintingForm(formatState, clonedDefaultFilterSettings);
                    break;
                default:
                    uiFormReturn =
                        new EquipmentReportPrintingForm(formatState, clonedDefaultFilterSettings);
                    break;
            }
            return uiFormReturn;
        }

        /// <summary>
        /// Maps one EquipmentPrintings member to its document code. Any other value, including a
        /// combination of flags, falls through to 0, which no case in BuildPrintForm matches.
        /// </summary>
        private static Common.Printing.DocumentCodes DocumentCode(EquipmentPrintings printing)
        {
            switch (printing)
            {
                case EquipmentPrintings.EquipmentCostReport:
                    return DocumentCodes.CostReportEquipment;
                case EquipmentPrintings.EquipmentReport:
                    return DocumentCodes.EquipmentReport;
                case EquipmentPrintings.EquipmentSheet:
                    return DocumentCodes.EquipmentSheet;
                case EquipmentPrintings.EquipmentAdvancedReport:
                    return DocumentCodes.EquipmentAdvancedReport;
                case EquipmentPrintings.EquipmentCostDetailReport:
                    return DocumentCodes.EquipmentCostDetailReport;
                case EquipmentPrintings.EquipmentMaintenanceReceipt:
                    return DocumentCodes.EquipmentMaintenanceReceipt;
                case EquipmentPrintings.EquipmentMaintenanceTechEcoManager:
                    return DocumentCodes.EquipmentMaintenanceTechEcoManager;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Common starting point for both Print overloads: the selection comes from the module, the
        /// code is mapped from the printing kind, the input kind is Equipment, and the detail
        /// parameters start fresh. The task overload then overwrites SelectedIds and DocumentCode.
        /// </summary>
        private Common.Printing.DocumentPrintingParameters BuildPrintingParameters(EquipmentPrintings printing)
        {
            var parameters = new DocumentPrintingParameters
            {
                SelectedIds = Module.PrintingSelectedIds(),
                DocumentCode = DocumentCode(printing),
                InputKind = InputKinds.Equipment,
                DetailPrintingParameters = new EquipmentSelectionPrintingParameters()
            };
            return parameters;
        }
    }
}
