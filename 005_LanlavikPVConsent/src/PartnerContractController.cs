/*
 * Exposes HTTP endpoints for partner contracts and their consents on versioned routes. Version 3.0
 * actions use hyphenated "partner-contracts" paths for contract validity, concept action validity,
 * listing and creating contracts; version 2.0 actions use "partnercontracts" paths for the
 * obsolete concept action check and for creating, merging and deleting consents. Each action hands
 * off to IPartnerContractService or IConsentService and unwraps the returned result with Match: a
 * success value plus warnings becomes an Ok, Created or 201 response, and a failure goes to
 * Problem. Consent writes read the current user's domain id and validate the request lists before
 * calling the service.
 */
using Asp.Versioning;
using FluentValidation;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Extensions;
using Lanlavik.Web.Http.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;

namespace Lanlavik.PV.Consent
{
    /// <summary>
    /// The controller declares both versions, and each action opts into one through
    /// MapToApiVersion, so the version segment of the route decides which actions are reachable.
    /// </summary>
    [ApiVersionRange("2.0", ApiVersionRangeMax.MaxX)]
    [ApiVersion("2.0")]
    [ApiVersion("3.0")]
    [Route("api/consent/v{version:apiVersion}")]
    public sealed class PartnerContractController : PVServiceProviderController
    {
        private IPartnerContractService _partnerContractService;
        private IConsentService _consentService;
        /// <summary>
        /// One validator instance checks every consent list, covering both the body of
        /// PostConsentsAsync and the ToAdd and ToDelete lists of MergeConsentsAsync.
        /// </summary>
        private readonly IValidator<List<PartnerContractConsentMultiPostWebdDto>> _partnerContractConsentMultiPostWebdDtoValidator;
        private readonly IRightAdapter _rightAdapter;

        /// <summary>
        /// All four dependencies arrive through constructor injection and are only stored here,
        /// with no other setup.
        /// </summary>
        public PartnerContractController(IPartnerContractService partnerContractService, IConsentService consentService, IValidator<List<PartnerContractConsentMultiPostWebdDto>> partnerContractConsentMultiPostWebdDtoValidator, IRightAdapter rightAdapter)
        {
            _partnerContractService = partnerContractService;
            _consentService = consentService;
            _partnerContractConsentMultiPostWebdDtoValidator = partnerContractConsentMultiPostWebdDtoValidator;
            _rightAdapter = rightAdapter;
        }

        #region GET

        /// <summary>
        /// Vérifie si le contrat est valide et si le partnerId est lié au contrat
        /// </summary>
        /// <while>vérifie que le contrat est valide</while>
        [HttpGet]
        [MapToApiVersion("3.0")]
        [Route("partner-contracts/{ContractId:Guid}/validity")]
        public async Task<IActionResult> GetPartnerContractsValidityAsync(PartnerContract.Entities.GetPartnerContractsValidityParameters parameters)
        {
            // ContractId and PartnerId come from the bound parameters object; the business
            // validity result is converted to its DTO only on success, alongside any warnings.
            return (await _partnerContractService.IsContractValid(parameters.ContractId, parameters.PartnerId)).Match(
                (result, warnings) => Ok(ContractValidityResultConverter.FromBusinessEntityToDtoEntity(result), warnings), 
                    Problem
             );
        }


        /// <summary>
        /// Get concept action validity for a specific contract
        /// </summary>
        [HttpGet]
        [MapToApiVersion("3.0")]
        [Route("partner-contracts/{contractId:guid}/concept-action-validity")]
        public async Task<ActionResult<bool>> GetConceptActionValidityAsync(Guid contractId, [FromQuery, System.ComponentModel.DataAnnotations.Required, MaxLength(40)] string conceptId, [FromQuery, Lanlavik.PV.Shared.Required(false)] string actionCode, CancellationToken cancellationToken)
        {
            // The service result is a bool; on success it is returned with its warnings, and any
            // failure is turned into a problem response by the Problem method group.
            return (await _partnerContractService.GetConceptActionValidityAsync(contractId, conceptId, actionCode, cancellationToken))
                .Match((result, warn) => Ok(result, warn),
                Problem);
        }

