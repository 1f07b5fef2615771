/*
 * Checks the rules for cities, map exclusion causes, action documents and islet aspects, and the
 * stream serializers of printing reports and raster tiles. Rule tests gather violations in a
 * BusinessResult and compare its message keys. Serializer tests write several items back to back
 * into one MemoryStream and read them all back, so the records must be delimited well enough for
 * reading to continue past the first.
 */
using System.IO;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action.Document;
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Printing.Report;
using Xunit;
using ReportEntity = Lanlavik.PV.Common.Printing.Report.Report;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>Rules of the lists, the map and the documents (006/List, Map, Action/Document, Printing/Report).</summary>
public class ListAndMapRulesTests
{
    /// <summary>
    /// Keys stay in violation order here; tests that need order independence sort them themselves.
    /// </summary>
    private static string[] Keys(BusinessResult result) => result.AllViolations().Select(v => v.Message).ToArray();

    [Fact]
    public void A_new_city_needs_name_code_and_the_region_codes_its_country_asks_for()
    {
        var city = new CityPV();
        var rule = new CityPVRule();
        // The ES country code given here is what makes both region level codes required below.
        rule.InitializeDefaultValues(city, "ES", new BusinessResult());
        Assert.Equal((short)1, city.IsVisible);

        var result = new BusinessResult();
        rule.CheckRequiredFields(city, result);
        Assert.Equal(
            new[] { "Core.List.City.Message.CodeRequired", "Core.List.City.Message.NameRequired", "Core.List.City.Message.RegionLevel1LocationCodeRequired", "Core.List.City.Message.RegionLevel2LocationCodeRequired" },
            Keys(result).OrderBy(k => k, StringComparer.Ordinal));

        // France needs no level-1 region, and a country outside the list needs no region at all.
        var french = new CityPV { CountryCode = "FR", Name = "Lyon", Code = "69123", RegionLevel2LocationCode = "69" };
        var other = new CityPV { CountryCode = "OTHERS", Name = "X", Code = "1" };
        // One result gathers both checks, so an empty result shows neither city raised anything.
        var none = new BusinessResult();
        rule.CheckRequiredFields(french, none);
        rule.CheckRequiredFields(other, none);
        Assert.Empty(Keys(none));
    }

    [Fact]
    public void An_exclusion_cause_takes_the_default_farm_group_in_multi_farm_and_none_for_super_admin()
    {
        var farmGroupId = Guid.NewGuid();
        var kindId = Guid.NewGuid();
        var cause = new ExclusionCause();
        // In multi-farm mode the farm group of the default filter settings becomes the cause's
        // farm group.
        ExclusionCauseRule.SetDefaultValues(cause, RightLinkLevel.MultiFarm, new DefaultFilterSettings { FarmGroupIds = new List<Guid> { farmGroupId } }, kindId);

        Assert.Equal(farmGroupId, cause.FarmGroupId);
        Assert.Equal(kindId, cause.ObjectBusinessKindId);

        var result = new BusinessResult();
        // Under SuperAdmin the same cause, now carrying a farm group, raises exactly one
        // violation.
        ExclusionCauseRule.Validate(result, cause, RightLinkLevel.SuperAdmin);
        Assert.Single(result.AllViolations());

        var withoutGroup = new ExclusionCause();
        // With no farm group in the settings FarmGroupId stays empty, which multi-farm validation
        // reports.
        ExclusionCauseRule.SetDefaultValues(withoutGroup, RightLinkLevel.MultiFarm, new DefaultFilterSettings(), kindId);
        var required = new BusinessResult();
        ExclusionCauseRule.Validate(required, withoutGroup, RightLinkLevel.MultiFarm);
        Assert.Equal(new[] { "Core.Map.Spreading.ExclusionCauseMessage.FarmGroupRequired" }, Keys(required));

        // For the same customer kind, a StandardTtc user may edit the farm group and a Customer
        // may not.
        Assert.True(ExclusionCauseRule.FarmGroupEditable(CustomerKind.DriverSocietyAdministrator, ThirdUserKind.StandardTtc));
        Assert.False(ExclusionCauseRule.FarmGroupEditable(CustomerKind.DriverSocietyAdministrator, ThirdUserKind.Customer));
    }

