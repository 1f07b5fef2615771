// Stand-in for the maker's framework class Lanlavik.Windows.Controls.WizardControl (assembly IW.Windows): a wizard: its
// pages are shown one after the other, as its manager (a WizardManager) moves from step to step: the page shown is the
// one whose StepId, else whose name, is the current step. Its commands run the manager's next, previous, cancel and
// finish; Finished is raised once the wizard finished or was cancelled.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lanlavik.Windows.Data;

namespace Lanlavik.Windows.Controls
{
    public class WizardControl : TabControl
    {
        public static readonly DependencyProperty ManagerProperty =
            DependencyProperty.Register("Manager", typeof(WizardManager), typeof(WizardControl),
                new PropertyMetadata(null, (d, e) => ((WizardControl)d).OnManagerChanged((WizardManager)e.OldValue, (WizardManager)e.NewValue)));

        public WizardControl()
        {
            NextCommand = new WizardCommand(() => Manager?.CanNext() == true, () => Manager.Next());
            PreviousCommand = new WizardCommand(() => Manager?.CanPrevious() == true, () => Manager.Previous());
            CancelCommand = new WizardCommand(() => Manager?.CanCancel() == true, () =>
            {
                if (Manager.Cancel())
                    Finished?.Invoke(this, new WizardFinishedRoutedEventArgs(true));
            });
            FinishCommand = new WizardCommand(() => Manager != null, () =>
            {
                if (Manager.Finish())
                    Finished?.Invoke(this, new WizardFinishedRoutedEventArgs(false));
            });
        }

        /// <summary>Raised once the wizard finished (IsCanceled false) or was cancelled.</summary>
        public event EventHandler<WizardFinishedRoutedEventArgs> Finished;

        public WizardManager Manager
        {
            get => (WizardManager)GetValue(ManagerProperty);
            set => SetValue(ManagerProperty, value);
        }

        public ICommand NextCommand { get; }

        public ICommand PreviousCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand FinishCommand { get; }

        /// <summary>Shows the page of the current step again and asks the buttons to check their commands.</summary>
        public void RefreshVisual()
        {
            ShowCurrentStep();
            CommandManager.InvalidateRequerySuggested();
        }

        private void OnManagerChanged(WizardManager oldManager, WizardManager newManager)
        {
            if (oldManager != null)
            {
                oldManager.StepChanged -= Manager_StepChanged;
                oldManager.WizardControl = null;
            }
            if (newManager != null)
            {
                newManager.StepChanged += Manager_StepChanged;
                newManager.WizardControl = this;
            }
            ShowCurrentStep();
        }

        private void Manager_StepChanged(object sender, ValueChangedEventArgs e) => RefreshVisual();

        private void ShowCurrentStep()
        {
            string stepId = Manager?.CurrentStepId?.Id;
            if (stepId == null)
                return;
            WizardPage page = Items.OfType<WizardPage>().FirstOrDefault(p => p.StepId?.ToString() == stepId)
                              ?? Items.OfType<WizardPage>().FirstOrDefault(p => p.Name == stepId);
            if (page != null)
                SelectedItem = page;
        }

        private sealed class WizardCommand : ICommand
        {
            private readonly Func<bool> _canExecute;
            private readonly Action _execute;

            public WizardCommand(Func<bool> canExecute, Action execute)
            {
                _canExecute = canExecute;
                _execute = execute;
            }

            public event EventHandler CanExecuteChanged
            {
                add => CommandManager.RequerySuggested += value;
                remove => CommandManager.RequerySuggested -= value;
            }

            public bool CanExecute(object parameter) => _canExecute();

            public void Execute(object parameter) => _execute();
        }
    }

    /// <summary>The wizard ended: finished, or cancelled.</summary>
    public class WizardFinishedRoutedEventArgs : RoutedEventArgs
    {
        public WizardFinishedRoutedEventArgs(bool isCanceled)
        {
            IsCanceled = isCanceled;
        }

        public bool IsCanceled { get; }
    }
}
