/*
 * Tests of supply screens on the client: lookup providers reporting a failed kind load, the ending
 * stock value tooltip of a stock price row, and a maintenance supply row clearing its unit when
 * the lookup does not know the supply. Each test registers fake services in
 * ServiceProvider.Instance and reads the outcome from the provider or the row.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Economic.Supply;
using Lanlavik.PV.Core.Economic.Supply.InputStockPriceSupply;
using Lanlavik.PV.Core.Equipment.InputEquipment;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data.Internal;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

/// <summary>The kinds the supply screens' lookups list, as the supply load service gives them.</summary>
public class SupplyClientTests
{
    [Fact]
    public void DvpKindLookup_WhenTheKindsCannotBeLoaded_ReportsTheServiceError()
    {
        // LoadDvpKinds returns its failure directly, while LoadSupplyKinds below reports it
        // through args[1] and returns null.
        var failure = new BusinessResult<List<LookupDvpKind>>();
        failure.AddError(1, "The DVP kinds could not be read.");
        var (contract, fake) = ServiceFake<ILoadSupplyService>.Create();
        fake.Answer(nameof(ILoadSupplyService.LoadDvpKinds), _ => failure);
        ServiceProvider.Instance.Register(contract);
        var provider = new LookupDvpKindDataProvider();

        // The id passed is arbitrary; the failed load must give a failed result with no value, not
        // an empty lookup.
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
        // The module is built without a constructor, and only SupplyPriceKindId is set, through
        // reflection, because the row reads it from its module.
        var module = (InputStockPriceSupplyModule)RuntimeHelpers.GetUninitializedObject(typeof(InputStockPriceSupplyModule));
        typeof(InputStockPriceSupplyModule).GetProperty(nameof(module.SupplyPriceKindId))!.SetValue(module, 2);
        // With the format "{1}", the tooltip text is only its second format argument.
        ApplicationResources.Instance.Register("Core.Economic.Supply.InputStockPriceSupplyForm.EndingStockValueToolTip", "{1}");
        var row = new StockPriceSupplyView { Module = module, Entity = new StockPriceSupply { EndingStock = 5000, Price = 2, Conversion = 1000 } };

        // The expected 2000 is formatted with the same pattern and the current culture, so the
        // test does not depend on the machine's separators.
        Assert.Equal(2000m.ToString("+###,###,##0.00", CultureInfo.CurrentCulture), row.EndingStockValueToolTip);
    }

    [Fact]
    public void MaintenanceSupply_OfASupplyTheLookupDoesNotGive_TakesNoUnit()
    {
        var (thresholds, thresholdFake) = ServiceFake<IThresholdService>.Create();
        thresholdFake.Answer(nameof(IThresholdService.GetThreshold), _ => new BusinessResult<Threshold>(new Threshold { Value = 500, BlockValue = 2 }));
        var (supplies, suppliesFake) = ServiceFake<ILoadSupplyService>.Create();
        // The supply lookup is empty, so any supply id chosen is unknown to it.
        suppliesFake.Answer(nameof(ILoadSupplyService.LoadSupplies), _ => new BusinessResult<LookupSupplyCollection>(new LookupSupplyCollection()));
        ServiceProvider.Instance.Register(thresholds);
        ServiceProvider.Instance.Register(supplies);
        var provider = new ObjectContext().InstanceFor(LookupSupplyDataProvider.Description);
        var (module, moduleFake) = ServiceFake<IUIModule>.Create();
        // The row finds the lookup provider through its module's InstanceFor.
        moduleFake.Answer(nameof(IUIModule.InstanceFor), _ => provider);
        var row = new EquipmentMaintenanceSupplyView { Module = module, Entity = new EquipmentMaintenanceSupply { UnitId = Guid.NewGuid() } };

        // Choosing a supply the lookup cannot give must reset the unit set earlier to Guid.Empty.
        row.SupplyId = Guid.NewGuid();

        Assert.Equal(Guid.Empty, row.UnitId);
    }
}
