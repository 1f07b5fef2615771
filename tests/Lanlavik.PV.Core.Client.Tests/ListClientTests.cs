/*
 * Checks that two lookup data providers do not keep a failed load. The first read returns a result
 * carrying violations with an empty or null value. The second read calls the loader again and
 * succeeds. The unit provider reaches its service through a ServiceFake contract registered in
 * ServiceProvider.Instance. The sheet data source provider is given its loader as a delegate,
 * counted by a local variable.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class ListClientTests
{
    [Fact]
    public void UnitLookup_AFailedFirstLoadReportsItsViolations_AndTheNextReadLoadsAgain()
    {
        var kg = new LookupUnit { Id = Guid.NewGuid(), Name = "kg", Code = "KG" };
        var (contract, fake) = ServiceFake<ILoadListService>.Create();
        fake.Answer(nameof(ILoadListService.LoadUnits), args =>
        {
            var loaded = new BusinessResult();
            // Index 1 is the second parameter of LoadUnits, an out result; the fake fills it so
            // the violations reach the provider while the return value carries only the list.
            args[1] = loaded;
            // Calls already counts the current call, so 1 marks the first load, which fails with
            // an empty collection; every later load returns kg.
            if (fake.Calls[nameof(ILoadListService.LoadUnits)] == 1)
            {
                loaded.AddError(1, "The units cannot be read.");
                return new LookupUnitCollection();
            }
            return new LookupUnitCollection { kg };
        });
        ServiceProvider.Instance.Register(contract);
        var provider = new LookupUnitDataProvider();

        LookupUnitFilter AllUnits() => new() { UnitVisibility = UnitVisibilityKind.All, DataKinds = DataKinds.None };

        BusinessResult<List<LookupUnit>> failed = provider.GetEntities(AllUnits());
        BusinessResult<List<LookupUnit>> found = provider.GetEntities(AllUnits());

        Assert.False(failed.IsSuccess);
        Assert.Empty(failed.Value);
        Assert.True(found.IsSuccess);
        Assert.Same(kg, Assert.Single(found.Value));
        // Two service calls for two reads show that the failed first load was not cached.
        Assert.Equal(2, fake.Calls[nameof(ILoadListService.LoadUnits)]);
    }

    [Fact]
    public void SheetDataSourceLookup_AFailedLoadReturnsItsViolations_AndTheNextReadLoadsAgain()
    {
        var wms = new LookupSheetDataSource { Id = Guid.NewGuid(), Name = "Orthophoto" };
        int loads = 0;
        var provider = new LookupSheetDataSourceDataProvider(() =>
        {
            var loaded = new BusinessResult<List<LookupSheetDataSource>>();
            // The pre-increment makes the first call see 1 and fail; every later call succeeds
            // with wms.
            if (++loads == 1)
                loaded.AddError(1, "The data sources cannot be read.");
            else
                loaded.Value = new List<LookupSheetDataSource> { wms };
            return loaded;
        });

        BusinessResult<LookupSheetDataSource> failed = provider.GetEntityBr(wms.Id);
        BusinessResult<LookupSheetDataSource> found = provider.GetEntityBr(wms.Id);

        Assert.False(failed.IsSuccess);
        Assert.Null(failed.Value);
        Assert.True(found.IsSuccess);
        Assert.Same(wms, found.Value);
        Assert.Equal(2, loads);
    }
}
