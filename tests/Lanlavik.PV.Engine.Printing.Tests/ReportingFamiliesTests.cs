/*
 * Each test builds a reporting request through the Request helper, which takes a Document carrying
 * the shared harvest years and the concepts chosen. It then calls InitSelection or
 * InitIterationParametersDic and reads IterationParametersDic, keyed by each iteration request's
 * StaticName. It checks the parameter type each iteration gets, and which values come from the
 * chosen ids, the concept's own settings or the family's specific document parameters. The last
 * two tests call iteration requests directly: one turns status flags into a list, and one takes a
 * parent that found no rows.
 */
using Lanlavik.Data.FormatState;
using global::PV.Engine.Entities.Printing.IterationParameters;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Engine.Printing.ReportingRequests.ActionSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.CadastralPlotSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.EquipmentSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.FarmLaborSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.FieldSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.SpreadingUnitSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.FarmSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.FertilizerDeliveryNoteSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.HarvestSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.HarvestYearSelection;
using Lanlavik.PV.Engine.Printing.ReportingRequests.SupplySelection;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Xunit;

namespace Lanlavik.PV.Engine.Printing.Tests;

/// <summary>
/// The steps of the other reporting-request families that run without the database: the selection built from the
/// ids chosen, and the parameters each iteration gets from the document. The loads behind them are T-SQL (no SQL
/// Server here), and so are the document settings that InitParameters reads: the tests give the document's parameters
/// the way InitParameters would have set them.
/// </summary>
public class ReportingFamiliesTests
{
    /// <summary>
    /// Static and fresh on each run, these ids are shared by Document and by the assertions. Most
    /// iterations are expected to carry HarvestYear, taken from the default filter settings.
    /// NextHarvestYear is checked only on the supply iteration.
    /// </summary>
    private static readonly Guid HarvestYear = Guid.NewGuid();
    private static readonly Guid NextHarvestYear = Guid.NewGuid();
    /// <summary>
    /// Two ids stand for the user's pick and go into CurrentSelectedIds. Iterations that must use
    /// them are compared against this list by content.
    /// </summary>
    private static readonly List<Guid> Chosen = new() { Guid.NewGuid(), Guid.NewGuid() };

    /// <summary>
    /// The year value 2026 set here is what the farm test later reads back on the supply iteration.
    /// </summary>
    private static DocumentParametersBase Document(params (ReportConceptKinds Kind, SelectedConceptParameters Selected)[] concepts)
    {
        var document = new DocumentParametersBase
        {
            DefaultFilterSettings = new DefaultFilterSettings { HarvestYearId = HarvestYear, FarmIds = new List<Guid> { Guid.NewGuid() } },
            UniqueFieldsParameters = new UniqueFieldsParameters { HarvestYear = 2026, DrenchVolumeUnitConversion = 1000m },
            NextHarvestYearId = NextHarvestYear,
        };
        // Each concept is written through the dictionary indexer, so a kind given twice keeps only
        // its last settings.
        foreach (var (kind, selected) in concepts) document.SelectedConceptDictionary[kind] = selected;
        return document;
    }

    /// <summary>
    /// Being generic, the helper hands back the caller's concrete request type. specific stays null
    /// for families that have no document parameters of their own.
    /// </summary>
    private static T Request<T>(T request, DocumentParametersBase document, DetailParameters specific = null) where T : ReportingRequestBase
    {
        // The request gets the Chosen list instance itself.
        request.CurrentSelectedIds = Chosen;
        request.DocumentParameters = document;
        request.SpecificParameters = specific;
        // A connection is given so that the selection opens none.
        request.Connect = new Connect();
        return request;
    }

