using System;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Core.Import;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// The communication between the organism mobility (its manager) and its wizard: the manager hands the wizard the farm
    /// groups offered and the synchronisation basket, and leads it through its steps (the choice of the farm groups); the
    /// wizard asks for the next step or cancels.
    /// </summary>
    public class OrganismMobilityVisualCommunication
    {
        /// <summary>The id of the step where the user puts the farm groups to synchronise in the basket.</summary>
        public const string FarmGroupsSelectionStep = "FarmGroupsSelection";

        private static readonly string[] Steps = { FarmGroupsSelectionStep };

        private int _currentStepIndex = -1;

        /// <summary>Raised when the wizard is to be opened.</summary>
        public event EventHandler NeedWizardStart;

        /// <summary>Raised when the wizard is to close (the steps are over).</summary>
        public event EventHandler NeedWizardStop;

        /// <summary>Raised when the wizard is to show a step.</summary>
        public event EventHandler<StepIdEventArgs> NeedDisplayStep;

        /// <summary>The farm groups offered and those of the synchronisation basket.</summary>
        public WizardOrganismMobilityEntity WizardOrganismMobilityEntity { get; set; } = new WizardOrganismMobilityEntity();

        /// <summary>Whether the user canceled the wizard.</summary>
        public bool IsCanceled { get; private set; }

        /// <summary>Opens the wizard (at its first step).</summary>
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
                NeedDisplayStep?.Invoke(this, new StepIdEventArgs { StepId = Steps[_currentStepIndex] });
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
}
