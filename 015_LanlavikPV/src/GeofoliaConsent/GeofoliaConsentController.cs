using Asp.Versioning;
using Lanlavik.PV.GeofoliaConsent.Business.Partners.RegenerateTechnicalInformation;
using Lanlavik.PV.GeofoliaConsent.Farms;
using Lanlavik.PV.GeofoliaConsent.Fields;
using Lanlavik.PV.GeofoliaConsent.Web;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Extensions;
using Lanlavik.PV.Shared.Pagination;
using Lanlavik.PV.Shared.Senders;
using Lanlavik.Web.Http;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System.ComponentModel.DataAnnotations;

namespace Lanlavik.PV.GeofoliaConsent
{
    /// <summary>
    /// Geofolia Consent API Controller.
    /// </summary>
    [ApiVersion(2d)]
    [Route("api/geofolia-Consent/v{version:apiVersion}")]
    public class GeofoliaConsentController : PVServiceProviderController
    {
        private IHttpContextAccessor httpContextAccessor;
        private IGeofoliaConsentService geofoliaConsentService;
        private FluentValidation.IValidator<InputPostTechnicalInformationsParams> _inputPostTechnicalInformationsParamsValidator;
        /// <summary>
        /// The HTTP context accessor is used only to read the caller's domain when sending
        /// technical information. The validator covers that endpoint's query parameters only.
        /// </summary>
        public GeofoliaConsentController(IHttpContextAccessor httpContextAccessor, IGeofoliaConsentService geofoliaConsentService, FluentValidation.IValidator<InputPostTechnicalInformationsParams> inputPostTechnicalInformationsParamsValidator)
        {
            this.httpContextAccessor = httpContextAccessor;
            this.geofoliaConsentService = geofoliaConsentService;
            _inputPostTechnicalInformationsParamsValidator = inputPostTechnicalInformationsParamsValidator;
        }

        /// <summary>
        /// Get all consents informations for all contract of the domain connected
        /// </summary>
        /// <remarks>
        /// Get all consents informations for all contract of the domain connected
        /// </remarks>
        [HttpGet("contracts")]
        [MapToApiVersion("2.0")]
        [ApiAccessLevel(Lanlavik.Web.Http.ApiAccessLevel.AccessDomain)]
        public async Task<IActionResult> GetConsentInfosAsync(CancellationToken cancellationToken)
        {
            // The domain id comes from the signed-in user's claims and scopes every service call.
            // When it cannot be read, its errors are returned as a problem response and the
            // service is never called.
            var geofoliaId = User.GetDomainId();
            if (geofoliaId.IsError)
            {
                return Problem(geofoliaId.Errors);
            }

            // A success maps to 200 with the contract infos, and a service error maps to a problem
            // response.
            return (await geofoliaConsentService.GetContractInfoAsync(geofoliaId.Value, cancellationToken)).Match(Ok, Problem);
        }

        /// <summary>
        /// Get all farms of a contract
        /// </summary>
        /// <remarks>
        /// Get all farms of a contract
        /// </remarks>
        /// <response code="200">Return a list of farms</response>
        [HttpGet("farms")]
        [ProducesResponseType(typeof(List<Farm>), 200)]
        [MapToApiVersion("2.0")]
        [ApiAccessLevel(Lanlavik.Web.Http.ApiAccessLevel.AccessDomain)]
        public async Task<IActionResult> GetFarmsAsync([FromQuery] Guid contractId, CancellationToken cancellationToken)
        {
            var geofoliaId = User.GetDomainId();
            if (geofoliaId.IsError)
            {
                return Problem(geofoliaId.Errors);
            }

            // The contract id is sent together with the caller's domain id, so it is not used on
            // its own.
            return (await geofoliaConsentService.GetFarmsAsync(geofoliaId.Value, contractId, cancellationToken)).Match(Ok, Problem);
        }