    /// <summary>
    /// InitSelection is given an iteration named after the cadastral plot iteration, and the main
    /// concept, the selection and the iteration's parameters all follow from it.
    /// </summary>
    [Fact]
    public void A_cadastral_plot_print_selects_the_cadastral_plots_chosen_and_hands_them_to_its_iteration_with_their_sort()
    {
        // Assert.Same is used on this list, so the iteration must receive this very instance and
        // not a copy.
        var sort = new List<SortedColumn>();
        var request = Request(new CadastralPlotReportingRequest(),
            Document((ReportConceptKinds.CadastralPlot, new SelectedConceptParameters { SortedColumns = sort })));

        request.InitSelection(request.DocumentParameters, new Iteration(CadastralPlotIterationRequest.StaticName));

        Assert.Equal(ReportConceptKinds.CadastralPlot, request.MainIterationConcept);
        Assert.Equal(Chosen, request.SelectedIds);
        var parameters = Assert.IsType<CadastralPlotIterationParameters>(request.IterationParametersDic[CadastralPlotIterationRequest.StaticName]);
        Assert.Equal(Chosen, parameters.SelectedIds);
        Assert.Same(sort, parameters.SortedColumns);
    }

    [Fact]
    public void A_farm_print_gives_the_farms_chosen_to_the_farm_iteration_and_the_plot_criteria_to_its_calculated_fields()
    {
        // These plot ids differ from Chosen, so the calculated fields can be seen to take the
        // PlotCriteria concept's ids and not the user's pick.
        var plots = new List<Guid> { Guid.NewGuid() };
        var request = Request(new FarmReportingRequest(), Document(
            (ReportConceptKinds.Farm, new SelectedConceptParameters()),
            (ReportConceptKinds.PlotCriteria, new SelectedConceptParameters { SelectedIds = plots })));

        request.InitIterationParametersDic();

        var farm = Assert.IsType<FarmIterationParameters>(request.IterationParametersDic[FarmIterationRequest.StaticName]);
        Assert.Equal(Chosen, farm.SelectedIds);
        Assert.Equal(HarvestYear, farm.HarvestYearId);
        var calculated = Assert.IsType<FarmCalculatedPropertiesIterationParameters>(request.IterationParametersDic[FarmCalculatedPropertiesIterationRequest.StaticName]);
        Assert.Equal(plots, calculated.SelectedPlotIds);
        var supply = Assert.IsType<PlotActionSupportSupplyIterationParameters>(request.IterationParametersDic[PlotActionSupportSupplyIterationRequest.StaticName]);
        // 2026 is the year value set on UniqueFieldsParameters by Document.
        Assert.Equal(2026, supply.HarvestYearValue);
        Assert.Equal(NextHarvestYear, supply.NextHarvestYearId);
    }

    [Fact]
    public void A_stock_price_print_gives_its_supplies_the_chosen_supplies_and_the_documents_period()
    {
        var start = new DateTime(2026, 1, 1);
        var end = new DateTime(2026, 6, 30);
        // The period lives in the family's specific parameters, and both the stock iteration and
        // the item iteration must get the same kind 3 and dates.
        var request = Request(new StockPriceSupplyReportingRequest(), Document((ReportConceptKinds.Supply, new SelectedConceptParameters())),
            new StockPriceSupplyDocumentParameters { PeriodKindId = 3, StartingDate = start, EndingDate = end });

        request.InitIterationParametersDic();

        var stock = Assert.IsType<StockPriceSupplyIterationParameters>(request.IterationParametersDic[StockPriceSupplyIterationRequest.StaticName]);
        Assert.Equal(Chosen, stock.SelectedSupplyIds);
        Assert.Equal(HarvestYear, stock.HarvestYearId);
        Assert.Equal((3, (DateTime?)start, (DateTime?)end), (stock.PeriodKindId, stock.StartingDate, stock.EndingDate));
        var item = Assert.IsType<ItemStockPriceSupplyIterationParameters>(request.IterationParametersDic[ItemStockPriceSupplyIterationRequest.StaticName]);
        Assert.Equal((3, (DateTime?)start, (DateTime?)end), (item.PeriodKindId, item.StartingDate, item.EndingDate));
    }

