/*
 * Fills the table-valued parameter tables that the saves send to SQL Server, then reads the rows
 * back. Each test calls Create for the empty table with its columns, then an Insert that turns
 * entities into rows, and checks how each value is converted. Empty strings, Guid.Empty and unset
 * nullable values become DBNull. Booleans become short 1 or 0, colours their ARGB int and enums
 * their int id. Rows appear in insertion order, which the tests rely on when indexing Rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Core.Analysis.IrrigationWater;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Legends;
using Lanlavik.PV.Core.Parcels.Islet;
using Xunit;
using Islet = Lanlavik.PV.Common.Parcels.Islet.Islet;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The table-valued parameters of the islet, map and analysis saves: what becomes NULL, what is forced, how colours and flags are stored.
/// </summary>
public class MapAndParcelDataTableTests
{
    [Fact]
    public void Islet_row_stores_no_city_no_map_object_and_no_comparison_as_null_and_the_plan_surface_as_zero()
    {
        var table = IsletDataTable.Create();
        var islet = new Islet
        {
            Id = Guid.NewGuid(), Code = 7, Name = "North", PlanSurface = 12.5m, CityId = "",
            MapObjectId = Guid.Empty, Aspect = new Aspect { Id = Guid.NewGuid() }, PVIsletKind = PVIsletKinds.Secondary
        };

        // This islet has an empty CityId string, Guid.Empty as MapObjectId and a null comparison
        // kind: the three cases expected as DBNull.
        IsletDataTable.Insert(table, 3, islet, null);
        var withMapObject = new Islet { Id = Guid.NewGuid(), Code = 8, CityId = Guid.NewGuid().ToString(), MapObjectId = Guid.NewGuid(), Aspect = new Aspect() };
        // The second islet holds a CityId as a Guid string and a comparison kind. Its row stores
        // the parsed Guid and the kind's int id.
        IsletDataTable.Insert(table, 3, withMapObject, ALRARIXComparisonKind.Split);

        DataRow row = table.Rows[0];
        Assert.Equal(DBNull.Value, row["CityId"]);
        Assert.Equal(DBNull.Value, row["MapObjectId"]);
        Assert.Equal(DBNull.Value, row["ALRARIXComparisonKindId"]);
        // PlanSurface was set to 12.5, but the row holds 0 as a double, so this column does not
        // carry the islet's plan surface.
        Assert.Equal(0d, row["PlanSurface"]);
        Assert.Equal((int)PVIsletKinds.Secondary, row["PVIsletKindId"]);
        Assert.Equal(7, row["Code"]);

        DataRow other = table.Rows[1];
        Assert.Equal(new Guid(withMapObject.CityId), other["CityId"]);
        Assert.Equal(withMapObject.MapObjectId, other["MapObjectId"]);
        Assert.Equal((int)ALRARIXComparisonKind.Split, other["ALRARIXComparisonKindId"]);
    }

    [Fact]
    public void Irrigation_water_elements_give_one_row_each_with_unitless_values_under_the_empty_unit_and_missing_values_null()
    {
        var table = IrrigationWaterAnalysisDataTable.Create();
        var analysisId = Guid.NewGuid();
        var unit = Guid.NewGuid();

        IrrigationWaterAnalysisDataTable.Insert(table, analysisId, new IrrigationWaterAnalysisElements { Calcium = 4.2m, CalciumUnitId = unit, H2OpH = 7.1m });

        // Only Calcium and pH are set, yet the table gets 12 rows, one per element, whether it has
        // a value or not.
        Assert.Equal(12, table.Rows.Count);
        // DataTable.Select takes a filter expression, and rows are found by the AnalysisDataId
        // that Insert stored.
        DataRow calcium = table.Select("AnalysisDataId = 10")[0];
        Assert.Equal(4.2m, calcium["Value"]);
        Assert.Equal(unit, calcium["UnitId"]);
        DataRow ph = table.Select("AnalysisDataId = 16")[0];
        Assert.Equal(7.1m, ph["Value"]);
        // pH was given no unit, and a missing unit is stored as Guid.Empty rather than DBNull. A
        // missing value, as for boron below, is stored as DBNull.
        Assert.Equal(Guid.Empty, ph["UnitId"]);
        DataRow boron = table.Select("AnalysisDataId = 31")[0];
        Assert.Equal(DBNull.Value, boron["Value"]);
        Assert.Equal(Guid.Empty, boron["UnitId"]);
    }

    [Fact]
    public void Sheet_settings_and_label_aspects_store_flags_as_one_or_zero_colours_as_argb_and_no_theme_as_null()
    {
        var settings = MapSheetSettingsDataTable.Create();
        MapSheetSettingsDataTable.Insert(settings, null, new List<MapSheetSettings>
        {
            new MapSheetSettings { Id = Guid.NewGuid(), IsVisible = true, IsActivated = false, ThemeVariableId = Guid.Empty, SurfaceWidth = 42d, AspectDisplayKind = AspectDisplayKind.AreaPercent }
        });
        DataRow row = settings.Rows[0];
        // IsVisible true and IsActivated false are stored as short 1 and 0, not as bool.
        Assert.Equal((short)1, row["IsVisible"]);
        Assert.Equal((short)0, row["IsActivated"]);
        // A ThemeVariableId of Guid.Empty means no theme and is stored as DBNull.
        Assert.Equal(DBNull.Value, row["ThemeVariableId"]);
        // The SurfaceWidth property lands in the ThemeValueWidth column.
        Assert.Equal(42d, row["ThemeValueWidth"]);
        Assert.Equal((int)AspectDisplayKind.AreaPercent, row["AspectDisplayKindId"]);

        var labels = LabelAspectDataTable.Create();
        var sheetSettingsId = Guid.NewGuid();
        // Each tuple pairs the sheet settings id with one label aspect, and that id goes to
        // MapSheetSettingsId.
        LabelAspectDataTable.Insert(labels, new[] { Tuple.Create(sheetSettingsId, new LabelAspect { FontColor = Color.Red, BackGroundColor = Color.FromArgb(128, 0, 0, 255), IsBold = true, FontSize = 9 }) });
        DataRow label = labels.Rows[0];
        Assert.Equal(Color.Red.ToArgb(), label["FontColor"]);
        // ToArgb keeps the alpha channel, so the blue with alpha 128 is stored with its
        // transparency.
        Assert.Equal(Color.FromArgb(128, 0, 0, 255).ToArgb(), label["BackgroundColor"]);
        Assert.Equal((short)1, label["IsBoldFont"]);
        Assert.Equal(sheetSettingsId, label["MapSheetSettingsId"]);
    }

    [Fact]
    public void Numeric_legend_interval_keeps_an_open_bound_as_null()
    {
        var table = NumericLegendIntervalDataTable.CreateNumericLegendInterval();
        var legendId = Guid.NewGuid();

        // Only Min is set, so the unset Max is the open bound that must be stored as DBNull.
        NumericLegendIntervalDataTable.InsertNumericLegendInterval(table, 1, new NumericLegendInterval { Aspect = new Aspect { Id = Guid.NewGuid() }, Min = 10m }, legendId);

        DataRow row = table.Rows[0];
        Assert.Equal(10m, row["Min"]);
        Assert.Equal(DBNull.Value, row["Max"]);
        Assert.Equal(legendId, row["NumericLegendId"]);
    }
}
