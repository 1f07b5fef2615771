/*
 * Maps growth stages to the PV.GrowthStage table, with a nonclustered key, a clustered unique
 * index on domain and Id, and named lookup indexes. It also links each stage to a parent stage
 * through NationalId.
 */
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lanlavik.PV.ParcelActivity.Activities.Configurations;

internal sealed class GrowthStageEntityTypeConfiguration : IEntityTypeConfiguration<GrowthStageEntity>
{
	public void Configure(EntityTypeBuilder<GrowthStageEntity> entity)
	{
		entity.HasKey(e => e.Id)
			.IsClustered(false);
		entity.ToTable("GrowthStage", "PV");
		entity.HasIndex(e => e.NationalId, "Fk_GrowthStage_NationalId");
		entity.HasIndex(e => new { e.DomainId, e.Id }, "IX_GrowthStage_CU")
			.IsUnique()
			.IsClustered();
		entity.HasIndex(e => new { e.DomainId, e.BotanicalSpeciesId, e.Id }, "IX_GrowthStage_DomainId_BotanicalSpeciesId_Id");
		// Within one domain and botanical species, each name may appear only once. The same name
		// can still repeat in another species or another domain.
		entity.HasIndex(e => new { e.DomainId, e.BotanicalSpeciesId, e.Name }, "IX_GrowthStage_DomainId_BotanicalSpeciesId_Name").IsUnique();
		entity.HasIndex(e => new { e.DomainId, e.Name, e.Id }, "IX_GrowthStage_DomainId_Name_Id");
		entity.HasIndex(e => new { e.DomainId, e.NationalId, e.Id }, "IX_GrowthStage_DomainId_NationalId_Id");
		entity.Property(e => e.Id)
			.ValueGeneratedNever();
		entity.Property(e => e.Code)
			.HasMaxLength(200);
		entity.Property(e => e.Name)
			.IsRequired()
			.HasMaxLength(200);
		entity.Property(e => e.SIEXCode)
			.HasMaxLength(40);
		// NationalId is a foreign key to another growth stage. A stage therefore points to its
		// parent, and the parent lists the stage among its children.
		entity.HasOne(d => d.ParentGrowthStage)
			.WithMany(p => p.ChildGrowthStages)
			.HasForeignKey(d => d.NationalId);
	}
}
