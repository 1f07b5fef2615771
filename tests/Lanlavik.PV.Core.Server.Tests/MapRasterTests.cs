using System;
using Lanlavik.Data;
using Lanlavik.PV.Core.Map;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The raster tiles DAL (`RasterDalService`): its tile uploads, loads and updates go to the geo database through T-SQL
/// (built and joined, not run here); what runs here is the refusal of a missing request before any connection opens.
/// </summary>
public class MapRasterTests
{
    [Fact]
    public void Raster_tile_upload_load_and_update_refuse_a_missing_request_before_connecting()
    {
        Assert.ThrowsAny<ArgumentException>(() => RasterDalService.AddRasterTiles(null, out BusinessResult _));
        Assert.ThrowsAny<ArgumentException>(() => RasterDalService.LoadRasterTile(null));
        Assert.ThrowsAny<ArgumentException>(() => RasterDalService.UpdateRasterTile(Guid.NewGuid(), null, (stored, added) => added, null, new BusinessResult()));
    }
}
