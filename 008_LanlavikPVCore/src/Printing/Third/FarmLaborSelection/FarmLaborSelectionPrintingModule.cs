/*
 * Turns the state of a SelectedFarmLaborModule into printing task parameters. These cover the
 * selected ids, sort columns, document parameters, farm-labor printing choice, preview flag, and
 * farm-group and farm filters. Printing is allowed only when a selection module is set with at
 * least one item and the base class also allows it. InitSpecificParameters restores the printing
 * choice and preview flag from saved detail parameters.
 */
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.PV.Core.Third.FarmLabor;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Printing.Third.FarmLaborSelection
{
    public class FarmLaborSelectionPrintingModule : DocumentPrintingModuleBase<DocumentParametersBase>
    {
        SelectedFarmLaborModule _selectedFarmLaborPrintingModule;
        FarmLaborPrintings _farmLaborPrinting;
        bool _changeFilterPreviewExecuting;

        /// <summary>
        /// Leaves the selection module null, so printing stays disabled until
        /// SelectedFarmLaborPrintingModule is set.
        /// </summary>
        public FarmLaborSelectionPrintingModule()
        {
        }

        public FarmLaborSelectionPrintingModule(SelectedFarmLaborModule selectedFarmLaborPrintingModule)
        {
            _selectedFarmLaborPrintingModule = selectedFarmLaborPrintingModule;
        }

        public SelectedFarmLaborModule SelectedFarmLaborPrintingModule
        {
            get { return _selectedFarmLaborPrintingModule; }
            set { _selectedFarmLaborPrintingModule = value; }
        }

        public FarmLaborPrintings FarmLaborPrinting
        {
            get { return _farmLaborPrinting; }
            set { _farmLaborPrinting = value; }
        }


        public bool ChangeFilterPreviewExecuting
        {
            get { return _changeFilterPreviewExecuting; }
            set { _changeFilterPreviewExecuting = value; }
        }

        protected override bool PrintingCommandsCanExecute()
        {
            // The null check comes first, so CurrentItems is never read on a missing module.
            return SelectedFarmLaborPrintingModule != null && SelectedFarmLaborPrintingModule.CurrentItems.Count > 0 && base.PrintingCommandsCanExecute();
        }


        protected override PrintingTaskPVParameters InitializePrintingTaskPVParameters()
        {
            List<System.Guid> selectedIds;

            // The base values are built first, and the code below overrides them.
            PrintingTaskPVParameters taskPVParameters = base.InitializePrintingTaskPVParameters();

            selectedIds = this.SelectedFarmLaborPrintingModule.SelectedIds;
            
            taskPVParameters.DocumentParameters = this.SelectedFarmLaborPrintingModule.DocumentParameters;

            SelectedConceptParameters selectedConceptParameter = new SelectedConceptParameters()
            {
                ReportConceptKind = ReportConceptKinds.FarmLabor,
                SelectedIds = selectedIds,
                SortedColumns = this.SelectedFarmLaborPrintingModule.SortColumns

            };
            

            taskPVParameters.DocumentParameters.DataContext = null;

            // A new dictionary replaces any previous one, so FarmLabor is the only concept passed.
            taskPVParameters.DocumentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            taskPVParameters.DocumentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.FarmLabor, selectedConceptParameter);
            

            // DocumentId serves both as the task id and as the single document id.
            taskPVParameters.TaskPVId = DocumentId;
            taskPVParameters.DocumentParameters.DocumentIds = new List<System.Guid> { DocumentId };

            var document = this.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(DocumentId);

            // A multi-form document (IsMultiForm == 1) turns grouping off and sets PlotCycle as
            // the grouping concept. A null document or any other value leaves grouping unchanged.
            if (document != null && document.IsMultiForm == (short)1)
            {
                taskPVParameters.DocumentParameters.IsGrouped = (short)0;
                taskPVParameters.DocumentParameters.GroupingConcept = ReportConceptKinds.PlotCycle;
            }
            
            taskPVParameters.FarmLaborPrinting = this.FarmLaborPrinting;
            taskPVParameters.ChangeFilterPreviewExecuting = this.ChangeFilterPreviewExecuting;

            // filters
            taskPVParameters.DocumentParameters.DefaultFilterSettings.FarmGroupIds = this.DefaultFilterModule.CurrentEntity.FarmGroupIds;
            // Together with the farm-group ids above, this requires DefaultFilterModule to be set
            // beforehand, because a null module would throw here.
            taskPVParameters.DocumentParameters.DefaultFilterSettings.FarmIds = this.DefaultFilterModule.CurrentEntity.FarmIds;

            return taskPVParameters;
        }

        public InputDefaultFilterSettingsModule DefaultFilterModule
        {
            get;
            set;
        }

        #region Spcific Parameters

        protected override void InitSpecificParameters(DocumentPrintingParameters documentPrintingParameters)
        {
            // Only FarmLaborSelectionPrintingParameters carry a printing choice. For any other
            // type, FarmLaborPrinting keeps its current value.
            if (documentPrintingParameters.DetailPrintingParameters is FarmLaborSelectionPrintingParameters)
            {
                FarmLaborPrinting = ((FarmLaborSelectionPrintingParameters)documentPrintingParameters.DetailPrintingParameters).FarmLaborPrinting;
            }
            // The preview flag is read whatever the detail parameters' type is.
            ChangeFilterPreviewExecuting = documentPrintingParameters.DetailPrintingParameters.ChangeFilterPreviewExecuting;
            
        }

        #endregion

    }
}
