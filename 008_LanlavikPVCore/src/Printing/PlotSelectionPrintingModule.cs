/*
 * Prepares the print task for a document printed over a selection of plots. On the
 * parameter-change event, ConstraintWorkPaper documents are handed to the virtual
 * LoadSettingAndSoilAdvancePlot hook. Other documents either load the plot list from the default
 * filter settings, when there is no input kind and no ids, or take the document's ids, bounded by
 * its default filter farms and harvest year. InitializePrintingTaskPVParameters turns the module's
 * state into task parameters with a single Plot concept and groups multi-form documents by farm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OverrideVisibility = System.Windows.Visibility;

using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;

using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine;

namespace Lanlavik.PV.Core.Printing
{
    public class PlotSelectionPrintingModule : DocumentPrintingModuleBase<DocumentParametersBase>
    {
        private SelectedPlotModule _selectedPlotPrintingModule;
        private PlotPrintings _plotPrinting;
        private bool _changeFilterPreviewExecuting = false;

        #region Constructeurs
        public PlotSelectionPrintingModule()
            : base()
        {
        }

        public PlotSelectionPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
            : base()
        {
            this._selectedPlotPrintingModule = selectedPlotPrintingModule;
        }
        #endregion

        #region Public properties


        /// <summary>
        /// Propriété SelectedPlotPrintingModule
        /// </summary>
        /// <value>The selected plot printing module.</value>
        public SelectedPlotModule SelectedPlotPrintingModule
        {
            get { return this._selectedPlotPrintingModule; }
            set { this._selectedPlotPrintingModule = value; }
        }

        public PlotPrintings PlotPrinting
        {
            get { return this._plotPrinting; }
            set { this._plotPrinting = value; }
        }

        public bool ChangeFilterPreviewExecuting
        {
            get
            {
                return _changeFilterPreviewExecuting;
            }
            set
            {
                this._changeFilterPreviewExecuting = value;
            }
        }
        #endregion

        /// <summary>
        /// The check has two modes: while the selected-entities override is visible it counts the
        /// listed current items, and otherwise it counts SelectedIds; the base rule is consulted
        /// only when that count is positive.
        /// </summary>
        protected override bool PrintingCommandsCanExecute()
        {
            bool canExecute = false;
            if (this._selectedPlotPrintingModule != null)
            {
                if (this.SelectedPlotPrintingModule.SelectedEntitiesOverrideVisibility == OverrideVisibility.Visible && this.SelectedPlotPrintingModule.CurrentItems.Count > 0)
                {
                    canExecute = base.PrintingCommandsCanExecute();
                }
                else if (this.SelectedPlotPrintingModule.SelectedEntitiesOverrideVisibility != OverrideVisibility.Visible && this.SelectedPlotPrintingModule.SelectedIds.Count > 0)
                {
                    canExecute = base.PrintingCommandsCanExecute();
                }
            }
            return canExecute;
        }

        public void PlotSelectionPrintingForm_PrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            // Initialisation des parʼamètres spécifiques
            if (e.Param != null && e.Param is DocumentPrintingParameters)
            {
                DocumentPrintingParameters documentPrintingParameters = (DocumentPrintingParameters)e.Param;

                this.InitSpecificParameters(documentPrintingParameters);
                this.InitializeLookupDocumentPrinting(documentPrintingParameters.DocumentCode);

                this.SelectedPlotPrintingModule.DocumentParameters = this.SelectedPlotPrintingModule.InitializeDocumentParametersBase(documentPrintingParameters);

                if (this.DocumentKind == PV.Common.Printing.DocumentKinds.ConstraintWorkPaper)
                {
                    // The document's selected ids are passed unchanged, and only the first farm of
                    // the default filter is handed to the hook.
                    this.LoadSettingAndSoilAdvancePlot(documentPrintingParameters.SelectedIds, this.SelectedPlotPrintingModule.DocumentParameters.DefaultFilterSettings.FarmIds.FirstOrDefault());
                }
                else
                {


                    if (documentPrintingParameters.InputKind == InputKinds.None)
                    {
                        // The early return leaves SelectedIds, FarmIds and HarvestYearId untouched
                        // and skips the LoadData call below.
                        if (documentPrintingParameters.SelectedIds == null || documentPrintingParameters.SelectedIds.Count == 0)
                        {
                            this.SelectedPlotPrintingModule.LoadDataDefaultFilterSettings();
                            return;
                        }
                    }

                    // Récupérer la liste des parcelles sélectionnées à partir des paramètres du document
                    this.SelectedPlotPrintingModule.SelectedIds = documentPrintingParameters.SelectedIds;
                    // La liste des parcelles sélectionnées ci-dessus peut naturellement ne pas être complète, en particulier dans le cas où la liste des battions
                    // sélectionnés n'a pas été filtrée sur l'exploitation et la campagne du filtre par défaut
                    // Récupérer la liste des parcelles à partir des paramètres du filtre par défaut tenant compte d'une éventuelle saisie préalable,
                    // sinon aurait pu directement appeler méthode LoadDataDefaultFilterSettings
                    this.SelectedPlotPrintingModule.FarmIds = this.SelectedPlotPrintingModule.DocumentParameters.DefaultFilterSettings.FarmIds;
                    // These bounds limit the list LoadData fills, which can be wider than the
                    // selected ids set just above.
                    this.SelectedPlotPrintingModule.HarvestYearId = this.SelectedPlotPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId;
                    // Charger les données de la liste des parcelles
                    this.SelectedPlotPrintingModule.LoadData();
                }
            }
        }

        /// <summary>
        /// Empty virtual hook, so in this class a ConstraintWorkPaper loads no plot data.
        /// </summary>
        public virtual void LoadSettingAndSoilAdvancePlot(IEnumerable<Guid> selectedIds, Guid? farmId)
        {
        }

        /// <summary>
        /// Initialisation des paramètres
        /// </summary>
        protected override PrintingTaskPVParameters InitializePrintingTaskPVParameters()
        {
            PrintingTaskPVParameters printingTaskPVParameters = base.InitializePrintingTaskPVParameters();
            List<Guid> selectedIds;
            // When the override is visible and the listed items differ in count from SelectedIds,
            // the ids are rebuilt from the listed items. Example: 5 selected ids with 3 listed
            // items sends the 3 PlotIds of those items.
            if (this.SelectedPlotPrintingModule.SelectedEntitiesOverrideVisibility == OverrideVisibility.Visible && this.SelectedPlotPrintingModule.CurrentItems.Count != this.SelectedPlotPrintingModule.SelectedIds.Count)
            {
                selectedIds = new List<Guid>();
                foreach (LookupPlotView lpContract in this.SelectedPlotPrintingModule.CurrentItems)
                {
                    selectedIds.Add(((LookupPlot)lpContract.KeyOfEntity).PlotId);
                }
            }
            else
            {
                selectedIds = this.SelectedPlotPrintingModule.SelectedIds;
            }
            printingTaskPVParameters.DocumentParameters = this.SelectedPlotPrintingModule.DocumentParameters;
            // SelectedConceptDictionary implémenté progressivement mais obligatoire dans le cas de l'utilisation de ProxyApi
            // Liste des parcelles sélectionnées dans la sélection
            SelectedConceptParameters selectedPlotConcept = new SelectedConceptParameters();
            selectedPlotConcept.ReportConceptKind = ReportConceptKinds.Plot;
            selectedPlotConcept.SelectedIds = selectedIds;
            selectedPlotConcept.SortedColumns = this.SelectedPlotPrintingModule.SortColumns;
            // Recreated on each build so that adding the Plot key cannot hit a duplicate; Plot is
            // the only concept added here.
            printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            printingTaskPVParameters.DocumentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.Plot, selectedPlotConcept);
            printingTaskPVParameters.TaskPVId = this.DocumentId;
            printingTaskPVParameters.DocumentParameters.DocumentIds = new List<Guid>() { this.DocumentId };
            LookupDocument entity = base.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(this.DocumentId);
            // Multi-form documents (IsMultiForm 1) are grouped by farm, except
            // ReturnLeafAnalysisReport, which keeps its ungrouped parameters.
            if (entity != null && entity.IsMultiForm == 1 && entity.DocumentKindId != (short)DocumentKinds.ReturnLeafAnalysisReport)
            {
                printingTaskPVParameters.DocumentParameters.IsGrouped = 1;
                printingTaskPVParameters.DocumentParameters.GroupingConcept = ReportConceptKinds.Farm;
            }

            printingTaskPVParameters.PlotPrinting = this.PlotPrinting;
            printingTaskPVParameters.ChangeFilterPreviewExecuting = ChangeFilterPreviewExecuting;

            return printingTaskPVParameters;
        }

        public InputDefaultFilterSettingsModule DefaultFilterModule { get; set; }

        /// <summary>
        /// Reloads the plot list with the proposed default filter settings.
        /// </summary>
        public void DefaultFilterChanging(DefaultFilterSettings proposedDefaultFilterSettings)
        {
            this.SelectedPlotPrintingModule.LoadDataDefaultFilterSettings(proposedDefaultFilterSettings);
        }

        /// <summary>
        /// Casts the detail parameters to PlotSelectionPrintingParameters to read PlotPrinting,
        /// then reads the preview flag from them.
        /// </summary>
        protected override void InitSpecificParameters(DocumentPrintingParameters documentPrintingParameters)
        {
            PlotSelectionPrintingParameters parameters = (PlotSelectionPrintingParameters)documentPrintingParameters.DetailPrintingParameters;
            this.PlotPrinting = parameters.PlotPrinting;
            this.ChangeFilterPreviewExecuting = documentPrintingParameters.DetailPrintingParameters.ChangeFilterPreviewExecuting;
        }
    }
}
