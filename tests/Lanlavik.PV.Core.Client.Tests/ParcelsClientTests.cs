using Lanlavik.Data;
using Lanlavik.PV.Common.List.PACList;
using Lanlavik.PV.Core.List.PACList;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class ParcelsClientTests
{
    [Fact]
    public void InterplantingCoverProvider_LoadsOncePerHarvestYear()
    {
        Guid year2024 = Guid.NewGuid(), year2025 = Guid.NewGuid();
        var (contract, fake) = ServiceFake<ILoadPACListService>.Create();
        fake.Answer(nameof(ILoadPACListService.LoadInterplantingCover), args =>
        {
            var filter = (LookupInterplantingCoverFilter)args[0]!;
            short id = (short)(filter.HarvestYearId == year2024 ? 24 : 25);
            return new BusinessResult<List<LookupInterplantingCover>>(new List<LookupInterplantingCover> { new() { Id = id, Name = "Clover" } });
        });
        ServiceProvider.Instance.Register(contract);
        var provider = new LookupInterplantingCoverDataProvider();

        var first = provider.GetEntities(new LookupInterplantingCoverFilter { HarvestYearId = year2024 }, out BusinessResult result);
        var other = provider.GetEntities(new LookupInterplantingCoverFilter { HarvestYearId = year2025 }, out _);
        var again = provider.GetEntities(new LookupInterplantingCoverFilter { HarvestYearId = year2024 }, out _);

        Assert.True(result.IsSuccess);
        Assert.Equal(new short[] { 24 }, first.Select(c => c.Id));
        Assert.Equal(new short[] { 25 }, other.Select(c => c.Id));
        Assert.Equal(new short[] { 24 }, again.Select(c => c.Id));
        Assert.Equal(2, fake.Calls[nameof(ILoadPACListService.LoadInterplantingCover)]);
    }
}
