namespace Lanlavik.PV.Core.Printing.HarvestYearSelection
{
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Printing;
    using Lanlavik.PV.Core;
    using Lanlavik.PV.Engine.Printing;
    using Lanlavik.Windows;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Harvest year selection printing module
    /// </summary>
    public class HarvestYearSelectionPrintingModule : DocumentPrintingModuleBase<DocumentParametersBase>
    {
        private SelectedHarvestYearPrintingModule _selectedHarvestYearPrintingModule;

        /// <summary>
        /// printing module for the plot's harvest year selection
        /// </summary>
        public SelectedHarvestYearPrintingModule SelectedHarvestYearPrintingModule
        {
            get { return _selectedHarvestYearPrintingModule; }
            set { _selectedHarvestYearPrintingModule = value; }
        }

        /// <summary>
        /// Instantiates a HarvestYearSelectionPrintingModule
        /// </summary>
        public HarvestYearSelectionPrintingModule() : base() { }

        /// <summary>
        /// Instantiates a HarvestYearSelectionPrintingModule
        /// </summary>
        /// <param name="selectedHarvestYearPrintingModule">Selected harvest year printing module</param>
        public HarvestYearSelectionPrintingModule(SelectedHarvestYearPrintingModule selectedHarvestYearPrintingModule)
            : base()
        {
            // This module may be null when the parameterless constructor is used; printing stays
            // disabled until it is set.
            this._selectedHarvestYearPrintingModule = selectedHarvestYearPrintingModule;
        }

        /// <summary>
        /// Tests if the consultation commands can be executed
        /// </summary>
        /// <returns>True if the consultation commands can be executed</returns>
        protected override bool PrintingCommandsCanExecute()
        {
            bool ret = false;

            //  Have at least one selected harvest year
            if (_selectedHarvestYearPrintingModule != null && _selectedHarvestYearPrintingModule.SelectedIds != null && _selectedHarvestYearPrintingModule.SelectedIds.Count > 0)
            {
                // Printing is allowed only when at least one harvest year is selected; an empty or
                // null selection always disables it.
                ret = base.PrintingCommandsCanExecute();
            }

            return ret;
        }

        /// <summary>
        /// Event to indicate that DocumentParameters are updated
        /// </summary>
        /// <param name="sender">Sender of event</param>
        /// <param name="e">Event arguments which contains DocumentParameters</param>
        public void HarvestYearSelectionPrintingForm_PrepareParamChanged(Object sender, ParamChangeEventArgs e)
        {
            // Parameters of any other type are ignored, so the selection is left as it is.
            if (e.Param != null && e.Param is DocumentPrintingParameters)
            {
                DocumentPrintingParameters documentPrintingParameters = (DocumentPrintingParameters)e.Param;

                // Specific parameters and the document lookup are prepared before the selection
                // module builds its document parameters from them.
                InitSpecificParameters(documentPrintingParameters);

                InitializeLookupDocumentPrinting(documentPrintingParameters.DocumentCode);

                Debug.Assert(documentPrintingParameters != null);

                // This must come before the ids are computed, since both branches below read the
                // default filter settings it produces.
                _selectedHarvestYearPrintingModule.DocumentParameters = _selectedHarvestYearPrintingModule.InitializeDocumentParametersBase(documentPrintingParameters);

                //If Selected Input printing from a IST entitie we must keep just this selection contrario we use the new DefaultFilterValues to fill the selected ids
                if (documentPrintingParameters.InputKind != InputKinds.Selected)
                {
                    List<Guid> selectedIds = new List<Guid>();
                    // Outside Selected mode the selection becomes exactly the harvest year of the
                    // default filter, with a single id.
                    selectedIds.Add(_selectedHarvestYearPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId);
                    _selectedHarvestYearPrintingModule.SelectedIds = selectedIds;
                }
                else
                {
                    _selectedHarvestYearPrintingModule.SelectedIds = documentPrintingParameters.SelectedIds;
                }


                _selectedHarvestYearPrintingModule.FarmIds = _selectedHarvestYearPrintingModule.DocumentParameters.DefaultFilterSettings.FarmIds;

                _selectedHarvestYearPrintingModule.HarvestYearId = _selectedHarvestYearPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId;

                // Data is reloaded only after the ids, farms and harvest year are all set, so the
                // load uses one consistent filter.
                _selectedHarvestYearPrintingModule.LoadData();
            }
        }

        /// <summary>
        /// Initializes PV parameters to print document.
        /// </summary>
        /// <returns>PV parameters</returns>
        protected override PrintingTaskPVParameters InitializePrintingTaskPVParameters()
        {

            PrintingTaskPVParameters parameters = base.InitializePrintingTaskPVParameters();

            // The selection is read from the selection module at print time, so changes made after
            // the last parameter change are included.
            List<Guid> selectedIds = _selectedHarvestYearPrintingModule.SelectedIds;

            parameters.DocumentParameters = _selectedHarvestYearPrintingModule.DocumentParameters;

            SelectedConceptParameters taskParameters =
               new SelectedConceptParameters()
               {
                   ReportConceptKind = ReportConceptKinds.HarvestYear,
                   SelectedIds = selectedIds
               };

            // The data context is cleared and the concept dictionary is rebuilt, so only the
            // harvest year selection goes to the printing task.
            parameters.DocumentParameters.DataContext = null;
            parameters.DocumentParameters.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            parameters.DocumentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.HarvestYear, taskParameters);

            parameters.TaskPVId = DocumentId;
            // The current document id is used both as the task id and as the only entry of the
            // document id list.
            parameters.DocumentParameters.DocumentIds = new List<Guid> { DocumentId };

            return parameters;
        }

    }
}
