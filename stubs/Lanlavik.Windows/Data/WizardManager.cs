// Stand-in for the maker's framework class Lanlavik.Windows.Data.WizardManager: the steps of a wizard. The screen moves it
// to a step (GotoStep); the wizard's buttons ask it whether next, previous, cancel and finish may run (the Can*Execute
// handlers answer, false when none does) and run them (the *Executed events); Previous goes back to the step before;
// finishing marks it finished; Stop ends it where it is.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Lanlavik.Windows.Data
{
    public class WizardManager : INotifyPropertyChanged
    {
        private readonly Stack<WizardStep> _previousSteps = new Stack<WizardStep>();
        private WizardStep _currentStep;

        public event EventHandler<WizardCanExecuteEventArgs> CanNextExecute;

        public event EventHandler<WizardCanExecuteEventArgs> CanPreviousExecute;

        public event EventHandler<WizardCanExecuteEventArgs> CanCancelExecute;

        public event EventHandler<WizardCanExecuteEventArgs> CanFinishExecute;

        public event EventHandler NextExecuted;

        public event EventHandler AfterPrevious;

        /// <summary>Raised before a cancel; setting Cancel stops it.</summary>
        public event CancelEventHandler PreviewCancelExecuted;

        public event EventHandler<WizardFinishEventArgs> CancelExecuted;

        public event EventHandler<WizardFinishEventArgs> FinishExecuted;

        /// <summary>Raised when the current step changes (old and new WizardStep).</summary>
        public event EventHandler<ValueChangedEventArgs> StepChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public WizardStep CurrentStep
        {
            get => _currentStep;
            private set
            {
                WizardStep old = _currentStep;
                _currentStep = value;
                StepChanged?.Invoke(this, new ValueChangedEventArgs(old, value));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentStep)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentStepId)));
            }
        }

        public WizardStepId CurrentStepId => _currentStep?.Id;

        /// <summary>Whether the wizard finished (a finish not cancelled).</summary>
        public bool IsFinished { get; private set; }

        /// <summary>Whether the wizard was stopped.</summary>
        public bool IsStopped { get; private set; }

        /// <summary>The wizard control showing the steps (set by the control bound to the manager).</summary>
        public object WizardControl { get; set; }

        /// <summary>Moves to the step, remembering the current one for Previous.</summary>
        public void GotoStep(WizardStepId stepId)
        {
            GotoStep(stepId, true);
        }

        /// <summary>Moves to the step; the current one is remembered for Previous only when asked (a wait step shown
        /// again and again keeps the back stack as it is).</summary>
        public void GotoStep(WizardStepId stepId, bool addToHistory)
        {
            if (addToHistory && _currentStep != null)
                _previousSteps.Push(_currentStep);
            CurrentStep = new WizardStep(stepId);
        }

        public bool CanNext() => Ask(CanNextExecute);

        public bool CanPrevious() => _previousSteps.Count > 0 && Ask(CanPreviousExecute);

        public bool CanCancel() => Ask(CanCancelExecute);

        public bool CanFinish() => Ask(CanFinishExecute);

        /// <summary>Runs next: the handlers move the wizard to the step they choose.</summary>
        public void Next()
        {
            if (CanNext())
                NextExecuted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Goes back to the step before.</summary>
        public void Previous()
        {
            if (!CanPrevious())
                return;
            CurrentStep = _previousSteps.Pop();
            AfterPrevious?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Cancels the wizard unless a PreviewCancelExecuted handler stops it; false when it was not cancelled.</summary>
        public bool Cancel()
        {
            if (!CanCancel())
                return false;
            var preview = new CancelEventArgs();
            PreviewCancelExecuted?.Invoke(this, preview);
            if (preview.Cancel)
                return false;
            IsStopped = true;
            CancelExecuted?.Invoke(this, new WizardFinishEventArgs());
            return true;
        }

        /// <summary>Finishes the wizard unless a FinishExecuted handler cancels it; false when it did not finish.</summary>
        public bool Finish()
        {
            if (!IsFinished && !CanFinish())
                return false;
            var e = new WizardFinishEventArgs();
            FinishExecuted?.Invoke(this, e);
            if (e.Cancel)
                return false;
            IsFinished = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFinished)));
            return true;
        }

        /// <summary>Ends the wizard where it is: it is finished, and finish may run.</summary>
        public void Stop()
        {
            IsStopped = true;
            IsFinished = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFinished)));
        }

        private bool Ask(EventHandler<WizardCanExecuteEventArgs> handlers)
        {
            var e = new WizardCanExecuteEventArgs();
            handlers?.Invoke(this, e);
            return e.CanExecute;
        }
    }
}
