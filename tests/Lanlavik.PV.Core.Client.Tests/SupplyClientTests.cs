using System.Globalization;
using System.Runtime.CompilerServices;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.Economic.Supply.InputStockPriceSupply;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

/// <summary>The kinds the supply screens' lookups list, as the supply load service gives them.</summary>
public class SupplyClientTests
{
    [Fact]
    public void DvpKindLookup_WhenTheKindsCannotBeLoaded_ReportsTheServiceError()
    {
        var failure = new BusinessResult<List<LookupDvpKind>>();
        failure.AddError(1, "The DVP kinds could not be read.");
        var (contract, fake) = ServiceFake<ILoadSupplyService>.Create();
        fake.Answer(nameof(ILoadSupplyService.LoadDvpKinds), _ => failure);
        ServiceProvider.Instance.Register(contract);
        var provider = new LookupDvpKindDataProvider();

        var result = provider.GetEntityBr(5);

        Assert.False(result.IsSuccess);
        Assert.Null(result.Value);
    }

    [Fact]
    public void SupplyKindLookup_WhenTheKindsCannotBeLoaded_ReportsTheServiceError()
    {
        var failure = new BusinessResult();
        failure.AddError(1, "The supply kinds could not be read.");
        var (contract, fake) = ServiceFake<ILoadSupplyService>.Create();
        fake.Answer(nameof(ILoadSupplyService.LoadSupplyKinds), args =>
        {
            args[1] = failure;
            return null;
        });
        ServiceProvider.Instance.Register(contract);
        var provider = new LookupSupplyKindDataProvider();

        var result = provider.GetEntityBr(19);

        Assert.False(result.IsSuccess);
        Assert.Null(result.Value);
    }

    [Fact]
    public void StockValueToolTip_WithThePriceOfTheRow_ShowsThePriceTheValueIsComputedWith()
    {
        var module = (InputStockPriceSupplyModule)RuntimeHelpers.GetUninitializedObject(typeof(InputStockPriceSupplyModule));
        typeof(InputStockPriceSupplyModule).GetProperty(nameof(module.SupplyPriceKindId))!.SetValue(module, 2);
        ApplicationResources.Instance.Register("Core.Economic.Supply.InputStockPriceSupplyForm.EndingStockValueToolTip", "{1}");
        var row = new StockPriceSupplyView { Module = module, Entity = new StockPriceSupply { EndingStock = 5000, Price = 2, Conversion = 1000 } };

        Assert.Equal(2000m.ToString("+###,###,##0.00", CultureInfo.CurrentCulture), row.EndingStockValueToolTip);
    }
}
