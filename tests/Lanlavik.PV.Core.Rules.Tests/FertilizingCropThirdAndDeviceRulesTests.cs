/*
 * Tests rule and helper classes one behaviour at a time. Each test builds plain in-memory entities
 * and calls a static member or a freshly constructed rule. It then asserts on one of three things:
 * the returned value, the fields the call changed on its inputs, or the message keys of the
 * BusinessResult it filled. Most validation checks go through the shared Keys helper, so violation
 * messages are compared as exact sequences. Tests share no state, so they can run in any order.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Action.Cuaderno;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot.OAD;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Action.CuadernoAction;
using Lanlavik.PV.Core.Karnott;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Supply.Fertilizer;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Spotifarm;
using Lanlavik.PV.Core.Spotifarm.Biomass;
using Lanlavik.PV.Core.Spotifarm.Biomass.Api;
using Lanlavik.PV.Core.Third.Company;
using Lanlavik.Rights;
using Xunit;
using CompanyEntity = Lanlavik.PV.Common.Third.Company.Company;
using CropEntity = Lanlavik.PV.Common.List.Crop.Crop;
using OADPhytoCategory = Lanlavik.PV.Common.Parcels.Plot.OADPhytoCategory;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>
/// The N, P and CaO fertilizing rules, the crop rules, the company serializer, the Karnott and Spotifarm mappings and
/// the crop-protection advice validation (006/Fertilizing, List/Crop, Third/Company, Karnott, Spotifarm, Parcels/Plot).
/// </summary>
public class FertilizingCropThirdAndDeviceRulesTests
{
    /// <summary>
    /// Keeps every violation message in the order AllViolations yields them, duplicates included.
    /// An expected array therefore fixes both the count and the order of the messages. The
    /// variety-unicity test counts repeated keys and depends on duplicates being kept.
    /// </summary>
    private static string[] Keys(BusinessResult result) => result.AllViolations().Select(v => v.Message).ToArray();

    [Fact]
    public void Irrigation_intakes_divide_quantity_times_concentration_and_stay_null_without_either()
    {
        // The quantity times the concentration, 100 × 44.3 = 4430, must come back as exactly 10.
        // On the next line, 229 × 2 = 458 must come back as 2, so both results are exact decimals
        // with no rounding left over.
        Assert.Equal(10m, NFertilizingRule.ComputeIrrigationIntakesNO3(100m, 44.3m));
        Assert.Equal(2m, PFertilizingRule.ComputeIrrigationIntakesP2O5(229m, 2m));
        // A null quantity gives null rather than 0, so callers can tell "no data" apart from "no
        // intake".
        Assert.Null(NFertilizingRule.ComputeIrrigationIntakesNO3(null, 44.3m));
    }

    [Fact]
    public void A_crop_of_no_winter_family_resets_the_balance_start_of_all_three_families()
    {
        // Sets values in several winter families at once: a canola source kind, canola and cereal
        // absorbed amounts, and a flax development id. This shows that the reset clears every
        // family, not just one.
        var description = new FertiPlotDescription
        {
            CanolaNBalanceStartNAbsKind = FertiDataSourceKind.Tool,
            NAbsorbedCanola = 40m,
            NAbsorbedCereals = 12m,
            LinNBalanceStartDevelopmentId = Guid.NewGuid(),
        };

        // The true result signals that default data must be set up again. The description is
        // cleared in place through the FertiPlot that wraps it.
        Assert.True(NFertilizingRule.ShouldInitializeDefaultDataAndBalanceStartAbs(new FertiPlot { FertiPlotDescription = description }, "MAIZE"));

        Assert.Equal(FertiDataSourceKind.None, description.CanolaNBalanceStartNAbsKind);
        Assert.Null(description.NAbsorbedCanola);
        Assert.Null(description.NAbsorbedCereals);
        Assert.Null(description.LinNBalanceStartDevelopmentId);
    }

    [Fact]
    public void Lime_needs_take_the_dose_of_the_CaO_formula_else_the_inclusive_dose_only_with_the_right()
    {
        var result = new FertiPlotCaOResult { MainFormulaCode = FertiMainFormulaCode.F_X_CaO, DoseBeforeIntake = 812.5m, InclusiveDoseBeforeIntakeCrop = 300m };
        // With the CaO main formula the need is the rounded DoseBeforeIntake, whatever the right.
        // The expected 813 for 812.5 rules out banker's rounding, which would give 812.
        Assert.Equal(813m, CaOFertilizingRule.CalcNeeds(result, RightType.None));

        result.MainFormulaCode = FertiMainFormulaCode.F_X_Autre_F_Ca;
        // With any other formula the inclusive dose is used, but only when the right is Yes. Under
        // Read the need falls to 0, not to the dose.
        Assert.Equal(300m, CaOFertilizingRule.CalcNeeds(result, RightType.Yes));
        Assert.Equal(0m, CaOFertilizingRule.CalcNeeds(result, RightType.Read));
    }

    [Fact]
    public void Lime_information_stops_at_not_enough_data_and_adds_the_complement_for_a_later_beet_system()
    {
        var description = new FertiPlotDescription { FertiPlotCaOResult = new FertiPlotCaOResult { LimingKind = LimingKind.Maintenance } };
        // Maintenance liming with all three flags false gives only the not-enough-data key. No
        // other message is appended after it.
        Assert.Equal("Core.Fertilizing.Message.CaOInfoNotEnoughData", CaOFertilizingRule.GetInformationMessage(description, false, false, false));

        description.FertiPlotCaOResult.LimingKind = LimingKind.Correction;
        // Correction liming with the second flag set gives the correction key, then its
        // complement, then an empty line, then the inclusive-dose modal key, all joined with
        // newline characters.
        Assert.Equal(
            "Core.Fertilizing.Message.CaOCorrection\nCore.Fertilizing.Message.CaOCorrectionComplement\n\nCore.Fertilizing.Message.ModalInfoCaOInclDoseBeforeIntake",
            CaOFertilizingRule.GetInformationMessage(description, false, true, false));
    }

    [Fact]
    public void A_new_liquid_manure_gets_a_component_set_a_year_of_full_livestock_origin_and_its_contents_are_bounded()
    {
        var fertilizer = new Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer();
        // Two component ids are passed, so two component data sets are created. For a
        // liquid-manure kind, each one starts with a livestock origin of 100.
        new FertilizerRule().InitializeDefaultValues(fertilizer, Guid.NewGuid(), (int)Lanlavik.PV.Common.SupplyKinds.LiquidManure, Guid.NewGuid(), null, new Guid?[] { Guid.NewGuid(), Guid.NewGuid() });

        Assert.Equal(new decimal?[] { 100m, 100m }, fertilizer.ComponentDataSets.Select(d => d.Description.LivestockOrigin).ToArray());
        Assert.False(FertilizerRule.IsMineralSupply((int)Lanlavik.PV.Common.SupplyKinds.LiquidManure));

        var contents = new FertilizerComponentDataSetDescription { N = 120m, NH4 = 130m, SO3 = 101m };
        // N at 120 kg per 100 kg is reported at the requested Error level. SO3 at 101 is still
        // only a Warning, and NH4 at 130 has its own range-error key. Each property gets exactly
        // one violation.
        var result = FertilizerRule.CheckFertilizerComponentDataSet(contents, FertilizerComponentDataSetUnit.kgSlashP100kg, BusinessViolationLevel.Error);

        var properties = result.EntitiesRef[contents].PropertiesRef;
        Assert.Equal(BusinessViolationLevel.Error, Assert.Single(properties["N"].Violations).Level);
        Assert.Equal(BusinessViolationLevel.Warning, Assert.Single(properties["SO3"].Violations).Level);
        Assert.Equal("Core.Supply.Fertilizer.Message.NH4RangeError", Assert.Single(properties["NH4"].Violations).Message);
        // With no unit, nothing is checked, even for the same out-of-range contents.
        Assert.Empty(FertilizerRule.CheckFertilizerComponentDataSet(contents, FertilizerComponentDataSetUnit.None, BusinessViolationLevel.Error).AllViolations());
    }

    [Fact]
    public void A_map_object_keeps_its_geometry_and_takes_its_bounding_box_in_web_mercator()
    {
        // The closed ring has three distinct corners forming a right triangle with 100 m legs, so
        // its area is 100 × 100 / 2 = 5000.
        var polygon = new NetTopologySuite.Geometries.GeometryFactory().CreatePolygon(new[]
        {
            new NetTopologySuite.Geometries.Coordinate(650000, 6860000), new NetTopologySuite.Geometries.Coordinate(650100, 6860000),
            new NetTopologySuite.Geometries.Coordinate(650100, 6860100), new NetTopologySuite.Geometries.Coordinate(650000, 6860000),
        });
        // The geometry is given in EPSG:2154 coordinates. MapToolHelper keeps that SRS on the map
        // object rather than the display projection.
        var geoObject = new Lanlavik.IC.Core.GeoObject(Guid.NewGuid(), new Lanlavik.IC.Core.Geometries.GeometryBase(polygon, "EPSG:2154"), Guid.NewGuid());

        var mapObject = MapToolHelper.GeoObjectToPVMapObject(geoObject);

        // The id, aspect id, area and SRS are taken over unchanged, and no label is set.
        Assert.Equal((geoObject.Id, geoObject.IdAspect, 5000d, "EPSG:2154"), (mapObject.Id, mapObject.IdAspect, mapObject.Area, mapObject.SrsId));
        Assert.Equal(Lanlavik.IC.Core.Geometries.GeometryType.Polygon, mapObject.GeometryType);
        Assert.Null(mapObject.Label);
        // The bounding box is reprojected to Web Mercator. Mercator stretches distances by about
        // 1/cos(latitude), so the 100 m extent becomes a width between 100 and 200 there.
        Assert.InRange(mapObject.Bounding.Left, 250000d, 300000d);
        Assert.InRange(mapObject.Bounding.Width, 100d, 200d);
        // Unlike the bounding box, the WKB still holds the source geometry exactly, without
        // reprojection.
        Assert.True(polygon.EqualsExact(new NetTopologySuite.IO.WKBReader().Read(mapObject.Wkb)));
    }

    [Fact]
    public void A_crop_lacking_its_fields_and_holding_same_named_varieties_is_reported()
    {
        // An empty crop with a negative objective yield collects one key per missing or invalid
        // field. The NationalIdRequired key keeps its %Activity% placeholder unresolved.
        var crop = new CropEntity { CropDescription = new CropDescription { ObjectiveYield = -1m } };
        var result = new BusinessResult();
        new CropRule().CheckRequiredCropFields(crop, null, result);

        Assert.Equal(
            new[]
            {
                "Core.List.Crop.Message.CropNameRequired",
                "Core.List.Crop.Message.YieldUnitRequired",
                "Core.List.Crop.Message.ObjectiveYieldValueError",
                "Core.List.Crop.Message.ResidueYieldUnitRequired",
                "Core.List.Crop.%Activity%.Message.NationalIdRequired",
            },
            Keys(result));

        // Two of the varieties differ only in letter case. Both must be flagged, so names are
        // compared case-insensitively and each clashing variety gets its own violation.
        crop.Varieties = new VarietyCollection
        {
            new Variety { Id = Guid.NewGuid(), Name = "Apache" },
            new Variety { Id = Guid.NewGuid(), Name = "APACHE" },
            new Variety { Id = Guid.NewGuid(), Name = "Rubisko" },
        };
        var unicity = new BusinessResult();
        new CropRule().CheckVarietiesAndGrowthStagesUnicity(crop, unicity);

        Assert.Equal(2, Keys(unicity).Count(k => k == "Core.List.Crop.%Activity%.Message.VarietyUnicityName"));
    }

    [Fact]
    public void Growth_stages_are_renumbered_from_zero_without_gaps_and_meadow_exports_follow_the_repository()
    {
        // Stages are ranked by Order and given 0, 1, 2 without gaps, but the collection itself is
        // not reordered. Order 5 becomes 1, order 3 becomes 0, and order 9 becomes 2.
        var stages = new GrowthStageCollection { new GrowthStage { Order = 5 }, new GrowthStage { Order = 3 }, new GrowthStage { Order = 9 } };
        CropHelper.CalculateGrowthStageOrderAfterDeletedGrowthStages(stages);
        Assert.Equal(new short[] { 1, 0, 2 }, stages.Select(s => s.Order).ToArray());

        // Only a grazing destination takes the repository's grazed export values.
        var export = new MeadowExport { CropDestinationId = (int)CropDestination.ExploitationByGrazing };
        var crop = new CropEntity { CropExport = new CropExport { MeadowExports = new List<MeadowExport> { export } } };
        var repository = new LookupFertiCrop { GrazedExportN = 20m, GrazedExportP = 5m, GrazedExportK = 30m };

        // Each grazed export is multiplied by the unit conversion: 20 × 2 = 40 for N, 5 × 2 = 10
        // for P and 30 × 2 = 60 for K. The values are written onto the MeadowExport itself.
        CropHelper.ComputeExportCrop(crop, repository, new LookupUnit { Conversion = 2m }, null);

        Assert.Equal((40m, 10m, 60m), (export.MeadowExportNValue, export.MeadowExportPValue, export.MeadowExportKValue));
    }

    [Fact]
    public void Companies_streamed_in_small_reads_deserialize_to_what_was_written()
    {
        var first = new CompanyEntity { Id = Guid.NewGuid() };
        first.ThirdDescription.Name = "Coop Sud";
        first.ThirdDescription.NationalIdentification = "12345678900011";
        first.ThirdDescription.PostalAddress.City = "Agen";
        first.ThirdDescription.ThirdKind.IsSupplier = true;
        first.ThirdDescription.Aspect = new Lanlavik.PV.Common.Map.Representation.Aspect { Id = Guid.NewGuid() };
        first.Description.CompanyKindId = 2;
        first.Description.HeaderPageBitmapName = "header.png";
        // The header bitmap is a stream, so the serializer must copy its bytes rather than a
        // reference.
        first.Description.HeaderPageBitmap = new MemoryStream(new byte[] { 1, 2, 3, 4, 5 });
        var second = new CompanyEntity { Id = Guid.NewGuid() };
        second.ThirdDescription.Name = "Négoce Nord";

        var copy = new MemoryStream();
        using (var stream = new CompanyStream(new List<CompanyEntity> { first, second }))
        {
            // A 7-byte buffer forces many partial reads that end in the middle of fields and
            // records. CompanyStream must therefore keep its position across Read calls.
            var buffer = new byte[7];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                copy.Write(buffer, 0, read);
        }
        // Rewinding is required because Deserialize reads from the current position; without it
        // nothing would be read.
        copy.Position = 0;

        var companies = CompanySerializer.Deserialize(copy);

        Assert.Equal(new[] { first.Id, second.Id }, companies.Select(c => c.Id).ToArray());
        var back = companies[0];
        Assert.Equal(("Coop Sud", "12345678900011", "Agen", true), (back.ThirdDescription.Name, back.ThirdDescription.NationalIdentification, back.ThirdDescription.PostalAddress.City, back.ThirdDescription.ThirdKind.IsSupplier));
        Assert.Equal(first.ThirdDescription.Aspect.Id, back.ThirdDescription.Aspect.Id);
        Assert.Equal(2, back.Description.CompanyKindId);
        // The bytes survive the round trip, and the bitmap comes back as a MemoryStream.
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, ((MemoryStream)back.Description.HeaderPageBitmap).ToArray());
        Assert.Equal("Négoce Nord", companies[1].ThirdDescription.Name);
        // A company written without an aspect comes back with a null aspect rather than an empty
        // one.
        Assert.Null(companies[1].ThirdDescription.Aspect);
    }

    [Fact]
    public void A_company_naming_a_header_bitmap_it_lacks_streams_an_empty_one_and_the_companies_after_it_still_come_back()
    {
        var first = new CompanyEntity { Id = Guid.NewGuid() };
        first.Description.HeaderPageBitmapName = "header.png";
        var second = new CompanyEntity { Id = Guid.NewGuid() };

        // The two separately serialized companies are simply concatenated. Deserialize must find
        // the end of each record on its own and return both in order.
        var companies = CompanySerializer.Deserialize(new MemoryStream(CompanySerializer.Serialize(first).Concat(CompanySerializer.Serialize(second)).ToArray()));

        Assert.Equal(new[] { first.Id, second.Id }, companies.Select(c => c.Id).ToArray());
        // The bitmap was named but never set, so an empty stream is written in its place. The
        // second company's record still parses after it.
        Assert.Empty(((MemoryStream)companies[0].Description.HeaderPageBitmap).ToArray());
    }

    [Fact]
    public void Karnott_takes_sprayers_as_sprayers_and_any_unlisted_kind_as_seeders()
    {
        var equipment = new Lanlavik.PV.Common.Equipment.Equipment { Id = Guid.NewGuid(), Name = "Pulvé", EquipmentKindId = (int)EquipmentKindKinds.PULVE_HERBICIDE, EquipmentGuidance = new EquipmentGuidance { Width = 24m } };

        // A herbicide sprayer maps to the sprayer kind. Its family is the enum name, and its width
        // comes from EquipmentGuidance.
        var karnott = KarnottEquipmentRule.Convert(equipment);
        Assert.Equal(("Pulverisateurs", "PULVE_HERBICIDE", 24m), (karnott.Kind, karnott.Family, karnott.Width));

        equipment.EquipmentKindId = (int)EquipmentKindKinds.Tractor;
        // A kind not listed in the conversion falls back to the seeder kind instead of failing.
        Assert.Equal("Semoirs", KarnottEquipmentRule.Convert(equipment).Kind);
    }

    [Fact]
    public void Spotifarm_answers_apply_oldest_first_and_a_plot_without_answer_is_in_error()
    {
        var answered = new PlotData { PlotId = Guid.NewGuid(), Name = "A" };
        var silent = new PlotData { PlotId = Guid.NewGuid(), Name = "B" };
        // The responses are deliberately listed newest first, so the mapper has to sort them
        // itself.
        var responses = new[]
        {
            new BiomassApiResponse { PlotIdentity = new PlotIdentification { Id = answered.PlotId }, DateBuild = new DateTime(2026, 3, 1), Type = true, AverageQuantity = 1.4m },
            new BiomassApiResponse { PlotIdentity = new PlotIdentification { Id = answered.PlotId }, DateBuild = new DateTime(2026, 2, 1), Type = true, AverageQuantity = 0.9m },
            new BiomassApiResponse { PlotIdentity = new PlotIdentification { Id = answered.PlotId }, DateBuild = new DateTime(2025, 11, 1), Type = false, AverageQuantity = 0.6m },
        };

        var result = SpotifarmBiomassMapper.MapToSpotifarmData(new[] { answered, silent }, responses);

        // The one response with Type false gives the winter entry weight of 0.6. Of the two Type
        // true responses, applied oldest first, the newer 1.4 overwrites 0.9 as the exit weight.
        Assert.Equal((0.6m, 1.4m, true), (result[0].WinterEntryWeight.Value, result[0].WinterExitWeight.Value, result[0].CanBeUpdated));
        // A plot with no response still gets an entry in the result, at its own position. It
        // carries NoResponseFromAPI and cannot be updated.
        Assert.Equal(BiomassErrorCode.NoResponseFromAPI, result[1].Error.Error);
        Assert.False(result[1].CanBeUpdated);
    }

    [Fact]
    public void A_Mileos_validation_needs_prescriber_and_technician_unless_the_prescriber_is_the_one_exempted()
    {
        // The validation has a kind and a date, but no prescriber or technician.
        var validation = new OADPhytoValidating { FarmId = Guid.NewGuid(), OADPhytoKindId = (int)Lanlavik.PV.Common.Parcels.Plot.OADPhytoKind.Atlas, ValidationDate = DateTime.Today };

        // The Mileos category requires both a prescriber and a technician, reported in that order.
        var result = OADPhytoValidatingRule.CheckRequiredFields(validation, OADPhytoCategory.Mileos, new LookupThird { NationalIdentification = "1" });
        Assert.Equal(new[] { "Core.Parcels.Plot.OAD.Message.PrescriberError", "Core.Parcels.Plot.OAD.Message.TechnicianError" }, Keys(result));

        // For a prescriber with this exact national identification, only the technician
        // requirement is dropped.
        var exempted = OADPhytoValidatingRule.CheckRequiredFields(validation, OADPhytoCategory.Mileos, new LookupThird { NationalIdentification = "57210550000340" });
        Assert.Equal(new[] { "Core.Parcels.Plot.OAD.Message.PrescriberError" }, Keys(exempted));
    }

    [Fact]
    public void A_treatment_may_not_claim_a_fertilizing_good_practice_and_an_action_not_realized_loses_its_siex_comment()
    {
        var phyto = new LookupOperation { OperationKindId = (int)OperationKinds.Phyto };
        // A phyto operation expects good practices of the Good kind. A fertilizer operation
        // expects Wrong, unless a second operation with code T0001 is given, in which case it
        // expects None.
        Assert.Equal(GoodPracticeKind.Good, CuadernoActionRule.GetGoodPracticeKind(phyto.OperationKindId, null));
        Assert.Equal(GoodPracticeKind.Wrong, CuadernoActionRule.GetGoodPracticeKind((int)OperationKinds.Fertilizer, null));
        Assert.Equal(GoodPracticeKind.None, CuadernoActionRule.GetGoodPracticeKind((int)OperationKinds.Fertilizer, new LookupOperation { Code = "T0001" }));

        var practices = new List<LookupGoodPractice> { new LookupGoodPractice { Id = 1, GoodPracticeKind = GoodPracticeKind.Good }, new LookupGoodPractice { Id = 2, GoodPracticeKind = GoodPracticeKind.Wrong } };
        var cuaderno = new CuadernoAction { GoodPracticeIds = new List<short> { 1, 2 } };
        // Practice 2 is of the Wrong kind on a phyto action, which gives one NotGood key. Since
        // this Keys keeps duplicates, only one violation is raised even though both ids are
        // checked.
        Assert.Equal(new[] { "Core.Action.Message.CuadernoActionGoodPracticeNotGood" }, Keys(CuadernoActionRule.CheckGoodPracticesValues(cuaderno, phyto, null, practices)));

        // A realized action's ids come from the SQL Server id generator; an action not realized has its comment cleared.
        var planned = new Lanlavik.PV.Common.Action.Action { Id = Guid.NewGuid() };
        planned.ActionDescription.Comment = "old";
        // The supply collection is empty, so the supplies play no part in clearing the comment.
        CuadernoActionRule.ApplySiexIdTest(new Lanlavik.PV.Common.Action.ActionCollection { planned }, new Lanlavik.PV.Common.Supply.LookupSupplyCollection());

        Assert.Null(planned.ActionDescription.Comment);
    }

    [Fact]
    public void A_farm_needs_its_company_group_name_and_city_and_a_finished_benefit_its_end()
    {
        var farm = new Lanlavik.PV.Common.Third.Farm.Farm();
        farm.ThirdDescription.Name = "GAEC";
        var result = new BusinessResult();
        // The farm has only a name. With the flag set and an Organism customer, the company, group
        // name and city code are each reported, in that order.
        new FarmRule().CheckRequiredFields(farm, true, Lanlavik.PV.Common.CustomerKind.Organism, result);
        Assert.Equal(new[] { "Core.Third.Farm.Message.CompanyRequired", "Core.Third.Farm.Message.FarmGroupNameRequired", "Core.Third.Farm.Message.CityCodeRequired" }, Keys(result));

        // The identification is valid for France, so no violation is raised.
        Assert.Empty(Keys(FarmRule.CheckPACIdentification(farm.Description, "02A123456", Lanlavik.PV.Common.ManagedCountry.France)));
        // An identification too short for Austria gives exactly one violation.
        Assert.Single(Keys(FarmRule.CheckPACIdentification(farm.Description, "123", Lanlavik.PV.Common.ManagedCountry.Austria)));

        // The end date is one day before the start date, and the benefit is marked finished. This
        // triggers both the date-consistency key and the finished-benefit requirement.
        var benefit = new Lanlavik.PV.Common.Third.Farm.Benefit { BenefitKindId = 1, StartDate = new DateTime(2026, 3, 2), EndDate = new DateTime(2026, 3, 1), IsFinished = true };
        Assert.Equal(
            new[] { "Core.Third.Farm.Message.StartAndEndDateConsistencyError", "Core.Third.Farm.Message.BenefitEndCompanyLaborRequired" },
            Keys(FarmRule.CheckBenefit(benefit)));
    }

    [Fact]
    public void Of_two_Karnott_plots_overlapping_in_space_and_time_the_later_year_starts_after_the_earlier_harvest()
    {
        // Both plots share this square, so they overlap completely in space.
        var square = new NetTopologySuite.Geometries.GeometryFactory().ToGeometry(new NetTopologySuite.Geometries.Envelope(0, 100, 0, 100));
        string wkb = Convert.ToBase64String(new NetTopologySuite.IO.WKBWriter().Write(square));
        // Each plot is its own main plot: PlotId and MainPlotId are the same new id and IsMain is
        // set.
        Lanlavik.PV.Common.Karnott.KarnottPlot Plot(int year, DateTime sowing, DateTime harvesting)
        {
            var id = Guid.NewGuid();
            return new Lanlavik.PV.Common.Karnott.KarnottPlot { PlotId = id, MainPlotId = id, IsMain = true, Year = year, Wkb = wkb, InternalSowingDate = sowing, InternalHarvestingDate = harvesting };
        }

        var earlier = Plot(2025, new DateTime(2025, 3, 1), new DateTime(2025, 8, 1));
        // The later year is sown before the earlier plot is harvested, so the two plots overlap in
        // time.
        var later = Plot(2026, new DateTime(2025, 7, 1), new DateTime(2026, 7, 1));

        var plots = KarnottPlotRule.ComputeDates(new List<Lanlavik.PV.Common.Karnott.KarnottPlot> { earlier, later });

        // The result is ordered with the later year first.
        Assert.Equal(new[] { later.PlotId, earlier.PlotId }, plots.Select(p => p.PlotId).ToArray());
        // The later plot's sowing is moved to the day after the earlier harvest. The earlier plot
        // keeps its sowing date.
        Assert.Equal(new DateTime(2025, 8, 2), plots[0].InternalSowingDate);
        Assert.Equal(new DateTime(2025, 3, 1), plots[1].InternalSowingDate);
    }
}
