/*
 * Checks and creates partner contracts, and answers whether a contract is valid or permits an
 * action on a concept. Each public method runs its guards in a fixed order and returns at the
 * first failure, so the earlier checks decide which error is reported. Repositories are queried
 * asynchronously with lambda predicates, while the contract data access object is called
 * synchronously for reads and inserts. Results come back as Result or Result<T>, carrying errors,
 * warnings or a value.
 */
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Repositories;

namespace Lanlavik.PV.Consent;

public class PartnerContractService(
    IContractRepository contractRepository,
    IPartnerRepository partnerRepository,
    IActionRepository actionRepository,
    IContractDetailRepository contractDetailRepository,
    IContractDataAccess contractDataAccess) : IPartnerContractService
{
    private IContractRepository _contractRepository = contractRepository;
    private IPartnerRepository _partnerRepository = partnerRepository;
    private IActionRepository _actionRepository = actionRepository;
    private IContractDetailRepository _contractDetailRepository = contractDetailRepository;
    private IContractDataAccess _contractDataAccess = contractDataAccess;

    /// <summary>
    /// Message and code pair that CreateAsync reuses when the same partner already has a contract
    /// with that name.
    /// </summary>
    private readonly (string, string) _contractAlreadyExistError = ("The contract already exists for the partner in the domain of the authenticated user.", "0002");

    public async Task<Result<Contract>> CreateAsync(Guid partnerId, Contract contract)
    {
        // Flattens every action code across all details into a set; an empty set passes, since
        // every member of it trivially exists.
        if (!await IsActionCodeExist(contract.Details.SelectMany(item => item.ConceptActionCodes.Select(x => x)).ToHashSet()))
        {
            return Result.Failure<Contract>(Error.Validation("0001", "One or more action codes on the concept do not exist."));
        }

        if (!await _partnerRepository.ExistsAsync(partner => partner.Id == partnerId))
        {
            return Result.Failure<Contract>(
             Error.Business("0005", "The partner does not exist in the domain of the authenticated user."));
        }

        // Uniqueness is per partner and contract name, not global.
        if (await _contractRepository.ExistsAsync(item => item.PartnerId == partnerId && item.Name == contract.Name))
        {
            return Result.Failure<Contract>(Error.Business(_contractAlreadyExistError.Item2, _contractAlreadyExistError.Item1));
        }

        // The insert is synchronous; Task.FromResult only wraps its return value so it can be
        // awaited.
        var result = await Task.FromResult<Contract>(_contractDataAccess.Add(partnerId, contract));
        // A date problem does not block creation: the contract is stored and returned with a
        // warning.
        if (result.CreationDateIsSuperiorThanExpiryDate())
        {
            return Result.Success(result, Warning.Create("0001", "The contract expiry date is earlier than the current date."));
        }
        return Result.Success<Contract>(result);
    }

    public async Task<Result<List<Contract>>> GetAsync(Guid partnerId)
    {
        if (!await _partnerRepository.ExistsAsync(partner => partner.Id == partnerId))
        {
            return Result.Failure<List<Contract>>(Error.NotFound("Error.Not_Found", "A 'Not Found' has occured."));
        }

        return await _contractRepository.GetContractsWithDetailsAsync(partnerId, CancellationToken.None);
    }

    public Task<Result<ContractValidityResult>> IsContractValid(Guid contractId, Guid partnerId)
    {
        // Takes the first match of the lookup; a null list or no match yields a Not Found failure.
        var contract = _contractDataAccess.GetContract(new ContractEntityParameter { ContractId = (true, contractId) })?
            .FirstOrDefault();

        if (contract == null)
            return Task.FromResult<Result<ContractValidityResult>>(Result.Failure<ContractValidityResult>(
                Error.NotFound("Error.Not_Found", "A 'Not Found' has occured.")));

        // An empty partnerId skips the ownership check, so the contract is judged by its id alone.
        if (!GuidHelper.IsNullOrEmpty(partnerId) && contract.PartnerId != partnerId)
        {
            return Task.FromResult<Result<ContractValidityResult>>(Result.Success(new ContractValidityResult
            {
                IsValid = false,
                InvalidityReasons = new List<InvalidityReason>
                {
                    new()
                    {
                        Code = "PartnerContract_Not_Found",
                        Message = "The contract does not exist for the partner."
                    }
                }
            }));
        }

        // Ownership is checked before expiry, so a contract that belongs to another partner and
        // has also expired reports only the ownership reason.
        if (contract.IsExpired())
        {
            return Task.FromResult<Result<ContractValidityResult>>(Result.Success(new ContractValidityResult
            {
                IsValid = false,
                InvalidityReasons = new List<InvalidityReason>
                {
                    new()
                    {
                        Code = "Contract_Expired_Date",
                        Message = "The contract expiration date has passed."
                    }
                }
            }));
        }
        // An invalid contract still returns success with IsValid false; only a missing contract is
        // a failure.
        return Task.FromResult(Result.Success(new ContractValidityResult { IsValid = true }));
    }

    [Obsolete("Changement du comportement métier, doit passer par la focntion non obsolète")]
    public async Task<Result<bool>> GetConceptActionValidityAsyncObsolete(Guid contractId, string conceptId,
        string action, CancellationToken cancellationToken)
    {
        var resultError = new List<Error>();
        // Checks that the contract exists first so it can return this method's own code and
        // wording; otherwise the newer method would report a generic Not Found.
        if (_contractDataAccess.GetContracts(new[] { contractId }.ToList()) is { Count: 0 })
        {
            resultError.Add(Error.NotFound("0001",
                "The contract does not exist for the partner in the domain of the authenticated user"));
            return resultError;
        }

        var result = await GetConceptActionValidityAsync(contractId, conceptId, action, cancellationToken);

        // Errors and a true answer pass through unchanged; only a false answer gets the warning.
        if (result.IsError || result.Value)
        {
            return result;
        }

        var warning = new List<Warning>();
        warning.Add(Warning.Create("0001",
            "The contract passed as a parameter does not allow this API to be executed."));
        return Result.Success(false, warning);
    }

    public async Task<Result<bool>> GetConceptActionValidityAsync(Guid contractId, string conceptId, string action,
        CancellationToken cancellationToken)
    {
        var result = new List<Error>();

        if (_contractDataAccess.GetContracts(new[] { contractId }.ToList()) is { Count: 0 })
        {
            result.Add(Error.NotFound("Error.Not_Found", "A 'Not Found' has occured."));
            return result;
        }

        // The action must be a known code at all before the contract's own codes for this concept
        // are checked.
        if (!_contractDataAccess.GetActionCodes().Contains(action))
        {
            result.Add(Error.Validation("0001",
                "The action code on concept does not exist"));
            return result;
        }

        var actionCodes =
            await _contractDetailRepository.GetActionCodesAsync(contractId, conceptId, cancellationToken);
        // A null code list from the repository counts as not allowed and gives success with false.
        if (actionCodes is not null && actionCodes.Contains(action))
        {
            return Result.Success(true);
        }

        return Result.Success(false);
    }

    internal async Task<bool> IsActionCodeExist(HashSet<string> actionCodes)
    {
        // Compares the set against every action the repository returns. The set has no duplicates,
        // so equal counts mean every requested code is known. Example: {A, B} against A, C
        // intersects to one element, not two, so the result is false.
        var result = (await _actionRepository.GetAllAsync(null, null, true)).Select(item => item.Code);

        return actionCodes.Intersect(result).Count() == actionCodes.Count;
    }

    internal async Task<bool> IsPartnerExist(Guid partnerId)
    {
        // Unlike the ExistsAsync check in CreateAsync, this loads the whole partner and tests it
        // for null.
        return await _partnerRepository.GetByIdAsync(partnerId) != null;
    }
}