        /// <summary>
        /// Get all paginate fields of a contract
        /// </summary>
        /// <remarks>
        /// Get all paginate fields of a contract
        /// </remarks>
        /// <param name="param">parameter for call get pagine Fields</param>
        /// <param name="page">parameter for call get pagine Fields</param>
        /// <param name="limit">parameter for call get pagine Fields</param>
        /// <param name="cancellationToken">parameter for call get pagine Fields</param>
        /// <response code="200">Return a list of fields</response>
        [HttpPost("fields")]
        [ProducesResponseType(typeof(List<Field>), 200)]
        [MapToApiVersion("2.0")]
        [ApiAccessLevel(Lanlavik.Web.Http.ApiAccessLevel.AccessDomain)]
        public async Task<IActionResult> GetFieldsAsync([FromBody] GetFieldsRequestParam param, [FromQuery] int page, [FromQuery] int limit, CancellationToken cancellationToken)
        {
            var geofoliaId = User.GetDomainId();
            if (geofoliaId.IsError)
            {
                return Problem(geofoliaId.Errors);
            }

            // Page and limit go to the service as received. Missing query values bind to 0, and no
            // range check is made here.
            return (await geofoliaConsentService.GetFieldsAsync(page, limit, geofoliaId.Value,
                param.ContractId, param.HarvestYearId, param.FarmIds, param.CropIds, param.CropFilter, cancellationToken))
                .Match(Ok, Problem);
        }

        /// <summary>
        /// Create new contract consents
        /// </summary>
        /// <remarks>
        /// Create new contract consents
        /// </remarks>
        /// <response code="200">Return a success</response>
        [HttpPost("save-consents")]
        [MapToApiVersion("2.0")]
        [ApiAccessLevel(Lanlavik.Web.Http.ApiAccessLevel.AccessDomain)]
        public async Task<ActionResult<Result<bool>>> SaveConsentsAsync([FromBody] GeofoliaConsentDTO.SaveConsentIntentRequetDTO requestDTO, CancellationToken cancellationToken)
        {
            // Both trees are checked before the DTO is converted, so a missing tree gets a named
            // validation error instead of failing during conversion.
            if (requestDTO.FarmTree == null)
            {
                return Problem(new List<Error>(1) { Error.Validation(code: "FarmTree.Empty", description: "The FarmTree cannot be empty.") });
            }

            // The field tree gets the same check, with its own error code so the client can tell
            // which tree was missing.
            if (requestDTO.FieldTree == null)
            {
                return Problem(new List<Error>(1) { Error.Validation(code: "FieldTree.Empty", description: "The FieldTree cannot be empty.") });
            }

            // The conversion happens before the domain check, so a request with both trees present
            // is converted even if the caller's domain cannot be resolved.
            var request = requestDTO.ToSaveConsentIntentRequest();
            var geofoliaId = User.GetDomainId();
            if (geofoliaId.IsError)
            {
                return Problem(geofoliaId.Errors);
            }


            // Only the boolean result reaches the client as 200. Any warnings returned with it are
            // dropped here.
            return (await geofoliaConsentService.SaveConsentsAsync(request.FarmTree, request.FieldTree, request.ContractId, request.HarvestYearId, geofoliaId.Value, cancellationToken)).
                Match((bool res, List<Warning> _) => Ok(res), Problem);
        }

        /// <summary>
        /// Delete all consents from contract Id provided.
        /// </summary>
        /// <remarks>
        /// Delete all consents from contract Id provided.
        /// </remarks>
        /// <param name="contractId">The contract Id</param>
        /// <response code="204">Return empty response if all goes well</response>
        /// <response code="401">Authentification failed.</response>
        /// <response code="500">Internal server error</response>
        [HttpDelete("contracts/{contractId:guid}/consents")]
        [MapToApiVersion("2.0")]
        [ApiAccessLevel(Lanlavik.Web.Http.ApiAccessLevel.AccessDomain)]
        [SwaggerResponse(204)]
        [SwaggerResponse(401)]
        [SwaggerResponse(500)]
        public async Task<IActionResult> DeleteConsentsFromContractIdAsync(Guid contractId, CancellationToken cancellationToken)
        {
            // The delete is scoped by both the route contract id and the caller's domain id.
            var domainId = User.GetDomainId();
            if (domainId.IsError)
            {
                return Problem(domainId.Errors);
            }

            // A successful delete answers 204 and ignores the service's result value.
            return (await geofoliaConsentService.DeleteConsentsAsync(contractId, domainId.Value, cancellationToken))
                .Match(_ => NoContent(), Problem);
        }



