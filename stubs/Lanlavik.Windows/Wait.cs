// Stand-in for the maker's framework class Lanlavik.Wait: the wait status (busy cursor) of the client while a long job
// runs. The wait service is what shows it; with none (silent mode) nothing is shown.
using System;
using System.Windows.Input;

namespace Lanlavik
{
    public static class Wait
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
    }
}
