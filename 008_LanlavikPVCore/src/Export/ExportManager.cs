using System;
using System.Collections.Generic;
using System.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Import;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Export
{
    /// <summary>
    /// Runs an export (the task of an export): hands the export's parameters to its wizard through the visual
    /// communication, which it opens and leads through its steps (the selection, the missing identifiers, the
    /// parameters, the run, the report); keeps the report of the user's informations of an export and reads its history.
    /// </summary>
    public class ExportManager : ITaskPVManager
    {
        /// <summary>The steps of an export's wizard, in their order.</summary>
        private static readonly string[] ExportSteps = { "SelectedFarm", "MissingSiret", "MissingPacage", "ExportParameter", "WaitExport", "Log" };

        private readonly bool _withWizard;
        private readonly List<Guid> _selectedIds;
        private readonly Concept _selectedConcept;

        /// <param name="withWizard">Whether the export is led by its wizard.</param>
        public ExportManager(bool withWizard)
        {
            _withWizard = withWizard;
            ExportVisualCommunication = new IEVisualCommunication();
        }

        /// <param name="withWizard">Whether the export is led by its wizard.</param>
        /// <param name="selectedIds">The ids of the entities the export is started on.</param>
        /// <param name="selectedConcept">The concept of those entities.</param>
        public ExportManager(bool withWizard, List<Guid> selectedIds, Concept selectedConcept)
            : this(withWizard)
        {
            _selectedIds = selectedIds;
            _selectedConcept = selectedConcept;
        }

        /// <summary>The communication with the export's wizard.</summary>
        public IEVisualCommunication ExportVisualCommunication { get; }

        /// <summary>
        /// Runs the export of the task (its id names the export run): the wizard is opened on it.
        /// </summary>
        public void Execute(TaskPVInstance taskPVInstance, object parameters, BusinessResult businessResult)
        {
            ExportVisualCommunication.ExportParameters = new ExportParameters
            {
                Id = taskPVInstance != null && taskPVInstance.TaskPV != null ? taskPVInstance.TaskPV.Id : Guid.Empty,
                SelectedConcept = _selectedConcept,
                SelectedIds = _selectedIds
            };
            ExportVisualCommunication.Steps.Clear();
            ExportVisualCommunication.Steps.AddRange(ExportSteps);

            if (_withWizard)
            {
                ExportVisualCommunication.StartWizard();
            }
            else if (ExportVisualCommunication.IETreatmentCallback != null)
            {
                ExportVisualCommunication.IETreatmentCallback(this, new DoWorkEventArgs(parameters));
            }
        }

        /// <summary>
        /// Keeps the report of the user's informations of an export of that kind, for the farms of the current selection
        /// and its harvest year, under the history id given (its history is read with it afterwards).
        /// </summary>
        public void StartUserInfoReport(ExportKind exportKind, Guid exportHistoryId)
        {
            List<Guid> farmIds = PVContextManager.DefaultFilterSettings == null ? new List<Guid>() : PVContextManager.DefaultFilterSettings.FarmIds;
            Guid harvestYearId = PVContextManager.DefaultFilterSettings == null ? Guid.Empty : PVContextManager.DefaultFilterSettings.HarvestYearId;
            ServiceProviderHelper<IExportService>.Instance.SaveUserInfoReport(farmIds, exportKind, harvestYearId, exportHistoryId, null);
        }

        /// <summary>
        /// The history of the export kept under that id (null when none).
        /// </summary>
        public static Lanlavik.PV.Common.Export.ExportHistory LoadExportHistory(Guid exportHistoryId)
        {
            return ServiceProviderHelper<IExportService>.Instance.LoadExportHistory(exportHistoryId, null).Value;
        }
    }
}
