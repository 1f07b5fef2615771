/*
 * Answers a status query for a recalculate Tfi task. It validates the query, then checks the
 * select permission, then reads the task state from the repository. The first step that fails ends
 * the call with its errors, and a missing task becomes a not-found error that carries the task id.
 */
using FluentValidation;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Abstractions;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.States;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.GetStatus;

internal sealed class GetRecalculateTfiTaskStatusQueryHandler(
    IValidator<GetRecalculateTfiTaskStatusQuery> validator,
    IActivityPermissionChecker activityPermissionChecker,
    IRecalculateTfiTaskRepository repository
) : IQueryHandler<GetRecalculateTfiTaskStatusQuery, RecalculateTfiTaskState>
{
    public async Task<Result<RecalculateTfiTaskState>> HandleAsync(GetRecalculateTfiTaskStatusQuery query, CancellationToken cancellationToken = default)
    {
        // Validation runs first, so a malformed query is refused before any permission or
        // repository call.
        var validationResult = await validator.ValidateAsync(query, cancellationToken);
        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        var permissionResult = await activityPermissionChecker.HasPermissionToSelectAsync(cancellationToken);
        if (permissionResult.IsError)
        {
            return permissionResult.Errors;
        }

        var state = await repository.GetRecalculateTfiTaskByIdAsync(query.TaskId, cancellationToken);
        // A null state means no task with that id was returned, and the id is put into the error
        // as a string.
        if (state is null)
        {
            return Error.NotFoundByIdWithGenericalMessage("RecalculateTfiTask", query.TaskId.ToString(), "RECALCULATE_TASK_NOT_FOUND");
        }

        return state;
    }
}
