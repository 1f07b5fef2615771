using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Migration;

namespace Lanlavik.PV.Core.Migration
{
    /// <summary>
    /// The communication between a customer migration run (its engine) and its wizard: the engine hands the wizard the
    /// migration's parameters and the harvest years it can migrate, and leads it through its steps (<see cref="Steps"/>,
    /// shown one after the other by <see cref="NeedDisplayStep"/>); the wizard asks for the next or previous step, reads
    /// the report, and says when the user cancels.
    /// </summary>
    public class CustomerMigrationVisualCommunication
    {
        private int _currentStepIndex = -1;

        /// <summary>Raised when the wizard is to be opened (the engine starts the run).</summary>
        public event EventHandler<EventArgs> NeedWizardStart;

        /// <summary>Raised when the wizard is to show a step (its id).</summary>
        public event EventHandler<StepIdEventArgs> NeedDisplayStep;

        /// <summary>The ids of the steps of the run, in their order.</summary>
        public List<string> Steps { get; } = new List<string> { "BeforeStartingVisualMode", "Welcome", "ApplicationChoice", "FoldersChoice", "DataChoice", "Migration", "Log" };

        /// <summary>The migration's parameters (set by the engine).</summary>
        public CustomerMigrationParameters CustomerMigrationParameters { get; set; }

        /// <summary>The first harvest year the folders chosen can be migrated from (set by the engine).</summary>
        public int StartingHarvestYear { get; set; }

        /// <summary>The last harvest year the folders chosen can be migrated from (set by the engine).</summary>
        public int EndingHarvestYear { get; set; }

        /// <summary>The id of the task log of the run, the report is printed from (set by the engine).</summary>
        public Guid TaskPVLogId { get; set; }

        /// <summary>What the run reports to the wizard's last step.</summary>
        public LogVisualInfos Report { get; set; } = new LogVisualInfos();

        /// <summary>Whether the user canceled the run.</summary>
        public bool IsUserCancelled { get; set; }

        public CustomerMigrationParameters GetCustomerMigrationParameters()
        {
            return CustomerMigrationParameters;
        }

        /// <summary>The first harvest year that can be migrated, in the parameters of the event data.</summary>
        public EventArgs GetStartingHarvestYear()
        {
            return new NeedCustomerMigrationParametersEventArgs { CustomerMigrationParameters = new CustomerMigrationParameters { StartingHarvestYear = StartingHarvestYear } };
        }

        /// <summary>The last harvest year that can be migrated, in the parameters of the event data.</summary>
        public EventArgs GetEndingHarvestYear()
        {
            return new NeedCustomerMigrationParametersEventArgs { CustomerMigrationParameters = new CustomerMigrationParameters { EndingHarvestYear = EndingHarvestYear } };
        }

        public Guid GetTaskPVLogId()
        {
            return TaskPVLogId;
        }

        /// <summary>Opens the wizard (the run starts at its first step).</summary>
        public void StartWizard()
        {
            _currentStepIndex = -1;
            IsUserCancelled = false;
            NeedWizardStart?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Shows the step after the current one.</summary>
        public void NextStep()
        {
            if (_currentStepIndex + 1 < Steps.Count)
            {
                _currentStepIndex++;
                NeedDisplayStep?.Invoke(this, new StepIdEventArgs { MigrationStepId = Steps[_currentStepIndex] });
            }
        }

        /// <summary>The wizard went back to the step named: the run goes on from there.</summary>
        public void PreviousStep(string stepId)
        {
            int index = Steps.IndexOf(stepId);
            if (index >= 0)
            {
                _currentStepIndex = index;
            }
        }

        /// <summary>The user canceled the wizard.</summary>
        public void Cancel()
        {
            IsUserCancelled = true;
        }

        /// <summary>The report of the run (marked canceled when the user canceled it).</summary>
        public LogVisualInfos OnNeedReport()
        {
            Report.IsCanceled = Report.IsCanceled || IsUserCancelled;
            return Report;
        }
    }

    /// <summary>Names the step of the customer migration's wizard to show.</summary>
    public class StepIdEventArgs : EventArgs
    {
        public string MigrationStepId { get; set; }
    }

    /// <summary>The engine's answer to the wizard asking the migration's parameters (the harvest years it can migrate).</summary>
    public class NeedCustomerMigrationParametersEventArgs : EventArgs
    {
        public CustomerMigrationParameters CustomerMigrationParameters { get; set; }
    }
}
