/*
 * Entity Framework Core context for the parcel activity database. It exposes sets for activities
 * and their supports, supplies, equipment, harvests and weather, for plots and growth stages, for
 * a read-only crop projection, and for TFI recalculation tasks. Table mappings come from the
 * configuration classes in this assembly, under the PV schema by default.
 */
using Lanlavik.PV.ParcelActivity.Activities.Models;

using Lanlavik.PV.ParcelActivity.Fields.Entities;

using Microsoft.EntityFrameworkCore;

namespace Lanlavik.PV.ParcelActivity;

internal class ParcelActivityDbContext(DbContextOptions<ParcelActivityDbContext> options) : DbContext(options)
{
    #region Activity

    public virtual DbSet<ActionEntity> Actions { get; set; }

    public virtual DbSet<ActionSupplyEntity> ActionSupplies { get; set; }

    public virtual DbSet<ActionSupplySupplyBatchNumberEntity> ActionSupplySupplyBatchNumbers { get; set; }

    public virtual DbSet<ActionSupportEntity> ActionSupports { get; set; }

    public virtual DbSet<ActionSupportSupplyTfiEntity> ActionSupportSupplyTfis { get; set; }

    public virtual DbSet<ActionSupportEquipmentEntity> ActionSupportEquipments { get; set; }

    public virtual DbSet<ActionSupportHarvestEntity> ActionSupportHarvests { get; set; }

    public virtual DbSet<ActionSupportHarvestMovementEntity> ActionSupportHarvestMovements { get; set; }

    public virtual DbSet<ActionSupportSupplyEntity> ActionSupportSupplies { get; set; }

    public virtual DbSet<ActionSupportThirdEntity> ActionSupportThirds { get; set; }

    public virtual DbSet<ActionWeatherEntity> ActionWeathers { get; set; }

    public virtual DbSet<SupportEntity> Supports { get; set; }

    #endregion

    #region Field

    public virtual DbSet<Fields.Models.PlotEntity> Plots { get; set; }
    public virtual DbSet<Activities.Models.GrowthStageEntity> GrowthStages { get; set; }

    #endregion

    #region Read-Only

    public virtual DbSet<CropReadModel> CropReadModels { get; set; }

    #endregion

    #region Asynchronous

    public virtual DbSet<RecalculateTfiTasks.RecalculateTfiTaskEntity> RecalculateTfiTasks { get; set; }

    #endregion

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base call comes first so that the configuration below can override anything it sets.
        base.OnModelCreating(modelBuilder);

        // Entities whose configuration gives no schema are mapped to PV.
        // ApplyConfigurationsFromAssembly then applies every IEntityTypeConfiguration class found
        // in this assembly.
        modelBuilder.HasDefaultSchema("PV");
        modelBuilder.ApplyConfigurationsFromAssembly(System.Reflection.Assembly.GetExecutingAssembly());

        // CropReadModel has no key, and ToView(null) maps it to no table or view. It can therefore
        // only be filled from raw SQL, as in LoadFieldCropsAsync, and is left out of migrations.
        modelBuilder.Entity<CropReadModel>(entity =>
        {
            entity.HasNoKey();
            entity.ToView(null);
        });
    }
}
