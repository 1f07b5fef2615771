/*
 * Prepares equipment-selection reports on top of DocumentPrintingModuleBase and delegates
 * selection state to a SelectedEquipmentModule supplied at construction or through the property.
 * When print parameters arrive through PlotSelectionPrintingFormPrepareParamChanged, it copies the
 * equipment-specific options, rebuilds the selected module's document parameters and filters, and
 * loads its data. When a print task is built, InitializePrintingTaskPVParameters turns the
 * selected ids, sort columns and default farm filters into PrintingTaskPVParameters. The selected
 * module and DefaultFilterModule must both be set before a task is built, and printing commands
 * stay disabled until the selection holds at least one item.
 */
using System;
using System.Collections.Generic;

using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Engine.Printing;


namespace Lanlavik.PV.Core.Printing.EquipmentSelection 
{
    /// <summary>
    /// Module d'impression de la sélection d'équipements (données et résultats)
    /// </summary>
    public class EquipmentSelectionPrintingModule : DocumentPrintingModuleBase<DocumentParametersBase>
    {
        #region Fields

        /// <summary>
        /// Supplies the selected ids, sort columns and document parameters; the parameterless
        /// constructor leaves it null.
        /// </summary>
        SelectedEquipmentModule _selectedEquipmentPrintingModule;

        /// <summary>
        /// Set by InitSpecificParameters or the property, and copied into each print task.
        /// </summary>
        EquipmentPrintings _equipmentPrinting;

        /// <summary>
        /// Copied into each print task; InitSpecificParameters overwrites it from the detail
        /// parameters.
        /// </summary>
        bool _changeFilterPreviewExecuting = false;

        #endregion

        #region Constructors

        public EquipmentSelectionPrintingModule()
        {}

        public EquipmentSelectionPrintingModule(SelectedEquipmentModule selectedEquipmentPrintingModule)
        {
            _selectedEquipmentPrintingModule = selectedEquipmentPrintingModule;
        }


        #endregion

        #region Properties

        /// <summary>
        /// Obtient ou définit l'impression de la sélection des équipements d'une sortie machine
        /// </summary>
        public SelectedEquipmentModule SelectedEquipmentPrintingModule
        {
            get { return _selectedEquipmentPrintingModule; }
            set { _selectedEquipmentPrintingModule = value; }
        }

        /// <summary>
        /// Obtient ou définit les lignes d'impressions pour le rapport
        /// </summary>
        public EquipmentPrintings EquipmentPrinting
        {
            get { return _equipmentPrinting; }
            set { _equipmentPrinting = value; }
        }

        public bool ChangeFilterPreviewExecuting
        {
            get { return _changeFilterPreviewExecuting; }
            set { _changeFilterPreviewExecuting = value; }
        }

        #endregion

        protected override bool PrintingCommandsCanExecute()
        {
            // The checks run in order so the null test guards the Count read, and an empty
            // CurrentItems list disables printing whatever the base class returns.
            return _selectedEquipmentPrintingModule != null
                && _selectedEquipmentPrintingModule.CurrentItems.Count > 0
                && base.PrintingCommandsCanExecute();
        }


        #region Methods
        /// <summary>
        /// Méthode appelée lors de l'affichage de la forme d'impression de la sélection des équipements
        /// </summary>
        /// <param name="sender">L'objet sender</param>
        /// <param name="e">Les arguments de l'événements</param>
        public void PlotSelectionPrintingFormPrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            // A null parameter or any other parameter type leaves the module untouched.
            if (e.Param != null && e.Param is PV.Common.Printing.DocumentPrintingParameters)
            {
                PV.Common.Printing.DocumentPrintingParameters documentPrintingParameters = (PV.Common.Printing.DocumentPrintingParameters)e.Param;
               
                // Runs before the lookup and the parameter rebuild so that EquipmentPrinting and
                // ChangeFilterPreviewExecuting already reflect these parameters.
                InitSpecificParameters(documentPrintingParameters);

                InitializeLookupDocumentPrinting(documentPrintingParameters.DocumentCode);

                SelectedEquipmentPrintingModule.DocumentParameters = SelectedEquipmentPrintingModule.InitializeDocumentParametersBase(documentPrintingParameters);
                
                //On charge les données si la combinaison impression/sélection est utilisée dans le formulaire de résultats des équipements
                //mais aucun équipements n'est passé pour l'instant
                if (documentPrintingParameters.InputKind == InputKinds.EquipmentSelectionAndResult)
                {
                    // The early return skips the SelectedIds and filter assignments below, so the
                    // selected module loads with the ids and filters it already had.
                    if (documentPrintingParameters.SelectedIds == null
                        || documentPrintingParameters.SelectedIds.Count == 0)
                    {
                        SelectedEquipmentPrintingModule.LoadData();
                        return;
                    }
                }

                // Outside the early-return case the ids are taken as given, including a null or
                // empty list.
                SelectedEquipmentPrintingModule.SelectedIds = documentPrintingParameters.SelectedIds;

                //Les filtres récupérés depuis le module d'impression sont maintenant transmis des modules de sélection
                SelectedEquipmentPrintingModule.FarmGroupIds = SelectedEquipmentPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds;
                SelectedEquipmentPrintingModule.HarvestYearId = SelectedEquipmentPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId;

                //On charge les données
                SelectedEquipmentPrintingModule.LoadData();
            }
        }
        #endregion

