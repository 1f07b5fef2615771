/*
 * Prepares and opens the equipment report print dialog for the equipment price entry screen. Both
 * Print overloads first save the module's executed defaults when it is editing. They then build
 * DocumentPrintingParameters from the chosen EquipmentPrintings kind and open an
 * EquipmentReportPrintingForm that receives a clone of a filter. The interactive overload reads
 * its selection and filter from the entry form's module and refuses to print when more than one
 * farm group is involved. The task overload takes its filter, ids and preview flag from the caller
 * and reports whether the dialog ended with OK.
 */
using System.Collections.Generic;
using Lanlavik.PV.Common.Economic.Equipment;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice;
using Lanlavik.PV.Core.Printing.Equipment;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Economic.Equipment.Printing
{
    #region Classe

    #region EquipmentPricePrinter

    internal class EquipmentPricePrinter
    {
        #region Attributs

        /// <summary>
        /// Entry form whose module supplies the editing state, filter, selection and format state;
        /// every member reads through it at call time.
        /// </summary>
        private readonly InputEquipmentPriceForm _equipmentPriceForm;

        #endregion Attributs

        #region Constructeurs

        public EquipmentPricePrinter(InputEquipmentPriceForm form)
        {
            _equipmentPriceForm = form;
        }

        #endregion Constructeurs

        #region Proprietes

        public InputEquipmentPriceModule Module => _equipmentPriceForm.Module;

        #endregion Proprietes

        #region Methodes

        internal void Print(EquipmentPrintings equipmentPrintings)
        {
            // When the module is editing, its executed defaults are saved from the form before any
            // check or dialog, so this happens even when the farm-group warning below stops the
            // print.
            if (Module.IsEditing)
                Module.Manager.SaveExecutedDefault(this._equipmentPriceForm);


            // Printing is limited to a single farm group. If the filter names more than one farm
            // group, or the selected items carry different farm group ids, a warning is shown and
            // no dialog opens.
            if (Module.DefaultFilter.FarmGroupIds.Count > 1 || IsSeveralFarmGroup())
            {
                // Functions "19" and "127" must both exist with Modify rights for the farm-group
                // warning text to be chosen; if either is missing or has another right, the farm
                // warning at the end of this block is shown instead.
                if (
                    FunctionManager.Instance.GetFunction("19") != null
                    &&
                    FunctionManager.Instance.GetFunction("19").RightType ==
                    Lanlavik.Rights.RightType.Modify
                    &&
                    FunctionManager.Instance.GetFunction("127") != null
                    &&
                    FunctionManager.Instance.GetFunction("127").RightType ==
                    Lanlavik.Rights.RightType.Modify)
                {
                    DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Equipment.Message.EquipmentReportFarmGroupWarning"));
                    return;
                }

                DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Equipment.Message.EquipmentReportFarmWarning"));
                return;
            }

            //Lancement du formulaire de paramétrage d'imression
            BuildPrintForm(Module.DefaultFilter).ShowDialog(BuildPrintingParameters(equipmentPrintings));
        }

        /// <summary>
        /// Verifier si la selection est une seul groupe ou non
        /// </summary>
        /// <returns></returns>
        private bool IsSeveralFarmGroup()
        {
             // With no current items, no selection or an empty selection the result is false.
             // Items whose FarmGroupId is null are skipped, the first non-null id becomes the
             // reference, and every later non-null id must equal it. Example: ids A, null, A give
             // false; A, B return true as soon as B is reached.
             if (Module.CurrentItems != null && Module.CurrentItems.SelectedItems != null &&
                 Module.CurrentItems.SelectedItems.Count > 0)
             {
                 System.Guid equipementGroup = System.Guid.Empty;

                 foreach (var item in Module.CurrentItems.SelectedItems)
                 {
                     System.Guid? farmGroup = item.FarmGroupId;
                     if (farmGroup.HasValue)
                     {
                         if (equipementGroup == System.Guid.Empty)
                         {
                             // For the first item that has a group, the reference is set to that
                             // item's own id, so the comparison below passes for it.
                             farmGroup = item.FarmGroupId;
                             if (farmGroup.HasValue)
                                 equipementGroup = farmGroup.Value;
                         }

                         farmGroup = item.FarmGroupId;
                         System.Guid groupCompare = equipementGroup;
                         if (!(farmGroup.HasValue ? farmGroup.GetValueOrDefault() == groupCompare : false))
                             return true;
                     }
                 }
             }

             return false;
        }

        /// <summary>
        /// Edition à la demande du client
        /// </summary>
        /// <param name="taskParameters">Parametres</param>
        /// <param name="selectedIds">Liste des ids séléctionnés</param>
        /// <param name="changeFilterPreviewExecuting">True pour utiliser le filtre actuel</param>
        /// <returns>Réussite de l'édition</returns>
        internal bool Print(PrintingTaskPVParameters taskParameters, List<System.Guid> selectedIds, bool changeFilterPreviewExecuting)
        {
            var result = false;

            if (Module.IsEditing)
                Module.Manager.SaveExecutedDefault(_equipmentPriceForm);
            // Unlike the other overload, this one makes no farm-group check, and the printing kind
            // comes from the task parameters.
            DocumentPrintingParameters documentPrintingParameters = BuildPrintingParameters(taskParameters.EquipmentPrinting);
            // The caller's ids replace the ones that BuildPrintingParameters read from
            // Module.PrintingSelectedIds().
            documentPrintingParameters.SelectedIds = selectedIds;
            documentPrintingParameters.DetailPrintingParameters.ChangeFilterPreviewExecuting =
                changeFilterPreviewExecuting;

            // The filter comes from the task's document parameters rather than from the module,
            // and the form is disposed once the dialog closes.
            using (UIForm printForm = BuildPrintForm(taskParameters.DocumentParameters.DefaultFilterSettings))
            {
                // Only DialogResult.OK counts as success; Error, Cancel and any other result give
                // false.
                switch (printForm.ShowDialog(documentPrintingParameters))
                {
                    case DialogResult.OK:
                        result = true;
                        break;

                    case DialogResult.Error:
                    case DialogResult.Cancel:
                    default:
                        result = false;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Construction du formulaire de paramétrage d'impression
        /// </summary>
        /// <param name="defaultFilterSettings">Filtre par défaut</param>
        /// <returns>Le formulaire d'impression</returns>
        private UIForm BuildPrintForm(DefaultFilterSettings defaultFilterSettings)
        {
            // The dialog gets a clone of the filter received here, so for task requests the task's
            // filter settings reach the dialog.
            // Clones are passed so that changes made in the dialog do not alter the filter of the
            // entry screen.
            return new EquipmentReportPrintingForm(_equipmentPriceForm.FormatStateManager.GetFormatState(), defaultFilterSettings.Clone());
        }

        /// <summary>
        /// Renvoi le code de l'impression en fonction du type choisi sur la liste déroulante
        /// </summary>
        /// <param name="printing">Le type d'impression choisi sur la liste déroulante</param>
        /// <returns>Le code de l'impression demandée</returns>
        private static DocumentCodes DocumentCode(EquipmentPrintings printing)
        {
            switch (printing)
            {
                case EquipmentPrintings.Equipment:
                    return DocumentCodes.EquipmentReport;
                case EquipmentPrintings.Session:
                    return DocumentCodes.EquipmentReportBySession;
                case EquipmentPrintings.UserSpecificRanksIndexing:
                    return DocumentCodes.EquipmentReportByUserSpecificRanksIndexing;
                case EquipmentPrintings.UserSpecificRanksIndexingWithDetail:
                    return DocumentCodes.EquipmentReportByUserSpecificRanksIndexingWithDetail;
                case EquipmentPrintings.UserSpecificRanksIndexingSpecific:
                    return DocumentCodes.EquipmentReportByUserSpecificRanksIndexingSpecific;

                // Printing kinds without a mapping give DocumentCodes.None rather than an
                // exception.
                default:
                    return DocumentCodes.None;
            }
        }

        /// <summary>
        /// Construction des parametres d'impression
        /// </summary>
        /// <param name="printing">Le type d'impression choisi sur la liste déroulante</param>
        /// <returns>Les parametres d'impression</returns>
        private DocumentPrintingParameters BuildPrintingParameters(EquipmentPrintings printing)
        {
            // SelectedIds is read from the module at call time. The printing kind is stored twice,
            // once as a document code and once inside the detail parameters, and the input kind is
            // fixed to equipment.
            return new DocumentPrintingParameters()
            {
                SelectedIds = Module.PrintingSelectedIds(),
                DocumentCode = DocumentCode(printing),
                InputKind = Lanlavik.PV.Common.Lookup.InputKinds.Equipment,
                DetailPrintingParameters = new EquipmentSelectionPrintingParameters()
                {
                    EquipmentPrinting = printing
                }
            };
        }

        #endregion Methodes
    }

    #endregion EquipmentPricePrinter

    #endregion Classe
}
