using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>
    /// Launches the PV tasks on the client: each task has a manager (<see cref="ITaskPVManager"/>), registered by the
    /// application for the task's id or for its kind (the one of its id first); the launcher makes the task's manager
    /// and runs the task with it, with the parameters given, and returns what the task reported.
    /// </summary>
    public static class TaskPVLauncherManager
    {
        private static readonly Dictionary<Guid, Func<ITaskPVManager>> _managersByTask = new Dictionary<Guid, Func<ITaskPVManager>>();

        private static readonly Dictionary<TaskPVKind, Func<ITaskPVManager>> _managersByKind = new Dictionary<TaskPVKind, Func<ITaskPVManager>>();

        /// <summary>
        /// Registers the manager that runs the task of that id (replacing the one registered before).
        /// </summary>
        public static void RegisterManager(Guid taskPVId, Func<ITaskPVManager> createManager)
        {
            _managersByTask[taskPVId] = createManager;
        }

        /// <summary>
        /// Registers the manager that runs the tasks of that kind (replacing the one registered before).
        /// </summary>
        public static void RegisterManager(TaskPVKind kind, Func<ITaskPVManager> createManager)
        {
            _managersByKind[kind] = createManager;
        }

        /// <summary>
        /// Runs the task of that id at once, with the parameters given (the task is read from the server).
        /// </summary>
        public static BusinessResult ExecuteTaskPV(Guid taskPVId, TaskPVParameters parameters)
        {
            BusinessResult businessResult = new BusinessResult();
            TaskPV taskPV = LoadTaskPV(taskPVId, businessResult);
            return taskPV == null ? businessResult : ExecuteTaskPVInstance(taskPVId, Guid.Empty, new TaskPVInstance { TaskPV = taskPV }, TaskPVExecutionKind.Exec, parameters);
        }

        /// <summary>
        /// Runs the task of that id put in the queue (its entry given), as the execution kind given says, without
        /// parameters of its own (the task is read from the server).
        /// </summary>
        public static BusinessResult ExecuteTaskPVInstance(Guid taskPVId, Guid taskInQueueId, TaskPVExecutionKind executionKind)
        {
            BusinessResult businessResult = new BusinessResult();
            TaskPV taskPV = LoadTaskPV(taskPVId, businessResult);
            return taskPV == null ? businessResult : ExecuteTaskPVInstance(taskPVId, taskInQueueId, new TaskPVInstance { TaskPV = taskPV }, executionKind, null);
        }

        /// <summary>
        /// Runs the task instance given with the manager of its task, as the execution kind given says: the task's id
        /// and queue entry are those given when they are not empty (else the instance's own), and the task's manager
        /// receives the parameters given. An instance whose task has no manager is not run (an error says so).
        /// </summary>
        public static BusinessResult ExecuteTaskPVInstance(Guid taskPVId, Guid taskInQueueId, TaskPVInstance taskPVInstance, TaskPVExecutionKind executionKind, object parameters)
        {
            BusinessResult businessResult = new BusinessResult();
            if (taskPVId != Guid.Empty)
            {
                taskPVInstance.TaskPV.Id = taskPVId;
            }
            if (taskInQueueId != Guid.Empty)
            {
                taskPVInstance.TaskQueueId = taskInQueueId;
            }
            taskPVInstance.TaskPV.ExecutionKind = executionKind;

            Func<ITaskPVManager> createManager;
            if (!_managersByTask.TryGetValue(taskPVInstance.TaskPV.Id, out createManager) && !_managersByKind.TryGetValue(taskPVInstance.TaskPV.Kind, out createManager))
            {
                businessResult.AddError(0, "Common.Task.TaskPVLauncherManager.NoManager", new object[] { taskPVInstance.TaskPV.Name ?? taskPVInstance.TaskPV.Id.ToString() });
                return businessResult;
            }

            createManager().Execute(taskPVInstance, parameters, businessResult);
            return businessResult;
        }

        /// <summary>
        /// The task of that id, read from the server; null (the result saying why) when it is not found.
        /// </summary>
        private static TaskPV LoadTaskPV(Guid taskPVId, BusinessResult businessResult)
        {
            BusinessResult<TaskPV> taskPV = ServiceProviderHelper<ITaskPVManagerService>.Instance.GetTaskPV(taskPVId);
            businessResult.Merge(taskPV);
            if (taskPV.IsSuccess && taskPV.Value == null)
            {
                businessResult.AddError(0, "Common.Task.TaskPVLauncherManager.UnknownTask", new object[] { taskPVId });
            }
            return taskPV.IsSuccess ? taskPV.Value : null;
        }
    }
}
