/*
 * Covers EquipmentRule (defaults, required fields, motorization, the manual application right and
 * the fields shown per kind), then FertiMethodRule and the fertilizing helpers, then
 * SyncPCFormatRule's formatting and naming helpers. Each test calls the rule directly and checks
 * either the value it returns or the entity it changed; no state is shared between tests. The last
 * test changes the current culture and restores it before leaving.
 */
using System.Drawing;
using Lanlavik.Data;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Rights;
using Xunit;
using EquipmentEntity = Lanlavik.PV.Common.Equipment.Equipment;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>The equipment rule (006/Equipment), the fertilizing method rules and helpers (006/Fertilizing) and the PC format rule (006/Mobility).</summary>
public class EquipmentAndFertiMethodRulesTests
{
    /// <summary>
    /// Keeps violation order, which the required-fields test relies on.
    /// </summary>
    private static string[] Keys(BusinessResult result) => result.AllViolations().Select(v => v.Message).ToArray();

    [Fact]
    public void A_new_equipment_takes_its_kind_id_and_the_guidance_defaults_of_its_category()
    {
        var rule = new EquipmentRule();
        var tractor = new EquipmentEntity();
        // With the country code "ES", ManualApplication comes out false rather than null; the
        // sprayer below, given "FR", stays null.
        rule.InitializeDefaultValues(tractor, Guid.NewGuid(), Guid.NewGuid(), Guid.Empty, EquipmentKindKinds.Tractor, "ES");

        Assert.Equal((int)EquipmentKindKinds.Tractor, tractor.EquipmentKindId);
        Assert.Equal(DirectionalWheels.FrontWheels, tractor.EquipmentGuidance.DirectionalWheels);
        // A tuple compares four guidance defaults at once: acquisition, nozzle opening, open and
        // close time, and width.
        Assert.Equal((10, 1000, 300, 1m), (tractor.EquipmentGuidance.AGAcqui, tractor.EquipmentGuidance.NozzOpen, tractor.EquipmentGuidance.OpenCloseTime, tractor.EquipmentGuidance.Width));
        Assert.Equal(false, tractor.ManualApplication);
        Assert.Null(tractor.CompanyId);

        // A new self-propelled kind is not yet flagged self-propelled: it gets the tractor-pulled defaults; outside Spain no manual application.
        var sprayer = new EquipmentEntity();
        rule.InitializeDefaultValues(sprayer, Guid.Empty, Guid.NewGuid(), Guid.Empty, EquipmentKindKinds.AATrailedSprayer, "FR");
        Assert.Equal((DirectionalWheels.FrontWheels, 0m), (sprayer.EquipmentGuidance.DirectionalWheels, sprayer.EquipmentGuidance.DistanceBetweenAxle));
        Assert.Null(sprayer.ManualApplication);
        // Only an explicit SelfPropelled category gives front and rear wheel steering.
        Assert.Equal(DirectionalWheels.FrontAndRearWheels, rule.InitializeEquipmentGuidance(Guid.NewGuid(), EquipmentCategory.SelfPropelled).DirectionalWheels);
    }

    [Fact]
    public void Required_equipment_fields_depend_on_the_mode_and_the_farm_group_resource_kind()
    {
        var rule = new EquipmentRule();
        // A whitespace name counts as missing, and a capacity given without a unit requires the
        // unit.
        var equipment = new EquipmentEntity { Name = "  ", Capacity = 3 };

        // In Siex mode with a Group resource kind, the company, name and capacity unit are
        // required, in that order.
        Assert.Equal(
            new[] { "Core.Equipment.Message.EquipmentCompanyRequired", "Core.Equipment.Message.EquipmentNameRequired", "Core.Equipment.Message.EquipmentCapacityUnitRequired" },
            Keys(rule.CheckRequiredFields(equipment, EquipmentMode.Siex, FarmGroupResourceKind.Group)));
        // The resource kind decides the extra requirement: a Collaborator needs a farm group, and
        // a Farm kind does not require a farm.
        Assert.Contains("Core.Equipment.Message.EquipmentFarmGroupRequired", Keys(rule.CheckRequiredFields(equipment, EquipmentMode.Pulv, FarmGroupResourceKind.Collaborator)));
        Assert.DoesNotContain("Core.Equipment.Message.EquipmentFarmRequired", Keys(rule.CheckRequiredFields(equipment, EquipmentMode.Pulv, FarmGroupResourceKind.Farm)));
    }

