/*
 * Manages the consents that partner contracts hold over a user's farms, fields or whole domain,
 * and registers partner-user associations. Each consent method first works out the caller's scope:
 * a held ConsentAdminRight widens it to the domain, otherwise it is limited to the authorized-farm
 * list. It then reads or writes consents through the consent adapter, keyed by a concept id (farm,
 * field or domain) and a resource id. Reads tag adapter data with consent flags through
 * ConsentMerger, while SaveConsentsAsync turns grant and revoke trees into id lists with
 * ConsentComputationEngine before one merge call. Most methods return failures as Result errors,
 * but DeleteConsentsAsync and GenerateAndSendInformationAsync have no catch, so adapter exceptions
 * thrown there reach the caller.
 */
namespace Lanlavik.PV.GeofoliaConsent;

using Consents;
using Business;
using Business.Partners;
using Business.IAdapter;
using Contracts;
using Fields;
using Farms;
using Shared;
using Shared.ErrorHandler;
using Shared.Pagination;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Hybrid;
using Lanlavik.PV.Shared.Enums;
using System.Diagnostics;
using FluentValidation;
using FluentValidation.Results;

/// <summary>
/// Keeps no per-call state beyond the injected dependencies, so every method reads its data fresh
/// from the adapters on each call.
/// </summary>
public sealed class GeofoliaConsentService : IGeofoliaConsentService
{
    private readonly IPartnerAdapter _partnerAdapter;
    private readonly IContractAdapter _contractAdapter;
    private readonly IConsentAdapter _consentAdapter;
    private readonly IAuthorizedFarmAdapter _authorizedFarmAdapter;
    private readonly IFieldAdapter _fieldAdapter;
    private readonly IHarvestYearAdapter _harvestYearAdapter;
    private readonly IRightAdapter _rightAdapter;
    private readonly ILogger<GeofoliaConsentService> _logger;
    private readonly IValidator<PartnerUser> _partnerUserValidator;

    private readonly HybridCache _cache;

    // conceptIds for determining the type of resource
    private const int _farmConceptId = 12;
    private const int _fieldConceptId = 6;
    /// <summary>
    /// Paired with the domainId itself as the resource id, for callers that hold ConsentAdminRight
    /// and act on the whole chamber rather than on single farms.
    /// </summary>
    private const int _domainConceptId = 262;



    /// <summary>
    /// Stores each dependency as given without null checks, so a missing one only surfaces when a
    /// method first uses it.
    /// </summary>
    public GeofoliaConsentService(
        IPartnerAdapter partnerAdapter,
        IContractAdapter contractAdapter,
        IConsentAdapter consentAdapter,
        IAuthorizedFarmAdapter authorizedFarmAdapter,
        IFieldAdapter fieldAdapter,
        IHarvestYearAdapter harvestYearAdapter,
       IRightAdapter rightAdapter,
        ILogger<GeofoliaConsentService> logger,
        IValidator<PartnerUser> partnerUserValidator,
        HybridCache cache
    )
    {
        _partnerAdapter = partnerAdapter;
        _contractAdapter = contractAdapter;
        _consentAdapter = consentAdapter;
        _authorizedFarmAdapter = authorizedFarmAdapter;
        _fieldAdapter = fieldAdapter;
        _harvestYearAdapter = harvestYearAdapter;
        _rightAdapter = rightAdapter;
        _logger = logger;

        _partnerUserValidator = partnerUserValidator;
        _cache = cache;
    }