        /// <summary>
        /// Get concept action validity - obsolete, don't use
        /// </summary>
        [HttpGet]
        [MapToApiVersion("2.0")]
        [Route("partnercontracts/{contractId:guid}/concept-action-validity")]
        [Obsolete("On n'utilise plus d'APIBR et changement de préco retour d'API")]
        public async Task<ActionResult<bool>> GetConceptActionValidityObsoleteAsync(Guid contractId, [FromQuery, System.ComponentModel.DataAnnotations.Required, MaxLength(40)] string conceptId, [FromQuery, Lanlavik.PV.Shared.Required(false)] string actionCode, CancellationToken cancellationToken)
        {
            // Same contract as the 3.0 action but on the unhyphenated 2.0 route, and it calls the
            // service's obsolete variant.
            return (await _partnerContractService.GetConceptActionValidityAsyncObsolete(contractId, conceptId, actionCode, cancellationToken))
                .Match((result, warn) => Ok(result, warn),
                Problem);
        }


        /// <summary>
        /// Récupère les contrats de partenaire en le partenaire concerné
        /// </summary>
        /// <while>récupère l'eid les contrats de partenaire</while>
        [HttpGet]
        [MapToApiVersion("3.0")]
        [Route("partners/{partnerId:guid}/partner-contracts")]
        public async Task<IActionResult> GetPartnerContracts(Guid partnerId)
        {
            // Each business Contract is mapped to a ContractWebDto through a deferred Select, so
            // the conversion runs when the response is serialized. A partner with no contracts
            // yields an empty array.
            return (await _partnerContractService.GetAsync(partnerId))
                .Match((List<Contract> res, List<Warning> warn) => Ok(res.Select<Contract, ContractWebDto>(item => ContractConverter.ConvertBusinessObjectToDTto(item)), warn), Problem);
        }

        #endregion

        #region POST
        /// <summary>
        /// Enregistrer un contrat de partenaire
        /// </summary>
        /// <response code="401">Si la requête n'est pas authentifiée</response>
        /// <response code="500">Erreur du Service</response>
        /// <response code="400">Erreur Technique</response>
        /// <response code="201">Si l'opération se passe bien</response>
        /// <returns>un contrat</returns>
        /// <remarks>Enregistrer un contrat de partenaire</remarks>
        [HttpPost]
        [MapToApiVersion("3.0")]
        [Route("partners/{id:guid}/partner-contracts")]
        public async Task<IActionResult> PostAsync([Lanlavik.PV.Shared.Required(true)] Guid id, [FromBody] ContractCreateWebDto contract)
        {
            // The right check runs before any conversion or service call, so a caller without it
            // gets Forbidden and nothing is created.
            if (!await SharedFunctions.IsUserRNRight(_rightAdapter))
                return Forbidden();

            // The body DTO is converted to a business Contract, and the created contract is
            // converted back to a DTO for the Created response.
            return (await _partnerContractService.CreateAsync(id, ContractConverter.ConvertDTOToBusinessObject(contract)))
               .Match(
                 (Contract res, List<Warning> warn) => Created(ContractConverter.ConvertBusinessObjectToDTto(res), warn),
                  Problem);
        }


        /// <summary>
        /// Create new contract consents 
        /// </summary>
        [HttpPost("partnercontracts/{contractId:Guid}/consents")]
        [MapToApiVersion("2.0")]
        public async Task<ActionResult<List<PartnerContractWebDto>>> PostConsentsAsync(Guid contractId, [FromBody] List<PartnerContractConsentMultiPostWebdDto> partnerContractConsentMultiPostWebdDtos, CancellationToken cancellationToken)
        {
            // The domain id is read with .Value and no null check, so the user must carry a domain
            // id for this action to proceed.
            int domainId = User.GetDomainId().Value;

            // Validation happens before the service call, so an invalid list returns its errors as
            // a problem response and nothing is merged.
            FluentValidation.Results.ValidationResult validationResult = await _partnerContractConsentMultiPostWebdDtoValidator.ValidateAsync(partnerContractConsentMultiPostWebdDtos);
            if (!validationResult.IsValid)
                return Problem(validationResult.ToErrors());

            // Ok(...).Value is used only to extract the payload that Fusion builds from the
            // converted consents and the warnings; that payload is then sent with status 201.
            return (await _consentService.MergeRangeAsync(contractId, domainId, ToConsent(partnerContractConsentMultiPostWebdDtos), cancellationToken))
                .Match((result, warn) => StatusCode(201, Ok(Response<IEnumerable<PartnerContractWebDto>>.Fusion(ConsentConverter.ConvertBusinessObjectToDTO(result), warn)).Value),
                Problem);
        }

