using Lanlavik.PV.ParcelActivity.Activities.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lanlavik.PV.ParcelActivity.Activities.Configurations;

/// <summary>
/// ActionSupport_Harvest Entity Type Configuration: a harvest done on an action support.
/// </summary>
internal sealed class ActionSupportHarvestEntityTypeConfiguration : IEntityTypeConfiguration<ActionSupportHarvestEntity>
{
    public void Configure(EntityTypeBuilder<ActionSupportHarvestEntity> entity)
    {
        // Key in the order ActionSupport_HarvestMovement uses in its foreign key.
        entity.HasKey(e => new { e.ActionId, e.SupportId, e.HarvestId, e.DomainId }).IsClustered(false);

        entity.ToTable("ActionSupport_Harvest", "PV");

        entity.HasOne(d => d.ActionSupport)
            .WithMany(p => p.ActionSupportHarvests)
            .HasForeignKey(d => new { d.SupportId, d.ActionId, d.DomainId })
            .OnDelete(DeleteBehavior.ClientSetNull);
    }
}
