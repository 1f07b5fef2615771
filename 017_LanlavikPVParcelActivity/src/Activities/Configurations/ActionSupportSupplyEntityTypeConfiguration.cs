// Usings
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lanlavik.PV.ParcelActivity.Activities.Configurations;
/// <summary>
/// ActionSupport_Supply Entity Type Configuration
/// </summary>
internal sealed class ActionSupportSupplyEntityTypeConfiguration : IEntityTypeConfiguration<ActionSupportSupplyEntity>
{
    #region Constructors

    /// <summary>
    /// Parameterless and stateless, so model building can create it without arguments.
    /// </summary>
    public ActionSupportSupplyEntityTypeConfiguration()
    {
    }
    #endregion Constructors

    #region EntityTypeBuilders

    /// <summary>
    /// The key holds the same four columns as the unique clustered index below but is itself
    /// nonclustered, so physical row order comes from that index.
    /// </summary>
    public void Configure(EntityTypeBuilder<ActionSupportSupplyEntity> entity)
    {
        // Indexes
        entity.HasKey(e => new { e.ActionId, e.SupportId, e.SupplyId, e.DomainId }).IsClustered(false);

        entity.ToTable("ActionSupport_Supply", "PV");

        entity.HasIndex(e => e.SupplyId, "FK_ActionSupport_Supply_SupplyId");

        // Same column order as the foreign key to ActionSupport at the end of Configure; that
        // relation sets no OnDelete, so EF Core's convention picks the delete behaviour from
        // whether the foreign key is required.
        entity.HasIndex(e => new { e.SupportId, e.ActionId, e.DomainId }, "FK_ActionSupport_Supply_SupportId_ActionId_DomainId");

        // Pairs ActionId with SupplyId, the two columns that form ActionSupply's key, for lookups
        // by that pair.
        entity.HasIndex(e => new { e.ActionId, e.SupplyId }, "IX_ActionSupport_Supply_ActionId_SupplyId");

        // Clustered and unique, so rows are stored by domain, then action, support and supply, and
        // a repeated combination is rejected.
        entity.HasIndex(e => new { e.DomainId, e.ActionId, e.SupportId, e.SupplyId }, "IX_ActionSupport_Supply_CU")
            .IsUnique()
            .IsClustered();

        // Leads with DomainId and SupplyId, so every support row that uses one supply within a
        // domain can be found by a seek.
        entity.HasIndex(e => new { e.DomainId, e.SupplyId, e.SupportId, e.ActionId }, "IX_ActionSupport_Supply_DomainId_SupplyId_SupportId_ActionId")
            .IsUnique();

        // Serves filters on domain and support that name neither action nor supply.
        entity.HasIndex(e => new { e.DomainId, e.SupportId }, "IX_ActionSupport_Supply_DomainId_SupportId");

        // Every numeric column in this entity uses decimal(18, 7): 11 integer and 7 fractional
        // digits, so a dose of 42.5 is stored as 42.5000000, and a value with more than 11 integer
        // digits does not fit the column.
        entity.Property(e => e.ActionMineralIntakeDoseCa)
                    .HasColumnType("decimal(18, 7)");

              entity.Property(e => e.ActionMineralIntakeDoseK)
                    .HasColumnType("decimal(18, 7)");

              entity.Property(e => e.ActionMineralIntakeDoseMG)
                    .HasColumnType("decimal(18, 7)");

              entity.Property(e => e.ActionMineralIntakeDoseN)
                    .HasColumnType("decimal(18, 7)");

              // The mineral set covers six nutrients, Ca, K, MG, N, P and S; the organic set that
              // follows repeats the same six, one column for each.
              entity.Property(e => e.ActionMineralIntakeDoseP)
                    .HasColumnType("decimal(18, 7)");

              entity.Property(e => e.ActionMineralIntakeDoseS)
                    .HasColumnType("decimal(18, 7)");

              entity.Property(e => e.ActionOrganicIntakeDoseCa)
                    .HasColumnType("decimal(18, 7)");

              entity.Property(e => e.ActionOrganicIntakeDoseK)
                    .HasColumnType("decimal(18, 7)");

              entity.Property(e => e.ActionOrganicIntakeDoseMG)
                    .HasColumnType("decimal(18, 7)");

              entity.Property(e => e.ActionOrganicIntakeDoseN)
                    .HasColumnType("decimal(18, 7)");

              entity.Property(e => e.ActionOrganicIntakeDoseP)
                    .HasColumnType("decimal(18, 7)");

              entity.Property(e => e.ActionOrganicIntakeDoseS)
                    .HasColumnType("decimal(18, 7)");

        // The properties from here to the end are kept in alphabetical order, not grouped by
        // nutrient.
        entity.Property(e => e.AutumnAppCoeffUse)
                    .HasColumnType("decimal(18, 7)");

        entity.Property(e => e.FertilizerCaContent)
                    .HasColumnType("decimal(18, 7)");

              // The equivalence coefficients again cover the same six nutrients, each getting the
              // same precision as the doses.
              entity.Property(e => e.FertilizerEquivalenceCoeffCa)
                    .HasColumnType("decimal(18, 7)");

              entity.Property(e => e.FertilizerEquivalenceCoeffK)
                    .HasColumnType("decimal(18, 7)");

              entity.Property(e => e.FertilizerEquivalenceCoeffMG)
                    .HasColumnType("decimal(18, 7)");

              entity.Property(e => e.FertilizerEquivalenceCoeffN)
                    .HasColumnType("decimal(18, 7)");

              entity.Property(e => e.FertilizerEquivalenceCoeffP)
                    .HasColumnType("decimal(18, 7)");

              entity.Property(e => e.FertilizerEquivalenceCoeffS)
                    .HasColumnType("decimal(18, 7)");

        // The fertilizer content columns pick up again after the equivalence coefficients;
        // together with FertilizerCaContent above they complete the six nutrients.
        entity.Property(e => e.FertilizerKContent)
                    .HasColumnType("decimal(18, 7)");

        entity.Property(e => e.FertilizerMGContent)
                    .HasColumnType("decimal(18, 7)");

        entity.Property(e => e.FertilizerNContent)
                    .HasColumnType("decimal(18, 7)");

        entity.Property(e => e.FertilizerPContent)
                    .HasColumnType("decimal(18, 7)");

        entity.Property(e => e.FertilizerSContent)
                    .HasColumnType("decimal(18, 7)");

        // Unlike the per-nutrient groups, this winter value and the coefficients that follow exist
        // for one nutrient or use only.
        entity.Property(e => e.IntakeDoseBeforeWinterN)
                    .HasColumnType("decimal(18, 7)");

        entity.Property(e => e.NeutralizingContentCa)
                    .HasColumnType("decimal(18, 7)");

        // Quantity shares the same fixed precision, so amounts round to 7 decimal places when
        // saved.
        entity.Property(e => e.Quantity)
                    .HasColumnType("decimal(18, 7)");

        entity.Property(e => e.RemainsAfterWinterCoef)
                    .HasColumnType("decimal(18, 7)");

        // The last property mapping; the relation to ActionSupport that follows has no column
        // settings of its own.
        entity.Property(e => e.UseApparentCoeffN)
                    .HasColumnType("decimal(18, 7)");

        // Relations :
        entity.HasOne(ass => ass.ActionSupport)
            .WithMany(asu => asu.ActionSupportSupplies)
            .HasForeignKey(ass => new { ass.SupportId, ass.ActionId, ass.DomainId });
    }
    #endregion EntityTypeBuilders
}
