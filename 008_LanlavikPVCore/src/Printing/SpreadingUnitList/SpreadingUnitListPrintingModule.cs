using System;
using System.Collections.Generic;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Core.Map.Spreading;

namespace Lanlavik.PV.Core.Printing.SpreadingUnitList
{
    /// <summary>
    /// Module d'impression d'un liste d'unités d'épandage
    /// </summary>
    public class SpreadingUnitListPrintingModule : DocumentPrintingModuleBase<DocumentParametersBase>
    {
        /// <summary>
        /// Le filtre d'impression
        /// </summary>
        public InputDefaultFilterSettingsModule DefaultFilterModule { get; set; }

        /// <summary>
        /// Prévisualisation de GéoPrésat suite au changement du filtre
        /// </summary>
        public bool ChangeFilterPreviewExecuting { get; set; }

        /// <summary>
        /// Modèle d'impression de la liste des unités d'épandage
        /// </summary>
        public SpreadingUnitPrintings SpreadingUnitPrinting { get; set; }

        public InputSpreadingUnitModule InputUnitModule { get; set; }

        /// <summary>
        /// module de la selection des unité d'épandage
        /// </summary>
        public SelectedSpreadingUnitModule SelectedUnitModule
        {
            get;
            private set;
        }

        public SpreadingUnitListPrintingModule(SelectedSpreadingUnitModule selectedUnitModule)
        {
            SelectedUnitModule = selectedUnitModule;
            DocumentKind = DocumentKinds.SpreadingUnit;
        }

        public void Setup(DocumentPrintingParameters parameters)
        {
            // Order matters: specific parameters first, then the document lookup by code, and last
            // the selection data.
            InitSpecificParameters(parameters);
            InitializeLookupDocumentPrinting(parameters.DocumentCode);
            InitializeParameters(parameters);
        }

        /// <summary>
        /// Récupération des parrametre d'impression de type spreadingUnitprintingmodel
        /// </summary>
        /// <param name="documentPrintingParameters"></param>
        protected override void InitSpecificParameters(DocumentPrintingParameters documentPrintingParameters)
        {
            if (documentPrintingParameters.DetailPrintingParameters is SpreadingUnitSelectionPrintingParameters)
            {
                SpreadingUnitPrinting = (documentPrintingParameters.DetailPrintingParameters as SpreadingUnitSelectionPrintingParameters).SpreadingUnitPrinting;
            }
            //Preview GéoPrésat
            if (documentPrintingParameters.DetailPrintingParameters != null)
            {
                ChangeFilterPreviewExecuting = documentPrintingParameters.DetailPrintingParameters.ChangeFilterPreviewExecuting;
            }
        }
        /// <summary>
        /// Initialisation des paramètres utilisateurs
        /// </summary>
        /// <param name="documentPrintingParameters"></param>
        private void InitializeParameters(DocumentPrintingParameters documentPrintingParameters)
        {
            // Selected ids are set before LoadData so the loaded rows match the requested
            // selection.
            SelectedUnitModule.DocumentParameters = SelectedSpreadingUnitModule.InitializeDocumentParametersBase(documentPrintingParameters);
            SelectedUnitModule.SelectedIds = documentPrintingParameters.SelectedIds;
            SelectedUnitModule.LoadData();
        }

        /// <summary>
        /// Création du PrintTaskParameters pour la demande d'impression
        /// </summary>
        /// <returns></returns>
        protected override PrintingTaskPVParameters InitializePrintingTaskPVParameters()
        {
            PrintingTaskPVParameters taskPVParameters = base.InitializePrintingTaskPVParameters();

            PrintingMapParameters mapParameters = new PrintingMapParameters();

            //Serialisation des paramètres
            taskPVParameters.TaskPVId = DocumentId;
            // Task parameters are always saved as a spreading unit list, whatever
            // SpreadingUnitPrinting holds.
            taskPVParameters.SpreadingUnitPrinting = SpreadingUnitPrintings.SpreadingUnitList;
            taskPVParameters.DocumentParameters = new DocumentParametersBase();
            taskPVParameters.DocumentParameters.DataContext = null;
            taskPVParameters.DocumentParameters.UniqueFieldsParameters = new UniqueFieldsParameters();
            taskPVParameters.DocumentParameters.DocumentIds = new List<Guid>() { DocumentId };

            taskPVParameters.DocumentParameters.DefaultFilterSettings = GetDefaultFilter();
            // This value is replaced below by a dictionary holding only the Spread entry.
            taskPVParameters.DocumentParameters.SelectedConceptDictionary = SelectedUnitModule.DocumentParameters.SelectedConceptDictionary;

            // Paramètres particuliers
            taskPVParameters.LocalParameters = mapParameters;
            taskPVParameters.ChangeFilterPreviewExecuting = ChangeFilterPreviewExecuting;
            // Objet des ids selectionnées
            SelectedConceptParameters conceptParameters = new SelectedConceptParameters()
            {
                ReportConceptKind = ReportConceptKinds.Spread,
                SelectedIds = SelectedUnitModule.SelectedIds,
                SortedColumns = SelectedUnitModule.SortedColumns
            };
            taskPVParameters.DocumentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            taskPVParameters.DocumentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.Spread, conceptParameters);
            // Farm groups and farms come from the filter module on screen, overriding those of the
            // base filter.
            taskPVParameters.DocumentParameters.DefaultFilterSettings.FarmGroupIds = DefaultFilterModule.CurrentEntity.FarmGroupIds;
            taskPVParameters.DocumentParameters.DefaultFilterSettings.FarmIds = DefaultFilterModule.CurrentEntity.FarmIds;

            return taskPVParameters;
        }

        /// <summary>
        /// Les commandes peuvent-elle s'executer
        /// </summary>
        /// <returns></returns>
        protected override bool PrintingCommandsCanExecute()
        {
            if (PropertiesViolations.Count > 0)
            {
                return false;
            }

            // Printing needs at least one selected unit; a null module or an empty list disables
            // the commands.
            if (SelectedUnitModule == null || SelectedUnitModule.SelectedIds == null || SelectedUnitModule.SelectedIds.Count == 0)
            {
                return false;
            }
            return base.PrintingCommandsCanExecute();
        }
        /// <summary>
        /// Retourne le filtre par défaut à utiliser suivant le contexte de l'impression
        /// </summary>
        /// <returns></returns>
        private DefaultFilterSettings GetDefaultFilter()
        {
            // With no input module, a copy of the global context filter is returned, so the later
            // farm assignments do not write into it.
            if (InputUnitModule == null)
            {
                // On est en mode GéoPrésat
                return PVContextManager.DefaultFilterSettings.Clone();
            }
            
            // A copy, so setting farm ids on the task does not change the list's filter.
            return InputUnitModule.SpreadingUnitFilter.DefaultFilterSettings.Clone();
        }
    }
}