    // Returns the contracts of all partners with their consent status.
    public async Task<Result<IReadOnlyList<ContractInfo>>> GetContractInfoAsync(int domainId, CancellationToken cancellationToken)
    {
        try
        {
            // Determine if the user has the permission to grant/revoke for the entire chamber
            var right = new HasRightParameter()
            {
                RightId = "ConsentAdminRight",
                RightKind = 16 //16->Remote Right; 8->Local Right
            };
            // Only the ConsentAdminRight entry is read; if the response lacks it, TryGetValue
            // leaves hasRight false and the caller falls back to farm-level scope.
            var response = await _rightAdapter.GetRightsAsync([right], cancellationToken);
            response.TryGetValue("ConsentAdminRight", out var hasRight);

            // Aggregate all the contract correlations and see if there is at least one consent attached.
            IEnumerable<string> resourceIds = hasRight
                                ? [domainId.ToString()]
                                : (await _authorizedFarmAdapter.GetAuthorizedFarmsAsync(cancellationToken)).Select(af => af.Id.ToString());
            // The concept id must match the kind of ids in resourceIds: the domain id goes with
            // _domainConceptId and farm ids with _farmConceptId, or consents would be looked up
            // against the wrong resource type.
            int resourceConceptId = hasRight
                                ? _domainConceptId
                                : _farmConceptId;

            // Partner ids must be unique, since ToDictionary throws on a duplicate key.
            var partners = await GetPartnersAsync(cancellationToken);
           
            // Yields one (partner, contract) pair per contract, so a partner with no contracts
            // produces no row in the final list.
            var result = await GetContractsAsync(partners, cancellationToken);
            
            // One call covers every contract id, rather than a separate call per contract.
            var response2 = await _consentAdapter.GetConsentedAsync(result.Select(pc => pc.contract.Id), resourceIds, resourceConceptId, cancellationToken);
            if (response2.IsError)
            {
                return Result.Failure<IReadOnlyList<ContractInfo>>(response2.Errors);
            }
            
            // A null value is treated the same as an empty result, so every contract then reports
            // Consented false.
            var consents = response2.Value ?? Enumerable.Empty<ConsentStatus>();
            var contractWithConsentInfo = consents.GroupBy(c => c.ContractId)
                                            .Select(g =>
                                            {
                                                // Among a contract's consents only active ones
                                                // count, and the one with the smallest Consented
                                                // value wins; e.g. two active rows and one inactive
                                                // row give the earlier active row's date, while only
                                                // inactive rows give null and HasConsentedFarm
                                                // false.
                                                var consent = g.Where(x => x.IsConsented).OrderBy(x => x.Consented).FirstOrDefault();
                                                bool IsConsented = consent != null; // At least one consent must be "Active"          
                                                var date = consent?.Consented;
                                                return new { ContractId = g.Key, HasConsentedFarm = IsConsented, EarliestConsentDate = date };
                                            })
                                            .ToDictionary(x => x.ContractId);

            // Finally, build the contract info
            return result.Select(pc =>
            {
                // Contracts missing from the consent result leave consentInfo null, which sends
                // both defaults below into effect.
                contractWithConsentInfo.TryGetValue(pc.contract.Id, out var consentInfo);
                var hasConsentedFarm = consentInfo?.HasConsentedFarm ?? false; // Default to false if with consented not found
                // Because the fallback is the current time, CreationDate for an unconsented
                // contract changes on every call.
                var earliestConsentDate = consentInfo?.EarliestConsentDate ?? DateTime.UtcNow; // Default to now if with consented not found

                return new ContractInfo
                {
                    PartnerId = pc.partner.Key,
                    PartnerName = pc.partner.Value,
                    ContractId = pc.contract.Id,
                    ContractName = pc.contract.Name,
                    Consented = hasConsentedFarm,
                    CreationDate = earliestConsentDate,
                    Description = pc.contract.Description,
                    Details = pc.contract.Details,
                    DomainConsent = pc.contract.DomainConsent
                };
            })
            .ToList()
            .AsReadOnly();
        }
        catch (AdapterCallException ex)
        {
            // Only AdapterCallException is turned into a Result here; GetContractsAsync wraps its
            // own failures into that type so they land in this handler.
            return Result.Failure<IReadOnlyList<ContractInfo>>(Error.Failure("Error", $"Erreur lors de la récupération des informations des contrats {ex.Message} {ex.StatusCode}"));
        }
    }

    // Partners
    internal async Task<Dictionary<Guid, string>> GetPartnersAsync(CancellationToken cancellationToken)
    {
        return (await _partnerAdapter.GetPartnersAsync(cancellationToken)).ToDictionary(item => item.Id, item => item.Name);
    }