    [Fact]
    public void Motorization_follows_the_category_and_the_self_propelled_flag_and_manual_application_only_the_implement()
    {
        var rule = new EquipmentRule();
        // IsMotorized is preset to 7, so any equipment the rule leaves untouched still shows that
        // value.
        EquipmentEntity Make(EquipmentKindKinds kind, short selfPropelled) => new() { EquipmentKindId = (int)kind, IsSelfPropelled = selfPropelled, EquipmentGuidance = new EquipmentGuidance { IsMotorized = 7 } };

        var result = rule.CalcIsMotorized(new EquipmentCollection(new[] { Make(EquipmentKindKinds.Tractor, 0), Make(EquipmentKindKinds.YardAndGardenMachinery, 0), Make(EquipmentKindKinds.AAImplement, 1), Make(EquipmentKindKinds.AAImplement, 2), Make(EquipmentKindKinds.Other, 0) }));

        // Tractor gives 1 and garden machinery gives 0. An implement flagged 1 gives 1, but one
        // flagged 2 gives 0, so only the value 1 counts as self-propelled. Other keeps 7.
        Assert.Equal(new short[] { 1, 0, 1, 0, 7 }, result.Select(e => e.EquipmentGuidance.IsMotorized).ToArray());
        // Write on an implement becomes AllowedAndEditable, Denied passes through unchanged, and a
        // missing kind id gives Denied.
        Assert.Equal(RightType.AllowedAndEditable, EquipmentRule.CalcManualApplicationRightType(RightType.Write, (int)EquipmentKindKinds.AAImplement));
        Assert.Equal(RightType.Denied, EquipmentRule.CalcManualApplicationRightType(RightType.Denied, (int)EquipmentKindKinds.AAImplement));
        Assert.Equal(RightType.Denied, EquipmentRule.CalcManualApplicationRightType(RightType.Write, null));
    }

    [Fact]
    public void A_kind_shows_its_own_fields_and_those_of_its_category()
    {
        var rule = new EquipmentRule();

        // An implement's list holds ManualApplication as well as DirectionalWheels, the latter
        // coming from its category; the None kind shows nothing.
        var implement = rule.GetEquipmentKindInfos(EquipmentKindKinds.AAImplement);
        Assert.Contains(EquipmentKindInfo.ManualApplication, implement);
        Assert.Contains(EquipmentKindInfo.DirectionalWheels, implement);
        Assert.Empty(rule.GetEquipmentKindInfos(EquipmentKindKinds.None));
    }

    [Fact]
    public void The_print_flags_of_the_N_methods_are_raised_once_and_unknown_codes_count_as_plots_without_plan()
    {
        // UniqueFieldsParameters must exist beforehand, because the flags are written into that
        // object.
        var param = new PrintingTaskPVParameters { DocumentParameters = new DocumentParametersBase { UniqueFieldsParameters = new UniqueFieldsParameters() } };

        FertiMethodRule.SetUniqueFieldsPrintingParams(param, FertiMethodCode.MSW);
        FertiMethodRule.SetUniqueFieldsPrintingParams(param, "msw");
        FertiMethodRule.SetUniqueFieldsPrintingParams(param, FertiMethodCode.PCN);

        var flags = param.DocumentParameters.UniqueFieldsParameters;
        // After three calls each flag is 0 or 1, never a count; BRET, which was never passed,
        // stays 0.
        Assert.Equal((1, 1, 1, 0), (flags.HasMSWFertiPlot, flags.HasPCNFertiPlot, flags.HasPlotWithoutFertiPlot, flags.HasBRETFertiPlot));
        // IsMethodCode trims and ignores case, and a null code is never a match.
        Assert.True(FertiMethodRule.IsMethodCode(" pcn ", FertiMethodCode.PCN));
        Assert.False(FertiMethodRule.IsMethodCode(null, FertiMethodCode.PCN));
    }

