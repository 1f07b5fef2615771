/*
 * Maps support-third rows to table PV.ActionSupport_Third. The mapping uses a non-clustered
 * composite key of action, support, third and domain ids, two decimal(18, 7) columns, and a
 * many-to-one link to the action support.
 */
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lanlavik.PV.ParcelActivity.Activities.Configurations;

/// <summary>
/// ActionSupport_Third Entity Type Configuration: the third (farm labour, contractor) working on an action support.
/// </summary>
internal sealed class ActionSupportThirdEntityTypeConfiguration : IEntityTypeConfiguration<ActionSupportThirdEntity>
{
    public void Configure(EntityTypeBuilder<ActionSupportThirdEntity> entity)
    {
        entity.HasKey(e => new { e.ActionId, e.SupportId, e.ThirdId, e.DomainId }).IsClustered(false);

        entity.ToTable("ActionSupport_Third", "PV");

        entity.Property(e => e.Duration).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.Quantity).HasColumnType("decimal(18, 7)");

        // With ClientSetNull the database does not cascade deletes, so
        // ActivityServiceAdapter.RemoveChildren deletes these rows itself before removing their
        // support.
        entity.HasOne(d => d.ActionSupport)
            .WithMany(p => p.ActionSupportThirds)
            .HasForeignKey(d => new { d.SupportId, d.ActionId, d.DomainId })
            .OnDelete(DeleteBehavior.ClientSetNull);
    }
}
