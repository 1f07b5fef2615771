using System;
using System.Threading;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// The hourglass (wait status) of the client around a long job: StartWait shows it, StopWait hides it once every job
    /// that started it has stopped (calls nest). It is shown through the framework's wait service, which shows nothing
    /// when there is none (silent mode).
    /// </summary>
    public static class Hourglass
    {
        private static int _depth;

        /// <summary>Whether a job keeps the hourglass shown.</summary>
        public static bool IsWaiting => Volatile.Read(ref _depth) > 0;

        public static void StartWait()
        {
            if (Interlocked.Increment(ref _depth) == 1)
                Wait.DefaultWaitService?.EnableWaitStatus();
        }

        public static void StopWait()
        {
            int depth = Interlocked.Decrement(ref _depth);
            if (depth < 0)
            {
                Interlocked.Exchange(ref _depth, 0);
                return;
            }
            if (depth == 0)
                Wait.DefaultWaitService?.DisableWaitStatus();
        }
    }
}
