/*
 * Checks that the DVP kind and supply kind lookups pass a failed load on: GetEntityBr must come
 * back unsuccessful with no value. The two services fail in different ways. One returns the failed
 * result. The other writes it to its out parameter and returns null.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Supply.Phyto;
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
            // args[1] is the out BusinessResult, and DispatchProxy copies it back to the caller
            // once the answer returns.
            args[1] = failure;
            return null;
        });
        ServiceProvider.Instance.Register(contract);
        var provider = new LookupSupplyKindDataProvider();

        var result = provider.GetEntityBr(19);

        Assert.False(result.IsSuccess);
        Assert.Null(result.Value);
    }
}
