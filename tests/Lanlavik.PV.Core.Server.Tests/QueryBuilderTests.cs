/*
 * Checks the T-SQL text and parameters that several query builders produce from their filters.
 * Each test sets filter properties and fields, calls SetFilter where needed, then Build. It then
 * searches Query, From or Where for the joins and conditions expected, and Params for the values.
 * CropLoader differs: its static BuildQuery returns the text directly.
 */
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Economic.Harvest;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Map.Labels;
using Lanlavik.PV.Core.Map.Spreading;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The T-SQL text and parameters the 007 query builders make from their filters.
/// </summary>
public class QueryBuilderTests
{
    [Fact]
    public void HarvestInvoiceQueryBuilder_joins_the_farm_only_for_a_farm_group_filter()
    {
        // A farm filter can use the invoice's own FarmId, while a farm group filter needs the farm
        // table to reach FarmGroupId.
        var byFarm = new HarvestInvoiceQueryBuilder { FarmIds = new List<Guid> { Guid.NewGuid() } };
        byFarm.Fields.Add("PV.HarvestInvoice.Id");
        byFarm.Build();
        var byGroup = new HarvestInvoiceQueryBuilder { FarmGroupIds = new List<Guid> { Guid.NewGuid() } };
        byGroup.Fields.Add("PV.HarvestInvoice.Id");
        byGroup.Build();

        // The trailing space makes this match the table name alone, not longer names that begin
        // the same way.
        Assert.DoesNotContain("PV.Farm ", byFarm.Query);
        Assert.Contains("PV.HarvestInvoice.FarmId", byFarm.Where);
        Assert.Contains("PV.Farm", byGroup.From);
        Assert.Contains("PV.Farm.FarmGroupId", byGroup.Where);
    }

    [Fact]
    public void SpeSettingsQueryBuilder_filters_on_the_settings_kind_and_orders_the_exclusion_parameter_rows()
    {
        // Asking for an exclusion parameter field brings an inner join of that table and an ORDER
        // BY. The settings kind is filtered through a parameter that holds its int value.
        var builder = new SpeSettingsQueryBuilder { DomainId = 7, SPESettingsKind = SPESettingsKind.SpreadingPlanSettings };
        builder.Fields.Add("PV.SPESettings.Id", "PV.ExclusionParameter.Value");
        builder.Build();

        Assert.Contains("INNER JOIN PV.ExclusionParameter", builder.Query);
        Assert.Contains("ORDER BY", builder.Query);
        Assert.Contains("PV.SPESettings.SpeSettingsKind", builder.Query);
        Assert.Contains(builder.Params, p => Equals(p.Value, (int)SPESettingsKind.SpreadingPlanSettings));
    }

    [Fact]
    public void LabelSettings_filter_matches_the_descriptions_on_their_theme_ids()
    {
        Guid themeId = Guid.NewGuid();
        var builder = new LabelSettingsQueryBuilder { DomainId = 7 };
        builder.Fields.Set("PV.LabelDescription.Id");
        // The theme ids are matched against LegendVariableId through @LegendVariableId. The map
        // sheet filter is set too but is not checked here.
        LabelSettingsDalService.SetFilter(builder, new LabelSettingsFilter { ThemeIds = new List<Guid> { themeId }, MapSheetSettingsIds = new List<Guid> { Guid.NewGuid() } });
        builder.Build();

        Assert.Contains("PV.LabelDescription.LegendVariableId = @LegendVariableId", builder.Query);
        Assert.Contains(builder.Params, p => p.ParameterName == "@LegendVariableId" && Equals(p.Value, themeId));
    }

    [Fact]
    public void HarvestMovementQueryBuilder_filters_one_destination_only_and_joins_the_harvest_on_its_three_keys()
    {
        // Each call builds a fresh builder with the destinations given and one botanical species.
        HarvestMovementQueryBuilder Built(params HarvestDestinationKind[] destinations)
        {
            var builder = new HarvestMovementQueryBuilder { Destinations = destinations.ToList(), BotanicalSpeciesIds = new List<int> { 7 } };
            builder.Fields.Add("PV.ActionSupport_HarvestMovement.Id");
            builder.Build();
            return builder;
        }

        // One destination gives a ThirdId test: cellar means no third, and third means one. Both
        // destinations together give no ThirdId condition at all.
        Assert.Contains("ThirdId IS NULL", Built(HarvestDestinationKind.Cellar).Where);
        Assert.Contains("ThirdId IS NOT NULL", Built(HarvestDestinationKind.Third).Where);
        Assert.DoesNotContain("ThirdId IS", Built(HarvestDestinationKind.Cellar, HarvestDestinationKind.Third).Where);

        // Even with no destination, the harvest tables are joined, and the movement is matched to
        // its harvest on all three key columns.
        string from = Built().From;
        Assert.Contains("PV.ActionSupport_Harvest", from);
        Assert.Contains("PV.Harvest", from);
        foreach (string key in new[] { "HarvestId", "ActionId", "SupportId" })
        {
            Assert.Contains("PV.ActionSupport_HarvestMovement." + key + " = PV.ActionSupport_Harvest." + key, from);
        }
    }

    [Fact]
    public void CropLoader_joins_only_the_farm_of_the_plot_when_loading_used_crops()
    {
        // Loading only used crops joins the plot's farm on its id and on the domain. A harvest
        // without a domain is also accepted.
        string query = CropLoader.BuildQuery(new CropFilter { OnlyLoadUsed = true }, Lanlavik.PV.Common.Sync.SyncAction.None);

        Assert.Contains("INNER JOIN PV.Farm F ON F.FarmId = P.FarmId AND (F.DomainId = P.DomainId OR PV.Harvest.DomainId IS NULL)", query);
    }
}
