using Lanlavik.PV.ParcelActivity.Activities.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lanlavik.PV.ParcelActivity.Activities.Configurations;

/// <summary>
/// ActionSupport Entity Type Configuration: the field (support) worked by an action.
/// </summary>
internal sealed class ActionSupportEntityTypeConfiguration : IEntityTypeConfiguration<ActionSupportEntity>
{
    public void Configure(EntityTypeBuilder<ActionSupportEntity> entity)
    {
        // Key in the order the dependent tables use in their foreign keys (SupportId, ActionId, DomainId).
        entity.HasKey(e => new { e.SupportId, e.ActionId, e.DomainId }).IsClustered(false);

        entity.ToTable("ActionSupport", "PV");

        entity.HasIndex(e => new { e.DomainId, e.ActionId, e.SupportId }, "IX_ActionSupport_CU")
            .IsUnique()
            .IsClustered();

        entity.Property(e => e.WorkedSurface).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.Comment).HasMaxLength(2000);

        entity.HasOne(d => d.Action)
            .WithMany(p => p.ActionSupports)
            .HasForeignKey(d => d.ActionId)
            .OnDelete(DeleteBehavior.ClientSetNull);

        entity.HasOne(d => d.Support)
            .WithMany(p => p.ActionSupports)
            .HasForeignKey(d => d.SupportId)
            .OnDelete(DeleteBehavior.ClientSetNull);

        entity.HasOne(d => d.GrowthStage)
            .WithMany(p => p.ActionSupports)
            .HasForeignKey(d => d.GrowthStageId);
    }
}
