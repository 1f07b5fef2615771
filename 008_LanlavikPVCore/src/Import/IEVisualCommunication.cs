using System;
using System.Collections.Generic;
using System.ComponentModel;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// The communication between an import or export run (its engine, the import or export manager) and its wizard: the
    /// engine hands the wizard its parameters, the associations to make, the steps to go through and the treatment the
    /// wait step runs; the wizard asks for the next or previous step, reads what it shows, and says when the user
    /// cancels. The steps are those of <see cref="Steps"/>, shown one after the other (<see cref="NeedDisplayStep"/>).
    /// </summary>
    public class IEVisualCommunication
    {
        private DoWorkEventHandler _ieTreatmentCallback;
        private DoWorkEventHandler _diagnosisTreatmentCallback;
        private int _currentStepIndex = -1;

        /// <summary>Raised when the wizard is to be opened (the engine starts the run).</summary>
        public event EventHandler NeedWizardStart;

        /// <summary>Raised when the wizard is to show a step (its id).</summary>
        public event EventHandler<StepIdEventArgs> NeedDisplayStep;

        /// <summary>Raised when the engine's treatment (<see cref="IETreatmentCallback"/>) is replaced.</summary>
        public event EventHandler IETreatmentCallbackChanged;

        /// <summary>Raised when the engine's diagnosis treatment (<see cref="DiagnosisTreatmentCallback"/>) is replaced.</summary>
        public event EventHandler DiagnosisTreatmentCallbackChanged;

        /// <summary>Raised when the engine asks the wizard the save level of the secondary objects it imports.</summary>
        public event EventHandler<NeedSaveLevelSecondaryObjectEventArgs> NeedSaveLevelSecondaryObject;

        /// <summary>Raised when the engine asks the wizard the sheet the objects are imported in.</summary>
        public event EventHandler<NeedActiveSheetIdEventArgs> NeedActiveSheetId;

        /// <summary>The ids of the steps of the run, in their order (set by the engine).</summary>
        public List<string> Steps { get; } = new List<string>();

        /// <summary>The import's parameters (set by the engine).</summary>
        public ImportParameters ImportParameters { get; set; }

        /// <summary>The export's parameters (set by the engine).</summary>
        public ExportParameters ExportParameters { get; set; }

        /// <summary>The recognitions to associate, by concept (set by the engine as it reads the file).</summary>
        public Dictionary<Concept, object> IEAssociations { get; } = new Dictionary<Concept, object>();

        /// <summary>The columns of the DBF file read.</summary>
        public List<string> DBFColumns { get; set; } = new List<string>();

        /// <summary>The geometry type of the objects of the file read.</summary>
        public GeometryType GeometryTypeManaged { get; set; }

        /// <summary>Whether the file read is a package (several files).</summary>
        public bool IsReadingPackage { get; set; }

        /// <summary>Whether the run is a specific one.</summary>
        public bool IsSpecific { get; set; }

        /// <summary>Whether the export names the third it is sent to.</summary>
        public bool IsRecipientThirdDisplayed { get; set; }

        /// <summary>The accounting parameters of the Bellatro converter.</summary>
        public BellatroComptaParameters BellatroComptaParameters { get; set; }

        /// <summary>The farms exported.</summary>
        public List<FarmInfoExport> FarmInfos { get; set; } = new List<FarmInfoExport>();

        /// <summary>The kind of object the user chose to import the objects as.</summary>
        public ObjectBusinessKind ObjectBusinessKindUser { get; private set; }

        /// <summary>What the run reports to the wizard's last step.</summary>
        public LogVisualInfos Report { get; set; } = new LogVisualInfos();

        /// <summary>Whether the user canceled the run.</summary>
        public bool IsUserCancelled { get; set; }

        /// <summary>The engine's treatment, run by the wizard's wait step.</summary>
        public DoWorkEventHandler IETreatmentCallback
        {
            get { return _ieTreatmentCallback; }
            set
            {
                _ieTreatmentCallback = value;
                IETreatmentCallbackChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The engine's diagnosis treatment, run by the wizard's diagnosis wait step.</summary>
        public DoWorkEventHandler DiagnosisTreatmentCallback
        {
            get { return _diagnosisTreatmentCallback; }
            set
            {
                _diagnosisTreatmentCallback = value;
                DiagnosisTreatmentCallbackChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Opens the wizard (the run starts at its first step).</summary>
        public void StartWizard()
        {
            _currentStepIndex = -1;
            NeedWizardStart?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Shows the step after the current one (nothing after the last).</summary>
        public void NextStep()
        {
            if (_currentStepIndex + 1 < Steps.Count)
            {
                _currentStepIndex++;
                NeedDisplayStep?.Invoke(this, new StepIdEventArgs { StepId = Steps[_currentStepIndex] });
            }
        }

        /// <summary>Shows the step before the one given (nothing before the first).</summary>
        public void PreviousStep(string stepId)
        {
            int index = Steps.IndexOf(stepId);
            if (index > 0)
            {
                _currentStepIndex = index - 1;
                NeedDisplayStep?.Invoke(this, new StepIdEventArgs { StepId = Steps[_currentStepIndex] });
            }
        }

        /// <summary>The user canceled the wizard.</summary>
        public void WizardCanceled()
        {
            IsUserCancelled = true;
        }

        /// <summary>The save level of the secondary objects, as the wizard answers.</summary>
        public RightLinkLevel GetSaveLevelSecondaryObject()
        {
            var e = new NeedSaveLevelSecondaryObjectEventArgs();
            NeedSaveLevelSecondaryObject?.Invoke(this, e);
            return e.SaveLevel;
        }

        /// <summary>The sheet the objects are imported in, as the wizard answers.</summary>
        public Guid GetActiveSheetId()
        {
            var e = new NeedActiveSheetIdEventArgs();
            NeedActiveSheetId?.Invoke(this, e);
            return e.ActiveSheetId;
        }

        public ImportParameters GetImportParameters()
        {
            return ImportParameters;
        }

        public ExportParameters GetExportParameters()
        {
            return ExportParameters;
        }

        /// <summary>The recognitions of the concept to associate (null when the file holds none).</summary>
        public dynamic GetIEAssociation(Concept concept)
        {
            object association;
            return IEAssociations.TryGetValue(concept, out association) ? association : null;
        }

        public List<string> GetDBFColumns()
        {
            return DBFColumns;
        }

        public GeometryType GetGeometryTypeManaged()
        {
            return GeometryTypeManaged;
        }

        public bool GetIsReadingPackage()
        {
            return IsReadingPackage;
        }

        public bool GetIsSpecific()
        {
            return IsSpecific;
        }

        public bool DisplayRecipientThird()
        {
            return IsRecipientThirdDisplayed;
        }

        public BellatroComptaParameters GetBellatroComptaParameters()
        {
            return BellatroComptaParameters;
        }

        public List<FarmInfoExport> GetFarmInfos()
        {
            return FarmInfos;
        }

        /// <summary>The user chose the kind of object to import the objects as.</summary>
        public void UpdateObjectBusinessKindUser(ObjectBusinessKind objectBusinessKind)
        {
            ObjectBusinessKindUser = objectBusinessKind;
        }

        /// <summary>What the run reports, for the wizard's last step (canceled when the user canceled).</summary>
        public LogVisualInfos OnNeedReport()
        {
            Report.IsCanceled = Report.IsCanceled || IsUserCancelled;
            return Report;
        }
    }

    /// <summary>The engine asks the save level of the secondary objects it imports.</summary>
    public class NeedSaveLevelSecondaryObjectEventArgs : EventArgs
    {
        public RightLinkLevel SaveLevel { get; set; }
    }

    /// <summary>The engine asks the sheet the objects are imported in.</summary>
    public class NeedActiveSheetIdEventArgs : EventArgs
    {
        public Guid ActiveSheetId { get; set; }
    }
}
