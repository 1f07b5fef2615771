/*
 * Checks RegionLevel2DataProvider when LoadRegionsLevel2 reports an error through its out argument
 * and returns null. Asked for the regions of two level-1 codes, the provider hands back an empty
 * list and the failed result, and the service is called once.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Core.Location;
using Lanlavik.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class MobilityClientTests
{
    [Fact]
    public void RegionLevel2Provider_ReturnsTheFailureWhenTheServiceGivesNoList()
    {
        var (contract, fake) = ServiceFake<ILoadLocationService>.Create();
        fake.Answer(nameof(ILoadLocationService.LoadRegionsLevel2), args =>
        {
            var failed = new BusinessResult();
            failed.AddError(1, "The regions cannot be read.");
            args[1] = failed;
            // The provider still yields an empty sequence, not null, when no list comes back.
            return null;
        });
        ServiceProvider.Instance.Register(contract);
        var provider = new RegionLevel2DataProvider();

        var regions = provider.GetEntitiesByQueryKeys(new RegionLevel2Filter { RegionsLevel1Codes = new List<string> { "84", "93" } }, LoadingKind.Search, out BusinessResult result);

        Assert.Empty(regions);
        Assert.False(result.IsSuccess);
        Assert.Equal(1, fake.Calls[nameof(ILoadLocationService.LoadRegionsLevel2)]);
    }
}
