using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Cuaderno;

namespace Lanlavik.PV.Core.Parcels.Plot
{
  /// <summary>
  /// Définit les règles de gestion des engagements viticoles.
  /// </summary>
  public static class PlantedGrapeRule
  {
    #region Initialisation

    /// <summary>
    /// Initialise les valeurs par défaut d'un engagement.
    /// </summary>
    /// <param name="plantedGrape">Engagement</param>
    /// <param name="plot">Parcelle</param>
    public static void InitializeDefaultValues(PlantedGrape plantedGrape, Common.Parcels.Plot.Plot plot)
    {
      // Common defaults first, so the plot values below override the new record's fields.
      InitializeDefaultValues(plantedGrape);

      // Initialisation de la parcelle
      if (plot != null)
      {
        plantedGrape.PlotId = plot.Id;

        // Reading PlotSurfaces assumes it is non-null on any non-null plot.
        plantedGrape.Surface = plot.PlotSurfaces.Surface;
        plantedGrape.PlanSurface = plot.PlotSurfaces.PlanSurface;

        // An empty kind on the plot leaves any existing kind on the record unchanged.
        if (!GuidHelper.IsEqual(plot.ObjectBusinessKindId, Guid.Empty))
        {
          plantedGrape.ObjectBusinessKindId = plot.ObjectBusinessKindId;
        }
      }
    }

    /// <summary>
    /// Initialise les valeurs par défaut d'un engagement en utilisant la nature d'objet.
    /// </summary>
    /// <param name="plantedGrape">Engagement</param>
    /// <param name="objectBusinessKind">Nature d'objet</param>
    public static void InitializeDefaultValues(PlantedGrape plantedGrape, ObjectBusinessKind objectBusinessKind)
    {
      InitializeDefaultValues(plantedGrape);

      // Initialisation nature d'objet
      if (objectBusinessKind != null && !GuidHelper.IsEqual(objectBusinessKind.Id, Guid.Empty))
      {
        plantedGrape.ObjectBusinessKindId = objectBusinessKind.Id;
      }
    }

    /// <summary>
    /// Initialise les valeurs par défaut de l'engagement.
    /// </summary>
    /// <param name="plantedGrape">Engagement.</param>
    private static void InitializeDefaultValues(PlantedGrape plantedGrape)
    {
      // A new instance only rebinds the local parameter; callers never see it, and the public
      // overloads would still dereference their own null argument.
      if (plantedGrape == null)
      {
        plantedGrape = new PlantedGrape();
      }

      // Each call assigns a fresh identity, overwriting any existing Id.
      plantedGrape.Id = Guid.NewGuid();

      plantedGrape.GrassingKindId = (int)GrapeGrassingKind.NaturalGrassing;
      plantedGrape.FrostProtectionKindId = FrostProtectionKind.NoProtection;
      plantedGrape.HailProtectionKindId = HailProtectionKind.NoProtection;
      plantedGrape.SexualConfusion = false;
      plantedGrape.PFI = false;
      // Starts with an empty activity list so later code can add to it without a null check.
      plantedGrape.CuadernoPlantedGrape = new CuadernoPlantedGrape
      {
        GrassCoverActivityIds = new List<short>()
      };
    }
    #endregion Initialisation

    #region Vérification des champs obligatoires

    /// <summary>
    /// Vérifie le respect des règles de saisies sur un engagement viticole.
    /// </summary>
    /// <param name="plantedGrape">engagement viticole à mettre à jour.</param>
    public static BusinessResult CheckPlantedGrape(PlantedGrape plantedGrape)
    {
      var businessResult = new BusinessResult();

      // Sowing and snatching date consistency is checked first; errors from the other checks are
      // merged after it.
      ConsistencyRule.CheckNullableDateConsistency(plantedGrape.SowingDate,
                                                   plantedGrape.SnatchingDate,
                                                   plantedGrape,
                                                   "SowingDate",
                                                   "SnatchingDate",
                                                   "Core.Parcels.Plot.Viti.Message.SowingAndSnatchingDateConsistencyError",
                                                   businessResult);

      businessResult.Merge(CheckRequiredField(plantedGrape));
      businessResult.Merge(CheckGrassingGapBetweenRows(plantedGrape));
      businessResult.Merge(CheckOvergraftingAndFirstSheetDates(plantedGrape));

      return businessResult;
    }

