/*
 * Maps action weather to table PV.ActionWeather as a one-to-one child of an action. It is keyed by
 * its own non-clustered WeatherId, has decimal(18, 7) measure columns, and links to a weather
 * kind.
 */
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lanlavik.PV.ParcelActivity.Activities.Configurations;

/// <summary>
/// ActionWeather Entity Type Configuration: the weather noted for one action.
/// </summary>
internal sealed class ActionWeatherEntityTypeConfiguration : IEntityTypeConfiguration<ActionWeatherEntity>
{
    public void Configure(EntityTypeBuilder<ActionWeatherEntity> entity)
    {
        entity.HasKey(e => e.WeatherId).IsClustered(false);

        entity.ToTable("ActionWeather", "PV");

        // The database never generates this key, so every inserted row needs a WeatherId set in
        // code, as ActivityServiceAdapter.Fill does.
        entity.Property(e => e.WeatherId).ValueGeneratedNever();
        entity.Property(e => e.Temperature).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.Hygrometry).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.ThreeDaysPrecipitation).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.WindSpeed).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.WindDirection).HasColumnType("decimal(18, 7)");

        // The foreign key sits on ActionWeather.ActionId, and with ClientSetNull no delete
        // cascades from the action in the database.
        entity.HasOne(d => d.Action)
            .WithOne(p => p.ActionWeather)
            .HasForeignKey<ActionWeatherEntity>(d => d.ActionId)
            .OnDelete(DeleteBehavior.ClientSetNull);

        entity.HasOne(d => d.WeatherKind)
            .WithMany(p => p.ActionWeathers)
            .HasForeignKey(d => d.WeatherKindId);
    }
}