    [Fact]
    public void A_sale_report_gives_its_harvests_the_chosen_harvests_the_documents_period_and_the_invoices()
    {
        var start = new DateTime(2026, 2, 1);
        // Only StartingDate is set, so EndingDate is expected to stay null. The document sets no
        // invoice flag, so the true checked below is set by the request.
        var request = Request(new SaleReportReportingRequest(), Document((ReportConceptKinds.HarvestSelection, new SelectedConceptParameters())),
            new SaleReportDocumentParameters { PeriodKindId = 2, StartingDate = start });

        request.InitIterationParametersDic();

        var harvest = Assert.IsType<HarvestIterationParameters>(request.IterationParametersDic[HarvestIterationRequest.StaticName]);
        Assert.Equal(Chosen, harvest.SelectedHarvestIds);
        Assert.Equal(HarvestYear, harvest.HarvestYearId);
        Assert.Equal((2, (DateTime?)start, (DateTime?)null), (harvest.PeriodKindId, harvest.StartingDate, harvest.EndingDate));
        Assert.True(harvest.IsHarvestInvoiceUsed);
    }

    [Fact]
    public void A_harvest_year_print_under_a_farm_iteration_takes_the_farm_concept_and_selects_none_of_the_years_chosen()
    {
        // Chosen holds two ids, yet under a farm iteration the selection must stay empty.
        var request = Request(new LicenceAndVolumetryReportingRequest(), Document((ReportConceptKinds.HarvestYear, new SelectedConceptParameters())));

        // A farm iteration is passed in place of the harvest year's own, which switches the main
        // concept to FarmConcept.
        request.InitSelection(request.DocumentParameters, new Iteration(FarmIterationRequest.StaticName));

        Assert.Equal(ReportConceptKinds.FarmConcept, request.MainIterationConcept);
        Assert.Empty(request.SelectedIds);
        Assert.True(request.IsSelectionInitialized);
        // The harvest year iteration still gets its entry even with no ids selected.
        Assert.Contains(HarvestYearIterationRequest.StaticName, request.IterationParametersDic.Keys);
    }

    [Fact]
    public void A_delivery_note_print_gives_its_iteration_the_notes_chosen_the_year_and_their_sort()
    {
        var sort = new List<SortedColumn>();
        var request = Request(new FertilizerDeliveryNoteReportingRequest(),
            Document((ReportConceptKinds.FertilizerDeliveryNote, new SelectedConceptParameters { SortedColumns = sort })));

        request.InitIterationParametersDic();

        var notes = Assert.IsType<FertilizerDeliveryNoteIterationParameters>(request.IterationParametersDic[FertilizerDeliveryNoteIterationRequest.StaticName]);
        Assert.Equal(Chosen, notes.SelectedIds);
        Assert.Equal(HarvestYear, notes.HarvestYearId);
        Assert.Same(sort, notes.SortedColumns);
    }

    [Fact]
    public void An_equipment_report_gives_the_farm_groups_the_chosen_equipment_without_the_companys_and_the_plots_the_documents_period()
    {
        // Only EndingDate is set, so StartingDate is expected to be null. PageBreak 2 must reach
        // the plot iteration.
        var end = new DateTime(2026, 9, 30);
        var request = Request(new EquipmentReportReportingRequest(), Document((ReportConceptKinds.Equipment, new SelectedConceptParameters())),
            new EquipmentReportDocumentParameters { PeriodKindId = 4, EndingDate = end, PageBreak = 2 });

        request.InitIterationParametersDic();

        var equipment = Assert.IsType<FarmGroupEquipmentIterationParameters>(request.IterationParametersDic[FarmGroupEquipmentIterationRequest.StaticName]);
        Assert.Equal(Chosen, equipment.SelectedEquipmentIds);
        // The document never sets this value, so 0 is what the request gives by itself.
        Assert.Equal(0, equipment.WithCompanyEquipment);
        var plot = Assert.IsType<EquipmentPlotReportIterationParameters>(request.IterationParametersDic[EquipmentReportPlotIterationRequest.StaticName]);
        Assert.Equal((4, (DateTime?)null, (DateTime?)end, 2), (plot.PeriodKindId, plot.StartingDate, plot.EndingDate, plot.PageBreak));
        Assert.Equal(HarvestYear, plot.HarvestYearId);
    }

