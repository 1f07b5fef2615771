/*
 * Maps the plot entity onto the PV.Plot table for Entity Framework Core on SQL Server, declaring
 * its keys, indexes, column sizes and types, and the links between plots. EF Core applies
 * Configure once while it builds the model, so changes here alter the schema that migrations and
 * queries expect. Plots link to each other in two ways, a parent plot and a previous plot, and
 * each plot also links to a support.
 */
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Lanlavik.PV.ParcelActivity.Fields.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Lanlavik.PV.ParcelActivity.Fields.Configurations;

internal sealed class PlotEntityTypeConfiguration : IEntityTypeConfiguration<PlotEntity>
{
    /// <summary>
    /// Indexes, column facets and relationships here should match the existing database, because
    /// queries and saved rows rely on the names, types and lengths declared below.
    /// </summary>
    public void Configure(EntityTypeBuilder<PlotEntity> entity)
    {
        // The primary key on Id is nonclustered because the clustered slot is taken by IX_Plot_CU
        // below; a table can hold only one clustered index.
        entity.HasKey(e => e.Id)
              .IsClustered(false);

        // HasIndex is chained on the entity builder that ToTable returns, so this index belongs to
        // the plot like the ones that follow.
        entity.ToTable("Plot", "PV")
              .HasIndex(e => e.CityId, "FK_Plot_CityId");

        entity.HasIndex(e => e.CropId, "FK_Plot_CropId");
        entity.HasIndex(e => e.DestructionModeId, "FK_Plot_DestructionModeId");
        entity.HasIndex(e => e.HarvestYearId, "FK_Plot_HarvestYearId");
        entity.HasIndex(e => e.IsletId, "FK_Plot_IsletId");
        entity.HasIndex(e => e.MapObjectId, "FK_Plot_MapObjectId");
        entity.HasIndex(e => e.NextCropId, "FK_Plot_NextCropId");
        entity.HasIndex(e => e.PVPlotKindId, "FK_Plot_PVPlotKindId");
        entity.HasIndex(e => e.PreviousPlotId, "FK_Plot_PreviousPlotId");
        entity.HasIndex(e => e.RegrowthId, "FK_Plot_RegrowthId");
        entity.HasIndex(e => e.ResidueYieldUnitId, "FK_Plot_ResidueYieldUnitId");
        entity.HasIndex(e => e.ResiduesId, "FK_Plot_ResiduesId");
        entity.HasIndex(e => e.SupportId, "FK_Plot_SupportId");
        entity.HasIndex(e => e.SurfaceUnitId, "FK_Plot_SurfaceUnitId");
        entity.HasIndex(e => e.VarietyId, "FK_Plot_VarietyId");
        entity.HasIndex(e => e.ZNTReductionAqua, "FK_Plot_ZNTReductionAqua");
        entity.HasIndex(e => e.ZNTReductionResident, "FK_Plot_ZNTReductionResident");
        entity.HasIndex(e => e.ImageId, "Fk_Plot_ImageId");
        entity.HasIndex(e => e.MainPlotId, "Fk_Plot_MainPlotId");
        entity.HasIndex(e => e.OADFertilizingId, "Fk_Plot_OADFertilizingId");
        entity.HasIndex(e => e.RealizedYieldUnitId, "Fk_Plot_RealizedYieldUnitId");
        entity.HasIndex(e => e.SoilAnalysisId, "Fk_Plot_SoilAnalysisId");
        entity.HasIndex(e => e.SoilKindId, "Fk_Plot_SoilKindId");
        entity.HasIndex(e => e.YieldUnitId, "Fk_Plot_YieldUnitId");
        // Clustering on DomainId, HarvestYearId, FarmId, Id keeps rows of one domain, harvest year
        // and farm stored together; adding Id makes every key unique, since Id is already the
        // primary key.
        entity.HasIndex(e => new { e.DomainId, e.HarvestYearId, e.FarmId, e.Id }, "IX_Plot_CU")
              .IsUnique()
              .IsClustered();

        entity.HasIndex(e => new { e.CropDestinationId, e.CropId, e.Id }, "IX_Plot_CropDestinationId_CropId_Id");
        entity.HasIndex(e => new { e.DomainId, e.AttachmentKindId }, "IX_Plot_DomainId_AttachmentKindId");
        // Uniqueness holds only where the filter matches, so in one domain many plots may have a
        // null or empty ExternalId, while two plots with the same non-empty ExternalId in that
        // domain conflict.
        entity.HasIndex(e => new { e.DomainId, e.ExternalId }, "IX_Plot_DomainId_ExternalId")
              .IsUnique()
              .HasFilter("([ExternalId] IS NOT NULL AND [ExternalId]<>'')");

        entity.HasIndex(e => new { e.DomainId, e.FarmId, e.SupportId, e.Id }, "IX_Plot_DomainId_FarmId_SupportId_Id");
        entity.HasIndex(e => new { e.DomainId, e.HarvestYearId, e.FarmId, e.CropId }, "IX_Plot_DomainId_HarvestYearId_FarmId_CropId");
        entity.HasIndex(e => new { e.DomainId, e.Id, e.SupportId }, "IX_Plot_DomainId_Id_SupportId");
        entity.HasIndex(e => new { e.DomainId, e.MainPlotId, e.PVPlotKindId, e.SupportId }, "IX_Plot_DomainId_MainPlotId_PVPlotKindId_SupportId");
        entity.HasIndex(e => new { e.DomainId, e.MapObjectId }, "IX_Plot_DomainId_MapObjectId");
        entity.HasIndex(e => new { e.FarmId, e.MapObjectId }, "IX_Plot_FarmId_MapObjectId");
        // The database never generates Id, so callers must set it before inserting a plot.
        entity.Property(e => e.Id).ValueGeneratedNever();
        entity.Property(e => e.BlockNumber).HasMaxLength(200);
        // HasPrecision(2) on these date columns keeps two fractional-second digits, so finer time
        // parts are not stored.
        entity.Property(e => e.BloomingDate).HasPrecision(2);
        entity.Property(e => e.Code).HasMaxLength(200);
        entity.Property(e => e.Comment).HasMaxLength(2000);
        entity.Property(e => e.DestructionDate).HasPrecision(2);
        entity.Property(e => e.Effluent).HasMaxLength(200);
        entity.Property(e => e.EstimatedDestructionDate).HasPrecision(2);
        entity.Property(e => e.EstimatedHarvestDate).HasPrecision(2);
        entity.Property(e => e.EstimatedSowingDate).HasPrecision(2);
        entity.Property(e => e.ExternalId).HasMaxLength(200);
        entity.Property(e => e.FertilizerDiaryComment).HasMaxLength(2000);
        entity.Property(e => e.HarvestingDate).HasPrecision(2);
        entity.Property(e => e.HoldingReference).HasMaxLength(200);
        entity.Property(e => e.LastModificationDate).HasPrecision(2);
        entity.Property(e => e.LastModificationMapObjectDate).HasPrecision(2);
        entity.Property(e => e.LastModificationUTCDate).HasPrecision(2);
        // The "date" column type stores only the calendar day, so any time part is not kept.
        entity.Property(e => e.ManureDepositDate).HasColumnType("date");
        entity.Property(e => e.ManureRemovalDate).HasColumnType("date");
        // decimal(18, 7) allows 18 digits, 7 of them after the point, leaving at most 11 before
        // it, for example 12345678901.1234567.
        entity.Property(e => e.NCropNeed).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.NFarmLaborMineralisation).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.NGreenFertilizer).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.NIrrigation).HasColumnType("decimal(18, 7)");
        // Name is the one text column marked required, so it maps to a non-null column.
        entity.Property(e => e.Name).IsRequired().HasMaxLength(200);
        entity.Property(e => e.ObjectiveYield).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.ParentPlotCode).HasMaxLength(200);
        entity.Property(e => e.PhytoDiaryComment).HasMaxLength(2000);
        entity.Property(e => e.PhytoPreventiveMeasure).HasMaxLength(200);
        entity.Property(e => e.PlannedRotation).HasMaxLength(200);
        entity.Property(e => e.PlotsGroup).HasMaxLength(200);
        entity.Property(e => e.RealizedYield).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.RemainsAnalysisDate).HasColumnType("date");
        entity.Property(e => e.ResidueYield).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.SPELiquidManureSurface).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.SPEManureSurface).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.SPEOtherSurface).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.SoilConservation).HasMaxLength(200);
        entity.Property(e => e.SowingDate).HasPrecision(2);
        entity.Property(e => e.Surface).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.TraceabilityCode).HasMaxLength(200);
        entity.Property(e => e.WaterPointDistance).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.WaterPointName).HasMaxLength(200);
        entity.Property(e => e.YieldMinusFive).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.YieldMinusFour).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.YieldMinusOne).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.YieldMinusSix).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.YieldMinusThree).HasColumnType("decimal(18, 7)");
        entity.Property(e => e.YieldMinusTwo).HasColumnType("decimal(18, 7)");

        // MainPlotId links a plot to another plot as its parent, and ChildPlots is the reverse
        // list on that parent.
        entity.HasOne(d => d.ParentPlot).WithMany(p => p.ChildPlots).HasForeignKey(d => d.MainPlotId);
        // PreviousPlotId forms a second, separate link between plots, read back through NextPlots
        // on the earlier plot.
        entity.HasOne(d => d.PreviousPlot).WithMany(p => p.NextPlots).HasForeignKey(d => d.PreviousPlotId);
        // SupportId links each plot to its support, and the same column also appears in several
        // composite indexes above.
        entity.HasOne(p => p.Support).WithMany(s => s.Plots).HasForeignKey(p => p.SupportId);
    }
}
