using Lanlavik.PV.ExternalServices.Crops;
using Lanlavik.PV.ExternalServices.Crops.GetCrops;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Tests;

/// <summary>The consent rules the partners' reads rest on.</summary>
public sealed class ConsentRulesTests(ExternalServicesFixture fixture) : IClassFixture<ExternalServicesFixture>
{
    private const int DomainId = 1;

    private async Task<Result<Lanlavik.PV.Shared.Pagination.IPaginationOffset<GetCropResponse>>> CropsAsync(string token, Guid userId, Guid contractId)
    {
        using var scope = fixture.CallScope(token);
        return await scope.ServiceProvider.GetRequiredService<IGetCropsQueryHandler>().Handle(
            new GetCropsQuery { AuthenticatedUserId = userId, DomainId = DomainId, ContractCode = contractId.ToString() }, default);
    }

    [Fact]
    public async Task The_mode_of_the_call_must_be_the_partners_mode()
    {
        // An owner partner calling with a contract (third-party mode) is refused...
        var owner = await fixture.PartnerUserAsync(Guid.NewGuid(), "OWNER", DomainId);
        var asThirdParty = await CropsAsync(owner.Token, owner.UserId, Guid.NewGuid());
        Assert.Equal(ErrorType.Forbidden, Assert.Single(asThirdParty.Errors).ErrorType);

        // ...as is a third-party partner calling without one (owner mode).
        var thirdParty = await fixture.PartnerUserAsync(Guid.NewGuid(), "THIRD-PARTY", DomainId);
        var asOwner = await CropsAsync(thirdParty.Token, thirdParty.UserId, Guid.Empty);
        Assert.Equal(ErrorType.Forbidden, Assert.Single(asOwner.Errors).ErrorType);
    }
}