    /// <summary>
    /// Returns one tuple per contract, carrying its owning partner's id and name so callers need no
    /// second lookup.
    /// </summary>
    internal async Task<List<(KeyValuePair<Guid, string> partner, Contract contract)>> GetContractsAsync(Dictionary<Guid, string> partners, CancellationToken cancellationToken)
    {
        try
        {
            // Contracts for all partners are fetched concurrently; Task.WhenAll keeps results in
            // the partners' enumeration order, and any single failure faults the whole call.
            var contractsPerPartner = await Task.WhenAll(partners.Select(async partner =>
            {
                var contracts = await _contractAdapter.GetContractsAsync(partner.Key, cancellationToken);
                return new { Partner = partner, Contracts = contracts };
            }));

            return contractsPerPartner.SelectMany(r => r.Contracts.Select(contract => (r.Partner, contract))).ToList();
        }
        catch (Exception ex)
        {
            // Any failure, including cancellation, is rethrown as AdapterCallException with the
            // original as inner exception, which GetContractInfoAsync relies on to catch it.
            throw new AdapterCallException("Erreur lors de la récupération des contrats pour les partenaires.", ex);
        }

    }

    public async Task<Result<IReadOnlyList<Farm>>> GetFarmsAsync(int domainId, Guid contractId, CancellationToken cancellationToken)
    {
        try
        {
            var authFarms = await _authorizedFarmAdapter.GetAuthorizedFarmsAsync(cancellationToken);

            // With no authorized farms the consent adapter is never called and an empty list is
            // returned as success.
            if (!authFarms.Any())
            {
                return Result.Success(new List<Farm>().AsReadOnly() as IReadOnlyList<Farm>);
            }

            var merger = new ConsentMerger(_consentAdapter);
            // Uses one contract id and _farmConceptId, so each returned Farm's IsConsented
            // reflects consent for that contract on that farm only.
            return Result.Success(await merger.MergeAsync<AuthorizedFarm, Farm>(
                                        [contractId],
                                        authFarms,
                                        f => f.Id,
                                        (f, g, isConsented) => new Farm()
                                        {
                                            Id = f.Id,
                                            Name = f.FarmName,
                                            IsConsented = isConsented
                                        },
                                        _farmConceptId,
                                        cancellationToken
                ));
        }
        catch (Exception ex)
        {
            return Result.Failure<IReadOnlyList<Farm>>(Error.Failure("Error", "Erreur lors de la récupération des exploitations autorisées. " + ex.Message));
        }
    }

    public async Task<Result<IPaginationOffset<Field>>> GetFieldsAsync(int page, int limit, int domainId, Guid contractId,
                                                                 Guid harvestYearId, List<Guid> farmIds, List<Guid> cropIds,
                                                                 CropFilter cropFilter, CancellationToken cancellationToken)
    {

        try
        {
            var authFarms = await _authorizedFarmAdapter.GetAuthorizedFarmsAsync(cancellationToken);

            // The empty page sets only Results, leaving Limit, Page and Total at their defaults
            // rather than echoing the request.
            if (!authFarms.Any())
            {
                var emptyProperty = new PaginationOffset<Field>() { Results = new List<Field>() as IReadOnlyCollection<Field> };
                return Result.Success(emptyProperty as IPaginationOffset<Field>);
            }

            // Keeps only requested farms that are also authorized, so ids outside the caller's
            // authorization are dropped silently; an empty farmIds list yields no farm filter ids
            // at all.
            var farms = authFarms.Where(f => farmIds.Contains(f.Id));

            // Paging is done by the field adapter, so page and limit apply to fields before
            // consent flags are merged in.
            var fields = await _fieldAdapter.GetFieldsAsync(page, limit, harvestYearId, farms.Select(f => f.Id).ToList(),
                                   cropIds, cropFilter, cancellationToken);

            if (!fields.IsSuccess)
            {
                // Only the first adapter error is returned, converted implicitly to the failed
                // Result.
                return fields.Errors[0];
            }

            var merger = new ConsentMerger(_consentAdapter);

            // Consent flags are resolved with _fieldConceptId, so field-level consents are
            // checked, not those of the owning farm.
            var result = await merger.MergeAsync<Field, Field>(
                                        [contractId],
                                        fields.Value.Results,
                                        f => f.Id,
                                        (f, q, isConsented) => new Field()
                                        {
                                            Id = f.Id,
                                            FarmId = f.FarmId,
                                            Name = f.Name,
                                            CropId = f.CropId,
                                            CropName = f.CropName,
                                            FarmName = f.FarmName,
                                            HarvestYearId = f.HarvestYearId,
                                            Surface = f.Surface,
                                            IsConsented = isConsented
                                        },
                                        _fieldConceptId,
                                        cancellationToken);


            // Total comes from the adapter's count, while Results holds only the merged current
            // page.
            return Result.Success((new PaginationOffset<Field>()
            {
                Limit = limit,
                Page = page,
                Total = fields.Value.Total,
                Results = result
            } as IPaginationOffset<Field>));

        }
        catch (Exception ex)
        {
            // Every exception, including cancellation, becomes a failure whose message ends with
            // the exception text.
            return Error.Failure("Error", "Erreur lors de la récupération des parcelles." + ex.Message);
        }
    }

