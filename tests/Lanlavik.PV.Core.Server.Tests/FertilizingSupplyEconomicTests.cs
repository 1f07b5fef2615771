/*
 * Runs parts of the fertilizing, supply, economic and Wanaka services that need no database
 * connection. The query builders are called and their T-SQL text and SqlParameter lists are
 * inspected. The sync rule service's message is read from its result, and the walk over
 * FertiElements flags is checked. Query checks look for fragments, so whitespace and clause order
 * elsewhere can change without failing them. Parameter lists, by contrast, are compared in full
 * and in order.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Core.Economic.Operation;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.Wanaka;
using Microsoft.Data.SqlClient;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The jobs of the fertilizing, supply, economic and Wanaka services that run without SQL Server: the T-SQL and
/// parameters their loads write, their sync rules, and the rules they rest on.
/// </summary>
public class FertilizingSupplyEconomicTests
{
    [Fact]
    public void Wanaka_orders_load_by_the_default_farms_and_year_then_by_offers_and_plots()
    {
        // Four distinct Guids, so each parameter's value can be told apart.
        Guid farmId = Guid.NewGuid(), harvestYearId = Guid.NewGuid(), offerId = Guid.NewGuid(), plotId = Guid.NewGuid();
        // BuildLoadQuery appends to this list and returns only the query text; the caller owns the
        // list.
        var parameters = new List<SqlParameter>();

        string query = WanakaOrderDalService.BuildLoadQuery(new WanakaOrderFilter
        {
            DefaultFilterSettings = new DefaultFilterSettings { FarmIds = new List<Guid> { farmId }, HarvestYearId = harvestYearId },
            OfferIds = new List<Guid> { offerId },
            PlotIds = new List<Guid> { plotId }
        }, parameters);

        Assert.Contains("FROM PV.WanakaOrder", query);
        // Farm, offer and plot ids are read with SELECT Id FROM a parameter, so they are passed as
        // table-valued parameters rather than written into the text.
        Assert.Contains("PV.WanakaOrder.FarmId IN (SELECT Id FROM @FarmIds)", query);
        Assert.Contains("PV.WanakaOrder.HarvestYearId = @HarvestYearId", query);
        Assert.Contains("PV.WanakaOrder.WanakaOfferId IN (SELECT Id FROM @OfferIds)", query);
        Assert.Contains("PV.WanakaOrder_Plot.PlotId IN (SELECT Id FROM @PlotIds)", query);
        // @DomainId comes first even though the filter sets no domain, then one parameter per
        // filter in the order farms, year, offers, plots.
        Assert.Equal(new[] { "@DomainId", "@FarmIds", "@HarvestYearId", "@OfferIds", "@PlotIds" }, parameters.Select(p => p.ParameterName));
        // The year is a scalar parameter holding the Guid itself.
        Assert.Equal(harvestYearId, parameters.Single(p => p.ParameterName == "@HarvestYearId").Value);
    }

    [Fact]
    public void Wanaka_orders_without_a_filter_are_the_whole_domain()
    {
        var parameters = new List<SqlParameter>();

        string query = WanakaOrderDalService.BuildLoadQuery(new WanakaOrderFilter(), parameters);

        // With an empty filter the WHERE holds only the domain condition, and nothing follows it.
        Assert.EndsWith("WHERE PV.WanakaOrder.DomainId = @DomainId", query);
        Assert.Equal("@DomainId", Assert.Single(parameters).ParameterName);
    }

    [Fact]
    public void An_operation_price_sync_message_is_the_text_of_its_message_id()
    {
        // The third argument is null; only the message id's text comes back.
        BusinessResult<string> message = new SyncOperationPriceRuleService().GetSyncMessage(
            new OperationPrice { Id = Guid.NewGuid() },
            new SyncOperationPriceMessageParameters { MessageId = "Core.Economic.Operation.Message.SyncOperationPriceMessage" },
            null);

        Assert.True(message.IsSuccess);
        // The returned value equals the message id passed in the parameters.
        Assert.Equal("Core.Economic.Operation.Message.SyncOperationPriceMessage", message.Value);
    }

    [Fact]
    public void The_elements_computed_for_every_plot_are_N_P_K_Mg_and_Ca_once_each_after_None()
    {
        // FertiService.CalcAndSave walks these members and skips None.
        FertiElements elements = FertiElements.TotalNitrogenEncounter | FertiElements.Phytosanitary | FertiElements.Potassium | FertiElements.AnalyticalAmendment | FertiElements.Phosphorus;

        // GetAllSelectedItems lists the single members of a flags value.
        List<FertiElements> walked = elements.GetAllSelectedItems();

        // Five differently named members come back as N, P, K, Mg and Ca, each once, with None
        // first; a caller walking this list must skip None itself.
        Assert.Equal(new[] { FertiElements.None, FertiElements.N, FertiElements.P, FertiElements.K, FertiElements.Mg, FertiElements.Ca }, walked);
    }

    [Fact]
    public void Supply_entries_query_filters_farms_and_kinds_by_their_ids_and_joins_the_farm_only_for_a_farm_field()
    {
        // Each call makes a fresh builder with one farm and two entry kinds, so the two results
        // differ only in the fields added.
        SupplyEntryQueryBuilder Built(params string[] fields)
        {
            var builder = new SupplyEntryQueryBuilder
            {
                FarmIds = new List<Guid> { Guid.NewGuid() },
                SupplyEntryKinds = new List<SupplyEntryKind> { SupplyEntryKind.Inventory, SupplyEntryKind.PurchaseInvoice }
            };
            builder.Fields.Add(fields);
            // Build fills From and Where from the filters and fields; read them only after this
            // call.
            builder.Build();
            return builder;
        }

        SupplyEntryQueryBuilder withoutFarm = Built("PV.SupplyEntry.Id");
        // Adding a PV.Farm column is the only difference from the builder above.
        SupplyEntryQueryBuilder withFarm = Built("PV.SupplyEntry.Id", "PV.Farm.FarmGroupId");
        var parameters = new System.Collections.ArrayList();
        // CopyParams appends the builder's parameters to any IList, here an ArrayList.
        withoutFarm.CopyParams(parameters);

        // Farm ids are matched on PV.SupplyEntry.FarmId, so PV.Farm is joined only when a selected
        // field needs it.
        Assert.DoesNotContain("PV.Farm", withoutFarm.From);
        Assert.Contains("PV.Farm", withFarm.From);
        Assert.Contains("PV.SupplyEntry.FarmId", withoutFarm.Where);
        Assert.Contains("PV.SupplyEntry.SupplyEntryKindId", withoutFarm.Where);
        Assert.NotEmpty(parameters);
    }

    [Fact]
    public void Supply_entries_query_filtered_by_farm_groups_joins_the_farm_it_filters_on()
    {
        // The sync load (SupplyEntryDalLoader.SetFilterSync) sets farm groups and selects no PV.Farm field.
        var builder = new SupplyEntryQueryBuilder { FarmGroupIds = new List<Guid> { Guid.NewGuid(), Guid.NewGuid() } };
        // No PV.Farm field is selected, so the join checked below can come only from the filter.
        builder.Fields.Add("PV.SupplyEntry.Id as SupplyEntryId");

        builder.Build();

        // Farm groups are read from PV.Farm, so this filter forces the join; without it the WHERE
        // would name a table missing from FROM.
        Assert.Contains("PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)", builder.Where);
        Assert.Contains("PV.Farm", builder.From);
    }
}