    [Fact]
    public void An_action_print_gives_the_action_iteration_the_actions_chosen_the_year_their_sort_and_the_documents_cost_choices()
    {
        var sort = new List<SortedColumn>();
        // CurrentConceptKind is set when the request is built. Besides the action iteration, the
        // crop iteration also gets the chosen ids.
        var request = Request(new ActionReportingRequest { CurrentConceptKind = ReportConceptKinds.Action },
            Document((ReportConceptKinds.Action, new SelectedConceptParameters { SortedColumns = sort })),
            new ActionDocumentParameters { DisplayCost = 1, AmountKindId = 3, SupplyCostKindId = 2 });

        request.InitIterationParametersDic();

        var action = Assert.IsType<ActionIterationParameters>(request.IterationParametersDic[ActionIterationRequest.StaticName]);
        Assert.Equal(Chosen, action.SelectedIds);
        Assert.Equal(HarvestYear, action.HarvestYearId);
        Assert.Same(sort, action.SortedColumns);
        // The values are cast to int so they can be compared with the 1, 3 and 2 set on the
        // document parameters.
        Assert.Equal((1, 3, 2), ((int)action.DisplayCost, (int)action.AmountKindId, (int)action.SupplyCostKindId));
        var crop = Assert.IsType<CropIterationParameters>(request.IterationParametersDic[CropIterationRequest.StaticName]);
        Assert.Equal(Chosen, crop.SelectedIds);
    }

    [Fact]
    public void An_actions_by_plot_print_gives_the_plot_actions_the_documents_statuses_period_costs_and_undersown_choice()
    {
        var start = new DateTime(2026, 3, 1);
        // 99 is no named status. Since the same contents are expected back, the statuses pass
        // through without being filtered.
        var statuses = new List<int> { (int)ActionStatuses.Realized, 99 };
        var request = Request(new ActionsByPlotReportingRequest(), Document((ReportConceptKinds.Plot, new SelectedConceptParameters())),
            new EconomicTechnicalItineraryDocumentParameters
            {
                ActionStatusIds = statuses, PeriodKindId = 2, StartingDate = start, AmountKindId = 3, SupplyCostKindId = 2, IsUndersownActionIncluded = 1,
            });

        request.InitIterationParametersDic();

        var actions = Assert.IsType<PlotActionIterationParameters>(request.IterationParametersDic[PlotActionIterationRequest.StaticName]);
        Assert.Equal(statuses, actions.ActionStatusIds);
        Assert.Equal((2, (DateTime?)start), ((int)actions.PeriodKindId, actions.StartingDate));
        // The undersown choice 1 comes through with the amount and supply cost kinds, all cast to
        // int for comparison.
        Assert.Equal((3, 2, 1), ((int)actions.AmountKindId, (int)actions.SupplyCostKindId, (int)actions.IsUndersownActionIncluded));
    }

    [Fact]
    public void A_farm_labour_report_gives_the_farm_groups_the_workers_chosen_and_the_plots_the_documents_period_and_page_break()
    {
        var start = new DateTime(2026, 4, 1);
        var request = Request(new FarmLaborReportReportingRequest(),
            Document((ReportConceptKinds.ReportConceptSelectFarmLabor, new SelectedConceptParameters())),
            new FarmLaborReportDocumentParameters { PeriodKindId = 2, StartingDate = start, PageBreak = 1 });

        request.InitIterationParametersDic();

        var labour = Assert.IsType<FarmGroupFarmLaborIterationParameters>(request.IterationParametersDic[FarmGroupFarmLaborIterationRequest.StaticName]);
        Assert.Equal(Chosen, labour.SelectedFarmLaborIds);
        var plot = Assert.IsType<FarmLaborPlotReportIterationParameters>(request.IterationParametersDic[FarmLaborReportPlotIterationRequest.StaticName]);
        Assert.Equal((2, (DateTime?)start, (DateTime?)null, 1), (plot.PeriodKindId, plot.StartingDate, plot.EndingDate, plot.PageBreak));
    }