    public async Task<Result<bool>> SaveConsentsAsync(RootNode farmTree, RootNode fieldTree, Guid contractId, Guid harvestYearId,
        int domainId, CancellationToken cancellationToken)
    {
        // Timing covers the whole call, and the finally block logs it on success, early return and
        // failure alike.
        var sw = new Stopwatch();
        try
        {
            sw.Start();
            // At least a node must be present and have an action
            if (farmTree.Action == Action.Grant || farmTree.Action == Action.Revoke || farmTree.FarmNodes.Any()
                || fieldTree.Action == Action.Grant || fieldTree.Action == Action.Revoke || fieldTree.FarmNodes.Any())
            {
                // Reached when either tree has a root Grant or Revoke action or at least one farm
                // node; otherwise the method returns the failure at the end of the try.
                _logger.LogInformation("VGO Start SaveConsentsAsync {ContractId}", contractId);

                var engine = new ConsentComputationEngine(_authorizedFarmAdapter, _fieldAdapter);
                // The engine resolves both trees into four id sets (granted and revoked farms and
                // fields), using the harvest year to scope fields.
                var result = await engine.ComputeAsync(farmTree, fieldTree, harvestYearId, cancellationToken);

                _logger.LogInformation(
                    "VGO Compute done. GrantedFarms={GrantedFarmsCount} RevokedFarms={RevokedFarmsCount} " +
                    "GrantedFields={GrantedFieldsCount} RevokedFields={RevokedFieldsCount}",
                    result.GrantedFarmIds.Count, result.RevokedFarmIds.Count, result.GrantedFieldIds.Count, result.RevokedFieldIds.Count);


                // Each list gets its own DateTime.UtcNow, so the starting dates of the four lists
                // may differ by a few ticks; expiry is always left null.
                var dtoFarmsToGrant = CreateConsentDto(result.GrantedFarmIds.Select(g => g.ToString()), contractId, DateTime.UtcNow, null, _farmConceptId.ToString());
                var dtoFieldsToGrant = CreateConsentDto(result.GrantedFieldIds.Select(g => g.ToString()), contractId, DateTime.UtcNow, null, _fieldConceptId.ToString());
                var dtoFarmsToRevoke = CreateConsentDto(result.RevokedFarmIds.Select(g => g.ToString()), contractId, DateTime.UtcNow, null, _farmConceptId.ToString());
                var dtoFieldsToRevoke = CreateConsentDto(result.RevokedFieldIds.Select(g => g.ToString()), contractId, DateTime.UtcNow, null, _fieldConceptId.ToString());


                // A domain-level entry is always built and passed, whatever the trees contain;
                // CreateConsentDto returns exactly one item for the one id, so First cannot fail.
                var dtoChambers = CreateConsentDto([domainId.ToString()], contractId, DateTime.UtcNow, null, _domainConceptId.ToString()).First();

                // Grants, revokes and the domain entry go to the adapter in a single call, and its
                // Result is returned as is.
                return await _consentAdapter.MergeConsentsAsync(contractId, dtoChambers, dtoFarmsToGrant, dtoFieldsToGrant, dtoFarmsToRevoke, dtoFieldsToRevoke, cancellationToken);
            }

            return Error.Failure("Error", "At least one tree must contain nodes.");
        }
        catch (Exception ex)
        {
            return Error.Failure("Error", "Erreur lors de la sauvegarde des consentements. " + ex.Message);
        }
        finally
        {
            // Runs after either return, so the elapsed time is logged for every call, including
            // the "no nodes" failure.
            sw.Stop();
            _logger.LogInformation("VGO Call completed in {ElapsedMs}ms", sw.ElapsedMilliseconds);
        }
    }

