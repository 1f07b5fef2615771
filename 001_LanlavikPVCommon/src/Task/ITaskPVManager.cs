using Lanlavik.Data;
using Lanlavik.PV.Common.Task;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>
    /// Interface for task manager implementation(each task has a manager)
    /// </summary>
    public interface ITaskPVManager
    {
        /// <summary>
        /// execute the task from a managername, using parameters
        /// </summary>
        /// <param name="taskPVInstance">Details of the task</param>
        /// <param name="parameters">Arguments used to run the task</param>
        /// <param name="businessResult">Would contains every messages returned by the task</param>
        void Execute(TaskPVInstance taskPVInstance, object parameters, BusinessResult businessResult);
    }
}
