using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using FluentValidation;
using Lanlavik.PV.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Asp.Versioning;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Extensions;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.Web.Http;
using Lanlavik.Web.Http.Versioning;

namespace Lanlavik.PV.Consent
{
    /// <summary>
    /// The same route serves versions 1.0 to 3.0; MapToApiVersion on each action picks which
    /// version reaches it, so two actions can share a verb and path.
    /// </summary>
    [ApiVersionRange]
    [ApiVersion("1.0")]
    [ApiVersion("2.0")]
    [ApiVersion("3.0")]
    [Route("api/consent/v{version:apiVersion}")]
    public class ConsentController : PVServiceProviderController
    {
        /// <summary>
        /// Default and maximum page size are the same, so a request without a limit already gets
        /// the largest allowed page.
        /// </summary>
        public static readonly int ConsentLimitDefaultValue = 10000;
        public static readonly int ConsentLimitMaxValue = 10000;
        public static readonly int ConsentPageDefaultValue = 1;
        private IConsentService _consentService;
        private readonly IValidator<InputQueryConsentWebDTO> _inputQueryConsentWebDtoValidator;
        private readonly IValidator<InputGetConsentWebDTO> _inputGetConsentWebDtoValidator;
        private readonly IValidator<ConsentPutWebDto> _inputConsentPutWebDtoValidator;

        public ConsentController(
            IConsentService consentService,
            IValidator<InputQueryConsentWebDTO> inputQueryConsentWebDtoValidator
            , IValidator<InputGetConsentWebDTO> inputGetConsentWebDtoValidator
            , IValidator<ConsentPutWebDto> inputConsentPutWebDtoValidator
        )
        {
            _consentService = consentService;
            _inputQueryConsentWebDtoValidator = inputQueryConsentWebDtoValidator;
            _inputGetConsentWebDtoValidator = inputGetConsentWebDtoValidator;
            _inputConsentPutWebDtoValidator = inputConsentPutWebDtoValidator;
        }

        [MapToApiVersion("3.0")]
        [HttpGet("consents")]
        public async Task<ActionResult<List<PartnerContractWebDto>>> GetV3Async(InputGetConsentWebDTO inputGetConsentWebDto, CancellationToken cancellationToken)
        {
            // Validation runs before the domain is read, so a malformed query is reported even
            // when the caller's identity carries no usable domain.
            var validationResult = await _inputGetConsentWebDtoValidator.ValidateAsync(inputGetConsentWebDto);

            if (!validationResult.IsValid)
            {
                return Problem(validationResult.ToErrors());
            }

            // Every lookup is scoped to the caller's domain; a failure here stops the request
            // before any data is read.
            var domainIdResult = User.GetDomainId();
            if (!domainIdResult.IsSuccess)
            {
                return Problem(domainIdResult.Errors);
            }

            // Page defaults to 1 and limit defaults to and is capped at 10000, so one call never
            // returns more than 10000 consents; results are always ordered by conceptInstanceId
            // ascending, which keeps paging stable between calls.
            var paginationBounder = new PaginationParametersBounder(ConsentPageDefaultValue, ConsentLimitDefaultValue, ConsentLimitMaxValue);
            var result = await _consentService.GetConsentsAsync(inputGetConsentWebDto.ContractId,
                                                                inputGetConsentWebDto.ConsentConceptId,
                                                                domainIdResult.Value,
                                                                paginationBounder.ToPaginationParameter(inputGetConsentWebDto.Limit, inputGetConsentWebDto.Page, "conceptInstanceId.ASC"),
                                                                cancellationToken);

            // Warnings from the service travel with the mapped page, so a partial result still
            // answers through Ok rather than Problem.
            return result.Match((result, warn) => Ok(result.Map(ConsentConverter.ConvertBusinessObjectToDTO), warn), Problem);
        }

        /// <summary>
        /// Vérifie la validité des contrats de consentement pour une liste de contrats, un concept donné par ses données métiers
        /// et éventuellement un ensemble d'instances de ce concept.
        /// </summary>
        /// <param name="param">Corps de requête contenant les informations servant à faire le filtrage (les FIN_PAIEMENT associés aux 
        /// contrats dans la commande).</param>
        /// <param name="cancellationToken">CancellationToken.</param>
        /// <response code="200">État de consentement pour tous les contrats transmis (ou ceux filtrés par ConceptInstanceIds).</response>
        /// <response code="204">Liste vide. Aucun contrat, aucun instance pour le domaine.</response>
        /// <response code="400">Requête mal formée.</response>
        /// <response code="401">Pas d'authentification, token expiré.</response>
        /// <response code="500">Erreur interne serveur.</response>
        [MapToApiVersion("3.0")]
        [HttpPost("get-consented")]
        public async Task<ActionResult<List<ConsentCheckResult>>> IsConsentedAsync(GetConsentedRequest param, CancellationToken cancellationToken)
        {
            // The body is not passed through a validator here; the domain check is the only guard
            // before the service call.
            var domainIdResult = User.GetDomainId();
            if (!domainIdResult.IsSuccess)
            {
                return Problem(domainIdResult.Errors);
            }

            var result = await _consentService.GetConsentedAsync(param.ContractIds, param.ConceptId, domainIdResult.Value, 
                param.ConceptInstanceIds, cancellationToken);

            return result.Match((result, warn) => Ok(result, warn), Problem);
        }

