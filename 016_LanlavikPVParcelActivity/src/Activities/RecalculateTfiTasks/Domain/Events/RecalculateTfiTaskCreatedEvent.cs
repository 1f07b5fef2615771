/*
 * Carries the identifiers of a newly created recalculate TFI task as an immutable domain event.
 * Callers can build it only through Create, which takes the task, instance, domain, data set label
 * and user, and assigns the event its own ID.
 */
using Lanlavik.PV.Shared.DomainEvents;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.Events;

public sealed record RecalculateTfiTaskCreatedEvent : IDomainEvent
{
    public Guid TaskId { get; }
    public Guid InstanceId { get; }
    public int DomainId { get; }
    public string DataSetLabel { get; }
    public Guid UserId { get; }
    public Guid EventId { get; }

    /// <summary>
    /// The constructor is private, so every instance passes through Create and gets an event ID.
    /// </summary>
    private RecalculateTfiTaskCreatedEvent(
        Guid taskId,
        Guid instanceId,
        int domainId,
        string dataSetLabel,
        Guid userId,
        Guid eventId)
    {
        TaskId = taskId;
        InstanceId = instanceId;
        DomainId = domainId;
        DataSetLabel = dataSetLabel;
        UserId = userId;
        EventId = eventId;
    }

    /// <summary>
    /// A supplied eventId is kept as given; when it is null, each call gets a fresh ID from
    /// Guid.NewGuid.
    /// </summary>
    public static RecalculateTfiTaskCreatedEvent Create(
        Guid taskId,
        Guid instanceId,
        int domainId,
        string dataSetLabel,
        Guid userId,
        Guid? eventId = null)
    {
        return new RecalculateTfiTaskCreatedEvent(
            taskId,
            instanceId,
            domainId,
            dataSetLabel,
            userId,
            eventId ?? Guid.NewGuid());
    }
}
