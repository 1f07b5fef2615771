using System.Collections.Immutable;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ExternalServices.Consent;

/// <summary>
/// Interface for Consent Services.
/// </summary>
public interface IConsentAdapter
{
    /// <summary>
    /// Searches the contracts for a given partner. The partner is identified from its id.
    /// </summary>
    /// <param name="contractId">The contract identifier.</param>
    /// <param name="partnerId">The partner identifier.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation, containing the contracts validity.</returns>
    Task<Result<ContractValidityWebDTO>> GetPartnerContractsValidity(Guid contractId, Guid partnerId, CancellationToken cancellationToken);

    /// <summary>
    /// Searches the action validity.
    /// </summary>
    /// <param name="contractId">The id of the contract.</param>
    /// <param name="concept">The business concept of Lanlavik business that we want to check.</param>
    /// <param name="actionCode">The business action of Lanlavik business that we want to check.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation, containing the boolean value of the result.</returns>
    Task<Result<bool>> GetConceptActionValidity(Guid contractId, Concept concept, string actionCode, CancellationToken cancellationToken);

    /// <summary>
    /// On demand, get consents for a concept (can be a domain, a farm, a field...) available for this partner.
    /// </summary>
    /// <param name="contractId">The contract id if the website.</param>
    /// <param name="consentConcept">The name of the business concept (Farm, Domain, Field...).</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The list of the different consents possibilities of the websiteUser.</returns>
    Task<Result<IReadOnlyCollection<ConsentWebDTO>>> GetConsents(Guid contractId, ConsentConcept consentConcept, CancellationToken cancellationToken);

    /// <summary>
    /// On demand, get Companies depends on a list of domains.
    /// </summary>
    /// <param name="domainIdsForCompany">The list of domains.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The list of all the company Ids.</returns>
    Task<Result<List<Guid>>> GetCompaniesFromDomains(List<int> domainIdsForCompany, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the companies from farms identifier based on adapter.
    /// </summary>
    /// <param name="farmIdsForCompany">The list of farm identifier.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The list of companies.</returns>
    Task<Result<List<Guid>>> GetCompaniesFromFarms(List<Guid> farmIdsForCompany, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the farm group identifier of a farm using adapters.
    /// </summary>
    /// <returns>List of farm group Id.</returns>
    Task<Result<List<Guid>>> GetFarmGroupsFromFarms(List<Guid> farmIdsForFarmGroup, CancellationToken cancellationToken);

    /// <summary>
    /// Gets a value indicating whether the domain belongs to the given partner.
    /// </summary>
    /// <param name="partnerId">The partner identifier.</param>
    /// <param name="domainId">The domain identifier.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A value indicating whether the domain is owned by the partner.</returns>
    Task<Result<bool>> IsPartnerOwnedDomainAsync(Guid partnerId, int domainId, CancellationToken cancellationToken);
}
