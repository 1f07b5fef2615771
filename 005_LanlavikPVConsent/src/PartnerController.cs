/*
 * Exposes partner endpoints under api/consent/v{version}/partners. Version 1.0 lists, creates,
 * updates and deletes partners through ApiBusinessResult envelopes. Version 2.0 lists partners and
 * gets one by id, unfolding service Result values with Match into Ok with warnings or Problem.
 * Each version 1.0 write first validates its route or body input, then calls
 * SharedFunctions.IsUserRNRight with the IRightAdapter and answers forbidden when that returns
 * false, and only then calls IPartnerService. On failure, the first service error's code chooses a
 * conflict or invalid-parameter response. PartnerConverter extension methods map between Partner
 * and the DTOs in both directions.
 */
using Asp.Versioning;
using Lanlavik.PV.Shared;
using Lanlavik.Web.Http.Versioning;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Lanlavik.PV.Consent
{
    [ApiVersionRange]
    [ApiVersion("1.0")]
    [ApiVersion("2.0")]
    [Route("api/consent/v{version:apiVersion}/partners")]
    public class PartnerController : PVServiceProviderController
    {
        private IRightAdapter rightAdapter;
        private IPartnerService partnerService;

        public PartnerController(IRightAdapter rightAdapter, IPartnerService partnerService)
        {
            this.rightAdapter = rightAdapter;
            this.partnerService = partnerService;
        }

        /// <summary>
        /// Merges the Load outcome into the envelope and maps partners to DTOs only on success; a
        /// null Value leaves Result null rather than an empty list.
        /// </summary>
        [HttpGet]
        [MapToApiVersion("1.0")]
        [Route("")]
        [SwaggerResponse(StatusCodes.Status200OK, "OK", typeof(ApiBusinessResult<List<PartnerWebDto>>))]
        [Obsolete("Passage au format V2")]
        public ActionResult<ApiBusinessResult<List<PartnerWebDto>>> GetObsolete()
        {
            var apiBrPartners = new ApiBusinessResult<List<PartnerWebDto>>();

            var partners = partnerService.Load();
            apiBrPartners.Merge(partners);

            if (apiBrPartners.IsSuccess)
            {
                apiBrPartners.Result = partners.Value?.Select(item => item.ConvertBusinessObjectToDTO()).ToList();
            }

            return HttpGetResult(apiBrPartners);
        }

        /// <summary>
        /// Deletes a partner by its id given as text; an id that is not a GUID gets an
        /// invalid-parameter response before any right check or service call.
        /// </summary>
        [HttpDelete]
        [Route("{id}")]
        [MapToApiVersion("1.0")]
        [Obsolete("Passage péco V2")]
        public async Task<ActionResult<ApiBusinessResult<PartnerWebDto>>> DeleteAsync(string id)
        {
            var apiBr = new ApiBusinessResult<PartnerWebDto>();

            if (!Guid.TryParse(id, out Guid validId))
            {
                return InvalidParameter<PartnerWebDto>(apiBr, nameof(id));
            }

            var isUserRNRight = await SharedFunctions.IsUserRNRight(rightAdapter);
            if (!apiBr.IsSuccess)
            {
                return InternalServerError(apiBr);
            }
            if (isUserRNRight == false)
            {
                return ForbiddenWithStandardMessageAndClearAllErrors<PartnerWebDto>(apiBr);
            }

            var deletePartnerBr = DeletePartnerBr(validId);

            // Every failed delete becomes a 409 with one added error: a first error coded
            // PrimaryKeyError is reported as code 0001, any other failure, including an empty
            // error list, as code 0003.
            if (!deletePartnerBr.IsSuccess)
            {
                //le partenaire appartient à un autre domaine
                if (deletePartnerBr.Errors.Count > 0 && deletePartnerBr.Errors[0].Code == Data.BusinessErrorKinds.DatabaseRef.PrimaryKeyError.ToString())
                {
                    apiBr.AddError(HttpStatusCode.Conflict, "The partner does not exist in the authenticated domain.", "0001");
                }
                //Le partenaire contient des contrats
                else
                {
                    apiBr.AddError(HttpStatusCode.Conflict, "The partner cannot be deleted because it contains contracts.", "0003");
                }

                return StatusCode((int)HttpStatusCode.Conflict, apiBr);
            }

            // Only a successful delete reaches this line.
            return HttpDeleteResult(deletePartnerBr);
        }

        /// <summary>
        /// Creates one partner and returns the list produced by PostPartnerDtosBr.
        /// </summary>
        [HttpPost]
        [Route("")]
        [MapToApiVersion("1.0")]
        [Obsolete("Passage péco V2")]
        public async Task<ActionResult<ApiBusinessResult<List<PartnerWebDto>>>> PostAsyncObsolete([FromBody] PartnerWebDto partner)
        {
            var apiBrPartner = new ApiBusinessResult<List<PartnerWebDto>>();

            if (partner == null)
            {
                return InvalidParameter<List<PartnerWebDto>>(apiBrPartner, nameof(partner));
            }

            if (!apiBrPartner.IsSuccess)
            {
                return InternalServerError(apiBrPartner);
            }

            var isUserRNRight = await SharedFunctions.IsUserRNRight(rightAdapter);
            if (isUserRNRight == false)
            {
                return ForbiddenWithStandardMessageAndClearAllErrors<List<PartnerWebDto>>(apiBrPartner);
            }

            // The converter sets Code to 0, so any Code sent in the body is ignored.
            var partnerBusinessObject = partner.ConvertDTOToBusinessObject();

            var apiBr = PostPartnerDtosBr(partnerBusinessObject);

            // Only the first error is inspected, and its Code is parsed as an integer.
            // InvalidLength becomes an invalid Name parameter and EntityRefBase a bare 409. Any
            // other code falls through to HttpPostResult with the merged errors.
            if (apiBr.IsSuccess == false && apiBr.Errors != null && apiBr.Errors.Count > 0)
            {
                if (int.Parse(apiBr.Errors[0].Code) == Data.BusinessErrorKinds.Rule.InvalidLength)
                {
                    return InvalidParameter<List<PartnerWebDto>>(nameof(PartnerWebDto.Name));
                }
                if (int.Parse(apiBr.Errors[0].Code) == Data.BusinessErrorKinds.EntityRef.EntityRefBase)
                {
                    //Un nom de partenaire existe déjà sur le domaine.
                    return Conflict();
                }
            }

            return HttpPostResult(apiBr);
        }

        /// <summary>
        /// Updates the partner named by the route id.
        /// </summary>
        [HttpPut]
        [Route("{id}")]
        [MapToApiVersion("1.0")]
        [Obsolete("Passage péco V2")]
        public async Task<ActionResult<ApiBusinessResult<PartnerWebDto>>> PutAsyncObsolete(string id, [FromBody] PartnerWebDto partnerDto)
        {
            var apiBrPartnerWebDto = new ApiBusinessResult<PartnerWebDto>();


            bool isParsed = Guid.TryParse(id, out Guid validId);
            if (isParsed == false)
            {
                return InvalidParameter<PartnerWebDto>(nameof(id));
            }

            if (partnerDto == null)
            {
                return InvalidParameter<PartnerWebDto>(apiBrPartnerWebDto, nameof(partnerDto));
            }

            var isUserRNRight = await SharedFunctions.IsUserRNRight(rightAdapter);
            if (!apiBrPartnerWebDto.IsSuccess)
            {
                return InternalServerError(apiBrPartnerWebDto);
            }
            if (isUserRNRight == false)
            {
                return ForbiddenWithStandardMessageAndClearAllErrors<PartnerWebDto>(apiBrPartnerWebDto);
            }

            // The body's Id must match the route id, or a bare 409 is returned before the service
            // is called.
            if (GuidHelper.IsEqual(new Guid(id), partnerDto.Id) == false)
            {
                return Conflict();
            }

            var apiBrPartnerOutPut = new ApiBusinessResult<PartnerWebDto>();
            // Update gets a business object whose Code is 0 and whose null lists are replaced by
            // empty ones.
            var partner = partnerService.Update(partnerDto.ConvertDTOToBusinessObject());
            apiBrPartnerOutPut.Merge(partner);

            // Same first-error mapping as the create endpoint: InvalidLength gives invalid Name,
            // EntityRefBase gives 409.
            if (apiBrPartnerOutPut.IsSuccess == false && apiBrPartnerOutPut.Errors != null && apiBrPartnerOutPut.Errors.Count > 0)
            {
                if (int.Parse(apiBrPartnerOutPut.Errors[0].Code) == Data.BusinessErrorKinds.Rule.InvalidLength)
                {

                    return InvalidParameter<PartnerWebDto>(nameof(PartnerWebDto.Name));
                }
                if (int.Parse(apiBrPartnerOutPut.Errors[0].Code) == Data.BusinessErrorKinds.EntityRef.EntityRefBase)
                {
                    //Un nom de partenaire existe déjà sur le domaine.
                    return Conflict();
                }
            }

            // Reached on success and on failures with other codes; Result takes the converted
            // Value whenever one is present.
            apiBrPartnerOutPut.Result = partner.Value?.ConvertBusinessObjectToDTO();

            return HttpPutResult(apiBrPartnerOutPut);
        }

        /// <summary>
        /// Wraps partnerService.Delete in an envelope that never sets Result, so the caller reads
        /// only IsSuccess and Errors.
        /// </summary>
        internal ApiBusinessResult<PartnerWebDto> DeletePartnerBr(Guid id)
        {
            var br = new ApiBusinessResult<PartnerWebDto>();

            var deleted = partnerService.Delete(id);

            br.Merge(deleted);

            return br;
        }

        /// <summary>
        /// Sends the single partner to LoadWithCreation as a one-item list and, on success, maps
        /// every partner returned to a DTO.
        /// </summary>
        internal ApiBusinessResult<List<PartnerWebDto>> PostPartnerDtosBr(Partner partner)
        {
            var apiBr = new ApiBusinessResult<List<PartnerWebDto>>();

            var partners = partnerService.LoadWithCreation(new List<Partner> { partner });
            apiBr.Merge(partners);

            if (apiBr.IsSuccess)
            {
                apiBr.Result = partners.Value?.Select(item => item.ConvertBusinessObjectToDTO()).ToList();
            }

            return apiBr;
        }

        /// <summary>
        /// Passes null as the first argument of GetPartnersAsync; on success the partners are
        /// mapped to DTOs and returned with the result's warnings, on failure the error goes to
        /// Problem.
        /// </summary>
        [HttpGet]
        [Route("")]
        [MapToApiVersion("2.0")]
        [SwaggerResponse(StatusCodes.Status200OK, "OK", typeof(Shared.ErrorHandler.Result<List<PartnerWebDto>>))]
        public async Task<IActionResult> Get(CancellationToken cancellationToken)
        {
            var result = await partnerService.GetPartnersAsync(null, cancellationToken);
            return result.Match(
                (List<Partner> res, List<Shared.ErrorHandler.Warning> warn) =>
                {
                    return Ok(res?.Select(partner => partner.ConvertBusinessObjectToDTO()).ToList(), warn);
                },
                Problem);
        }

        /// <summary>
        /// The {id:guid} constraint lets only GUID ids match this route, so no manual parse is
        /// needed.
        /// </summary>
        [HttpGet]
        [Route("{id:guid}")]
        [MapToApiVersion("2.0")]
        [SwaggerResponse(StatusCodes.Status200OK, "OK", typeof(Shared.ErrorHandler.Result<PartnerAllDatasWebDto>))]
		public async Task<IActionResult> GetPartnerWithCodeAsync(Guid id, CancellationToken cancellationToken)
		{
			var result = await partnerService.GetPartnerByIdAsync(id, cancellationToken);
			return result.Match(
				(Partner res, List<Shared.ErrorHandler.Warning> warn) =>
				{
					// Builds the by-id shape directly instead of using the converter, leaving out
					// Id and turning the numeric Code into text.
					return Ok(new PartnerAllDatasWebDto()
					{
						Name = res.Name,
						Code = res.Code.ToString(),
						SecretEmailAddresses = res.EmailAddresses,
						DomainOwnerships = res.DomainOwnerships
					}, warn);
				},
				Problem);
		}
	}
}
