/*
 * Calls the settings rule check and the SQL error handlers directly, on new objects with a fresh
 * BusinessResult each, so every check sees only its own violations. A violation can land on the
 * result itself, on an entity entry (EntitiesRef) or on a property entry of that entity
 * (PropertiesRef), and the tests read back exactly which level received it. PlotFilterSettings is
 * checked in both directions, from its short visibility flags to PVPlotKinds and back.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// Settings jobs that run without SQL Server: the printing settings check before a save, the SQL errors of a
/// settings save turned into business violations, and the plot kinds the plot filter settings keep.
/// </summary>
public class SettingsTests
{
    [Fact]
    public void CheckPrintingSettings_rejects_a_pdf_path_past_200_characters_on_its_property()
    {
        // 200 characters is the longest path accepted and 201 the shortest rejected, so the limit
        // is pinned from both sides.
        var longest = new PrintingSettings { LastPdfPath = new string('p', 200) };
        var tooLong = new PrintingSettings { LastPdfPath = new string('p', 201) };

        var accepted = new BusinessResult();
        SettingsRuleService.CheckPrintingSettings(longest, accepted);
        var rejected = new BusinessResult();
        SettingsRuleService.CheckPrintingSettings(tooLong, rejected);

        Assert.True(accepted.IsSuccess);
        Assert.False(rejected.IsSuccess);
        // The one violation sits on the LastPdfPath property of the rejected settings entry and
        // carries a message key.
        var violation = Assert.Single(rejected.EntitiesRef[tooLong].PropertiesRef["LastPdfPath"].Violations);
        Assert.Equal("Core.Settings.Message.LastPdfPathLength", violation.Message);
        // A null settings argument throws instead of adding a violation.
        Assert.ThrowsAny<System.ArgumentException>(() => SettingsRuleService.CheckPrintingSettings(null, new BusinessResult()));
    }

    [Fact]
    public void ForeignKeyAnalysis_of_default_filter_settings_puts_the_harvest_year_error_on_its_property_or_on_the_result()
    {
        var handler = new SqlDataExceptionHandlerDefaultFilterSettings();
        var settings = new DefaultFilterSettings();
        // The handler recognises a violation only by its constraint name, and maps this harvest
        // year key to the HarvestYearId property.
        var harvestYear = new SqlBusinessViolation { ConstraintName = "FK_DefaultFilterSettings_HarvestYear_HarvestYearId" };

        var withEntity = new BusinessResult();
        handler.ForeignKeyAnalysis(harvestYear, settings, withEntity);
        var withoutEntity = new BusinessResult();
        // With no entity there is no entry to attach the error to, so the same error falls back to
        // the result's own violations.
        handler.ForeignKeyAnalysis(harvestYear, null, withoutEntity);
        var other = new BusinessResult();
        // An unknown constraint name adds nothing and leaves the result successful.
        handler.ForeignKeyAnalysis(new SqlBusinessViolation { ConstraintName = "FK_Plot_Crop_CropId" }, settings, other);

        var onProperty = Assert.Single(withEntity.EntitiesRef[settings].PropertiesRef["HarvestYearId"].Violations);
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, onProperty.ErrorKind);
        // When an entity is given, the result-level list stays empty: the error is recorded once,
        // on the property.
        Assert.Empty(withEntity.Violations);
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, Assert.Single(withoutEntity.Violations).ErrorKind);
        Assert.True(other.IsSuccess);
    }

    [Fact]
    public void ForeignKeyAnalysis_of_parcels_generation_settings_reports_the_domain_and_the_third_on_the_entity()
    {
        var handler = new SqlDataExceptionHandlerParcelsGenerationSettings();
        var settings = new ParcelsGenerationSettings();

        var domain = new BusinessResult();
        // Domain and third errors are put on the entity itself rather than on a property, each
        // with a message key naming the foreign key.
        handler.ForeignKeyAnalysis(new SqlBusinessViolation { ConstraintName = "FK_ParcelsGenerationSettings_Domain_DomainId" }, settings, domain);
        var third = new BusinessResult();
        handler.ForeignKeyAnalysis(new SqlBusinessViolation { ConstraintName = "FK_ParcelsGenerationSettings_Third_ThirdId" }, null, third);

        Assert.Equal("ParcelsGenerationSettingFKDomain", Assert.Single(domain.EntitiesRef[settings].Violations).Message);
        Assert.Equal("ParcelsGenerationSettingFKThird", Assert.Single(third.Violations).Message);
    }

    [Fact]
    public void Plot_filter_settings_keep_the_kinds_of_their_visible_flags_and_all_kinds_when_none_is_set()
    {
        var none = new PlotFilterSettings();
        // Setting the main and undersown flags gives three kinds, because the one undersown flag
        // stands for both PreviousUndersown and NextUndersown.
        var mainAndUndersown = new PlotFilterSettings { IsMainPlotVisible = 1, IsUndersownPlotVisible = 1 };

        Assert.False(none.HaveKinds());
        Assert.True(mainAndUndersown.HaveKinds());
        Assert.Equal(PVPlotKinds.Main | PVPlotKinds.PreviousUndersown | PVPlotKinds.NextUndersown, mainAndUndersown.GetKinds());

        // Assigning Kinds sets the flags back: each kind present becomes 1 and each kind absent
        // becomes 0.
        var fromKinds = new PlotFilterSettings { Kinds = PVPlotKinds.Secondary | PVPlotKinds.Trace };
        Assert.Equal((short)0, fromKinds.IsMainPlotVisible);
        Assert.Equal((short)1, fromKinds.IsSecondaryPlotVisible);
        Assert.Equal((short)1, fromKinds.IsTraceVisible);
    }
}
