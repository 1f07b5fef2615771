// Stand-in for the maker's framework's default wait service: the busy cursor while a wait is under way, the progress and
// status kept as the job sets them. It shows no dialog, so the user cannot ask to stop the job.
using System;
using System.Windows.Input;

namespace Lanlavik
{
    public class WaitService : IWaitService
    {
        private int _statusCount;
        private int _position;

        public bool Active => Deep > 0;

        public int Deep { get; private set; }

        public int Position
        {
            get => _position;
            set => _position = Math.Max(0, Math.Min(value, MaximumStep == 0 ? value : MaximumStep));
        }

        public int MaximumStep { get; private set; }

        public object Status { get; set; }

        public void Start(WaitDialogMode mode, WaitOptions options, int maximumStep, string title, object status)
        {
            if (Deep++ == 0)
            {
                MaximumStep = Math.Max(0, maximumStep);
                _position = 0;
                SetBusy(true);
            }
            Status = status;
        }

        public void Stop()
        {
            if (Deep == 0)
                return;
            if (--Deep == 0)
            {
                MaximumStep = 0;
                _position = 0;
                Status = null;
                if (_statusCount == 0)
                    SetBusy(false);
            }
        }

        public void Progress(int count) => Position = _position + count;

        /// <summary>Whether the wait shows no progress (its steps are not counted, only that the job runs).</summary>
        public bool IsIndeterminated { get; set; }

        /// <summary>Moves the progress to that step.</summary>
        public void ProgressTo(int position) => Position = position;

        public void ProgressOne() => Progress(1);

        public bool CheckCancel() => false;

        public void EnableWaitStatus()
        {
            if (_statusCount++ == 0 && Deep == 0)
                SetBusy(true);
        }

        public void DisableWaitStatus()
        {
            if (_statusCount == 0)
                return;
            if (--_statusCount == 0 && Deep == 0)
                SetBusy(false);
        }

        public void ShowWaitStatus()
        {
            var dispatcher = System.Windows.Threading.Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
            if (dispatcher == null)
                return;
            SetBusy(true);
            dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                if (Deep == 0 && _statusCount == 0)
                    SetBusy(false);
            }));
        }

        private static void SetBusy(bool busy)
        {
            if (System.Windows.Application.Current != null)
                Mouse.OverrideCursor = busy ? Cursors.Wait : null;
        }
    }
}
