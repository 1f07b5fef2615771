using System;
using System.ComponentModel;
using Lanlavik.PV.Common.Farmtrack;

namespace Lanlavik.PV.Core.Farmtrack
{
    /// <summary>
    /// The communication between the Farmtrack import (its manager) and its wizard: the manager hands the wizard the
    /// import's parameters and the download it runs, and leads it through its steps (<see cref="FarmtrackImportStep"/>:
    /// the parameters, the download, its end); the wizard asks for the next step or cancels.
    /// </summary>
    public class FarmtrackImportVisualCommunication
    {
        private static readonly string[] Steps = { FarmtrackImportStep.GetParameter, FarmtrackImportStep.ImportData, FarmtrackImportStep.WaitData };

        private DoWorkEventHandler _farmtrackImportTreatmentCallback;
        private int _currentStepIndex = -1;

        /// <summary>Raised when the wizard is to be opened.</summary>
        public event EventHandler NeedWizardStart;

        /// <summary>Raised when the wizard is to close (the steps are over, or the user canceled).</summary>
        public event EventHandler NeedWizardStop;

        /// <summary>Raised when the wizard is to show a step.</summary>
        public event EventHandler<StepIdEventArgs> NeedDisplayStep;

        /// <summary>Raised when the download run by the wizard's wait is replaced.</summary>
        public event EventHandler FarmtrackImportTreatmentCallbackChanged;

        /// <summary>The parameters of the import (the farm, the harvest year, the dates...).</summary>
        public FarmtrackImportParam FarmtrackImportParameters { get; set; }

        /// <summary>Whether the user canceled the import.</summary>
        public bool IsCanceled { get; private set; }

        /// <summary>The download, run by the wizard's wait.</summary>
        public DoWorkEventHandler FarmtrackImportTreatmentCallback
        {
            get { return _farmtrackImportTreatmentCallback; }
            set
            {
                _farmtrackImportTreatmentCallback = value;
                FarmtrackImportTreatmentCallbackChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public FarmtrackImportParam GetFarmtrackImportParameters()
        {
            return FarmtrackImportParameters;
        }

        /// <summary>Opens the wizard (the import starts at its first step).</summary>
        public void StartWizard()
        {
            _currentStepIndex = -1;
            IsCanceled = false;
            NeedWizardStart?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Shows the step after the current one; after the last, closes the wizard.</summary>
        public void NextStep()
        {
            if (_currentStepIndex + 1 < Steps.Length)
            {
                _currentStepIndex++;
                NeedDisplayStep?.Invoke(this, new StepIdEventArgs { FarmtrackImportStepId = Steps[_currentStepIndex] });
            }
            else
            {
                NeedWizardStop?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>The user canceled the wizard.</summary>
        public void Cancel()
        {
            IsCanceled = true;
        }
    }

    /// <summary>Names the step of the Farmtrack import's wizard to show (a <see cref="FarmtrackImportStep"/>).</summary>
    public class StepIdEventArgs : EventArgs
    {
        public string FarmtrackImportStepId { get; set; }
    }
}
