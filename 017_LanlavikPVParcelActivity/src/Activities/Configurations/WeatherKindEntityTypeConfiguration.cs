/*
 * Maps weather kinds to the PV_System schema, and requires both a code and a resource id.
 */
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lanlavik.PV.ParcelActivity.Activities.Configurations;

internal sealed class WeatherKindEntityTypeConfiguration :
	IEntityTypeConfiguration<WeatherKindEntity>
{
	public void Configure(EntityTypeBuilder<WeatherKindEntity> entity)
	{
		// No key is declared here, so Entity Framework's convention uses the property named Id as
		// the key.
		entity.ToTable("WeatherKind", "PV_System");
		entity.Property(e => e.Id)
			.ValueGeneratedNever();
		entity.Property(e => e.Code)
			.IsRequired()
			.HasMaxLength(200);
		// IsUnicode(false) stores this column as non-Unicode text limited to 100 characters.
		entity.Property(e => e.ResourceId)
			.IsRequired()
			.HasMaxLength(100)
			.IsUnicode(false);
	}
}