        [MapToApiVersion("3.0")]
        [HttpDelete("consents")]
        [ApiAccessLevel(ApiAccessLevel.Application)]
        public async Task<ActionResult> DeleteV3Async(InputQueryConsentWebDTO inputParameters, CancellationToken cancellationToken)
        {
            var consentDeleteWebValidation = await _inputQueryConsentWebDtoValidator.ValidateAsync(inputParameters);
            if (!consentDeleteWebValidation.IsValid)
                return Problem(consentDeleteWebValidation.ToErrors());

            // The domain is read straight from the "DomainId" claim with int.Parse, so a missing
            // or non-numeric claim throws instead of returning a problem response, unlike the v3
            // GET which goes through User.GetDomainId().
            var result = await _consentService.DeleteAsync(ConsentConverter.ConvertDTOToBusinessObject(inputParameters, int.Parse(User.FindFirstValue("DomainId"))), cancellationToken);

            // A result carrying warnings is rebuilt as a plain success holding only those
            // warnings, so it reaches the warning branch below; a clean success returns 204 at
            // once and only errors fall through to Problem.
            if (result.HasWarnings)
                result = Result.Success(result.Warnings);
            else if (!result.IsError)
                return new NoContentResult();

            // Reached only with warnings or errors, since a warning-free success has already
            // returned 204.
            return result.Match(
                warn => OkOrNoContent(null, warn),
                Problem
            );
        }

        /// <param name="inputParameters">Paramètre de requête contenant les informations servant à identifier uniquement 
        /// le consentCredit à créer ou à modifier</param>
        /// <param name="consentPutWebDto">Corps de requête contenant les informations relatives à la nouvelle date de fin 
        /// du consent</param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns>Le Consent modifié ou crée.</returns>
        /// <response code="200">OK</response>
        /// <response code="201">CREATED</response>
        /// <response code="206">PARTIAL CONTENT En cas d'avertissement</response>
        /// <response code="400">BAD REQUEST. REQUETE MAL FORMEE</response>
        /// <response code="401">UNAUTHORIZED. PAS D'AUTHENTIFICATION, TOUKEN EXPIRE</response>
        /// <response code="403">FORBIDDEN. LES CREDENTIELS SONT PERIMES</response>
        /// <response code="500">INTERNAL SERVER ERROR. ERREUR INTERNE SERVEUR</response>
        [HttpPut("consents")]
        [MapToApiVersion("3.0")]
        public async Task<ActionResult<ConsentsWebDto>> PutConsentV3(InputQueryConsentWebDTO inputParameters, [FromBody] ConsentPutWebDto consentPutWebDto, CancellationToken cancellationToken)
        {
            // The query parameters identify the consent and the body holds only its dates, so each
            // is validated by its own validator and either failure stops the update.
            var consentPutValidationInput = await _inputQueryConsentWebDtoValidator.ValidateAsync(inputParameters);
            if (!consentPutValidationInput.IsValid)
                return Problem(consentPutValidationInput.ToErrors());

            var consentPutValidationBody = await _inputConsentPutWebDtoValidator.ValidateAsync(consentPutWebDto);
            if (!consentPutValidationBody.IsValid)
                return Problem(consentPutValidationBody.ToErrors());

            // TryParse turns a missing or non-numeric "DomainId" claim into a problem response
            // instead of an exception.
            if (!int.TryParse(User.FindFirstValue("DomainId"), out var domainId))
                return Problem();

            // The key fields come from the query and the dates from the body; both are merged into
            // one DTO because the converter takes a single contract object.
            var formConsentPutWebDto = new PartnerContractWebDto()
            {
                ContractId = inputParameters.ContractId,
                ConceptId = inputParameters.ConceptId,
                ConceptInstanceId = inputParameters.ConceptInstanceId,
                StartingDate = consentPutWebDto.StartingDate,
                ExpiryDate = consentPutWebDto.ExpiryDate
            };

            var result = await _consentService.UpdateAsync(ConsentConverter.ConvertDTOToBusinessObject(formConsentPutWebDto, domainId), cancellationToken);

            return result.Match(
                (result, warn) => Ok(ConsentConverter.ConvertBusinessObjectToDTO(result), warn),
                Problem
            );
        }

