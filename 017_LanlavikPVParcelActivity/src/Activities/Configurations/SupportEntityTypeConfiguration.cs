/*
 * Maps supports to the PV.Support table, with the primary key on Id left nonclustered. A unique
 * index on domain and Id is clustered instead.
 */
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lanlavik.PV.ParcelActivity.Activities.Configurations;

internal sealed class SupportEntityTypeConfiguration : IEntityTypeConfiguration<SupportEntity>
{
	public void Configure(EntityTypeBuilder<SupportEntity> entity)
	{
		entity.HasKey(e => e.Id)
			.IsClustered(false);
		entity.ToTable("Support", "PV");
		entity.HasIndex(e => new { e.DomainId, e.Id }, "IX_Support_CU")
			.IsUnique()
			.IsClustered();
		// Ids are supplied by the caller, not generated by the database.
		entity.Property(e => e.Id)
			.ValueGeneratedNever();
	}
}