    [Fact]
    public void An_action_document_is_checked_on_extension_then_emptiness_size_and_name_length()
    {
        var ok = new BusinessResult();
        // The extension check ignores letter case: .PDF is accepted.
        Assert.True(ActionDocumentRule.CheckFile(new ActionDocument { Name = "notes.PDF", Size = 10 }, ok));
        Assert.Empty(Keys(ok));

        var badExtension = new BusinessResult();
        // A refused extension ends the check, so the zero size is not reported.
        Assert.False(ActionDocumentRule.CheckFile(new ActionDocument { Name = "run.exe", Size = 0 }, badExtension));
        Assert.Equal(new[] { "Core.Action.Message.DocumentNotAllowedExtension" }, Keys(badExtension));

        var all = new BusinessResult();
        // Once the extension passes, emptiness and name length are both checked: a 505-character
        // name of size 0 gets two keys.
        Assert.False(ActionDocumentRule.CheckFile(new ActionDocument { Name = new string('a', 501) + ".pdf", Size = 0 }, all));
        Assert.Equal(new[] { "Core.Action.Message.DocumentFileIsEmpty", "Core.Action.Message.DocumentLengthTooBig" }, Keys(all).OrderBy(k => k, StringComparer.Ordinal));

        var tooBig = new BusinessResult();
        // 21 × 1024 × 1024 = 22,020,096 bytes is refused as too big.
        Assert.False(ActionDocumentRule.CheckFile(new ActionDocument { Name = "big.pdf", Size = 21L * 1024 * 1024 }, tooBig));
        Assert.Equal(new[] { "Core.Action.Message.DocumentSizeTooBig" }, Keys(tooBig));
    }

    [Fact]
    public void Reports_written_one_after_the_other_read_back_with_the_sections_their_flags_announce()
    {
        var full = new ReportEntity { Id = Guid.NewGuid(), Name = "Plots", FileName = "plots.ifm", Version = "2", Order = 3, IfmBinary = new MemoryStream(new byte[] { 1, 2, 3 }) };
        var keyed = new ReportEntity { Id = Guid.NewGuid(), NameResourceId = "Core.Printing.Plots", FileName = "p.ifm", Version = "1" };
        // Concatenating two records shows Deserialize reads to the end of the stream, not just one
        // record.
        var stream = new MemoryStream(ReportSerializer.Serialize(full).Concat(ReportSerializer.Serialize(keyed)).ToArray());

        var reports = ReportSerializer.Deserialize(stream);

        Assert.Equal(2, reports.Count);
        Assert.Equal((full.Id, "Plots", "plots.ifm", 3), (reports[0].Id, reports[0].Name, reports[0].FileName, reports[0].Order));
        Assert.Equal(new byte[] { 1, 2, 3 }, reports[0].IfmBinary.ToArray());
        // The second report has only a resource key, and its Name reads back null, not empty.
        Assert.Equal((keyed.Id, "Core.Printing.Plots", (string)null), (reports[1].Id, reports[1].NameResourceId, reports[1].Name));
        Assert.Null(reports[1].IfmBinary);
    }

    [Fact]
    public void Raster_tiles_written_one_after_the_other_read_back_past_a_tile_without_content()
    {
        // A tile with null RGB and alpha is written but skipped on reading, so only the full tile
        // comes back.
        var empty = new Lanlavik.IC.Core.Rasters.Tile(new Lanlavik.IC.Common.TileIndex("0123"), null, null);
        var full = new Lanlavik.IC.Core.Rasters.Tile(new Lanlavik.IC.Common.TileIndex("0312"), new byte[] { 1, 2, 3 }, new byte[] { 9 });
        var stream = new MemoryStream(Lanlavik.PV.Core.Map.RasterTileSerializer.Serialize(empty).Concat(Lanlavik.PV.Core.Map.RasterTileSerializer.Serialize(full)).ToArray());

        var tile = Assert.Single(Lanlavik.PV.Core.Map.RasterTileSerializer.Deserialize(stream));

        Assert.Equal("0312", tile.Index.QuadKey);
        Assert.Equal(new byte[] { 1, 2, 3 }, tile.Rgb);
        Assert.Equal(new byte[] { 9 }, tile.Alpha);
    }

    [Fact]
    public void A_new_islet_aspect_is_completed_with_its_outline_and_keeps_its_surface()
    {
        var aspect = Lanlavik.PV.Core.Map.Representation.AspectRule.GetRandomAspect(Guid.NewGuid(), Lanlavik.IC.Core.Geometries.GeometryType.Polygon);
        var surface = aspect.AspectSurface;

        Lanlavik.PV.Core.Map.Representation.AspectRule.CompleteAspect(aspect, Lanlavik.PV.Common.Map.Representation.AspectType.MapObject, Lanlavik.PV.Common.Map.Representation.AspectType.Shadow);

        // The same surface object is kept, a line is added, and a polygon aspect gets no point.
        Assert.Same(surface, aspect.AspectSurface);
        Assert.NotNull(aspect.AspectLine);
        Assert.Null(aspect.AspectPoint);
    }
}