    [Fact]
    public void Fertilizing_helpers_pick_method_data_and_crop_ids_by_level()
    {
        // Whether intake years are available depends on the method: GBRET_GC has them, MSW does
        // not, and a null code answers false.
        Assert.True(FertiDataAvailableHelper.IsNumberOfYearsOfOrgaIntakesAvailable(FertiMethodCode.GBRET_GC));
        Assert.False(FertiDataAvailableHelper.IsNumberOfYearsOfOrgaIntakesAvailable(FertiMethodCode.MSW));
        Assert.False(FertiDataAvailableHelper.IsGBRETOrganicIntakeFreqAvailable(null));
        Assert.Equal("MG", FertilizingHelper.GetFertiElementCode(FertiElements.Mg));
        // A combined flag value is not mapped to a code and throws NotImplementedException.
        Assert.Throws<NotImplementedException>(() => FertilizingHelper.GetFertiElementCode(FertiElements.N | FertiElements.P));

        Guid current = Guid.NewGuid(), next = Guid.NewGuid();
        var description = new FertiPlotDescription { CropId = current, NextCropId = next, PreviousCropId = null };
        // The CROPDESCRIPTION level returns only the current crop; All adds the next crop and
        // leaves out the null previous one.
        Assert.Equal(new[] { current }, FertilizingHelper.GetCropsIds(description, PlotCropInfoLevels.CROPDESCRIPTION).ToArray());
        Assert.Equal(new[] { current, next }, FertilizingHelper.GetCropsIds(description, PlotCropInfoLevels.All).ToArray());
    }

    [Fact]
    public void The_PC_format_rule_writes_values_and_names_the_history_of_each_direction()
    {
        var rule = new SyncPCFormatRule();
        var id = Guid.NewGuid();

        // Guids are written in the braces format "B", an empty Guid gives null, colours become
        // #AARRGGBB hex, and bytes become Base64.
        Assert.Equal(id.ToString("B"), rule.GetFormatedString(id));
        Assert.Null(rule.GetFormatedGuid(Guid.Empty));
        Assert.Equal("#FF102030", rule.GetFormatedString(Color.FromArgb(255, 16, 32, 48)));
        Assert.Equal("AQI=", rule.GetFormatedString(new byte[] { 1, 2 }));
        // GetFarmGroupId reverses GetJsonWorkFileId, so the round trip gives back the same id.
        Assert.Equal(id, rule.GetFarmGroupId(rule.GetJsonWorkFileId(id)));
        // The ids of both lists are merged without repeats: 1, 2 and 2, 3 give 1, 2, 3.
        Assert.Equal(new[] { 1, 2, 3 }, SyncPCFormatRule.GetEntityIds(new[] { 1, 2 }, new[] { 2, 3 }));
        Assert.Equal("PV.SyncDeviceHistoryPCFormatConcept", SyncPCFormatRule.GetSyncDeviceHistoryTable(SyncMobilityDirection.DesktopToMobility));
        // For the Crop node in the desktop-to-mobility direction, two query conditions are built.
        Assert.Equal(2, SyncPCFormatRule.GetQueryConditions(id, SyncMobilityDirection.DesktopToMobility, PCFormatNode.Crop).Count);
        // a node whose master is not given stands under the root: the walk up the tree ends there
        Assert.Equal("/root/Crop", rule.GetNodePath(PCFormatNode.Crop, true));
        // With false, the node's own segment is left out and only the root remains.
        Assert.Equal("/root", rule.GetNodePath(PCFormatNode.Crop, false));

        // A date is written as it is, whatever order of day and month the culture gives it as text.
        var saved = System.Globalization.CultureInfo.CurrentCulture;
        // Clones the invariant culture so that only the short date pattern changes; the finally
        // block restores the culture so that other tests keep their own.
        var dayFirst = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
        dayFirst.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
        System.Globalization.CultureInfo.CurrentCulture = dayFirst;
        try
        {
            // The output is in sortable year-month-day form with a T separator, unaffected by the
            // day-first pattern.
            Assert.Equal("2024-03-04T10:30:00", rule.GetJsonDate(new DateTime(2024, 3, 4, 10, 30, 0)));
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = saved;
        }
    }
}
