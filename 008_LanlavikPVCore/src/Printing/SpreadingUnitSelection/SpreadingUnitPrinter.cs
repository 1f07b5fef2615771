/*
 * Opens the spreading-unit print dialog for an input spreading unit form. The interactive Print
 * builds parameters from the module's printing selection and shows a dialog built on the module's
 * filter. The task Print first saves the form's executed default. It then replaces the selected
 * ids, document code and preview flag, builds the dialog from the task's filter, disposes it
 * afterwards and reports whether it closed with OK. Only the list printing kind produces a form;
 * any other kind throws in BuildPrintForm and maps to DocumentCodes.None.
 */
using System;
using System.Collections.Generic;

using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Printing.SpreadingUnitList;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Progiciel.Windows;

namespace Lanlavik.PV.Core.Printing.SpreadingUnitSelection
{
    /// <summary>
    /// Classe gérant l'impression d'unités d'épandage
    /// </summary>
    public class SpreadingUnitPrinter
    {
        /// <summary>
        /// Supplies the module, its filter and the format state used to build each dialog.
        /// </summary>
        private readonly InputSpreadingUnitForm _spreadingUnitForm;

        /// <summary>
        /// Module des unités d'épandage
        /// </summary>
        public InputSpreadingUnitModule Module
        {
            get { return _spreadingUnitForm.Module; }
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="spreadingUnitForm"></param>
        public SpreadingUnitPrinter(InputSpreadingUnitForm spreadingUnitForm)
        {
            _spreadingUnitForm = spreadingUnitForm;
        }
        /// <summary>
        /// Prépare le panel d'impression
        /// </summary>
        /// <param name="printing"></param>
        /// <returns></returns>
        private UIForm BuildPrintForm(SpreadingUnitPrintings printing)
        {
            // The interactive path always prints against the module's current filter.
            return BuildPrintForm(printing, Module.SpreadingUnitFilter.DefaultFilterSettings);
        }

        /// <summary>
        /// Prépare le panel d'impression
        /// </summary>
        /// <param name="spreadingUnitPrinting"></param>
        /// <param name="defaultFilterSettings"></param>
        /// <returns></returns>
        private UIForm BuildPrintForm(SpreadingUnitPrintings spreadingUnitPrinting, DefaultFilterSettings defaultFilterSettings)
        {
            // The dialog gets the Clone() result instead of the caller's filter object.
            DefaultFilterSettings newDefaultFilter = defaultFilterSettings.Clone();
            Lanlavik.Data.FormatState.MainFormatState mainFormatState = _spreadingUnitForm.FormatStateManager.GetFormatState();
            
            // SpreadingUnitList is the only kind that yields a dialog.
            if (spreadingUnitPrinting == SpreadingUnitPrintings.SpreadingUnitList)
            {
                return new SpreadingUnitListPrintingForm(mainFormatState, newDefaultFilter);
            }

            // Reached for any other printing kind.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Appelle la modale d'impression
        /// </summary>
        /// <param name="spreadingUnitPrintings"></param>
        public void Print(SpreadingUnitPrintings spreadingUnitPrintings)
        {
            // Parameters are built before the form, so the selection is read from the module
            // first.
            DocumentPrintingParameters printingParameters = BuildPrintingParameters(spreadingUnitPrintings);
            UIForm printForm = BuildPrintForm(spreadingUnitPrintings);
            printForm.ShowDialog(printingParameters);
        }

        /// <summary>
        /// Méthode spécifique pour GéoPrésat
        /// </summary>
        /// <param name="taskParameters"></param>
        /// <param name="selectedIds"></param>
        /// <param name="changeFilterPreviewExecuting"></param>
        /// <returns></returns>
        public bool Print(PrintingTaskPVParameters taskParameters, List<Guid> selectedIds, bool changeFilterPreviewExecuting)
        {
            bool flagPrint = false;

            // Runs before any parameters are built.
            Module.Manager.SaveExecutedDefault(_spreadingUnitForm);

            DocumentPrintingParameters printingParameters = BuildPrintingParameters(taskParameters.SpreadingUnitPrinting);
            // The caller's ids replace the ones read from the module.
            printingParameters.SelectedIds = selectedIds;
            printingParameters.DocumentCode = taskParameters.DocumentCode;
            ((printingParameters.DetailPrintingParameters as SpreadingUnitSelectionPrintingParameters).ChangeFilterPreviewExecuting) = changeFilterPreviewExecuting;
            // Here the filter comes from the task parameters rather than the module. The using
            // block disposes the form once the dialog closes.
            using (UIForm printForm = BuildPrintForm(taskParameters.SpreadingUnitPrinting, taskParameters.DocumentParameters.DefaultFilterSettings))
            {
                // Only OK yields true; Abort, Cancel and any other result yield false.
                switch (printForm.ShowDialog(printingParameters))
                {
                    case Lanlavik.Windows.DialogResult.OK:
                        flagPrint = true;
                        break;
                    case Lanlavik.Windows.DialogResult.Abort:
                    case Lanlavik.Windows.DialogResult.Cancel:
                    default:
                        flagPrint = false;
                        break;
                }
            }

            return flagPrint;
        }
        /// <summary>
        /// Prépare les paramètres d'impression suivant le type d'impression souhaité
        /// </summary>
        /// <param name="printing"></param>
        /// <returns></returns>
        private DocumentPrintingParameters BuildPrintingParameters(SpreadingUnitPrintings printing)
        {
            // Detail parameters are created as SpreadingUnitSelectionPrintingParameters, which the
            // task Print casts to set the preview flag and the list module's
            // InitSpecificParameters reads.
            return new DocumentPrintingParameters
            {
                SelectedIds = Module.PrintingSelectedIds(),
                DocumentCode = DocumentCode(printing),
                InputKind = Common.Lookup.InputKinds.InputStructures,
                DetailPrintingParameters = new SpreadingUnitSelectionPrintingParameters()
            };
        }

        /// <summary>
        /// SpreadingUnitList maps to the SpreadingUnitSelection code; any other value maps to None.
        /// </summary>
        private static DocumentCodes DocumentCode(SpreadingUnitPrintings printing)
        {
            if (printing == SpreadingUnitPrintings.SpreadingUnitList)
                return DocumentCodes.SpreadingUnitSelection;

            return DocumentCodes.None;
        }
    }
}
