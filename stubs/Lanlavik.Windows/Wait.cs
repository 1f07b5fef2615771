// Stand-in for the maker's framework class Lanlavik.Wait: the wait status (busy cursor) of the client while a long job
// runs. The wait service is what shows it; with none (silent mode) nothing is shown. An instance is one wait of a job
// counted in steps (its status text, its position out of its step count, whether the user asked to cancel it).
using System;
using System.Windows.Input;

namespace Lanlavik
{
    public class Wait : IDisposable
    {
        /// <summary>What shows the wait status; null shows nothing.</summary>
        public static Action<bool> DefaultWaitService { get; set; } = busy => Mouse.OverrideCursor = busy ? Cursors.Wait : null;

        /// <summary>Shows the wait status until the dispatcher is idle again.</summary>
        public static void ShowWaitStatus()
        {
            Action<bool> service = DefaultWaitService;
            if (service == null)
                return;

            var dispatcher = System.Windows.Threading.Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
            if (dispatcher == null)
                return;

            service(true);
            dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() => service(false)));
        }

        private static int _enabledCount;

        /// <summary>Shows the wait status until as many <see cref="DisableWaitStatus"/> calls have been made.</summary>
        public static void EnableWaitStatus()
        {
            if (_enabledCount++ == 0)
                DefaultWaitService?.Invoke(true);
        }

        /// <summary>Ends an <see cref="EnableWaitStatus"/>; the last one ends the wait status.</summary>
        public static void DisableWaitStatus()
        {
            if (_enabledCount == 0)
                return;
            if (--_enabledCount == 0)
                DefaultWaitService?.Invoke(false);
        }

        private bool _cancelRequested;

        /// <summary>A wait not started yet (see <see cref="Start"/>).</summary>
        public Wait()
        {
        }

        /// <summary>A wait of so many steps, started at once with its status text (and its progress bar unless told not to).</summary>
        public Wait(int stepCount, object status, bool showProgressBar = true)
        {
            ShowProgressBar = showProgressBar;
            Start(showProgressBar ? WaitDialogMode.Progress : WaitDialogMode.Indeterminate, WaitOptions.None, stepCount, string.Empty, status);
        }

        /// <summary>Whether the wait is shown (between <see cref="Start"/> and <see cref="Stop"/>).</summary>
        public bool Active { get; private set; }

        public WaitDialogMode Mode { get; private set; }

        public WaitOptions Options { get; private set; }

        public bool ShowProgressBar { get; private set; } = true;

        public string Title { get; set; }

        /// <summary>The text shown with the wait.</summary>
        public object Status { get; set; }

        /// <summary>How many steps the job counts.</summary>
        public int StepCount { get; private set; }

        /// <summary>How many steps are done (never past <see cref="StepCount"/> when one is given).</summary>
        public int Position { get; set; }

        /// <summary>Shows the wait of a job of so many steps.</summary>
        public void Start(WaitDialogMode mode, WaitOptions options, int stepCount, string title, object status)
        {
            Mode = mode;
            Options = options;
            StepCount = stepCount;
            Title = title;
            Status = status;
            Position = 0;
            _cancelRequested = false;
            if (!Active)
            {
                Active = true;
                EnableWaitStatus();
            }
        }

        /// <summary>Moves the position on by so many steps.</summary>
        public void Progress(int count)
        {
            Position = StepCount > 0 ? System.Math.Min(StepCount, Position + count) : Position + count;
        }

        /// <summary>Moves the position on by one step.</summary>
        public void ProgressOne() => Progress(1);

        /// <summary>Asks the job to stop (the wait's cancel button).</summary>
        public void Cancel() => _cancelRequested = true;

        /// <summary>Whether the user asked the job to stop.</summary>
        public bool CheckCancel() => _cancelRequested;

        /// <summary>Ends the wait.</summary>
        public void Stop()
        {
            if (!Active)
                return;
            Active = false;
            DisableWaitStatus();
        }

        public void Dispose()
        {
            Stop();
            GC.SuppressFinalize(this);
        }
    }
}