    /// <summary>
    /// Builds one DTO per id in input order with the shared contract, dates and concept id; an
    /// empty sequence gives an empty list.
    /// </summary>
    private static List<ConsentDTO> CreateConsentDto(IEnumerable<string> ids, Guid contractId, DateTime? startingDate, DateTime? expiryDate, string conceptId)
    {

        var result = new List<ConsentDTO>();
        foreach (var id in ids)
        {
            result.Add(new ConsentDTO
            {
                ContractId = contractId,
                ExpiryDate = expiryDate,
                StartingDate = startingDate,
                ConceptId = conceptId,
                ConceptInstanceId = id
            });
        }
        return result;
    }

    private async Task<Result<bool>> DeleteConsentsFromContractIdAsync(Guid id, CancellationToken cancellationToken)
    {
        // Removes every consent of the contract in one adapter call, with no farm or field filter;
        // used only for callers holding ConsentAdminRight.
        return await _consentAdapter.DeleteConsentsAsync([id], cancellationToken);
    }

    /// <summary>
    /// Order matters: validation, partner existence, secret lookup or creation, user association,
    /// and finally sending information, each step stopping the chain with its own error on failure.
    /// </summary>
    public async Task<Result> GenerateAndSendInformationAsync(PartnerUser partnerUser, CancellationToken cancellationToken)
    {
        ValidationResult result = await _partnerUserValidator.ValidateAsync(partnerUser);
        if (result.IsValid == false)
        {
            return Result.Failure(result.ToErrors());
        }

        // S'assurer que le partenaire existe.
        // S'il n'existe pas → déclencher une erreur dédiée.
        var partnerResult = await _partnerAdapter.GetPartnerAsync(partnerUser.PartnerId, cancellationToken);
        // A null first tuple item means the partner was not found, and nothing further is
        // attempted.
        if (partnerResult.Item1 == null)
        {
            return Result.Failure(Error.NotFound("Error.Not_Found", "A 'Not Found' has occured."));
        }


        // A NotFound error here means no secret exists yet, which triggers creating one; any other
        // error type stops with a generic failure.
        var partnerSecretResult = await _partnerAdapter.GetPartnerSecretAsync(partnerUser.PartnerId, cancellationToken);
        if (partnerSecretResult.IsError)
        {
            if (partnerSecretResult.Errors[0].ErrorType == ErrorType.NotFound)
            {
                var response = await _partnerAdapter.PostPartnerSecretAsync(partnerUser.PartnerId, cancellationToken);
                if (response.IsError)
                {
                    return Result.Failure(Error.Business("0001", "Failed to generate information for the partner."));
                }
            }
            else
            {
                return Result.Failure(Error.Failure("Error.Failure", "A failure has occured."));
            }
        }

        // The association is registered even when the secret already existed, so this runs on
        // every valid call.
        var partnerUserProfile = await _partnerAdapter.PostPartnerUserAsync(partnerUser.PartnerId, partnerUser.UserId, partnerUser.DataConsumptionModes, cancellationToken);
        if (partnerUserProfile.IsError)
        {
            if (partnerUserProfile.Errors[0].ErrorType == ErrorType.NotFound)
            {
                // NotFound with code "0001" is mapped to a missing user; every other error,
                // NotFound included, becomes business error "0002".
                if (partnerUserProfile.Errors[0].Code == "0001")
                {
                    return Result.Failure(Error.NotFound("0001", "The user does not exist."));
                }
            }

            return Result.Failure(Error.Business("0002", "Failed to register the association of the partner with a user."));
        }

        // Dans le cas où le partner secret générée est celui déjà existant pas besoin d'en renvoyer un nouveau.
        if (partnerSecretResult.IsError
            || partnerSecretResult.Value == null
            || partnerSecretResult.Value.LastSendingDate == null
            || partnerSecretResult.Value.LastSendingDate < partnerSecretResult.Value.LastGenerationDate
            )
        {
            // Sends when the secret was just created (lookup failed), when no secret or no sending
            // date is known, or when the last send predates the last generation; otherwise the
            // existing information is not sent again.
            var sendInformation = await _partnerAdapter.PostSendInformation(partnerUser.PartnerId, partnerUser.DataConsumptionModes, cancellationToken);
            if (sendInformation.IsError)
            {
                return Result.Failure(Error.Business("0003", "Failed to send the technical information to the partner."));
            }
        }

        return Result.Success();
    }

