using System;
using System.ComponentModel;
using System.Windows;

namespace Lanlavik.PV.Common.Wizard
{
    /// <summary>
    /// The wait step of a wizard (import, export, migration, raster tiles...): runs the wizard's treatment
    /// (<see cref="UniqueTreatmentCallback"/>, given <see cref="ArgumentTreatmentCallback"/>) in the background while a
    /// gauge shows its progress (<see cref="Position"/> out of 100 and <see cref="Label"/>, or an indeterminate wait), lets the
    /// user cancel it (<see cref="IsCanceled"/>, confirmed with <see cref="MessageCancel"/>) and tells when it is over
    /// (<see cref="TreatmentFinished"/>).
    /// </summary>
    public class WizardWaitManager : INotifyPropertyChanged, IDisposable
    {
        private BackgroundWorker _worker;
        private bool _isCanceled;
        private bool _isFinished;
        private bool _isWaitIndeterminate;
        private double _position;
        private string _label;
        private Visibility _visibilityButtonCancel = Visibility.Visible;

        /// <summary>The treatment run in the background by <see cref="Start"/>.</summary>
        public DoWorkEventHandler UniqueTreatmentCallback { get; set; }

        /// <summary>The argument the treatment is given (DoWorkEventArgs.Argument).</summary>
        public object ArgumentTreatmentCallback { get; set; }

        /// <summary>Whether the gauge follows the progress the treatment reports (ReportProgress) by itself.</summary>
        public bool IsAutomatic { get; set; } = true;

        /// <summary>Whether the gauge's position is set from the treatment's reported progress (see <see cref="IsAutomatic"/>).</summary>
        public bool IsPositionAuto
        {
            get { return IsAutomatic; }
            set { IsAutomatic = value; }
        }

        /// <summary>Whether the wait shows no progress (the treatment cannot measure it).</summary>
        public bool IsWaitIndeterminate
        {
            get { return _isWaitIndeterminate; }
            set { _isWaitIndeterminate = value; OnPropertyChanged(nameof(IsWaitIndeterminate)); }
        }

        /// <summary>The gauge's position, from 0 to 100.</summary>
        public double Position
        {
            get { return _position; }
            set { _position = value; OnPropertyChanged(nameof(Position)); }
        }

        /// <summary>The text shown with the gauge.</summary>
        public string Label
        {
            get { return _label; }
            set { _label = value; OnPropertyChanged(nameof(Label)); }
        }

        /// <summary>The question asked before the treatment is cancelled.</summary>
        public string MessageCancel { get; set; }

        /// <summary>Whether the cancel button is shown.</summary>
        public Visibility VisibilityButtonCancel
        {
            get { return _visibilityButtonCancel; }
            set { _visibilityButtonCancel = value; OnPropertyChanged(nameof(VisibilityButtonCancel)); }
        }

        /// <summary>Whether the user cancelled the treatment; setting it asks the running treatment to stop.</summary>
        public bool IsCanceled
        {
            get { return _isCanceled; }
            set
            {
                if (_isCanceled == value)
                    return;
                _isCanceled = value;
                if (value && _worker != null && _worker.IsBusy)
                    _worker.CancelAsync();
                OnPropertyChanged(nameof(IsCanceled));
                IsCancelledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Whether the last treatment started has ended.</summary>
        public bool IsFinished
        {
            get { return _isFinished; }
            private set { _isFinished = value; OnPropertyChanged(nameof(IsFinished)); }
        }

        /// <summary>The treatment has ended (done, failed or cancelled).</summary>
        public event EventHandler<EventArgs> TreatmentFinished;

        /// <summary><see cref="IsCanceled"/> changed.</summary>
        public event EventHandler<EventArgs> IsCancelledChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Runs the treatment in the background from a gauge at 0; does nothing while one runs.</summary>
        public void Start()
        {
            if (_worker != null && _worker.IsBusy)
                return;
            ReleaseWorker();
            _isCanceled = false;
            IsFinished = false;
            Position = 0;
            _worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            if (UniqueTreatmentCallback != null)
                _worker.DoWork += UniqueTreatmentCallback;
            _worker.ProgressChanged += Worker_ProgressChanged;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            _worker.RunWorkerAsync(ArgumentTreatmentCallback);
        }

        /// <summary>Asks the running treatment to stop and ends the wait.</summary>
        public void Stop()
        {
            if (_worker != null && _worker.IsBusy)
                _worker.CancelAsync();
            ReleaseWorker();
            IsFinished = true;
        }

        public void Dispose()
        {
            Stop();
            GC.SuppressFinalize(this);
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (IsAutomatic && !IsWaitIndeterminate)
                Position = e.ProgressPercentage;
            if (e.UserState is string label)
                Label = label;
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!ReferenceEquals(sender, _worker))
                return;
            if (!IsWaitIndeterminate && !e.Cancelled && e.Error == null)
                Position = 100;
            IsFinished = true;
            TreatmentFinished?.Invoke(this, EventArgs.Empty);
        }

        private void ReleaseWorker()
        {
            if (_worker == null)
                return;
            if (UniqueTreatmentCallback != null)
                _worker.DoWork -= UniqueTreatmentCallback;
            _worker.ProgressChanged -= Worker_ProgressChanged;
            _worker.RunWorkerCompleted -= Worker_RunWorkerCompleted;
            _worker.Dispose();
            _worker = null;
        }

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
