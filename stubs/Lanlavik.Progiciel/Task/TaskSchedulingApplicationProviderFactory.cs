// Stand-in for the maker's framework class Lanlavik.Progiciel.Task.TaskSchedulingApplicationProviderFactory: the application's
// provider of the scheduling of its tasks.
namespace Lanlavik.Progiciel.Task
{
    public sealed class TaskSchedulingApplicationProviderFactory : ProviderFactory<ITaskSchedulingApplicationProvider>
    {
        public static TaskSchedulingApplicationProviderFactory Instance { get; } = new TaskSchedulingApplicationProviderFactory();
    }
}