        #region Overrides

        protected override PrintingTaskPVParameters InitializePrintingTaskPVParameters()
        {
            // Example: with three selected equipment ids and document D, the result carries one
            // Equipment concept entry holding those three ids, TaskPVId D and DocumentIds [D].
            PrintingTaskPVParameters printingTaskPVParameters = base.InitializePrintingTaskPVParameters();

            List<Guid> selectedEquipmentIds = _selectedEquipmentPrintingModule.SelectedIds;

            printingTaskPVParameters.DocumentParameters = _selectedEquipmentPrintingModule.DocumentParameters;

            //preparation du source de données
            SelectedConceptParameters selectedConceptSoilsPlots = new SelectedConceptParameters
            {
                ReportConceptKind = ReportConceptKinds.Equipment,
                SelectedIds = selectedEquipmentIds,
                SortedColumns = _selectedEquipmentPrintingModule.SortColumns
            };

            printingTaskPVParameters.DocumentParameters.DataContext = null;
            // Replacing the dictionary drops any concept entries set earlier, leaving Equipment as
            // the only one.
            printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.Equipment, selectedConceptSoilsPlots);

            printingTaskPVParameters.TaskPVId = DocumentId;
            printingTaskPVParameters.DocumentParameters.DocumentIds = new List<Guid>() { DocumentId };

            // Multi-form documents are printed ungrouped; if the lookup returns null or
            // IsMultiForm has any value other than 1, the grouping settings already present are
            // kept.
            LookupDocument doc = InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(DocumentId);

            if (doc != null && doc.IsMultiForm == 1)
            {
                printingTaskPVParameters.DocumentParameters.IsGrouped = 0;
                printingTaskPVParameters.DocumentParameters.GroupingConcept = ReportConceptKinds.None;
            }

            printingTaskPVParameters.EquipmentPrinting = EquipmentPrinting;
            printingTaskPVParameters.ChangeFilterPreviewExecuting = _changeFilterPreviewExecuting;

            // The farm filters of DefaultFilterModule replace those in the document parameters, so
            // DefaultFilterModule must be assigned before a task is built.
            printingTaskPVParameters.DocumentParameters.DefaultFilterSettings.FarmGroupIds = DefaultFilterModule.CurrentEntity.FarmGroupIds;
            printingTaskPVParameters.DocumentParameters.DefaultFilterSettings.FarmIds = DefaultFilterModule.CurrentEntity.FarmIds;

            return printingTaskPVParameters;
        }

        /// <summary>
        /// Has no default value and stays null until it is assigned from outside this class.
        /// </summary>
        public Core.Settings.InputDefaultFilterSettingsModule DefaultFilterModule { get; set; }

        protected override void InitSpecificParameters(PV.Common.Printing.DocumentPrintingParameters documentPrintingParameters)
        {
            // EquipmentPrinting changes only for EquipmentSelectionPrintingParameters and
            // otherwise keeps its earlier value, while ChangeFilterPreviewExecuting is always
            // overwritten, which requires DetailPrintingParameters to be non-null.
            if (documentPrintingParameters.DetailPrintingParameters is PV.Common.Printing.EquipmentSelectionPrintingParameters)
            {
                EquipmentPrinting = ((PV.Common.Printing.EquipmentSelectionPrintingParameters)documentPrintingParameters.DetailPrintingParameters).EquipmentPrinting;
            }
            ChangeFilterPreviewExecuting = documentPrintingParameters.DetailPrintingParameters.ChangeFilterPreviewExecuting;
        }  
        #endregion
    }
}
