/*
 * Maps the TFI result entity to the PV.ActionSupportSupplyTfi table with EF Core. It defines a
 * four-column composite key, several lookup indexes, column types and lengths, and a one-to-one
 * link back to its action-support-supply row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Lanlavik.PV.ParcelActivity.Activities.Models;


namespace Lanlavik.PV.ParcelActivity.Activities.Configurations;

internal sealed class ActionSupportSupplyTfiEntityTypeConfiguration : IEntityTypeConfiguration<ActionSupportSupplyTfiEntity>
{
    public void Configure(EntityTypeBuilder<ActionSupportSupplyTfiEntity> entity)
    {
        // The primary key is nonclustered because the clustered index is the unique
        // IX_ActionSupportSupplyTfi_CU below, which covers the same four columns but leads with
        // DomainId.
        entity.HasKey(e => new { e.ActionId, e.DomainId, e.SupportId, e.SupplyId })
            .IsClustered(false);

        entity.ToTable("ActionSupportSupplyTfi", "PV");

        entity.HasIndex(e => new { e.DomainId, e.SupplyId, e.SupportId, e.ActionId }, "FK_ActionSupportSupplyTfi_DomainId_SupplyId_SupportId_ActionId");

        entity.HasIndex(e => new { e.DomainId, e.ActionId, e.SupportId, e.SupplyId }, "IX_ActionSupportSupplyTfi_CU")
            .IsUnique()
            .IsClustered();

        entity.HasIndex(e => new { e.DomainId, e.SegmentCode, e.WarningCode }, "IX_ActionSupportSupplyTfi_DomainId_SegmentCode_WarningCode");

        entity.HasIndex(e => e.SupportId, "IX_ActionSupportSupplyTfi_SupportId");

        entity.Property(e => e.ComputedValue).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.ReferentialDose).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.SegmentCode).HasMaxLength(40);
        entity.Property(e => e.TfiComputedStateId).HasColumnType("int");
        entity.Property(e => e.TfiId).HasMaxLength(40);
        entity.Property(e => e.UnitCode).HasMaxLength(40);
        entity.Property(e => e.WarningCode).HasMaxLength(40);

        // EF pairs these four properties with the principal's key by position. ClientSetNull means
        // EF clears the link only on tracked dependents, and the database applies no cascade.
        entity.HasOne(d => d.ActionSupportSupply).WithOne(p => p.ActionSupportSupplyTfi)
            .HasForeignKey<ActionSupportSupplyTfiEntity>(d => new { d.ActionId, d.SupportId, d.SupplyId, d.DomainId })
            .OnDelete(DeleteBehavior.ClientSetNull);
    }
}
