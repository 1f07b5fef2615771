/*
 * Checks LoaderManager.Load, which first reads a threshold from the registered IThresholdService
 * and then asks an ILoader for rows page by page. PagedLoader stands in for a server loader. It
 * records each filter's loading type and last loaded id, and it returns the next
 * InputThreshold.Value rows after that id. The tests show that the caller's filter comes back
 * unchanged and that the threshold is fetched once. A threshold failure is returned before any
 * page is asked for.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Loader;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class LoaderManagerTests
{
    /// <summary>Rows keyed by id, given block by block after the last id loaded, as the server's loaders page them.</summary>
    private sealed class PagedLoader : ILoader<Row, FilterBase>
    {
        private readonly List<Row> _rows;

        /// <summary>
        /// Ids are Guids whose first field is 1 to count, so every row is distinct and the list
        /// order is the paging order.
        /// </summary>
        public PagedLoader(int count) => _rows = Enumerable.Range(1, count).Select(i => new Row { Id = new Guid(i, 0, 0, new byte[8]) }).ToList();

        public List<(LoadingType, Guid?)> Calls { get; } = new();

        public BusinessResult<List<Row>> LoadData(FilterBase filter)
        {
            Calls.Add((filter.LoadingType, filter.LastLoadedId));
            // With no last id the page starts at row 0, otherwise just after the row with that id;
            // FindIndex gives -1 for an unknown id, so that case also restarts at 0.
            int start = filter.LastLoadedId == null ? 0 : _rows.FindIndex(r => r.Id == filter.LastLoadedId) + 1;
            // InputThreshold must have a value when LoadData runs; a page holds at most that many
            // rows.
            return new BusinessResult<List<Row>>(_rows.Skip(start).Take(filter.InputThreshold.Value).ToList());
        }
    }

    public sealed class Row
    {
        public Guid Id { get; set; }
    }

    [Fact]
    public void Load_PagesByThresholdBlocks_AndUnlimitedStopsAtTheBlockCount()
    {
        var (thresholds, fake) = ServiceFake<IThresholdService>.Create();
        // Pages of two rows; the unlimited load below stops after two such pages, as its asserts
        // show.
        fake.Answer(nameof(IThresholdService.GetThreshold), _ => new BusinessResult<Threshold>(new Threshold { Value = 2, BlockValue = 2 }));
        ServiceProvider.Instance.Register(thresholds);
        Wait.DefaultWaitService = null;
        var filter = new FilterBase { LoadingType = LoadingType.Explicit };
        var blocks = new PagedLoader(5);
        var unlimited = new PagedLoader(5);

        BusinessResult<List<Row>> all = LoaderManager.Load(LoadingType.TopBySortByBlock, ThresholdConcept.Plot, filter, blocks);
        BusinessResult<List<Row>> capped = LoaderManager.Load(LoadingType.Unlimited, ThresholdConcept.Plot, filter, unlimited);

        Assert.True(all.IsSuccess);
        Assert.Equal(5, all.Value.Count);
        // Five rows in pages of two: pages starting after no id, id 2 and id 4 return 2, 2 and 1
        // rows, so three calls bring all five.
        Assert.Equal(3, blocks.Calls.Count);
        Assert.All(blocks.Calls, call => Assert.Equal(LoadingType.TopBySortByBlock, call.Item1));
        Assert.Null(blocks.Calls[0].Item2);
        // Unlimited makes two calls of two rows each, so it stops at BlockValue pages with row 5
        // left unread.
        Assert.Equal(4, capped.Value.Count);
        Assert.Equal(2, unlimited.Calls.Count);
        // The load works on its own copy of the paging state: the caller's filter keeps Explicit
        // and no last id.
        Assert.Equal(LoadingType.Explicit, filter.LoadingType);
        Assert.Null(filter.LastLoadedId);
        // Both loads together make one threshold call.
        Assert.Equal(1, fake.Calls[nameof(IThresholdService.GetThreshold)]);
    }

    [Fact]
    public void Load_ReturnsTheFailureOfTheThresholdService()
    {
        var (thresholds, fake) = ServiceFake<IThresholdService>.Create();
        fake.Answer(nameof(IThresholdService.GetThreshold), _ =>
        {
            var failed = new BusinessResult<Threshold>();
            failed.AddError(1, "The thresholds cannot be read.");
            return failed;
        });
        ServiceProvider.Instance.Register(thresholds);
        Wait.DefaultWaitService = null;
        var loader = new PagedLoader(3);

        BusinessResult<List<Row>> result = LoaderManager.Load(LoadingType.TopBySortByBlock, ThresholdConcept.FarmPoligonMap, new FilterBase(), loader);

        Assert.False(result.IsSuccess);
        // The loader is never called when the thresholds cannot be read.
        Assert.Empty(loader.Calls);
    }
}
