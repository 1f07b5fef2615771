using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// The import wizard's steps: its buttons (which the import engine's step order drives), the start asked by the engine,
    /// the options shown, the import chosen and the report.
    /// </summary>
    public partial class WizardImportModule
    {
        #region Engine communication

        /// <summary>
        /// Raised when the report of the import has been printed (the form takes the keyboard focus back).
        /// </summary>
        public event EventHandler<EventArgs> ReportClosed;

        /// <summary>
        /// The name of the import chosen (printed on its report).
        /// </summary>
        public string ImportName
        {
            get { return _importName; }
        }

        /// <summary>
        /// The import engine's treatment, run by the wait step's gauge.
        /// </summary>
        public DoWorkEventHandler ImportTreatmentCallback
        {
            get { return _importVisualCommunication == null ? null : _importVisualCommunication.IETreatmentCallback; }
        }

        /// <summary>
        /// Raises <see cref="ReportClosed"/>.
        /// </summary>
        private void OnReportClosed()
        {
            if (ReportClosed != null)
            {
                ReportClosed(this, new EventArgs());
            }
        }

        /// <summary>
        /// The engine starts the import: the form opens the wizard.
        /// </summary>
        private void ImportVisualCommunication_NeedWizardStart(object sender, EventArgs e)
        {
            if (NeedWizardStart != null)
            {
                NeedWizardStart(this, new EventArgs());
            }
        }

        /// <summary>
        /// The options step: the concept its trace option is set on, and the options the import can override (those of
        /// what it reads: the name column of a data file, the kind of the objects of the active sheet, the layer of a
        /// drawing, the intra-plot data of a tillage import, the accounting parameters of an accounting file).
        /// </summary>
        private void NeedDisplayOption()
        {
            _conceptForOption = ConceptId;

            List<string> dbfColumns = _importVisualCommunication.GetDBFColumns();
            DBFColumnOverrideRightType = dbfColumns != null && dbfColumns.Count > 0 ? RightType.Write : RightType.None;
            ObjectBusinessKindOverrideRightType = _sheetGeometryManaged != null && _sheetGeometryManaged.Count > 0 ? RightType.Write : RightType.None;
            LayersOverrideRightType = string.Equals(CurrentItem.IEFormatExtension, "dxf", StringComparison.OrdinalIgnoreCase) ? RightType.Write : RightType.None;
            IntraPlotOptionsRightType = ConceptId == Concept.PlotInputTillage ? RightType.Write : RightType.None;
            BellatroComptaOptionsRightType = _importVisualCommunication.GetBellatroComptaParameters() != null ? RightType.Write : RightType.None;

            SelectAllBellatroComptaAccounts();
        }

        #endregion

        #region Changes of the import chosen

        /// <summary>
        /// Another import is chosen: its name is kept for the title and the report.
        /// </summary>
        private void IdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ImportParameters, IEParametersBaseView<ImportParameters>, Guid> e)
        {
            LookupImport lookupImport = InstanceFor<LookupImportDataProvider>(LookupImportDataProvider.ContextDescription).GetEntity(e.CurrentValue);
            _importName = lookupImport == null ? null : lookupImport.Name;
        }

        /// <summary>
        /// Another file is chosen: the date it was last written is shown beside it.
        /// </summary>
        private void FilePathProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FileTransportParameters, FileTransportParametersView, string> e)
        {
            e.EntityView.FileDate = GetLastWriteTimeFile(e.CurrentValue);
        }

        /// <summary>
        /// The imports offered are those of the concept imported.
        /// </summary>
        private void WizardImportModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupImportFilter> e)
        {
            e.Params.ConceptId = ConceptId;
            e.Params.LoadingLevel = LoadingLevel.All;
        }

        /// <summary>
        /// The columns of the intra-plot data: each element's column is the file's column of its name when the file has
        /// one (and no column is chosen yet).
        /// </summary>
        private void SetDefaultValues()
        {
            List<string> dbfColumns = _importVisualCommunication.GetDBFColumns();
            if (dbfColumns == null)
            {
                return;
            }
            foreach (ColumnHeaderFertiElementView element in CurrentItem.VisualImportOpt.ColumnHeaderFertiElement)
            {
                if (string.IsNullOrEmpty(element.ColumnHeader))
                {
                    string column = dbfColumns.Find(item => string.Equals(item, element.FertilizerElement, StringComparison.OrdinalIgnoreCase));
                    if (column != null)
                    {
                        element.SetValueWithoutEdit(ColumnHeaderFertiElementView.ColumnHeaderProperty, column);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the farm labor kinds of the file to associate when their step is shown (once).
        /// </summary>
        private void RecoFarmLaborKindProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<IEAssociationsView> e)
        {
            if (CurrentEntity.IEAssociations.RecoFarmLaborKind == null)
            {
                CurrentEntity.IEAssociations.RecoFarmLaborKind = _importVisualCommunication.GetIEAssociation(Concept.FarmLaborKind);

                InstanceFor<LookupFarmLaborKindDataProvider>().GetEntities(new LookupFarmLaborKindFilter { LoadingLevel = LoadingLevel.Minimal });

                CurrentItem.IEAssociations.RecoFarmLaborKind.SortDescriptions.Add(new SortDescription(FarmLaborKindRecognitionView.BusinessIdProperty.Name, ListSortDirection.Ascending));
            }
        }

        #endregion

        #region Wizard buttons

        /// <summary>
        /// Next is offered on the steps the user fills (not while the import runs, nor on its report).
        /// </summary>
        private void WizardManager_CanNextExecute(object sender, WizardCanExecuteEventArgs e)
        {
            e.CanExecute = WizardManager.CurrentStep != null && WizardManager.CurrentStep.Id != WaitImport && WizardManager.CurrentStep.Id != Log
                && (WizardManager.CurrentStep.Id != FileChoice || (!CurrentItem.Id.IsNullOrEmpty() && !string.IsNullOrEmpty(CurrentItem.IESettings.FileTransportParameters.FilePath)));
        }

        /// <summary>
        /// Previous is offered after the first step, until the import runs.
        /// </summary>
        private void WizardManager_CanPreviousExecute(object sender, WizardCanExecuteEventArgs e)
        {
            e.CanExecute = WizardManager.CurrentStep != null && WizardManager.CurrentStep.Id != FileChoice && WizardManager.CurrentStep.Id != WaitImport && WizardManager.CurrentStep.Id != Log;
        }

        /// <summary>
        /// Finish is offered on the report.
        /// </summary>
        private void WizardManager_CanFinishExecute(object sender, WizardCanExecuteEventArgs e)
        {
            e.CanExecute = WizardManager.CurrentStep != null && WizardManager.CurrentStep.Id == Log;
        }

        /// <summary>
        /// Cancel is offered until the report.
        /// </summary>
        private void WizardManager_CanCancelExecute(object sender, WizardCanExecuteEventArgs e)
        {
            e.CanExecute = WizardManager.CurrentStep == null || WizardManager.CurrentStep.Id != Log;
        }

        /// <summary>
        /// Next: the title names the import, the options or associations of the step are kept, then the engine goes on
        /// (not when the options do not hold).
        /// </summary>
        private void WizardManager_NextExecuted(object sender, EventArgs e)
        {
            WizardFormTitle = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.FormTitle") + (string.IsNullOrEmpty(_importName) ? string.Empty : " - " + _importName);

            if (WizardManager.CurrentStep.Id == ImportOptions)
            {
                if (!CheckImportOptions().IsSuccess)
                {
                    return;
                }
                UpdateImportOptions();
            }
            else if (WizardManager.CurrentStep.Id != FileChoice && WizardManager.CurrentStep.Id != DataChoice)
            {
                SaveAssociations();
            }

            EndEdit();
            try
            {
                Wait.EnableWaitStatus();
                _importVisualCommunication.NextStep();
            }
            finally
            {
                Wait.DisableWaitStatus();
            }
        }

        /// <summary>
        /// Cancel: the changes are dropped.
        /// </summary>
        private void WizardManager_PreviewCancelExecuted(object sender, CancelEventArgs e)
        {
            e.Cancel = false;
            CancelEdit();
        }

        /// <summary>
        /// Canceled: the engine is told, and a running import stops.
        /// </summary>
        private void WizardManager_CancelExecuted(object sender, WizardFinishEventArgs e)
        {
            _importVisualCommunication.IsUserCancelled = true;
            if (WizardManager.CurrentStep != null && WizardManager.CurrentStep.Id == WaitImport)
            {
                WizardWaitManager.IsCanceled = true;
                WizardWaitManager.Stop();
            }
        }

        /// <summary>
        /// Finish: the wizard closes.
        /// </summary>
        private void WizardManager_FinishExecuted(object sender, WizardFinishEventArgs e)
        {
            WizardManager.Stop();
        }

        #endregion
    }
}
