// Usings
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lanlavik.PV.ParcelActivity.Activities.Configurations;

/// <summary>
/// ActionSupport_Equipment Entity Type Configuration
/// </summary>
internal sealed class ActionSupportEquipmentEntityTypeConfiguration : IEntityTypeConfiguration<ActionSupportEquipmentEntity>
{
    #region Constructors

    /// <summary>
    /// Parameterless and stateless, so it can be created without arguments during model building.
    /// </summary>
    public ActionSupportEquipmentEntityTypeConfiguration()
    {
    }
    #endregion Constructors

    #region EntityTypeBuilders

    /// <summary>
    /// The four-column primary key is nonclustered; the unique clustered index further down orders
    /// the stored rows.
    /// </summary>
    public void Configure(EntityTypeBuilder<ActionSupportEquipmentEntity> entity)
    {
        // Indexes
        entity.HasKey(e => new { e.ActionId, e.SupportId, e.EquipmentId, e.DomainId }).IsClustered(false);

        entity.ToTable("ActionSupport_Equipment", "PV");

        entity.HasIndex(e => e.EquipmentId, "FK_ActionSupport_Equipment_EquipmentId");

        // The column order SupportId, ActionId, DomainId matches the composite foreign key to
        // ActionSupport declared at the end of Configure.
        entity.HasIndex(e => new { e.SupportId, e.ActionId, e.DomainId }, "FK_ActionSupport_Equipment_SupportId_ActionId_DomainId");

        // Covers the same four columns as the key but starts with DomainId, so the rows of one
        // domain sit together; IsUnique repeats the key's uniqueness in this order.
        entity.HasIndex(e => new { e.DomainId, e.ActionId, e.SupportId, e.EquipmentId }, "IX_ActionSupport_Equipment_CU")
            .IsUnique()
            .IsClustered();

        // Also unique over the same columns, but led by DomainId and EquipmentId, so finding every
        // action that used one piece of equipment in a domain is a seek, not a scan.
        entity.HasIndex(e => new { e.DomainId, e.EquipmentId, e.SupportId, e.ActionId }, "IX_ActionSupport_Equipment_DomainId_EquipmentId_SupportId_ActionId")
            .IsUnique();

        // Serves queries that filter on a domain and support together without naming action or
        // equipment.
        entity.HasIndex(e => new { e.DomainId, e.SupportId }, "IX_ActionSupport_Equipment_DomainId_SupportId");

        // Seven fractional digits allow a duration of 1.2500000, with at most 11 integer digits.
        entity.Property(e => e.Duration)
                    .HasColumnType("decimal(18, 7)");

              // Relations :
        entity.HasOne(d => d.ActionSupport)
            .WithMany(p => p.ActionSupportEquipments)
            .HasForeignKey(d => new { d.SupportId, d.ActionId, d.DomainId })
            .OnDelete(DeleteBehavior.ClientSetNull);
    }
    #endregion EntityTypeBuilders
}