    /// <summary>
    /// Vérifie le respect des règles de saisies sur les dates du surgreffage et premier fait sur un engagement viticole.
    /// </summary>
    /// <param name="plantedGrape">engagement viticole à mettre à jour.</param>
    private static BusinessResult CheckOvergraftingAndFirstSheetDates(PlantedGrape plantedGrape)
    {
      var result = new BusinessResult();

      if (plantedGrape.OvergraftingDate.HasValue)
      {
        // Both bounds are compared by date only, so the time of day never causes a range error.
        if (DateHelper.IsLessThan(plantedGrape.OvergraftingDate.Value, MinSowingDate, DateComparisonType.DateOnly) ||
            DateHelper.IsGreaterThan(plantedGrape.OvergraftingDate.Value, MaxSowingDate, DateComparisonType.DateOnly))
        {
          result.AddError(() => plantedGrape.OvergraftingDate, BusinessErrorKindsPV.EntityRef.EntityRefBase, "Core.Parcels.Plot.Message.DateRangeError", MinSowingDate.ToShortDateString(), MaxSowingDate.ToShortDateString());
        }
        if (plantedGrape.SowingDate.HasValue)
        {
          // Checked independently of the range test, so one date can raise two errors.
          if (DateHelper.IsLessThan(plantedGrape.OvergraftingDate.Value, plantedGrape.SowingDate.Value, DateComparisonType.DateOnly))
          {
            result.AddError(() => plantedGrape.OvergraftingDate, BusinessErrorKindsPV.EntityRef.EntityRefBase, "Core.Parcels.Plot.Message.OvergraftingOrFirstSheetDateError", plantedGrape.SowingDate.Value.ToShortDateString());
          }
        }
      }

      if (plantedGrape.FirstSheetDate.HasValue)
      {
        if (DateHelper.IsLessThan(plantedGrape.FirstSheetDate.Value, MinSowingDate, DateComparisonType.DateOnly) ||
            DateHelper.IsGreaterThan(plantedGrape.FirstSheetDate.Value, MaxSowingDate, DateComparisonType.DateOnly))
        {
          result.AddError(() => plantedGrape.FirstSheetDate, BusinessErrorKindsPV.EntityRef.EntityRefBase, "Core.Parcels.Plot.Message.DateRangeError", MinSowingDate.ToShortDateString(), MaxSowingDate.ToShortDateString());
        }
        if (plantedGrape.SowingDate.HasValue)
        {
          if (DateHelper.IsLessThan(plantedGrape.FirstSheetDate.Value, plantedGrape.SowingDate.Value, DateComparisonType.DateOnly))
          {
            result.AddError(() => plantedGrape.FirstSheetDate, BusinessErrorKindsPV.EntityRef.EntityRefBase, "Core.Parcels.Plot.Message.OvergraftingOrFirstSheetDateError", plantedGrape.SowingDate.Value.ToShortDateString());
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Vérifie le respect des champs obligatoires pour un engagement viticole.
    /// </summary>
    /// <param name="plantedGrape">engagement viticole à mettre à jour.</param>
    public static BusinessResult CheckRequiredField(PlantedGrape plantedGrape)
    {
      var result = new BusinessResult();

      // Treats both a null and an empty Guid as missing.
      if (GuidHelper.IsNullOrEmpty(plantedGrape.PlotId))
      {
        result.AddError(() => plantedGrape.PlotId, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.Plot.Viti.Message.PlotRequired");
      }

      // A zero or negative surface is reported as missing, not as out of range.
      if (plantedGrape.Surface <= 0)
      {
        result.AddError(() => plantedGrape.Surface, BusinessErrorKindsPV.FieldRef.Required, "Core.Parcels.Plot.Viti.Message.SurfaceRequired");
      }

      return result;
    }
    #endregion Vérification des champs obligatoires

    #region Règles de gestions

    /// <summary>
    /// Calcul la date min et max de pose de fil
    /// </summary>
    public static DateTime MinSowingDate
    {
      get
      {
        // The bounds come from PlotRule, so the planted grape dates share the plot's allowed
        // range.
        return PlotRule.MinDate;
      }
    }
    public static DateTime MaxSowingDate
    {
      get
      {
        return PlotRule.MaxDate;
      }
    }

    /// <summary>
    /// Vérifie la proprosition de valeur de la date de pose de fil.
    /// </summary>
    public static BusinessResult CheckSowingDate(PlantedGrape pg, DateTime? proposedValue)
    {
      var result = new BusinessResult();

      if (!proposedValue.HasValue)
      {
        return result;
      }

      // Unlike the other date checks, this compares the full DateTime, so a time of day past
      // midnight on the max date fails.
      if (proposedValue.Value < MinSowingDate || proposedValue.Value > MaxSowingDate)
      {
        result.AddError(() => pg.SowingDate, BusinessErrorKindsPV.EntityRef.EntityRefBase, "Core.Parcels.Plot.Message.DateRangeError", MinSowingDate.ToShortDateString(), MaxSowingDate.ToShortDateString());
      }

      return result;
    }

    /// <summary>
    /// Vérifie la proprosition de valeur de la largeur du rang de grassing.
    /// </summary>
    internal static BusinessResult CheckGrassingGapBetweenRows(PlantedGrape pg)
    {
      var result = new BusinessResult();

      if (!pg.GrassingGapBetweenRows.HasValue)
      {
        return result;
      }

      // With no row gap, only a zero grass width is accepted; otherwise the grass width may not
      // exceed the row gap. Lifted comparison with a null gap is false, so the first clause alone
      // covers that case.
      if ((pg.GapBetweenRows == null && pg.GrassingGapBetweenRows != 0) || (pg.GrassingGapBetweenRows.Value > pg.GapBetweenRows))
      {
        result.AddError(() => pg.GrassingGapBetweenRows, BusinessErrorKindsPV.EntityRef.EntityRefBase, "Core.Parcels.Plot.Message.GrassingGapBetweenRowsError");
      }

      return result;
    }

    /// <summary>
    /// Calcul de la surface de grassing.
    /// </summary>
    public static decimal CalculateGrassingSurface(PlantedGrape pg)
    {
      if (pg.GrassingGapBetweenRows == null)
      {
        return 0;
      }

      // The plot is approximated as a square: a surface of 10000 gives a width of 100.
      decimal widthPlot = CalculateWidthPlot(pg.Surface);
      decimal rowCount = CalculateRowCount(widthPlot, pg.GapBetweenRows);

      // Widths are entered in centimetres and converted to metres here; 50 becomes 0.5.
      decimal widthGrassing = pg.GrassingGapBetweenRows.Value / 100M;
      decimal grassingRowCounts = CalculateGrassingRowCount(pg.GrassingKindId, rowCount);

      // Example: surface 10000, row gap 250 cm, grass 50 cm, alternate rows gives 100 / 2.5 = 40
      // rows, 20 grassed rows, 20 × 0.5 × 100 = 1000.
      return grassingRowCounts * widthGrassing * widthPlot;
    }

    /// <summary>
    /// Calcul la largeur de la parcelle.
    /// </summary>
    internal static decimal CalculateWidthPlot(decimal surface)
    {
      // Goes through double for Math.Sqrt, so the result carries double precision and not full
      // decimal precision.
      return Convert.ToDecimal(Math.Sqrt(Convert.ToDouble(surface)));
    }

    /// <summary>
    /// Calcul du nombre de rang.
    /// </summary>
    internal static decimal CalculateRowCount(decimal widthPlot, int? gapBetweenRows)
    {
      if (gapBetweenRows.HasValue && gapBetweenRows.Value != 0)
      {
        decimal widthRow = gapBetweenRows.Value / 100M;

        // The row gap is non-zero here, so the division is safe.
        return widthPlot / widthRow;
      }

      // With no row gap or a zero row gap, the row count is zero, so the grassed surface is zero.
      return 0;
    }

    /// <summary>
    /// Calcul du nombre de rang de grassing.
    /// </summary>
    internal static decimal CalculateGrassingRowCount(int grassingKindId, decimal rowCount)
    {
      switch (grassingKindId)
      {
        case (int)GrapeGrassingKind.NaturalGrassing:
          // Natural grassing contributes no grassed surface.
          return 0;

        case (int)GrapeGrassingKind.OneGrassingRowOverTwo:
          return rowCount / 2;

        case (int)GrapeGrassingKind.AlternateRowGrassing:
          return rowCount / 2;

        default:
          // Every other kind, including unknown ids, is treated as one row in three.
          return rowCount / 3;
      }
    }

    #endregion Règles de gestions
  }
}
