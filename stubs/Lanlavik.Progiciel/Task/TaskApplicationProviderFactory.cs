// Stand-in for the maker's framework class Lanlavik.Progiciel.Task.TaskApplicationProviderFactory: the application's provider
// of the task rules (which tasks run on which database version).
namespace Lanlavik.Progiciel.Task
{
    public sealed class TaskApplicationProviderFactory : ProviderFactory<ITaskApplicationProvider>
    {
        public static TaskApplicationProviderFactory Instance { get; } = new TaskApplicationProviderFactory();
    }
}