        /// <summary>
        /// Merge consents (delete and add)
        /// </summary>
        [HttpPost("partnercontracts/{contractId:Guid}/save-consents")]
        [MapToApiVersion("2.0")]
        public async Task<ActionResult<List<PartnerContractWebDto>>> MergeConsentsAsync(Guid contractId, [FromBody] PartnerContractConsentMergeRequest request, CancellationToken cancellationToken)
        {
            int domainId = User.GetDomainId().Value;

            // Both lists are validated before deciding, so a request with errors in ToAdd and
            // ToDelete reports them all at once.
            List<FluentValidation.Results.ValidationResult> validationResults = new();

            var addValidation = await _partnerContractConsentMultiPostWebdDtoValidator.ValidateAsync(request.ToAdd);
            validationResults.Add(addValidation);

            var deleteValidation = await _partnerContractConsentMultiPostWebdDtoValidator.ValidateAsync(request.ToDelete);
            validationResults.Add(deleteValidation);

            // The errors from each ValidationResult are flattened into one list for a single
            // problem response.
            if (validationResults.Any(v => !v.IsValid))
                return Problem(validationResults.SelectMany(v => v.ToErrors()).ToList());

            // Both lists are converted to Consent objects and passed together, leaving the service
            // to apply the deletions and additions in one call.
            return (await _consentService.MergeAsync(contractId, domainId, ToConsent(request.ToAdd), ToConsent(request.ToDelete), cancellationToken))
                .Match(
                    (result, warn) => StatusCode(201, Ok(Response<IEnumerable<PartnerContractWebDto>>.Fusion(ConsentConverter.ConvertBusinessObjectToDTO(result), warn)).Value),
                    Problem
                );
        }

        /// <summary>
        /// Request body for save-consents, carrying the consents to add and those to delete in a
        /// single payload.
        /// </summary>
        public class PartnerContractConsentMergeRequest
        {
            /// <summary>
            /// Initialized to empty lists, so a body that omits either property still gives
            /// ToConsent and the validator a list rather than null.
            /// </summary>
            public List<PartnerContractConsentMultiPostWebdDto> ToAdd { get; set; } = new();
            public List<PartnerContractConsentMultiPostWebdDto> ToDelete { get; set; } = new();
        }

        /// <summary>
        /// Copies only four fields per DTO, mapping ExpiryDate to ExpiryTime and StartingDate to
        /// StartingTime, and preserves input order. An empty list gives an empty list.
        /// </summary>
        private static List<Consent> ToConsent(List<PartnerContractConsentMultiPostWebdDto> dtos) => dtos.Select(x => new Consent()
        {
            ConceptId = x.ConceptId,
            ConceptInstanceId = x.ConceptInstanceId,
            ExpiryTime = x.ExpiryDate,
            StartingTime = x.StartingDate
        }).ToList();

        #endregion POST

        #region DELETE
        /// <summary>
        /// DeleteAll in partnercontract
        /// </summary>
        /// <returns>Vide</returns>
        [HttpDelete]
        [MapToApiVersion("2.0")]
        [Route("partnercontracts/{contractId:guid}/consents")]
        [ProducesResponseType(204)]
        [ProducesResponseType(500)]
        [ProducesResponseType(401)]
        public async Task<ActionResult> DeleteAllAsync(Guid contractId, CancellationToken cancellationToken)
        {
            // A successful delete carries only warnings, so those warnings become the Ok body; the
            // domain id again comes from the current user through .Value.
            return (await _consentService.DeleteAllAsync(contractId, User.GetDomainId().Value, cancellationToken))
                .Match(warn => Ok(warn),
                Problem);
        }

        #endregion 

    }
}
