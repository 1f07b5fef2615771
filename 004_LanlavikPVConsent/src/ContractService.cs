/*
 * Validates and performs contract creation, lookup, update and deletion on top of contract and
 * partner data access, reporting outcomes either as the older PVBusinessResult or as the newer
 * ErrorHandler Result. Lookups go through GetContracts, which turns a partner id and a probe
 * Contract, whose empty fields stay out of the filter, into a ContractEntityParameter. Writes run
 * their checks in a fixed order before calling the data access: action codes of every detail,
 * existence of the partner or contract, and name uniqueness within the partner. After a create or
 * update, a creation date later than the expiry date adds a warning but still returns the stored
 * contract. The methods marked obsolete mirror the newer ones but use the older result type.
 */
using Lanlavik.Data;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.Consent
{
    public class ContractService(
        IContractDataAccess contractDataAccess,
        IPartnerDataAccess partnerDataAccess
    ) : IContractService
    {
        private readonly IContractDataAccess _contractDataAccess = contractDataAccess;
        private readonly IPartnerDataAccess _partnerDataAccess = partnerDataAccess;

        /// <summary>
        /// Error text and code reported when another contract of the same partner already has the
        /// requested name; CreateObsolete, UpdateAsync and Update all use it.
        /// </summary>
        private readonly (string CodeValue, string messageValue) _contractAlreadyExistError = (
            CodeValue: "The contract already exists for the partner in the domain of the authenticated user.",
            messageValue: "0002"
        );

        [Obsolete("Mise au format nouvelle préco en pattern Result")]
        public global::Lanlavik.PV.Shared.PVBusinessResult<Contract> CreateObsolete(Guid partnerId, Contract contract)
        {
            global::Lanlavik.PV.Shared.PVBusinessResult<Contract> result = new();

            // A null contract yields a fresh result with no error and no Result value, not a
            // failure.
            if (contract == null)
            {
                return new();
            }

            // Action codes are checked first here, so an unknown code is rejected before the
            // partner is looked up; the first failing detail stops the loop.
            foreach (ContractDetail detail in contract.Details)
            {
                if (!IsActionCodeExist(detail.ConceptActionCodes))
                {
                    result.AddError(global::Lanlavik.PV.Shared.ErrorKind.MentionedItemDoesNotExist, "One or more action codes on the concept do not exist.", "0001");
                    return result;
                }
            }

            if (!IsPartnerExist(partnerId))
            {
                result.AddError(global::Lanlavik.PV.Shared.ErrorKind.MentionedItemAlreadyExists, "The partner does not exist in the domain of the authenticated user.", "0005");
                return result;
            }

            // Probe with an empty id and the requested name, so the lookup runs on partner and
            // name only; any match means the name is taken within this partner.
            Contract cntract = new() { Id = Guid.Empty, Name = contract.Name, Description = "", Version = -1 };
            if (GetContracts(partnerId, cntract).Item1)
            {
                result.AddError(global::Lanlavik.PV.Shared.ErrorKind.MentionedItemAlreadyExists, _contractAlreadyExistError.CodeValue, _contractAlreadyExistError.messageValue);
                return result;
            }

            // Reached only after every check passes; the contract returned by the data access, not
            // the input, becomes the result.
            Contract createdContract = _contractDataAccess.Add(partnerId, contract);

            result.Result = createdContract;

            // The warning leaves Result set, so callers get the created contract together with the
            // warning.
            if (createdContract.CreationDateIsSuperiorThanExpiryDate())
            {
                result.AddWarning("The contract expiry date is earlier than the current date.", "0001");

                return result;
            }

            return result;
        }

        /// <summary>
        /// Nothing is really awaited: every data access call here is synchronous, and the results
        /// are wrapped with Task.FromResult.
        /// </summary>
        public async Task<global::Lanlavik.PV.Shared.ErrorHandler.Result<Contract>> UpdateAsync(Guid contractId, Contract contract)
        {
            // Null input is treated as a success carrying a null value.
            if (contract == null)
            {
                return await Task.FromResult(global::Lanlavik.PV.Shared.ErrorHandler.Result.Success<Contract>(null));
            }


            // Id-only probe with Guid.Empty passed as partner, so the contract is found whichever
            // partner owns it.
            Contract requestedContract = new()
            {
                Id = contractId,
                Name = "",
                Description = "",
                Version = -1
            };

            (bool contractExist, List<Contract> existingContract) = GetContracts(Guid.Empty, requestedContract);

            // Existence must be confirmed before the name check below, which reads PartnerId from
            // existingContract[0].
            if (!contractExist)
            {
                return await Task.FromResult(global::Lanlavik.PV.Shared.ErrorHandler.Result.Failure<Contract>(global::Lanlavik.PV.Shared.ErrorHandler.Error.NotFound("Error.Not_Found", "A 'Not Found' has occured.")));
            }

            Contract requestedNameContract = new()
            {
                Id = Guid.Empty,
                Name = contract.Name,
                Description = "",
                Version = -1
            };

            // Name uniqueness is checked within the partner of the stored contract, taken from the
            // first match; the contract itself, keeping its own name, is no duplicate.
            if (GetContracts(existingContract[0].PartnerId, requestedNameContract).Item2.Exists(c => c.Id != contractId))
            {
                return await Task.FromResult(global::Lanlavik.PV.Shared.ErrorHandler.Result.Failure<Contract>(global::Lanlavik.PV.Shared.ErrorHandler.Error.Business(_contractAlreadyExistError.messageValue, _contractAlreadyExistError.CodeValue)));
            }

            // Action codes are validated last here; an unknown code in any detail fails the whole
            // update before anything is written.
            foreach (ContractDetail detail in contract.Details)
            {
                if (!IsActionCodeExist(detail.ConceptActionCodes))
                {
                    return await Task.FromResult(global::Lanlavik.PV.Shared.ErrorHandler.Result.Failure<Contract>(global::Lanlavik.PV.Shared.ErrorHandler.Error.Validation("0001", "One or more action codes on the concept do not exist.")));
                }
            }

            Contract newContract = _contractDataAccess.Update(contractId, contract);

            // The update is already stored at this point, so the expiry warning is attached to a
            // success.
            if (newContract.CreationDateIsSuperiorThanExpiryDate())
            {
                return global::Lanlavik.PV.Shared.ErrorHandler.Result.Success<Contract>(newContract, global::Lanlavik.PV.Shared.ErrorHandler.Warning.Create("0001", "The contract expiry date is earlier than the current date."));
            }

            return global::Lanlavik.PV.Shared.ErrorHandler.Result.Success<Contract>(newContract);
        }

        /// <summary>
        /// Runs the same checks in the same order as UpdateAsync, but adds the error to a
        /// PVBusinessResult and returns at the first failure.
        /// </summary>
        [Obsolete("On n'utilise plus d'APIBR et changement de préco retour d'API")]
        public global::Lanlavik.PV.Shared.PVBusinessResult<Contract> Update(Guid contractId, Contract contract)
        {
            if (contract == null)
            {
                return new();
            }

            global::Lanlavik.PV.Shared.PVBusinessResult<Contract> result = new();

            Contract requestedContract = new()
            {
                Id = contractId,
                Name = "",
                Description = "",
                Version = -1
            };

            (bool contractExist, List<Contract> existingContract) = GetContracts(Guid.Empty, requestedContract);

            if (!contractExist)
            {
                result.AddError(global::Lanlavik.PV.Shared.ErrorKind.MentionedItemAlreadyExists, "The contract does not exist in the domain of the authenticated user.", "0001");
                return result;
            }

            Contract requestedNameContract = new()
            {
                Id = Guid.Empty,
                Name = contract.Name,
                Description = "",
                Version = -1
            };

            if (GetContracts(existingContract[0].PartnerId, requestedNameContract).Item2.Exists(c => c.Id != contractId))
            {
                result.AddError(global::Lanlavik.PV.Shared.ErrorKind.MentionedItemAlreadyExists, _contractAlreadyExistError.CodeValue, _contractAlreadyExistError.messageValue);
                return result;
            }

            foreach (ContractDetail detail in contract.Details)
            {
                if (!IsActionCodeExist(detail.ConceptActionCodes))
                {
                    result.AddError(global::Lanlavik.PV.Shared.ErrorKind.MentionedItemDoesNotExist, "One or more action codes on the concept do not exist.", "0001");
                    return result;
                }
            }

            // Result is set before the expiry check, so the updated contract is returned with or
            // without the warning.
            Contract newContract = _contractDataAccess.Update(contractId, contract);

            result.Result = newContract;

            if (newContract.CreationDateIsSuperiorThanExpiryDate())
            {
                result.AddWarning("The contract expiry date is earlier than the current date.", "0001");

                return result;
            }

            return result;
        }

        public global::Lanlavik.PV.Shared.PVBusinessResult<List<Contract>> Get(Guid partnerId)
        {
            // Result starts as an empty list, so an unknown partner yields an error together with
            // an empty list rather than null.
            global::Lanlavik.PV.Shared.PVBusinessResult<List<Contract>> result = new()
            {
                Result = new()
            };

            if (!IsPartnerExist(partnerId))
            {
                result.AddError(global::Lanlavik.PV.Shared.ErrorKind.NotFound, "There is no partner with this id.", "0001");
                return result;
            }


            // Only the partner criterion is enabled; name and id keep their default tuples, whose
            // flags are false.
            result.Result = _contractDataAccess.GetContract(new ContractEntityParameter() { PartnerId = (true, partnerId) });

            return result;
        }

        public async Task<global::Lanlavik.PV.Shared.ErrorHandler.Result> DeleteAsync(Guid contractId)
        {
            // Deletes without an existence check; success is reported whenever DeleteContract
            // returns, and any exception it throws propagates.
            _contractDataAccess.DeleteContract(contractId);

            return await Task.FromResult(global::Lanlavik.PV.Shared.ErrorHandler.Result.Success());
        }

        [Obsolete("On n'utilise plus d'APIBR et changement de préco retour d'API")]
        public async Task<global::Lanlavik.PV.Shared.PVBusinessResult> DeleteObsolete(Guid contractId)
        {
            global::Lanlavik.PV.Shared.PVBusinessResult result = new();

            // Probe by id across all partners, since Guid.Empty is passed as the partner.
            Contract contract = new() { Id = contractId, Description = null, Name = null, Version = 0 };

            (bool contractExist, List<Contract> _) = GetContracts(Guid.Empty, contract);

            if (!contractExist)
            {
                result.AddError(global::Lanlavik.PV.Shared.ErrorKind.MentionedItemAlreadyExists, "The contract does not exist in the domain of the authenticated user.", "0001");
                return result;
            }

            // The Result from DeleteAsync is discarded; success is signalled by the
            // PVBusinessResult staying free of errors.
            await DeleteAsync(contractId);

            return result;
        }

        [Obsolete("Modification du métier et du retour")]
        public global::Lanlavik.PV.Shared.ErrorHandler.Result<bool> IsContractValidObsolete(Guid contractId, Guid partnerId)
        {
            // The partner criterion is used only for a non-empty partnerId, so Guid.Empty checks
            // the contract under any partner.
            ContractEntityParameter contractEntity = new()
            {
                ContractId = (true, contractId),
                PartnerId = (!GuidHelper.IsNullOrEmpty(partnerId), partnerId)
            };

            List<Contract> contracts = _contractDataAccess.GetContract(contractEntity);



            if (contracts.IsNullOrEmpty())
            {
                // The Error converts implicitly to Result<bool>, as does the plain true returned
                // at the end.
                return global::Lanlavik.PV.Shared.ErrorHandler.Error.NotFound("Error.Not_Found", "A 'Not Found' has occured.");
            }

            // Only the first match decides the outcome; an expired contract is a success carrying
            // false and a warning, not a failure.
            if (contracts[0].IsExpired())
            {
                global::Lanlavik.PV.Shared.ErrorHandler.Warning warning = global::Lanlavik.PV.Shared.ErrorHandler.Warning.Create("0001", "The contract expiration date has passed.");
                return global::Lanlavik.PV.Shared.ErrorHandler.Result.Success(false, warning);
            }

            return true;
        }

        /// <summary>
        /// Each criterion is enabled only when its value is not null or empty. Example: partner
        /// Guid.Empty with a probe of Id X and Name "" filters on X alone. The flag is true only
        /// for a non-null, non-empty list, and the returned list itself may be null.
        /// </summary>
        internal (bool, List<Contract>) GetContracts(Guid partnerId, Contract contract)
        {
            ContractEntityParameter contractEntity = new()
            {
                PartnerId = (!GuidHelper.IsNullOrEmpty(partnerId), partnerId),
                ContractName = (contract.Name.IsNotNullOrEmpty(), contract.Name),
                ContractId = (!GuidHelper.IsNullOrEmpty(contract.Id), contract.Id)
            };

            List<Contract> contracts = _contractDataAccess.GetContract(contractEntity);

            return (contracts != null && contracts.Count > 0, contracts);
        }

        internal bool IsPartnerExist(Guid partnerId)
        {
            // Loads by a single id; a null Value and an empty list both mean the partner does not
            // exist.
            List<Partner>? partners = _partnerDataAccess.Load([partnerId]).Value;

            return partners != null && partners.Count > 0;
        }

        internal bool IsActionCodeExist(string[] actionCodes)
        {
            // The code set is fetched on every call, so validating a contract with n details loads
            // it n times.
            HashSet<string> btActionCodes = _contractDataAccess.GetActionCodes();

            // Every requested code must be known. Intersect yields distinct values, so [A, A] with
            // A known gives 1 against a length of 2 and returns false; an empty array gives 0 == 0
            // and passes.
            return actionCodes.Intersect(btActionCodes).Count() == actionCodes.Length;
        }

        public List<global::Lanlavik.PV.Shared.ErrorHandler.Error> GetErrorsContractNotExisiting(List<Guid> contractIds)
        {
            List<global::Lanlavik.PV.Shared.ErrorHandler.Error> errors = [];
            List<Contract> contracts = _contractDataAccess.GetContracts(contractIds);
            // Missing ids are detected by count first: if as many contracts come back as ids were
            // requested, no errors are produced.
            if (contracts.Count < contractIds.Count)
            {
                // Except yields distinct ids absent from the loaded contracts: asking for A, B, C
                // and loading only A adds errors for B and C. Asking for [A, A] and loading A
                // gives 1 < 2, yet Except yields nothing and no error is added.
                foreach (Guid nonExistingIds in contractIds.Except(contracts.Select(value => value.Id)))
                {
                    errors.Add(global::Lanlavik.PV.Shared.ErrorHandler.Error.Business("0003", "The contract does not exist. (" + nonExistingIds + ")"));
                }
            }

            return errors;
        }
    }
}