        /// <param name="inputGetConsentWebDto"></param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns>Les contrats consentis.</returns>
        /// <response code="200">OK</response>
        /// <response code="206">PARTIAL CONTENT En cas d'avertissement</response>
        /// <response code="400">BAD REQUEST. REQUETE MAL FORMEE</response>
        /// <response code="401">UNAUTHORIZED. PAS D'AUTHENTIFICATION, TOUKEN EXPIRE</response>
        /// <response code="403">FORBIDDEN. LES CREDENTIELS SONT PERIMES</response>
        /// <response code="500">INTERNAL SERVER ERROR. ERREUR INTERNE SERVEUR</response>
        [Obsolete($"Une Version plus récente de l'API existe.")]        
        [HttpGet("consents")]
        [MapToApiVersion("2.0")]
        public async Task<ActionResult<List<PartnerContractWebDto>>> GetConsent(InputGetConsentWebDTO inputGetConsentWebDto, CancellationToken cancellationToken)
        {
            var consentGetValidation = await _inputGetConsentWebDtoValidator.ValidateAsync(inputGetConsentWebDto);

            if (!consentGetValidation.IsValid)
            {
                return Problem(consentGetValidation.ToErrors());
            }

            // Same bounds and ordering as the v3 GET, so both versions page the same way.
            var paginationBounder = new PaginationParametersBounder(ConsentPageDefaultValue, ConsentLimitDefaultValue, ConsentLimitMaxValue);
            var result = await _consentService.GetConsentsAsync(inputGetConsentWebDto.ContractId,
                                                                inputGetConsentWebDto.ConsentConceptId,
                                                                int.Parse(User.FindFirstValue("DomainId")),
                                                                paginationBounder.ToPaginationParameter(inputGetConsentWebDto.Limit, inputGetConsentWebDto.Page, "conceptInstanceId.ASC"),
                                                                cancellationToken);

            // Unlike the v3 GET, warnings are dropped here: the mapped page is returned without
            // them.
            return result.Match((result, warn) => Ok(result.Map(ConsentConverter.ConvertBusinessObjectToDTO)), Problem);
        }

        /// <param name="consentWebDto"></param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns>Les consentements engendrés.</returns>
        /// <response code="200">OK</response>
        /// <response code="206">PARTIAL CONTENT En cas d'avertissement</response>
        /// <response code="400">BAD REQUEST. REQUETE MAL FORMEE</response>
        /// <response code="401">UNAUTHORIZED. PAS D'AUTHENTIFICATION, TOUKEN EXPIRE</response>
        /// <response code="403">FORBIDDEN. LES CREDENTIELS SONT PERIMES</response>
        /// <response code="500">INTERNAL SERVER ERROR. ERREUR INTERNE SERVEUR</response>
        [Obsolete($"Une Version plus récente de l'API existe.")]        
        [HttpPost("consents")]
        [MapToApiVersion("2.0")]
        public async Task<ActionResult<ConsentsWebDto>> PostConsent([FromBody] List<PartnerContractWebDto> consentWebDto, CancellationToken cancellationToken)
        {
            // The v2 POST runs no validator on the list; only the domain claim is checked before
            // the service call.
            if (!int.TryParse(User.FindFirstValue("DomainId"), out var domainId))
                return Problem();

            var result = await _consentService.AddAsync(ConsentConverter.ConvertDTOToBusinessObject(consentWebDto, domainId), cancellationToken);

            return result.Match(
                (result, warn) =>
                {
                    // The created consents and any warnings are merged into one response body,
                    // then the status is forced to 201 because Ok always builds a 200.
                    var okResult = Ok(Response<IEnumerable<PartnerContractWebDto>>.Fusion(ConsentConverter.ConvertBusinessObjectToDTO(result), warn));
                    okResult.StatusCode = 201;
                    return okResult;
                },
                Problem
            );
        }

