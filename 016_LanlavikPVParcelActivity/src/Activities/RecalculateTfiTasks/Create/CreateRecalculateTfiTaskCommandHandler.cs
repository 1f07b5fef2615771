/*
 * Creates a recalculate-TFI task for a command, or reuses one that already exists. The command is
 * validated first, then the caller's select permission is checked, then a payload is built from
 * the harvest year, farm, domain and user. That payload is used to look for an existing locked
 * task. If none is found, a new task is stored with a fresh lock instance id and saved. A created
 * event carrying that task and lock id is then published.
 */
using FluentValidation;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Abstractions;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Abstractions;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.ValueObjects;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.Events;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Create;

internal sealed class CreateRecalculateTfiTaskCommandHandler(
    IValidator<CreateRecalculateTfiTaskCommand> validator,
    IActivityPermissionChecker   activityPermissionChecker,
    IParcelActivityUnitOfWork    unitOfWork,
    IRecalculateTfiTaskRepository repository,
    IRecalculateTfiTaskCreatedPublisher    publisher)
    : ICommandHandler<CreateRecalculateTfiTaskCommand, Guid>
{
    public async Task<Result<Guid>> HandleAsync(
        CreateRecalculateTfiTaskCommand command,
        CancellationToken               cancellationToken = default)
    {
        // Validation, permission and payload failures each return their errors early, so nothing
        // is stored or published when any of them fails.
        var validationResult = await validator.ValidateAsync(command, cancellationToken);
        if (!validationResult.IsValid)
        {
            return validationResult.ToErrors();
        }

        var permissionResult = await activityPermissionChecker.HasPermissionToSelectAsync(cancellationToken);

        if (permissionResult.IsError)
        {
            return permissionResult.Errors;
        }

        var payloadResult = RecalculateTfiTaskPayload.Create(command.HarvestYearId,command.FarmId, command.DomainId, command.UserId);
        if (payloadResult.IsError)
        {
            return payloadResult.Errors;
        }
        
        // The lookup is given the current UTC time and includeUserId false, so the user is not
        // part of the match; when a task is returned, its id is handed back and no new task or
        // event is produced.
        var existingTask = await repository.GetLockRecalculateTfiTaskByPayloadAsync(
            payloadResult.Value, DateTime.UtcNow, includeUserId: false, cancellationToken);
        if (existingTask is not null)
        {
           return existingTask.Id;
        }

        var lockInstanceId = Guid.NewGuid();
        
        var task = RecalculateTfiTask.Create(
            payload:    payloadResult.Value,
            lockInstanceId: lockInstanceId);

        await repository.AddRecalculateTfiTaskAsync(task, cancellationToken);

        // Changes are saved before the event is built and published, so the event goes out only
        // after the task has been persisted; if saving throws, nothing is published.
        await unitOfWork.SaveChangesAsync(cancellationToken);

        // The event reuses the same lockInstanceId given to the task, and it also carries the data
        // set label, which is not part of the payload.
        var evt = RecalculateTfiTaskCreatedEvent.Create(task.Id, lockInstanceId, command.DomainId, command.DataSetLabel,command.UserId);
        await publisher.PublishAsync(evt, cancellationToken);

        return task.Id;
    }
}
