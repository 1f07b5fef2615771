// Usings
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lanlavik.PV.ParcelActivity.Activities.Configurations;
/// <summary>
/// ActionSupply_SupplyBatchNumber Entity Type Configuration
/// </summary>
internal sealed class ActionSupplySupplyBatchNumberEntityTypeConfiguration : IEntityTypeConfiguration<ActionSupplySupplyBatchNumberEntity>
{
    #region Constructors

    public ActionSupplySupplyBatchNumberEntityTypeConfiguration()
    {
    }
    #endregion Constructors

    #region EntityTypeBuilders

    /// <summary>
    /// The key puts DomainId ahead of ActionId and SupplyId and is not marked nonclustered, so on
    /// SQL Server it stays the clustered index and rows are ordered by domain.
    /// </summary>
    public void Configure(EntityTypeBuilder<ActionSupplySupplyBatchNumberEntity> entity)
    {
        entity.HasKey(e => new { e.DomainId, e.ActionId, e.SupplyId, e.SupplyBatchNumberId });

        entity.ToTable("ActionSupply_SupplyBatchNumber", "PV");

        entity.HasIndex(e => e.SupplyBatchNumberId, "FK_ActionSupply_SupplyBatchNumber_SupplyBatchNumberId");

        // SupplyId comes first here, so lookups by supply alone can seek on this index while it
        // still covers both foreign-key columns.
        entity.HasIndex(e => new { e.SupplyId, e.ActionId }, "FK_ActionSupply_SupplyBatchNumber_SupplyId_ActionId");

        // Rows join to ActionSupply on ActionId and SupplyId only, matching that entity's
        // two-column key, so DomainId takes no part in the join; ClientSetNull means the database
        // does not cascade deletes.
        entity.HasOne(assbn => assbn.ActionSupply)
            .WithMany(aSu => aSu.ActionSupplySupplyBatchNumbers)
            .HasForeignKey(assbn => new { assbn.ActionId, assbn.SupplyId })
            .OnDelete(DeleteBehavior.ClientSetNull);
    }
    #endregion EntityTypeBuilders
}
