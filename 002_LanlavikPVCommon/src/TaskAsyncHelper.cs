using System;
using System.Threading.Tasks;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Runs an asynchronous call to its end from synchronous code: the call is started on the thread pool (not on the
    /// caller's context, so a UI thread that waits does not deadlock) and its result is waited for. A failure of the
    /// call comes out as an <see cref="AggregateException"/>.
    /// </summary>
    public static class TaskAsyncHelper
    {
        public static T RunAsync<T>(Func<Task<T>> call)
        {
            return System.Threading.Tasks.Task.Run(call).Result;
        }
    }
}
