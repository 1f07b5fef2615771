using System.Reflection;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Map.Loading;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Tests;
using Microsoft.Data.SqlClient;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

public class MapObjectsLoadingTests
{
    [Fact]
    public void Planted_grape_map_load_asks_only_for_the_requested_sheet()
    {
        // The query builders ask for the reference domain id; it is taken from the per-domain
        // cache that a first read would fill, so no server is needed for it.
        ServiceContext.Current = new ServiceContext { DomainId = 4242 };
        var cache = (Dictionary<int, int>)typeof(PVContextService).GetField("_lanlavikDomainIdCache", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        lock (cache)
        {
            cache[4242] = 101;
        }

        var sheetId = Guid.NewGuid();
        var loader = MapObjectsDalLoaderFactory.CreateMapObjectsDalLoader(SheetBusinessKindKind.PlantedGrape);
        loader.Parameters = new RequestDataMapParameters
        {
            SheetId = sheetId,
            SheetBusinessKindKind = SheetBusinessKindKind.PlantedGrape,
            Filter = new PlantedGrapeFilter { MapFilter = new MapFilter() },
        };
        loader.Conn = new Connect();

        // No server is reached: SqlClient reports each command to its diagnostic listener before
        // it finds the connection closed, so the first planted grape query of the load can be read
        // there.
        var commands = new List<SqlCommand>();
        using (SqlCommandCapture.Subscribe("PV.PlantedGrape", commands))
        {
            Assert.ThrowsAny<Exception>(() => loader.Load());
        }

        SqlCommand idQuery = Assert.Single(commands);
        Assert.Contains("PV.MapObject.SheetId", idQuery.CommandText.Substring(idQuery.CommandText.IndexOf("WHERE", StringComparison.Ordinal)));
        Assert.Contains(idQuery.Parameters.Cast<SqlParameter>(), parameter => Equals(parameter.Value, sheetId));
    }
}
