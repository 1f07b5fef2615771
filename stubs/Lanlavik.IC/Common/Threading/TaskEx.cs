// Stand-in for the maker's framework class Lanlavik.IC.Common.Threading.TaskEx: task helpers.
using System.Threading.Tasks;

namespace Lanlavik.IC.Common.Threading
{
    public static class TaskEx
    {
        /// <summary>A task already completed.</summary>
        public static Task Completed() => Task.CompletedTask;
    }
}
