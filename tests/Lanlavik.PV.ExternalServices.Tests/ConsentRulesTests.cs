/*
 * Runs the crops, operations, equipment and field specification reads through the fixture's
 * service provider. Each read runs in a scope that carries a partner user's bearer token, and the
 * test checks the consent outcome by error type or code. The fixture creates the partner, its
 * contract and consent for a new domain each time, and links users as OWNER or THIRD-PARTY. An
 * owner reads its own domain without a contract code, while a third party needs one whose concepts
 * and expiry allow the read.
 */
using Lanlavik.PV.ExternalServices.Crops;
using Lanlavik.PV.ExternalServices.Crops.GetCrops;
using Lanlavik.PV.ExternalServices.Domain.Operations.GetOperations;
using Lanlavik.PV.ExternalServices.Equipments.GetEquipments;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications;
using Lanlavik.PV.ExternalServices.ParcelActivity.Fields.GetFieldSpecifications.Abstractions;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Senders;

namespace Lanlavik.PV.ExternalServices.Tests;

/// <summary>The consent rules the partners' reads rest on.</summary>
[Collection(nameof(ExternalServicesCollection))]
public sealed class ConsentRulesTests(ExternalServicesFixture fixture)
{
    /// <summary>
    /// Each call opens its own scope with the token, so the Authorization header set by CallScope
    /// is the one of this user. The scope is disposed only after the handler's result has been
    /// awaited.
    /// </summary>
    private async Task<Result<IPaginationOffset<GetCropResponse>>> CropsAsync(string token, Guid userId, int domainId, Guid contractId)
    {
        using var scope = fixture.CallScope(token);
        return await scope.ServiceProvider.GetRequiredService<IGetCropsQueryHandler>().Handle(
            new GetCropsQuery { AuthenticatedUserId = userId, DomainId = domainId, ContractCode = contractId.ToString() }, default);
    }

    /// <summary>
    /// Joins the error codes with commas and gives an empty string on success, so comparing against
    /// one code also proves no other error came.
    /// </summary>
    private static string Codes<T>(Result<T> result) => result.IsError ? string.Join(",", result.Errors.Select(e => e.Code)) : "";

    [Fact]
    public async Task An_owner_reads_its_own_domains_without_contract_a_third_party_only_with_one()
    {
        // owner: true makes the new partner own the domain; its contract holds only the Crops
        // concept.
        var (domainId, partnerId, contractId) = await fixture.PartnerWithContractAsync(owner: true, Concept.Crops);
        var owner = await fixture.PartnerUserAsync(partnerId, "OWNER", domainId);

        Assert.True((await CropsAsync(owner.Token, owner.UserId, domainId, Guid.Empty)).IsSuccess);
        // Not a domain of the partner's, nor a call with a contract (third-party mode).
        Assert.Equal(ErrorType.Forbidden, Assert.Single((await CropsAsync(owner.Token, owner.UserId, domainId + 1, Guid.Empty)).Errors).ErrorType);
        Assert.Equal(ErrorType.Forbidden, Assert.Single((await CropsAsync(owner.Token, owner.UserId, domainId, contractId)).Errors).ErrorType);

        // A third party without contract (owner mode) is refused.
        var thirdParty = await fixture.PartnerUserAsync(Guid.NewGuid(), "THIRD-PARTY", domainId);
        Assert.Equal(ErrorType.Forbidden, Assert.Single((await CropsAsync(thirdParty.Token, thirdParty.UserId, domainId, Guid.Empty)).Errors).ErrorType);
    }

    [Fact]
    public async Task A_contract_is_refused_for_a_concept_it_does_not_hold_and_once_expired()
    {
        // A third-party partner whose contract holds Crops and Equipment, and no concept for
        // operations.
        var (domainId, partnerId, contractId) = await fixture.PartnerWithContractAsync(owner: false, Concept.Crops, Concept.Equipment);
        var partner = await fixture.PartnerUserAsync(partnerId, "THIRD-PARTY", domainId);

        using (var scope = fixture.CallScope(partner.Token))
        {
            var operations = await scope.ServiceProvider.GetRequiredService<IGetOperationsQueryHandler>().Handle(
                new GetOperationsQuery { AuthenticatedUserId = partner.UserId, DomainId = domainId, ContractCode = contractId.ToString() }, default);
            // Exactly one error, with this code, because the operations read asks for a concept
            // the contract does not hold.
            Assert.Equal("Concept_Action_Validity", Codes(operations));
            // The equipment list asks for the equipment concept the contract holds.
            var equipments = await scope.ServiceProvider.GetRequiredService<ISender>().SendAsync(
                new GetEquipmentsQuery(domainId, partner.UserId, contractId.ToString(), Sort: "name"));
            // Only this one code is ruled out; the equipment read is not required to succeed.
            Assert.NotEqual("Concept_Action_Validity", Codes(equipments));
        }

        // The expiry is written straight into the Consent database at a day in the past, after the
        // contract has been created.
        await fixture.ExpireAsync(contractId, DateTime.UtcNow.AddDays(-1));
        // The same Crops read that the contract and consent allow is now refused, with
        // Contract_Expired_Date as its only code.
        Assert.Equal("Contract_Expired_Date", Codes(await CropsAsync(partner.Token, partner.UserId, domainId, contractId)));
    }

    [Fact]
    public async Task A_field_without_consent_of_its_own_gives_an_empty_page()
    {
        // The domain is consented, the field is not: nothing is asked of the ParcelActivity API.
        var (domainId, partnerId, contractId) = await fixture.PartnerWithContractAsync(owner: false, Concept.FieldCulturalSpecifications);
        var partner = await fixture.PartnerUserAsync(partnerId, "THIRD-PARTY", domainId);

        using var scope = fixture.CallScope(partner.Token);
        // A new random field id, so no consent exists for that field.
        var specifications = await scope.ServiceProvider.GetRequiredService<IGetFieldSpecificationsQueryHandler>().HandleAsync(
            new GetFieldSpecificationsQuery { AuthenticatedUserId = partner.UserId, DomainId = domainId, FieldId = Guid.NewGuid(), ContractCode = contractId.ToString() }, default);
        // On failure, the message shows the error codes.
        Assert.True(specifications.IsSuccess, Codes(specifications));
        // The missing field consent gives a successful but empty page, not a Forbidden error.
        Assert.Empty(specifications.Value.Results);
    }
}
