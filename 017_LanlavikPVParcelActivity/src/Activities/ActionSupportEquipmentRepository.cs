/*
 * Reads the equipment rows recorded for one action and projects each into a DTO with its equipment
 * id, duration and the id of one plot of the related support. Entity Framework Core runs the query
 * asynchronously.
 */
using Lanlavik.PV.ParcelActivity.Activities.DTOs;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Lanlavik.PV.Shared.Repositories;
using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.ParcelActivity.Activities
{
    /// <summary>
    /// Repository for Support equipment
    /// </summary>
    internal sealed class ActionSupportEquipmentRepository(ParcelActivityDbContext dbContext) : ReadRepository<ParcelActivityDbContext, ActionSupportEquipmentEntity>(dbContext), IActionSupportEquipmentRepository
    {
        public Task<ActivityEquipmentDTO[]> GetEquipmentsAsync(Guid actionId, CancellationToken cancellationToken = default)
        {
            // Returns an empty array when the action has no equipment rows. FieldId takes the
            // first plot the database returns, because the query applies no ordering.
            return DbSet.Where(e => e.ActionId == actionId)
              .Select(e => new ActivityEquipmentDTO
              {
                  EquipmentId = e.EquipmentId,
                  Duration = e.Duration,
                  FieldId = e.ActionSupport.Support.Plots.First().Id
              })
              .ToArrayAsync(cancellationToken);
        }
    }
}
