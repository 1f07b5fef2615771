/*
 * Applies consent business rules over a consent repository, and checks contracts through a
 * contract service before most writes. Reads either page the consents of one contract, concept and
 * domain, or report which requested contract and instance pairs have a stored consent. Writes come
 * as per-consent add, update and delete, as bulk merges that pin every item to one contract and
 * domain, and as filtered deletes. Existence checks match on four keys: contract, concept, domain
 * and concept instance. A past expiry date raises a warning, not an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Repositories;

namespace Lanlavik.PV.Consent
{
    public class ConsentService : IConsentService
    {
        private readonly IConsentRepository _consentRepository;
        private readonly IContractService _contractService;

        /// <summary>
        /// Both dependencies are required; the constructor rejects null for either.
        /// </summary>
        public ConsentService(
            IConsentRepository consentRepository,
            IContractService contractService)
        {
            _consentRepository = consentRepository ?? throw new ArgumentNullException(nameof(consentRepository));
            _contractService = contractService ?? throw new ArgumentNullException(nameof(contractService));
        }

        /// <summary>
        /// Pages the consents that match all three filters exactly and maps each entity on the page
        /// to a business Consent; an empty page still returns success.
        /// </summary>
        public async Task<Result<IPaginationOffset<Consent>>> GetConsentsAsync(Guid contractId, string conceptId, int domainId, PaginationParameter paginationParameter, CancellationToken cancellationToken)
        {

            var paginationOffset = await _consentRepository.GetAllWithOffsetPaginationAsync(
                paginationParameter,
                predicate: consentEntity => 
                consentEntity.ContractId == contractId
                && consentEntity.ConceptId == conceptId
                && consentEntity.DomainId == domainId,
                track: true,
                cancellationToken: cancellationToken);

            return Result.Success(paginationOffset.Map(ConsentBusinessConverter.ToConsent));

        }

        public async Task<Result<List<ConsentStatus>>> GetConsentedAsync(List<Guid> contractIds, string conceptId, int domainId, List<string> conceptInstanceIds, CancellationToken cancellationToken)
        {
            // Sets drop duplicate ids, and each stored row is tested by membership against the
            // requested contracts and instances.
            var conceptInstanceIdIndexed = conceptInstanceIds.ToHashSet();
            var contractIdsIndexed = contractIds.ToHashSet();
            // Only stored matches come back, each flagged as consented; a requested pair with no
            // stored consent is left out of the list, not reported as false. A null StartingTime
            // is replaced with the current UTC time.
            List<ConsentStatus> r = (await _consentRepository.GetAllAsync(
                predicate: consentEntity =>
                contractIdsIndexed.Contains(consentEntity.ContractId)
                && consentEntity.ConceptId == conceptId
                && consentEntity.DomainId == domainId
                && conceptInstanceIdIndexed.Contains(consentEntity.ConceptInstanceId),
                orderBy: null,
                track: true,
                cancellationToken: cancellationToken))
                .Select(
                c => new ConsentStatus(
                    c.ContractId,
                    c.ConceptInstanceId,
                    true,
                    c.StartingTime != null ? c.StartingTime.Value : DateTime.UtcNow))
                .ToList();

            return Result.Success(r);
        }

        /// <summary>
        /// Hands the list to a repository merge for one contract and domain, picking the call by
        /// list size; on success it returns an empty list, not the merged consents.
        /// </summary>
        public async Task<Result<List<Consent>>> MergeRangeAsync(Guid contractId, int domainId, List<Consent> consents, CancellationToken cancellationToken)
        {
            // Any error from the contract check becomes one generic NotFound, and the detail of
            // that error is dropped.
            if (_contractService.GetErrorsContractNotExisiting([contractId]).Count > 0)
            {
                return Error.NotFound("Error.Not_Found", "A 'Not Found' has occured.");
            }

            // Si un élément est un doublons (concept - conceptInstance) alors on retourne une erreur de validation
            if (consents.GroupBy(x => new { x.ConceptId, x.ConceptInstanceId })
                .Any(element => element.Count() > 1))
            {
                // Example: two items with ConceptId A and ConceptInstanceId 1 form a group of 2
                // and fail even if their expiry times differ; the same instance under different
                // concepts is allowed.
                return Error.Validation("consents", "The list of consents contains duplicates.");
            }
            var consentsCount = consents.Count; // Number of elements in the list
            // Exactly 1000 items still take the small-size merge; 1001 or more take the large-size
            // one.
            if (consentsCount > 1000)
            {
                // The converter stamps contractId and domainId on each entity, so the ContractId
                // and DomainId carried by the input consents are ignored.
                await _consentRepository.MergeForLargeDataSizeAsync(contractId, domainId, ToConsentEntity(consents, contractId, domainId), cancellationToken);
            }
            else
            {
                await _consentRepository.MergeForSmallDataSizeAsync(contractId, domainId, ToConsentEntity(consents, contractId, domainId), cancellationToken);
            }
            return Result.Success(new List<Consent>());
        }

        /// <summary>
        /// Passes additions and deletions to a single repository merge after the contract check; it
        /// runs no duplicate check and no size switch, and success returns an empty list.
        /// </summary>
        public async Task<Result<List<Consent>>> MergeAsync(Guid contractId, int domainId, List<Consent> toAdd, List<Consent> toDelete, CancellationToken cancellationToken)
        {
            if (_contractService.GetErrorsContractNotExisiting([contractId]).Count > 0)
            {
                return Error.NotFound("Error.Not_Found", "A 'Not Found' has occured.");
            }

            // The repository gets no contractId argument here; the contract reaches it only inside
            // each converted entity.
            await _consentRepository.MergeAsync(domainId,
                ToConsentEntity(toAdd, contractId, domainId),
                ToConsentEntity(toDelete, contractId, domainId),
                cancellationToken);

            return Result.Success(new List<Consent>());
        }

        /// <summary>
        /// Builds entities from business consents, overwriting each ContractId and DomainId with
        /// the parameters and copying the concept, the instance and both times.
        /// </summary>
        private static List<ConsentEntity> ToConsentEntity(List<Consent> consents, Guid contractId, int domainId)
        {
            return consents.Select(consent => new ConsentEntity
            {
                ContractId = contractId,
                ConceptId = consent.ConceptId,
                ConceptInstanceId = consent.ConceptInstanceId,
                DomainId = domainId,
                ExpiryTime = consent.ExpiryTime,
                StartingTime = consent.StartingTime,
            }).ToList();
        }

        /// <summary>
        /// Validates the whole batch before writing anything: if any contract is missing or any
        /// consent already exists, all errors are returned together and nothing is added.
        /// </summary>
        public async Task<Result<List<Consent>>> AddAsync(List<Consent> consents, CancellationToken cancellationToken)
        {
            List<Error> errors = new();
            // Distinct makes each contract checked once, however many consents share it.
            errors.AddRange(_contractService.GetErrorsContractNotExisiting(consents.Select(value => value.ContractId).Distinct().ToList()));
            // One existence query per consent against stored data; two identical consents within
            // the same batch are not caught here.
            errors.AddRange(await GetErrorsConsentsAlreadyExisiting(consents, cancellationToken));

            if (errors.Count > 0)
            {
                return errors;
            }

            List<Warning> warnings = new();
            foreach (var consent in consents)
            {
                // A past expiry only adds warning 0001; the consent is still added.
                if (consent.IsExpiryTimeSuperiorThanActualDate())
                {
                    warnings.Add(Warning.Create("0001", $"The consent expiry date is earlier than the current date. (contractId=" + consent.ContractId.ToString() + ", conceptId=" + consent.ConceptId + ", conceptInstanceId=" + consent.ConceptInstanceId + ")"));
                }
                var consentToAdd = new ConsentEntity
                {
                    ContractId = consent.ContractId,
                    ConceptId = consent.ConceptId,
                    DomainId = consent.DomainId,
                    ConceptInstanceId = consent.ConceptInstanceId,
                    ExpiryTime = consent.ExpiryTime,
                    StartingTime = consent.StartingTime,
                };
                // Entities are queued one by one and persisted together by the single
                // SaveChangesAsync after the loop.
                await _consentRepository.AddAsync(consentToAdd, cancellationToken);
            }

            await _consentRepository.SaveChangesAsync(cancellationToken);

            // Returns the input consents unchanged, together with any warnings.
            return Result.Success(consents, warnings);
        }

        /// <summary>
        /// Returns one business error 0002 for each consent already stored with the same four keys;
        /// the queries are awaited one after another, and an empty list means none exist.
        /// </summary>
        internal async Task<List<Error>> GetErrorsConsentsAlreadyExisiting(List<Consent> consents, CancellationToken cancellationToken)
        {
            List<Error> errors = new();

            foreach (var consent in consents)
            {
                if (await _consentRepository.ExistsAsync(
                consentEntity =>
                consentEntity.ContractId == consent.ContractId
                && consentEntity.ConceptId == consent.ConceptId
                && consentEntity.DomainId == consent.DomainId
                && consentEntity.ConceptInstanceId == consent.ConceptInstanceId,
                cancellationToken
                ))
                {
                    errors.Add(Error.Business("0002", $"The consent already exists in the domain of the authenticated user (contractId=" + consent.ContractId.ToString() + ", conceptId=" + consent.ConceptId + ", conceptInstanceId=" + consent.ConceptInstanceId + ")"));
                }
            }

            return errors;
        }

        /// <summary>
        /// Returns the specific business error 0001 from the existence check, where UpdateAsync
        /// returns a generic NotFound instead.
        /// </summary>
        [Obsolete("Nouvelle version du métier de mise à jour de consent a utiliser.")]
        public async Task<Result<Consent>> UpdateAsyncOboslete(Consent consent, CancellationToken cancellationToken)
        {
            if (await GetErrorConsentDoesntExist(consent, cancellationToken) is Error error)
            {
                return error;
            }
            return await CommonUpdateBusiness(consent, cancellationToken);
        }

        public async Task<Result<Consent>> UpdateAsync(Consent consent, CancellationToken cancellationToken)
        {
            // The detailed error is discarded, so every missing consent yields the same NotFound.
            if (await GetErrorConsentDoesntExist(consent, cancellationToken) is not null)
            {
                return Result.Failure<Consent>(Error.NotFound("Error.Not_Found", "A 'Not Found' has occured."));
            }
            return await CommonUpdateBusiness(consent, cancellationToken);
        }

        /// <summary>
        /// Shared update path once the consent is known to exist: a past expiry adds warning 0001,
        /// the update still goes to the repository, and the same consent is returned.
        /// </summary>
        private async Task<Result<Consent>> CommonUpdateBusiness(Consent consent, CancellationToken cancellationToken)
        {
            List<Warning> warnings = new();
            if (consent.IsExpiryTimeSuperiorThanActualDate())
            {
                warnings.Add(Warning.Create("0001", $"The consent expiry date is earlier than the current date. (contractId=" + consent.ContractId.ToString() + ", conceptId=" + consent.ConceptId + ", conceptInstanceId=" + consent.ConceptInstanceId + ")"));
            }
            // The business Consent itself is passed to the repository, not a converted
            // ConsentEntity.
            await _consentRepository.UpdateAsync(consent, cancellationToken);
            return Result.Success(consent, warnings);
        }

        /// <summary>
        /// Checks existence first, then delegates to DeleteAsync; on success it returns the input
        /// consent, otherwise it forwards the errors from DeleteAsync.
        /// </summary>
        [Obsolete("Nouvelle version du métier de suppression de consent a utiliser.")]
        public async Task<Result<Consent>> DeleteAsyncObsolete(Consent consent, CancellationToken cancellationToken)
        {
            if (await GetErrorConsentDoesntExist(consent, cancellationToken) is Error error)
            {
                return error;
            }

            var consentDeletion = await DeleteAsync(consent, cancellationToken);

            if (consentDeletion.IsSuccess)
            {
                return Result.Success(consent);
            }

            return Result.Failure<Consent>(consentDeletion.Errors);
        }

        /// <summary>
        /// Deletes every stored consent matching the four keys and then saves; there is no
        /// existence check, so a consent that is not stored still yields success.
        /// </summary>
        public async Task<Result> DeleteAsync(Consent consent, CancellationToken cancellationToken)
        {
            await _consentRepository.DeleteAsync(
                consents => consents.ContractId == consent.ContractId
                && consents.ConceptInstanceId == consent.ConceptInstanceId
                && consents.ConceptId == consent.ConceptId
                && consents.DomainId == consent.DomainId
                , cancellationToken
            );
            await _consentRepository.SaveChangesAsync(cancellationToken);
            return Result.Success();
        }

        /// <summary>
        /// Null means a consent with the same four keys is stored; otherwise it returns business
        /// error 0001, which callers wrap or forward.
        /// </summary>
        internal async Task<Error?> GetErrorConsentDoesntExist(Consent consent, CancellationToken cancellationToken)
        {
            if (!await _consentRepository.ExistsAsync(
                        consentEntity =>
                        consentEntity.ContractId == consent.ContractId
                        && consentEntity.ConceptId == consent.ConceptId
                        && consentEntity.DomainId == consent.DomainId
                        && consentEntity.ConceptInstanceId == consent.ConceptInstanceId,
                        cancellationToken))
            {
                return Error.Business("0001", $"The consent does not exist in the domain of the authenticated user");
            }
            return null;
        }

        /// <summary>
        /// Removes every consent of the contract in the domain, whatever its concept or instance,
        /// and always returns success.
        /// </summary>
        public async Task<Result> DeleteAllAsync(Guid contractId, int domainId, CancellationToken cancellationToken)
        {
            await _consentRepository.DeleteAsync(
                consentEntity =>
                consentEntity.ContractId == contractId
                && consentEntity.DomainId == domainId,
                cancellationToken
            );
            return Result.Success();
        }

        public async Task<Result> DeleteListAsync(Guid contractId, int domainId, string conceptId, List<string> conceptInstanceIds, CancellationToken cancellationToken)
        {
            // The set drops repeated instance ids; only consents of this one concept are deleted,
            // and an empty list matches nothing.
            var conceptInstanceIdIndexed = conceptInstanceIds.ToHashSet();

            await _consentRepository.DeleteAsync(
                consentEntity =>
                consentEntity.ContractId == contractId
                && consentEntity.ConceptId == conceptId
                && consentEntity.DomainId == domainId
                && conceptInstanceIdIndexed.Contains(consentEntity.ConceptInstanceId),
                cancellationToken);
            return Result.Success();
        }
    }
}
