// Stand-in for the maker's framework class Lanlavik.TaskAsyncHelper: runs an asynchronous call to its end from code that
// is not asynchronous (a screen's command), on a pool thread so that the screen's synchronization context does not
// block its continuation.
using System;
using System.Threading.Tasks;

namespace Lanlavik
{
    public static class TaskAsyncHelper
    {
        /// <summary>Runs the call and gives its result (an exception of the call is thrown as it is).</summary>
        public static T RunAsync<T>(Func<Task<T>> function)
        {
            return Task.Run(function).GetAwaiter().GetResult();
        }
    }
}
