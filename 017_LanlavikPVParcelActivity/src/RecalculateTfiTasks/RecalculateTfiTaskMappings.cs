/*
 * Registers two Mapster mappings. The first turns a domain task into a database entity, used when
 * adding or updating rows. The second turns an entity into a state object, used for query
 * projections. The payload's four fields are flattened into entity columns on the way in and read
 * back from those columns on the way out.
 */
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.States;
using Mapster;

namespace Lanlavik.PV.ParcelActivity.RecalculateTfiTasks;

internal sealed class RecalculateTfiTaskMappings : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<RecalculateTfiTask, RecalculateTfiTaskEntity>()
        .Map(dest => dest.Id, src => src.Id)
        .Map(dest => dest.HarvestYearId, src => src.Payload.HarvestYearId)
        .Map(dest => dest.FarmId, src => src.Payload.FarmId)
        .Map(dest => dest.UserId, src => src.Payload.UserId)
        .Map(dest => dest.DomainId, src => src.Payload.DomainId)
        .Map(dest => dest.CreatedOnUtc, src => src.CreatedOnUtc)
        .Map(dest => dest.StartedOnUtc, src => src.StartedOnUtc)
        .Map(dest => dest.CompletedOnUtc, src => src.CompletedOnUtc)
        .Map(dest => dest.LockUntilOnUtc, src => src.LockUntilOnUtc)
        .Map(dest => dest.LockInstanceId, src => src.LockInstanceId)
        .Map(dest => dest.Status, src => src.Status)
        .IgnoreNonMapped(false);


        // The repository uses this mapping through ProjectToType, so each source expression here
        // must stay translatable into the database query.
        config.NewConfig<RecalculateTfiTaskEntity, RecalculateTfiTaskState>()
        .Map(dest => dest.Id, src => src.Id)
        .Map(dest => dest.HarvestYearId, src => src.HarvestYearId)
        .Map(dest => dest.FarmId, src => src.FarmId)
        .Map(dest => dest.UserId, src => src.UserId)
        .Map(dest => dest.DomainId, src => src.DomainId)
        .Map(dest => dest.CreatedOnUtc, src => src.CreatedOnUtc)
        .Map(dest => dest.StartedOnUtc, src => src.StartedOnUtc)
        .Map(dest => dest.CompletedOnUtc, src => src.CompletedOnUtc)
        .Map(dest => dest.LockUntilOnUtc, src => src.LockUntilOnUtc)
        .Map(dest => dest.LockInstanceId, src => src.LockInstanceId)
        .Map(dest => dest.Status, src => src.Status)
        .IgnoreNonMapped(false);
    }
}
