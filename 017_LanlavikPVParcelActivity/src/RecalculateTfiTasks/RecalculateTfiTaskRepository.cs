/*
 * Stores and reads recalculation tasks through the EF Core context. Domain tasks are converted to
 * entities with the Mapster mappings, and rows are projected straight into state objects. Add and
 * update only change what the context tracks; they reach the database when the context's changes
 * are saved.
 */
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Abstractions;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.States;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.ValueObjects;
using Mapster;
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.ParcelActivity.RecalculateTfiTasks;

internal sealed class RecalculateTfiTaskRepository : IRecalculateTfiTaskRepository
{
    private ParcelActivityDbContext _dbContext;
    private MapsterMapper.IMapper _mapper;

    public RecalculateTfiTaskRepository(ParcelActivityDbContext dbContext,
        MapsterMapper.IMapper mapper)
    {
        _dbContext = dbContext;
        _mapper = mapper;
    }

    public Task<RecalculateTfiTaskState?> GetRecalculateTfiTaskByIdAsync(Guid taskId,
        CancellationToken cancellationToken = default)
    {
        return _dbContext.RecalculateTfiTasks
        .Where(t => t.Id == taskId)
        .ProjectToType<RecalculateTfiTaskState>(_mapper.Config)
        .FirstOrDefaultAsync(cancellationToken);
    }

    public Task<RecalculateTfiTaskState?> GetLockRecalculateTfiTaskByPayloadAsync(RecalculateTfiTaskPayload payload,
        DateTime lockReferenceOnUtc,
        bool includeUserId = false,
        CancellationToken cancellationToken = default)
    {
        // Matches tasks with the same harvest year, farm and domain whose lock lasts past the
        // reference time. With a reference of 10:00, a lock until 10:05 matches, while one until
        // 09:59, or a null lock, does not.
        var query = _dbContext.RecalculateTfiTasks.Where(t => t.HarvestYearId == payload.HarvestYearId &&
            t.FarmId == payload.FarmId &&
            t.DomainId == payload.DomainId &&
            t.LockUntilOnUtc > lockReferenceOnUtc);

        // Filtering by user is off by default, so a lock held for any user is found.
        if (includeUserId)
        {
            query = query.Where(t => t.UserId == payload.UserId);
        }

        return query.ProjectToType<RecalculateTfiTaskState>(_mapper.Config).FirstOrDefaultAsync(cancellationToken);
    }

    public Task AddRecalculateTfiTaskAsync(RecalculateTfiTask recalculateTfiTask,
        CancellationToken cancellationToken = default)
    {
        var newEntity = _mapper.Map<RecalculateTfiTaskEntity>(recalculateTfiTask);
        _dbContext.RecalculateTfiTasks.Add(newEntity);
        return Task.CompletedTask;
    }

    public async Task UpdateRecalculateTfiTaskAsync(RecalculateTfiTask recalculateTfiTask, CancellationToken cancellationToken = default)
    {
        // FindAsync checks entities the context already tracks before it queries. When no row has
        // the id, the update does nothing.
        var entity = await _dbContext.RecalculateTfiTasks.FindAsync(new object[] { recalculateTfiTask.Id }, cancellationToken);
        if (entity != null)
        {
            // Mapping into the tracked entity lets change tracking mark the changed columns as
            // modified.
            _mapper.Map(recalculateTfiTask, entity);
        }
    }
}