        /// <param name="contractId">ID du contrat concernés par l'opération</param>
        /// <param name="conceptId">ID du concept concerné par l'opération</param>
        /// <param name="conceptInstanceId">ID de l'instance du concept concerné par l'opération</param>
        /// <param name="consentPutWebDto">Les données métier des instances concernées par l'opération</param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <returns>Le consentement modifié ou créé.</returns>
        /// <response code="200">OK</response>
        /// <response code="201">CREATED</response>
        /// <response code="206">PARTIAL CONTENT En cas d'avertissement</response>
        /// <response code="400">BAD REQUEST. REQUETE MAL FORMEE</response>
        /// <response code="401">UNAUTHORIZED. PAS D'AUTHENTIFICATION, TOUKEN EXPIRE</response>
        /// <response code="403">FORBIDDEN. LES CREDENTIELS SONT PERIMES</response>
        /// <response code="500">INTERNAL SERVER ERROR. ERREUR INTERNE SERVEUR</response>
        [Obsolete($"Une Version plus récente de l'API existe.")]        
        [HttpPut("consents")]
        [MapToApiVersion("2.0")]
        public async Task<ActionResult<ConsentsWebDto>> PutConsent(
            [FromQuery, Lanlavik.PV.Shared.Required(false)] Guid contractId,
            [FromQuery, System.ComponentModel.DataAnnotations.Required, MaxLength(40)] string conceptId,
            [FromQuery, System.ComponentModel.DataAnnotations.Required, MaxLength(40)] string conceptInstanceId,
            [FromBody] ConsentPutWebDto consentPutWebDto, CancellationToken cancellationToken)
        {
            if (!int.TryParse(User.FindFirstValue("DomainId"), out var domainId))
                return Problem();

            // The v2 PUT takes its key fields as separate query parameters, checked by attributes
            // only, rather than through the query validator used by v3.
            var consentPutWebDtoFormed = new PartnerContractWebDto()
            {
                ContractId = contractId,
                ConceptId = conceptId,
                ConceptInstanceId = conceptInstanceId,
                StartingDate = consentPutWebDto.StartingDate,
                ExpiryDate = consentPutWebDto.ExpiryDate
            };

            // The v2 PUT goes through the service's separate obsolete update path, so changes to
            // UpdateAsync do not reach v2 callers.
            var result = await _consentService.UpdateAsyncOboslete(ConsentConverter.ConvertDTOToBusinessObject(consentPutWebDtoFormed, domainId), cancellationToken);

            return result.Match(
                (result, warn) => Ok(ConsentConverter.ConvertBusinessObjectToDTO(result), warn),
                Problem
            );
        }

        /// <param name="inputParameters">Paramètres de recherche de la table consent.</param>
        /// <param name="cancellationToken">CancellationToken</param>
        /// <response code="200">OK</response>
        /// <response code="206">Partiel en cas d'avertissement.</response>
        /// <response code="400">Requête mal formée.</response>
        /// <response code="401">Expiré ou non authentifié.</response>
        /// <response code="500">Erreur interne serveur.</response>
        [Obsolete($"Une Version plus récente de l'API existe.")]        
        [HttpDelete("consents")]
        [MapToApiVersion("2.0")]
        public async Task<ActionResult> DeleteAsync(InputQueryConsentWebDTO inputParameters, CancellationToken cancellationToken)
        {
            var consentDeleteWebValidation = await _inputQueryConsentWebDtoValidator.ValidateAsync(inputParameters);
            if (!consentDeleteWebValidation.IsValid)
                return Problem(consentDeleteWebValidation.ToErrors());

            // The v2 DELETE returns the deleted consents in a delete DTO, while v3 answers 204
            // with no body.
            var result = await _consentService.DeleteAsyncObsolete(ConsentConverter.ConvertDTOToBusinessObject(inputParameters, int.Parse(User.FindFirstValue("DomainId"))), cancellationToken);

            return result.Match(
                (result, warn) => Ok(ConsentConverter.ConvertBusinessObjectToDeleteDTO(result), warn),
                Problem
            );
        }

        /// <param name="request">Liste des identifiants des consentements à supprimer.</param>
        /// <returns>NoContent</returns>
        /// <response code="204">No content en cas de succès.</response>
        /// <response code="400">Requête mal formée.</response>
        /// <response code="401">Expiré ou non authentifié.</response>
        /// <response code="500">Erreur interne serveur.</response>
        [HttpPost("delete-batch-consents")]
        [MapToApiVersion("3.0")]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]                                                
        [ProducesResponseType(StatusCodes.Status401Unauthorized)]
        public async Task<ActionResult> DeleteListAsync([FromBody] DeleteConsentRequest request, CancellationToken cancellationToken)
        {
            // Instance ids are turned to strings because the service takes them as text.
            var conceptInstanceIds = request.ConceptInstanceIds.Select(x => x.ToString()).ToList();
            // The domain's Value is read without checking IsSuccess, unlike the other v3
            // endpoints.
            var result = await _consentService.DeleteListAsync(request.ContractId,
                User.GetDomainId().Value, request.ConceptId,  conceptInstanceIds, cancellationToken);

            // On success the batch delete always answers through Ok with no body.
            return result.Match(Ok, Problem);
        }
    }
}
