// Stand-in for the maker's framework contract Lanlavik.Progiciel.Task.ITaskManagerService: the task manager's service as the
// clients call it (the status of the queued tasks); TaskManagerService implements it.
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Task;

namespace Lanlavik.Progiciel.Task
{
    public interface ITaskManagerService
    {
        BusinessResult<QueueTaskStatus> GetQueueTaskStatus(Guid queueTaskId);

        BusinessResult<Guid> AddTaskInQueue(AddTaskInQueueParameters parameters);

        BusinessResult UpdateQueueTaskStatus(Guid queueTaskId, QueueTaskStatus status);

        BusinessResult UpdateQueueTasksStatus(IEnumerable<Guid> queueTasksIds, QueueTaskStatus status);

        BusinessResult UpdateQueueTasksStatus(IEnumerable<Guid> queueTasksIds, QueueTaskStatus status, string updateCause);
    }
}