        /// <summary>
        /// Envoi des informations techniques aux partenaires ayant choisi des consentements de récoltes sans données personnelles .
        /// </summary>
        /// <param name="id">Id du partenaire pour l'envoi de ses informations techniques .</param>
        /// <param name="input">Les propriétés a envoyer pour <see cref="InputPostTechnicalInformationsParams"/> .</param>
        /// <param name="cancellationToken">Le token permettant de valider la demande <see cref="CancellationToken"/>.</param>
        [HttpPost("partners/{id:guid}/technical-information")]
        [MapToApiVersion("2.0")]
        [ApiAccessLevel(Lanlavik.Web.Http.ApiAccessLevel.AccessDomain)]
        public async Task<ActionResult> GenerateAndSendTechnicalInformation(Guid id, [FromQuery] InputPostTechnicalInformationsParams input, CancellationToken cancellationToken = default)
        {
            // Validation runs before the service call, so an invalid query returns a problem
            // response and nothing is generated or sent to the partner.
            var validation = await _inputPostTechnicalInformationsParamsValidator.ValidateAsync(input);
            if (!validation.IsValid)
            {
                return Problem(validation.ToErrors());
            }

            // The partner comes from the route id, while the user id and consumption mode come
            // from the query. The domain is read from the caller's claims, so a partner is always
            // tied to the signed-in account.
            var domainId = httpContextAccessor.HttpContext.User.GetDomainId();
            if (domainId.IsError)
            {
                return Problem(domainId.Errors);
            }

            return (await geofoliaConsentService.GenerateAndSendInformationAsync(new PartnerUser(id, input.UserId, input.DataConsumptionModeCode.ToDataConsumptionModes(), domainId.Value), cancellationToken))
                    .Match(result => NoContent()
                           ,Problem);
        }

        /// <summary>
        /// Regenerates a partner's API secret or user and sends its technical information, as the flags ask.
        /// </summary>
        /// <param name="id">The partner's id.</param>
        /// <param name="dataConsumptionModeCode">"OWNER" or "THIRD-PARTY"; needed to regenerate the user or to send.</param>
        /// <response code="204">Done.</response>
        [HttpPost("partners/{id:guid}/technical-information/regenerate")]
        [MapToApiVersion("2.0")]
        [ApiAccessLevel(Lanlavik.Web.Http.ApiAccessLevel.AccessDomain)]
        public async Task<ActionResult> RegenerateTechnicalInformationAsync(Guid id, [FromQuery] bool regenerateSecret, [FromQuery] bool regenerateUser, [FromQuery] bool sendInformation,
            [FromQuery] string dataConsumptionModeCode, [FromServices] ISender sender, CancellationToken cancellationToken = default)
        {
            // Without a code the mode stays unset, which the command's validator refuses for a user or a sending.
            return (await sender.SendAsync(new RegenerateTechnicalInformationCommand
            {
                PartnerId = id,
                DataConsumptionModeCode = string.IsNullOrEmpty(dataConsumptionModeCode) ? null : dataConsumptionModeCode.ToDataConsumptionModes(),
                RegenerateSecret = regenerateSecret,
                RegenerateUser = regenerateUser,
                SendInformation = sendInformation
            }, cancellationToken)).Match(result => NoContent(), Problem);
        }
    }
}
