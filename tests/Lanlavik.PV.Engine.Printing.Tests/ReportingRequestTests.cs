/*
 * Exercises a plot list reporting request at the points where the reporting engine calls it. The
 * first test runs InitParameters and InitSelection on a chosen plot selection; the others call the
 * DataTimeout and DataSizeOut handlers. The timeout tests hand the request a PrintingContextData
 * describing how far the print got, then read back the action chosen and the context the print
 * resumes from. The size test reads the stop action and the failed result.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.ReportDescription;
using Xunit;

namespace Lanlavik.PV.Engine.Printing.Tests;

/// <summary>
/// What a reporting request does when the reporting engine asks it to select (InitSelection) and when a step runs out of
/// time or size (DataTimeout, DataSizeOut). The iterations' data come from T-SQL loads (no SQL Server here).
/// </summary>
public class ReportingRequestTests
{
    private static readonly Guid HarvestYear = Guid.NewGuid();
    private static readonly Guid Farm = Guid.NewGuid();

    /// <summary>
    /// A document with the filter's year and one farm, an empty plot concept and a drench volume
    /// conversion, as InitParameters reads it.
    /// </summary>
    private static DocumentParametersBase Parameters() => new()
    {
        DefaultFilterSettings = new DefaultFilterSettings { HarvestYearId = HarvestYear, FarmIds = new List<Guid> { Farm } },
        SelectedConceptDictionary = { [ReportConceptKinds.Plot] = new SelectedConceptParameters() },
        UniqueFieldsParameters = new UniqueFieldsParameters { DrenchVolumeUnitConversion = 1000m },
    };

    [Fact]
    public void A_plot_print_selects_the_plots_chosen_in_their_order_and_gives_each_iteration_the_selection_and_the_filters_year()
    {
        var plots = new List<Guid> { Guid.NewGuid(), Guid.NewGuid() };
        var parameters = Parameters();
        // A connection is given so that the selection opens none: a chosen plot selection needs no query.
        var request = new PlotListReportingRequest { CurrentSelectedIds = plots, Connect = new Connect() };
        request.InitParameters(parameters);

        request.InitSelection(parameters, new Iteration(PlotIterationRequest.StaticName));

        Assert.Equal(plots, request.SelectedIds);
        Assert.Equal(ReportConceptKinds.Plot, request.MainIterationConcept);
        Assert.Equal(PlotIterationRequest.StaticName, request.DataContextIterationName);
        Assert.True(request.IsSelectionInitialized);
        // The chosen plots also become the printing context's NewSelectedIds, the list the timeout
        // handler trims in the next test.
        Assert.Equal(plots, request.PrintingContextData.NewSelectedIds);
        var plotParameters = Assert.IsType<PlotIterationParameters>(request.IterationParametersDic[PlotIterationRequest.StaticName]);
        Assert.Equal(plots, plotParameters.SelectedIds);
        Assert.Equal(HarvestYear, plotParameters.HarvestYearId);
        Assert.Equal(new[] { Farm }, plotParameters.FarmIds);
    }

    /// <summary>
    /// Builds a request whose data context iteration is the plot iteration, which has one child.
    /// The timeout tests raise the event either on the plot iteration or on that child.
    /// </summary>
    private static (PlotListReportingRequest Request, Iteration Plot) TimedOutPrint(PrintingContextData context)
    {
        var plot = new Iteration(PlotIterationRequest.StaticName);
        plot.AddChild(new Iteration("Parcelle_intervention"));
        var request = new PlotListReportingRequest { PrintingContextData = context, DataContextIterationName = plot.Name };
        return (request, plot);
    }

    [Fact]
    public void A_step_out_of_time_on_the_plots_stops_and_resumes_without_the_plots_printed_keeping_the_plot_it_was_on()
    {
        Guid printed = Guid.NewGuid(), next = Guid.NewGuid(), last = Guid.NewGuid(), before = Guid.NewGuid();
        // Context of a print that has loaded up to the plot printed. That plot appears twice in
        // IdsToDelete, once as the last parent id and once among the ids ever loaded. The block
        // size is 3, and printed is the repeated iteration.
        var (request, plot) = TimedOutPrint(new PrintingContextData
        {
            NewSelectedIds = new List<Guid> { printed, next, last },
            IdsToDelete = new List<Guid> { printed, printed },
            IdsFromLastParent = new List<Guid> { printed },
            IdsEverLoaded = new List<Guid> { before, printed },
            BlocElementToLoadNumber = 3,
            RepeatedIterationId = printed,
        });
        var e = new DataTimeoutEventArgs(plot);

        request.DataTimeout(this, e);

        Assert.Equal(DataTimeoutAction.Stop, e.Action);
        Assert.True(request.IsDataTimeoutNotified);
        var resumed = Assert.IsType<ReportDataContextBase>(e.Context).PrintingContextData;
        // Worked through: printed is removed from the remaining selection (printed, next, last
        // becomes next, last) and from the ids ever loaded (before, printed becomes before). The
        // repeated iteration is kept so the print resumes on it, and the request's own IdsToDelete
        // is emptied.
        Assert.Equal(new[] { next, last }, resumed.NewSelectedIds);
        Assert.Equal(new[] { before }, resumed.IdsEverLoaded);
        Assert.Equal(printed, resumed.RepeatedIterationId);
        Assert.Equal(DataTimeoutAction.Stop, resumed.LastDataTimeoutAction);
        Assert.Empty(request.PrintingContextData.IdsToDelete);
    }

    [Fact]
    public void A_step_out_of_time_goes_on_when_nothing_was_printed_the_whole_block_was_or_it_is_not_on_the_plots()
    {
        Guid a = Guid.NewGuid(), b = Guid.NewGuid();
        // First case: nothing to delete, so the print goes on and no context is built.
        var (nothingPrinted, plot) = TimedOutPrint(new PrintingContextData { NewSelectedIds = new List<Guid> { a, b }, BlocElementToLoadNumber = 2 });
        var e = new DataTimeoutEventArgs(plot);
        nothingPrinted.DataTimeout(this, e);
        Assert.Equal(DataTimeoutAction.Continue, e.Action);
        Assert.Null(e.Context);

        // Second case: IdsToDelete holds a and b with a repeated, two distinct plots for a block
        // of 2. The print goes on and nothing is notified.
        var (blockPrinted, plot2) = TimedOutPrint(new PrintingContextData { IdsToDelete = new List<Guid> { a, b, a }, BlocElementToLoadNumber = 2 });
        e = new DataTimeoutEventArgs(plot2);
        blockPrinted.DataTimeout(this, e);
        Assert.Equal(DataTimeoutAction.Continue, e.Action);
        Assert.False(blockPrinted.IsDataTimeoutNotified);

        var (onAction, plot3) = TimedOutPrint(new PrintingContextData { IdsToDelete = new List<Guid> { a }, BlocElementToLoadNumber = 2 });
        // Third case: the event comes from the child iteration rather than the data context
        // iteration, so the print goes on even with a plot to delete.
        e = new DataTimeoutEventArgs(plot3.IterationChilds[0]);
        onAction.DataTimeout(this, e);
        Assert.Equal(DataTimeoutAction.Continue, e.Action);
    }

    [Fact]
    public void A_step_too_large_stops_the_print_with_an_error_naming_the_document()
    {
        var document = Guid.NewGuid();
        var request = new PlotListReportingRequest { CurrentDocumentId = document };
        var e = new DataSizeOutEventArgs();

        // A size overrun stops the print, giving a context and a failed business result whose
        // messages contain the document id.
        request.DataSizeOut(this, e);

        Assert.Equal(DataSizeOutAction.Stop, e.Action);
        Assert.IsType<ReportDataContextBase>(e.Context);
        Assert.False(e.BusinessResult.IsSuccess);
        Assert.Contains(document.ToString(), e.BusinessResult.GetAllViolationMessages());
    }
}
