/*
 * Reads the third-party entries linked to one action and returns them as flat DTOs. Each DTO
 * carries the third's id and duration, plus a field id taken from the plots of the action's
 * support.
 */
using System;
using Lanlavik.PV.ParcelActivity.Activities.DTOs;
using Lanlavik.PV.ParcelActivity.Activities.DTOEntities;
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.ParcelActivity.Activities;

internal sealed class ActionSupportThirdRepository : Shared.Repositories.ReadRepository<ParcelActivityDbContext, ActionSupportThirdEntity>, IActionSupportThirdRepository
{
    public ActionSupportThirdRepository(ParcelActivityDbContext dbContext) : base(dbContext)
    {
    }

    /// <summary>
    /// The filter and projection run as a single EF Core query, so only the mapped values are read.
    /// An action with no matching rows yields an empty list, not null.
    /// </summary>
    public async Task<IReadOnlyList<ActivityThirdDTO>> GetThirdsAsync(Guid actionId, CancellationToken cancellationToken = default)
    {
        return await DbSet.Where(a => a.ActionId == actionId)
                    .Select(at => new ActivityThirdDTO() 
                    {
                        ThirdId = at.ThirdId,
                        Duration = at.Duration,
                        FieldId = at.ActionSupport.Support.Plots.First().Id
                    })
                    .ToListAsync<ActivityThirdDTO>(cancellationToken);
    }
}