    [Fact]
    public void A_spreading_unit_print_gives_its_iteration_the_units_chosen_and_its_calculated_fields_the_units_of_the_concept()
    {
        var sort = new List<SortedColumn>();
        // The units in the concept differ from Chosen. The iteration takes the user's pick, while
        // the calculated fields take the concept's own ids.
        var units = new List<Guid> { Guid.NewGuid() };
        var request = Request(new SpreadingUnitListReportingRequest(),
            Document((ReportConceptKinds.SpreadingUnitSelection, new SelectedConceptParameters { SortedColumns = sort, SelectedIds = units })));

        request.InitIterationParametersDic();

        var unit = Assert.IsType<SpreadingUnitIterationParameters>(request.IterationParametersDic[SpreadingUnitIterationRequest.StaticName]);
        Assert.Equal(Chosen, unit.SelectedIds);
        Assert.Same(sort, unit.SortedColumns);
        var calculated = Assert.IsType<SpreadingUnitCalculatedPropertiesIterationParameters>(
            request.IterationParametersDic[SpreadingUnitCalculatedPropertiesIterationRequest.StaticName]);
        Assert.Equal(units, calculated.SelectedSpreadingUnitIds);
    }

    [Fact]
    public void A_supplies_by_plot_print_under_a_crop_keeps_the_planned_actions_among_the_statuses_asked_for()
    {
        // The iteration request is built directly with its parameters, with no reporting request
        // or document involved.
        var request = new SupplyPlotActionIterationRequest
        {
            IterationParameters = new SupplyPlotActionIterationParameters { ActionStatus = ActionStatuses.PLANNED | ActionStatuses.COMPLETED },
        };

        // Only the fourth output, the status ids, is read.
        request.InitializeParameters(out _, out _, out _, out var actionStatusIds, out _, out _);

        // The two flags become two ints, PLANNED then COMPLETED, and Assert.Equal on the lists
        // also checks that order.
        Assert.Equal(new List<int> { (int)ActionStatuses.PLANNED, (int)ActionStatuses.COMPLETED }, actionStatusIds);
    }

    /// <summary>
    /// Each type listed is created through its parameterless constructor and given the same empty
    /// cycle.
    /// </summary>
    [Theory]
    [InlineData(typeof(FarmFarmerIterationRequest))]
    [InlineData(typeof(SpreadingUnitIterationRequest))]
    [InlineData(typeof(FarmGroupFarmLaborIterationRequest))]
    [InlineData(typeof(PlotIterationRequest))]
    [InlineData(typeof(ActionPlotIterationRequest))]
    [InlineData(typeof(PlantedGrapeIterationRequest))]
    public void A_parent_without_rows_of_the_request_lists_none_rather_than_every_row_of_the_domain(Type requestType)
    {
        // The cycle the parent's lookup leaves when it finds no row (a farm without farm labour, ...).
        var request = (IterationRequestBase)Activator.CreateInstance(requestType)!;
        request.CycleIds = new List<Guid>();
        // The event args carry an iteration named "Parent" whose child has the request's own name,
        // which places the request under a parent.
        var e = new NeedIterationDataEventArgs(new Iteration("Parent").AddChild(new Iteration(request.Name)));

        // The sender is null, and the request acts only on the event args.
        request.NeedIterationData(null, e);

        // A null DataSource means no rows at all were loaded, rather than every row of the domain.
        Assert.Null(e.DataSource);
    }
}
