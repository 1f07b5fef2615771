// Usings
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lanlavik.PV.ParcelActivity.Activities.Configurations;
/// <summary>
/// ActionSupply Entity Type Configuration
/// </summary>
internal sealed class ActionSupplyEntityTypeConfiguration : IEntityTypeConfiguration<ActionSupplyEntity>
{
    #region Constructors

    /// <summary>
    /// Parameterless and stateless, so model-building code such as ApplyConfigurationsFromAssembly
    /// can create it without arguments.
    /// </summary>
    public ActionSupplyEntityTypeConfiguration()
    {
    }
    #endregion Constructors

    #region EntityTypeBuilders

    /// <summary>
    /// EF Core calls this while building the model; the settings here only describe the table
    /// mapping and the schema that migrations generate.
    /// </summary>
    public void Configure(EntityTypeBuilder<ActionSupplyEntity> entity)
    {
        // Indexes
        entity.HasKey(e => new { e.ActionId, e.SupplyId }).IsClustered(false);

        entity.ToTable("ActionSupply", "PV");

        // Each single-column index is given an explicit name, so migrations emit it under that
        // name and not EF Core's default IX_ naming.
        entity.HasIndex(e => e.EffluentTreatmentId, "FK_ActionSupply_EffluentTreatmentId");
        entity.HasIndex(e => e.FertilizerApplicationMethodId, "FK_ActionSupply_FertilizerApplicationMethodId");
        entity.HasIndex(e => e.ProducerId, "FK_ActionSupply_ProducerId");
        entity.HasIndex(e => e.TreatmentKindId, "FK_ActionSupply_TreatmentKindId");
        entity.HasIndex(e => e.TreatmentOriginId, "FK_ActionSupply_TreatmentOriginId");
        entity.HasIndex(e => e.SupplyId, "Fk_ActionSupply_SupplyId");
        entity.HasIndex(e => e.TargetId, "Fk_ActionSupply_TargetId");

        // The primary key is declared nonclustered, so this index is the table's clustered one and
        // rows are stored ordered by DomainId first, then ActionId and SupplyId.
        entity.HasIndex(e => new { e.DomainId, e.ActionId, e.SupplyId }, "IX_ActionSupply_C")
                    .IsClustered(true);
        
        entity.Property(e => e.Comment).HasMaxLength(2000);

        // decimal(18, 7) keeps 7 fractional and 11 integer digits, so 12345.1234567 is stored
        // exactly.
        entity.Property(e => e.Pmg)
            .HasColumnType("decimal(18, 7)");

        entity.Property(e => e.R10Waste).HasMaxLength(200);
        entity.Property(e => e.TreatmentDate).HasColumnType("date");

        // ClientSetNull gives the database constraint no cascade; deleting an Action only nulls
        // ActionId on dependents the context tracks.
        entity.HasOne(d => d.Action)
            .WithMany(p => p.ActionSupplies)
            .HasForeignKey(d => d.ActionId)
            .OnDelete(DeleteBehavior.ClientSetNull);
    }
    #endregion EntityTypeBuilders
}