    /// <summary>
    /// Revokes, for one contract, consents on every authorized farm and on all their fields across
    /// every harvest year, without touching the domain-wide consents.
    /// </summary>
    private async Task<Result<bool>> DeleteConsentsListFromContractIdAsync(Guid contractId, int domainId, CancellationToken cancellationToken)
    {
        //Retrieve all harvest years
        var harvestYearsResult = await _harvestYearAdapter.GetHarvestYearsAsync(cancellationToken);
        if (harvestYearsResult.IsError)
        {
            return Result.Failure<bool>(harvestYearsResult.Errors.First());
        }

        //Retrieve all authorized farms
        var authFarms = await _authorizedFarmAdapter.GetAuthorizedFarmsAsync(cancellationToken);
        // These ids serve both for the field lookup and for the farm-level deletion below.
        var authorizedFarmIds = authFarms.Select(f => f.Id).ToList();

        //Retrieve all fields for each harvest year accumulate all fields ids
        var allFieldIds = new List<Guid>();
        foreach (var harvestYear in harvestYearsResult.Value)
        {
            // Harvest years are queried one after another with no crop ids and CropFilter.Crops;
            // the first failing year aborts the method before any consent is deleted.
            var fieldsResult = await _fieldAdapter.GetAllFieldsAsync(harvestYear.Id, authorizedFarmIds, [], CropFilter.Crops, cancellationToken);
            if (fieldsResult.IsSuccess)
            {
                allFieldIds.AddRange(fieldsResult.Value.Select(f => f.Id));
            }
            else
            {
                return Result.Failure<bool>(fieldsResult.Errors[0]);
            }
        }

        //Revoke all consents for fields and farms
        var fieldIdResult = await _consentAdapter.DeleteConsentsListAsync(contractId, domainId, _fieldConceptId, allFieldIds, cancellationToken);
        // Field consents are deleted before farm consents; if this step fails, farm consents are
        // left as they were.
        if (fieldIdResult.IsError)
        {
            return Result.Failure<bool>(fieldIdResult.Errors.First());
        }

        // A failure here leaves the field consents already deleted, since the two calls are not
        // undone together.
        var farmIdResult = await _consentAdapter.DeleteConsentsListAsync(contractId, domainId, _farmConceptId, authorizedFarmIds, cancellationToken);
        if (farmIdResult.IsError)
        {
            return Result.Failure<bool>(farmIdResult.Errors.First());
        }

        return Result.Success(true);
    }

    /// <summary>
    /// Scope decides the deletion: a ConsentAdminRight holder removes all consents of the contract,
    /// others only those on their authorized farms and those farms' fields.
    /// </summary>
    public async Task<Result<bool>> DeleteConsentsAsync(Guid contractId, int domainId, CancellationToken cancellationToken)
    {
        //Determine if the user has the permission to grant/revoke for the entire chamber
        var right = new HasRightParameter()
        {
            RightId = "ConsentAdminRight",
            RightKind = 16 //16->Remote Right; 8->Local Right
        };
        var response = await _rightAdapter.GetRightsAsync([right], cancellationToken);
        // A missing ConsentAdminRight entry leaves hasRight false, which selects the narrower
        // farm-and-field deletion.
        response.TryGetValue("ConsentAdminRight", out var hasRight);

        return hasRight
            ? await DeleteConsentsFromContractIdAsync(contractId, cancellationToken)
            : await DeleteConsentsListFromContractIdAsync(contractId, domainId, cancellationToken);
    }
}
