/*
 * Printing module behind the fertilizer delivery note selection dialog, working through a
 * SelectedFertilizerDeliveryNoteModule that holds the selection. When the dialog raises
 * PrepareParamChanged, the module copies the preview flag and the document parameters into the
 * selection module, sets its ids and filter values, and reloads its data. When a task is built,
 * the selection module's document parameters go out with a single concept entry listing the
 * selected ids and sort columns. A change to the default filter reloads the selection with the
 * proposed settings. The selection module must be set before these handlers run.
 */
using Lanlavik.Windows;
using System;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Common.Printing;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Printing.FertilizerDeliveryNoteSelection
{
    /// <summary>Module d'impression des Bons de Livraison d'Engrais sélectionnés</summary>
    public class FertilizerDeliveryNoteSelectionPrintingModule : DocumentPrintingModuleBase<Engine.Printing.DocumentParametersBase>
    {
        #region Members
        /// <summary>
        /// Null when the default constructor is used. PrintingCommandsCanExecute checks it before
        /// use.
        /// </summary>
        private SelectedFertilizerDeliveryNoteModule _selectedFertilizerDeliveryNoteModule;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public FertilizerDeliveryNoteSelectionPrintingModule()
        {
        }

        /// <summary>
        /// Constructeur d'impression
        /// </summary>
        /// <param name="selectedFertilizerDeliveryNoteModule">Module utilisé pour la sélection des BdE</param>
        public FertilizerDeliveryNoteSelectionPrintingModule(SelectedFertilizerDeliveryNoteModule selectedFertilizerDeliveryNoteModule)
        {
            _selectedFertilizerDeliveryNoteModule = selectedFertilizerDeliveryNoteModule;
        }
        #endregion


        #region Properties
        public SelectedFertilizerDeliveryNoteModule SelectedFertilizerDeliveryNoteModule
        {
            get { return _selectedFertilizerDeliveryNoteModule; }
            set { _selectedFertilizerDeliveryNoteModule = value; }
        }
        /// <summary>
        /// Copied from the incoming detail parameters in InitSpecificParameters and passed on to
        /// the task parameters.
        /// </summary>
        private bool _changeFilterPreviewExecuting;

        public bool ChangeFilterPreviewExecuting
        {
            get { return _changeFilterPreviewExecuting; }
            set { _changeFilterPreviewExecuting = value;}
        }
        

        #endregion


        //Gestion des traitements impression
        #region PrintingCommands

        protected override bool PrintingCommandsCanExecute()
        {
            // Printing is enabled only when a selection module is set and it holds at least one
            // current item, in which case the base rule decides. Both branches call the base rule,
            // so the visibility value does not change the outcome. For example, Visible with 0
            // items gives false, and Collapsed with 3 items gives the base result.
            if (_selectedFertilizerDeliveryNoteModule != null)
            {
                if (_selectedFertilizerDeliveryNoteModule.SelectedEntitiesOverrideVisibility == System.Windows.Visibility.Collapsed
                    && _selectedFertilizerDeliveryNoteModule.CurrentItems.Count > 0)
                {
                    return base.PrintingCommandsCanExecute();
                }
                else if (_selectedFertilizerDeliveryNoteModule.SelectedEntitiesOverrideVisibility != System.Windows.Visibility.Collapsed
                    && _selectedFertilizerDeliveryNoteModule.CurrentItems.Count > 0)
                {
                    return base.PrintingCommandsCanExecute();
                }
            }
            return false;
        }



        //Gestion des évènements
        #region Events
        /// <summary>
        /// Evènement de changement de paramètres
        /// </summary>
        public void FertilizerDeliveryNoteSelectionPrintingFormPrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            // On ne peut traiter que les documents
            if (e.Param != null && e.Param is DocumentPrintingParameters)
            {
                // The cast follows the type check above, so parameters of any other type are
                // ignored without error.
                var documentPrintingParameters = (DocumentPrintingParameters)e.Param;

                //Init specific Params
                InitSpecificParameters(documentPrintingParameters);
                // The document lookup is initialised from the incoming code, which may be
                // Undefined.
                InitializeLookupDocumentPrinting(documentPrintingParameters.DocumentCode);

                //Transformation des paramètres d'impression la structure DocumentParametersBase
                _selectedFertilizerDeliveryNoteModule.DocumentParameters = _selectedFertilizerDeliveryNoteModule.InitializeDocumentParametersBase(documentPrintingParameters);

                //Sélection des BdE :
                _selectedFertilizerDeliveryNoteModule.SelectedIds = documentPrintingParameters.SelectedIds;
                // The harvest year, farm groups and farms come from the converted
                // DocumentParameters, so they must be copied after that assignment and before
                // LoadData uses them.
                _selectedFertilizerDeliveryNoteModule.HarvestYearId = _selectedFertilizerDeliveryNoteModule.DocumentParameters.DefaultFilterSettings.HarvestYearId;
                _selectedFertilizerDeliveryNoteModule.FarmGroupIds = _selectedFertilizerDeliveryNoteModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds;
                _selectedFertilizerDeliveryNoteModule.FarmIds = _selectedFertilizerDeliveryNoteModule.DocumentParameters.DefaultFilterSettings.FarmIds;

                // refresh des données
                _selectedFertilizerDeliveryNoteModule.LoadData();
            }
        }
        #endregion

        /// <summary>
        /// Starts from the base task parameters and reuses the selection module's
        /// DocumentParameters object.
        /// </summary>
        protected override Engine.Printing.PrintingTaskPVParameters InitializePrintingTaskPVParameters()
        {
            var printingTaskPVParameters = base.InitializePrintingTaskPVParameters();

            // Le concept doit être renseigné
            var selectedFertilizerDeliveryNoteIds = SelectedFertilizerDeliveryNoteModule.SelectedIds;
            printingTaskPVParameters.DocumentParameters = SelectedFertilizerDeliveryNoteModule.DocumentParameters;
            SelectedConceptParameters conceptParameters = new SelectedConceptParameters()
            {
                ReportConceptKind = ReportConceptKinds.FertilizeDeliveryNoteCodeExcel,
                SelectedIds = selectedFertilizerDeliveryNoteIds,
                SortedColumns = SelectedFertilizerDeliveryNoteModule.SortColumns
            };
            // DataContext is cleared and the concept dictionary is replaced by one entry keyed
            // FertilizeDeliveryNoteCodeExcel, with the selected ids and the current sort columns.
            printingTaskPVParameters.DocumentParameters.DataContext = null;
            printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.FertilizeDeliveryNoteCodeExcel, conceptParameters);
            // The module's DocumentId serves as both the task id and the only document id.
            printingTaskPVParameters.TaskPVId = DocumentId;
            printingTaskPVParameters.DocumentParameters.DocumentIds = new List<Guid>() { DocumentId };

            printingTaskPVParameters.ChangeFilterPreviewExecuting = ChangeFilterPreviewExecuting;


            return printingTaskPVParameters;
        }

        /// <summary>
        /// Reads the preview flag from the detail parameters of the incoming document parameters.
        /// </summary>
        protected override void InitSpecificParameters(DocumentPrintingParameters documentPrintingParameters)
        {
            ChangeFilterPreviewExecuting = documentPrintingParameters.DetailPrintingParameters.ChangeFilterPreviewExecuting;
        }

        #region Default filter manangement

        /// <summary>
        /// Not assigned inside this class; DefaultFilterChanging works through the selection module
        /// instead.
        /// </summary>
        public Core.Settings.InputDefaultFilterSettingsModule DefaultFilterModule { get; set; }

        /// <summary>
        /// Reloads the selection with the proposed settings passed in, before the change is
        /// applied.
        /// </summary>
        public void DefaultFilterChanging(Common.Settings.DefaultFilterSettings proposedDefaultFilterSettings)
        {
            _selectedFertilizerDeliveryNoteModule.LoadData(proposedDefaultFilterSettings);
        }

        #endregion

        #endregion
    }
}
