using System;
using System.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Runs an import (the task of an import): hands the import's parameters to its wizard through the visual
    /// communication, which it opens and leads through its steps (the file, the options, the data, the run, the report),
    /// and tells afterwards whether the user canceled and whether the screens must reload their data.
    /// </summary>
    public class ImportManager : ITaskPVManager
    {
        /// <summary>The steps of an import's wizard, in their order.</summary>
        private static readonly string[] ImportSteps = { "FileChoice", "Options", "DataChoice", "WaitImport", "Log" };

        private readonly bool _withWizard;
        private readonly DefaultFilterSettings _filter;

        /// <summary>An import with no wizard, for the farms and harvest year of the context's default filter settings.</summary>
        public ImportManager()
            : this(false, PVContextManager.DefaultFilterSettings)
        {
        }

        /// <param name="withWizard">Whether the import is led by its wizard (else its treatment runs at once).</param>
        /// <param name="filter">The farms and harvest year the import is made for.</param>
        public ImportManager(bool withWizard, DefaultFilterSettings filter)
        {
            _withWizard = withWizard;
            _filter = filter;
            ImportVisualCommunication = new IEVisualCommunication();
        }

        /// <summary>The communication with the import's wizard.</summary>
        public IEVisualCommunication ImportVisualCommunication { get; }

        /// <summary>Whether the user canceled the import.</summary>
        public bool IsCanceled
        {
            get { return ImportVisualCommunication.IsUserCancelled; }
        }

        /// <summary>Whether the import ran to its end (the screens reload their data then).</summary>
        public bool NeedRefreshData { get; private set; }

        /// <summary>
        /// Runs the import of the task: the import the task names (its id) is loaded, then the wizard is opened on it
        /// (or its treatment is run at once without a wizard).
        /// </summary>
        public void Execute(TaskPVInstance taskPVInstance, object parameters, BusinessResult businessResult)
        {
            ImportParameters importParameters = new ImportParameters();
            Guid importId = taskPVInstance != null && taskPVInstance.TaskPV != null ? taskPVInstance.TaskPV.Id : Guid.Empty;
            if (importId != Guid.Empty)
            {
                BusinessResult loadResult;
                ImportParameters loaded = ServiceProviderHelper<IImportService>.Instance.LoadImportParameter(importId, new IEFilter { DefaultFilterSettings = _filter }, importParameters, out loadResult);
                businessResult.Merge(loadResult);
                if (loaded != null)
                {
                    importParameters = loaded;
                }
            }
            importParameters.IEAssociations = new IEAssociations();

            ImportVisualCommunication.ImportParameters = importParameters;
            ImportVisualCommunication.Steps.Clear();
            ImportVisualCommunication.Steps.AddRange(ImportSteps);
            ImportVisualCommunication.IETreatmentCallback = ImportTreatment;

            if (_withWizard)
            {
                ImportVisualCommunication.StartWizard();
            }
            else
            {
                ImportTreatment(this, new DoWorkEventArgs(parameters));
            }

            NeedRefreshData = !IsCanceled && !ImportVisualCommunication.Report.HasGeneralError;
        }

        /// <summary>
        /// The run of the import (the wizard's wait step): the import chosen is kept as the one last launched for its
        /// concept at the farm level, with the folder of its file (the wizard offers them first next time); the run's
        /// report tells whether it was canceled or failed.
        /// </summary>
        private void ImportTreatment(object sender, DoWorkEventArgs e)
        {
            ImportParameters importParameters = ImportVisualCommunication.ImportParameters;
            ImportVisualCommunication.Report.IsCanceled = ImportVisualCommunication.IsUserCancelled;
            if (ImportVisualCommunication.IsUserCancelled || importParameters == null || importParameters.ImportConcepts == null || importParameters.ImportConcepts.Count == 0)
            {
                return;
            }

            BusinessResult<IESelectedConceptSettings> settings = ServiceProviderHelper<ISettingsService>.Instance.LoadIEConceptSettings(PVContextLevel.Farm, importParameters.ImportConcepts[0].Concept);
            BusinessResult result = settings;
            if (settings.IsSuccess && settings.Value != null)
            {
                settings.Value.LastLaunchId = importParameters.Id;
                string filePath = importParameters.IESettings.FileTransportParameters.FilePath;
                if (!string.IsNullOrEmpty(filePath))
                {
                    settings.Value.Path = System.IO.Path.GetDirectoryName(filePath);
                }
                result = ServiceProviderHelper<ISettingsService>.Instance.SaveIEConceptSettings(settings.Value, PVContextLevel.Farm);
            }
            ImportVisualCommunication.Report.HasGeneralError = !result.IsSuccess;
        }
    }
}
