/*
 * Declares execution of a task by id for an instance id, returning a Result.
 */
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Abstractions;

public interface IRecalculateTfiTaskRunner
{
    Task<Result> ExecuteAsync(Guid taskId, Guid instanceId, CancellationToken cancellationToken);
}
