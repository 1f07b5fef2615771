// Stand-in for the maker's framework class Lanlavik.Wait: the wait status (busy cursor) and progress of the client while a
// long job runs, through the wait service that shows it (DefaultWaitService; with none, silent mode, nothing is shown).
// An instance is one wait with its steps: started on creation (or by Start), ended by Stop or Dispose.
using System;

namespace Lanlavik
{
    public class Wait : IDisposable
    {
        /// <summary>What shows the wait status and progress; null shows nothing.</summary>
        public static IWaitService DefaultWaitService { get; set; } = new WaitService();

        /// <summary>Shows the wait status until the dispatcher is idle again.</summary>
        public static void ShowWaitStatus() => DefaultWaitService?.ShowWaitStatus();

        /// <summary>Shows the wait status until as many <see cref="DisableWaitStatus"/> calls have been made.</summary>
        public static void EnableWaitStatus() => DefaultWaitService?.EnableWaitStatus();

        /// <summary>Ends an <see cref="EnableWaitStatus"/>; the last one ends the wait status.</summary>
        public static void DisableWaitStatus() => DefaultWaitService?.DisableWaitStatus();

        private readonly IWaitService _service;

        /// <summary>The service that shows the wait (the default one when the wait was made).</summary>
        public IWaitService WaitService => _service;
        private bool _started;

        /// <summary>A wait not started yet (see <see cref="Start"/>), on the default wait service.</summary>
        public Wait()
        {
            _service = DefaultWaitService;
        }

        /// <summary>A wait of stepCount steps started at once with that status (with no progress bar when showProgressBar is false: the wait status alone).</summary>
        public Wait(int stepCount, object status, bool showProgressBar = true)
            : this()
        {
            if (showProgressBar)
            {
                _service?.Start(WaitDialogMode.Standard, WaitOptions.None, stepCount, string.Empty, status);
                _started = true;
            }
            else
            {
                _service?.EnableWaitStatus();
            }
        }

        /// <summary>Starts the wait: maximumStep steps, under that title, with that status.</summary>
        public void Start(WaitOptions options, int maximumStep, string title, object status)
        {
            _service?.Start(WaitDialogMode.Standard, options, maximumStep, title, status);
            _started = true;
        }

        /// <summary>Starts the wait shown in that mode: maximumStep steps, under that title, with that status.</summary>
        public void Start(WaitDialogMode mode, WaitOptions options, int maximumStep, string title, object status)
        {
            _service?.Start(mode, options, maximumStep, title, status);
            _started = true;
        }

        /// <summary>Whether this wait is under way (started and not stopped).</summary>
        public bool Active => _started;

        /// <summary>Moves on one step.</summary>
        public void ProgressOne() => _service?.ProgressOne();

        /// <summary>Ends the wait.</summary>
        public void Stop()
        {
            if (_started)
            {
                _started = false;
                _service?.Stop();
            }
        }

        /// <summary>What the wait tells the user.</summary>
        public object Status
        {
            get => _service?.Status;
            set
            {
                if (_service != null)
                    _service.Status = value;
            }
        }

        /// <summary>The steps done.</summary>
        public int Position
        {
            get => _service?.Position ?? 0;
            set
            {
                if (_service != null)
                    _service.Position = value;
            }
        }

        /// <summary>Moves on count steps.</summary>
        public void Progress(int count) => _service?.Progress(count);

        /// <summary>Whether the user asked to stop the job.</summary>
        public bool CheckCancel() => _service?.CheckCancel() ?? false;

        public void Dispose()
        {
            if (_started)
            {
                Stop();
            }
            else
            {
                _service?.DisableWaitStatus();
            }
            GC.SuppressFinalize(this);
        }
    }
}
