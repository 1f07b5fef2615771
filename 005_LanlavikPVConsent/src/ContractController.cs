/*
 * Serves partner-contract HTTP endpoints for API versions 1.0 to 3.0: each action converts its web
 * DTO with ContractConverter, calls IContractService and shapes the reply. Version 3.0 actions get
 * a Result back and use Match to send either a success response or Problem. The obsolete 1.0 and
 * 2.0 actions build an ApiBusinessResult envelope, copy service warnings into it and turn a
 * PVError into a status code through ComputeErrorResult. Write actions test
 * SharedFunctions.IsUserRNRight before calling the service, except DeleteAsync, which relies on an
 * authorization policy; the two GET actions check no right.
 */
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.Web.Http;
using Lanlavik.Web.Http.Versioning;
using Asp.Versioning;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System.Net;

namespace Lanlavik.PV.Consent;

/// <summary>
/// All routes share the api/consent/v{version} prefix, and each action is reachable only under the
/// versions it lists with MapToApiVersion.
/// </summary>
[ApiVersionRange]
[ApiVersion("1.0")]
[ApiVersion("2.0")]
[ApiVersion("3.0")]
[Route("api/consent/v{version:apiVersion}")]
public class ContractController(IRightAdapter rightAdapter, IContractService contractService)
	: PVServiceProviderController
{
	internal IContractService _contractService = contractService;
	private readonly IRightAdapter _rightAdapter = rightAdapter;

	/// <summary>
	/// Modifie un contrat par un contrat national.
	/// </summary>
	/// <remarks>
	///
	/// Pas de modification possible dans les cas suivants :<br />
	///
	/// - Un contrat similaire a déjà été enregistré sous cet ID de contrat
	///
	///
	/// </remarks>
	/// <response code="204">No Content</response>
	/// <response code="404">Le contrat national n'existe pas</response>
	/// <response code="409">Le contrat national n'existe pas</response>
	[HttpPut]
	[MapToApiVersion("3.0")]
	[Route("partner-contracts/{id:guid}")]
	public async Task<IActionResult> PutAsync([Shared.Required(true)] Guid id,
											  [FromBody] ContractUpdateWebDto contract)
	{

		// The right is checked before the body is converted or the service is called, so a refused
		// caller gets 403 without the service being reached.
		if (!await SharedFunctions.IsUserRNRight(_rightAdapter))
		{
			return Forbidden();
		}

		// The DTO is converted before the call; a missing Version is taken as 0.
		Result<Contract> res = await _contractService.UpdateAsync(id, ContractConverter.ConvertDTOToBusinessObject(contract));

		// On success the updated contract is converted back and sent with the service's warnings
		// through the base Ok overload; any failure result is handed to Problem.
		return res.Match(
			(Contract res, List<Shared.ErrorHandler.Warning> warn) => Ok(ContractConverter.ConvertBusinessObjectToDTto(res), warn),
			Problem
		);
	}

	[HttpPut]
	[MapToApiVersion("2.0")]
	[Obsolete(message: "On n'utilise plus d'APIBR et changement de préco retour d'API")]
	[Route("partnerContracts/{id:guid}")]
	public async Task<ActionResult<ApiBusinessResult<ContractWebDto>>> PutAsyncV2([Shared.Required(true)] Guid id,
																				   [FromBody] ContractUpdateWebDto contract)
	{
		ApiBusinessResult<ContractWebDto> apiBr = new();
		if (!await SharedFunctions.IsUserRNRight(_rightAdapter))
		{
			apiBr.AddError(HttpStatusCode.Forbidden,
						   "L'utilisateur authentifié n'a pas le droit d'ajouter/modifier/supprimer un contrat dans le référentiel national.",
						   "0001");
			return StatusCode((int)HttpStatusCode.Forbidden, apiBr);
		}

		// Unlike version 3.0, this path calls the synchronous Update and reads HasError, Result
		// and Warnings from a PVBusinessResult.
		PVBusinessResult<Contract> contractResult = _contractService.Update(id, ContractConverter.ConvertDTOToBusinessObject(contract));
		if (contractResult.HasError)
		{
			return ComputeErrorResult(contractResult.Error, apiBr);
		}

		// Result is dereferenced with ! because a result without error is taken to carry a
		// contract, and the converter also needs that contract's CreationDate.
		apiBr.Result = ContractConverter.ConvertBusinessObjectToDTto(contractResult.Result!);

		// Both branches answer 200; the warning branch only copies each PVWarning's message and
		// code into the envelope first.
		if (contractResult.HasWarning)
		{
			foreach (Shared.PVWarning warning in contractResult.Warnings)
			{
				apiBr.AddWarning(warning.Message, warning.Code);
			}

			return StatusCode((int)HttpStatusCode.OK, apiBr);
		}

		return StatusCode((int)HttpStatusCode.OK, apiBr);
	}

	/// <summary>
	/// Suppression d'un contrat national si pas associé à un contrat partenaire.
	/// </summary>
	/// <response code="204">No Content</response>
	/// <response code="404">Le contrat national n'existe pas</response>
	/// <response code="409">Le contrat national n'existe pas</response>
	[HttpDelete]
	[Authorize(Policy = "Right_13-AddFromReferential")]
	[MapToApiVersion("3.0")]
	[Route("partner-contracts/{contractId:guid}")]
	public async Task<IActionResult> DeleteAsync(Guid contractId)
	{
		// Access here is decided by the Right_13-AddFromReferential policy rather than
		// IsUserRNRight. On success the returned warnings are dropped and 204 is sent.
		var res = await _contractService.DeleteAsync(contractId);

		return res.Match(
			(List<Shared.ErrorHandler.Warning> res) => NoContent(),
			Problem
		);
	}

	[HttpPost]
	[MapToApiVersion("1.0")]
	[MapToApiVersion("2.0")]
	[Route("partners/{id:guid}/partnerContracts")]
	[Obsolete(message: "On n'utilise plus d'APIBR et changement de préco retour d'API")]
	public async Task<ActionResult<ApiBusinessResult<ContractWebDto>>> PostAsync([Shared.Required(true)] Guid id,
																				  [FromBody] ContractCreateWebDto contract)
	{
		ApiBusinessResult<ContractWebDto> apiBr = new();

		if (!await SharedFunctions.IsUserRNRight(_rightAdapter))
		{
			apiBr.AddError(HttpStatusCode.Forbidden,
						   "L'utilisateur authentifié n'a pas le droit d'ajouter/modifier/supprimer un contrat dans le référentiel national.",
						   "0001");
			return StatusCode((int)HttpStatusCode.Forbidden, apiBr);
		}

		// The route id is the partner the new contract is created under; it goes to CreateObsolete
		// alongside the converted body.
		PVBusinessResult<Contract> contractResult = _contractService.CreateObsolete(id, ContractConverter.ConvertDTOToBusinessObject(contract));
		if (contractResult.HasError)
		{
			return ComputeErrorResult(contractResult.Error, apiBr);
		}

		apiBr.Result = ContractConverter.ConvertBusinessObjectToDTto(contractResult.Result!);

		if (contractResult.HasWarning)
		{
			foreach (Shared.PVWarning warning in contractResult.Warnings)
			{
				apiBr.AddWarning(warning.Message, warning.Code);
			}

			// 201 is returned whether or not warnings were added.
			return StatusCode((int)HttpStatusCode.Created, apiBr);
		}

		return StatusCode((int)HttpStatusCode.Created, apiBr);
	}

	/// <summary>
	/// Renvoi les contrats associés à un partenaire.
	/// </summary>
	[HttpGet]
	[MapToApiVersion("1.0")]
	[MapToApiVersion("2.0")]
	[Route("partners/{partnerId:guid}/partnercontracts")]
	[Obsolete(message: "On n'utilise plus d'APIBR et changement de préco retour d'API")]
	public ActionResult<ApiBusinessResult<List<ContractWebDto>>> GetPartnerContracts([Shared.Required(true)] Guid partnerId)
	{
		// Result starts as an empty list, so a partner with no contracts gets an envelope holding
		// an empty list rather than null.
		ApiBusinessResult<List<ContractWebDto>> apiBr = new()
		{
			Result = new List<ContractWebDto>()
		};

		PVBusinessResult<List<Contract>> partnerContracts = _contractService.Get(partnerId);
		if (partnerContracts.HasError)
		{
			return ComputeErrorResult(partnerContracts.Error, apiBr);
		}

		foreach (var ct in partnerContracts.Result!)
		{
			apiBr.Result.Add(ContractConverter.ConvertBusinessObjectToDTto(ct));
		}

		return HttpGetResult(apiBr);
	}

	/// <summary>
	/// Suppression d'un contrat.
	/// </summary>
	/// <response code="204">No Content</response>
	[HttpDelete]
	[Route("partnerContracts/{contractId:guid}")]
	[MapToApiVersion("2.0")]
	[Obsolete(message: "On n'utilise plus d'APIBR et changement de préco retour d'API")]
	public async Task<ActionResult<Guid>> DeleteAsyncV2([Shared.Required(true)] Guid contractId)
	{
		// The envelope serves only the 403 and error replies; a successful delete returns the bare
		// contractId with 200.
		ApiBusinessResult<ContractWebDto> apiBr = new();

		if (!await SharedFunctions.IsUserRNRight(_rightAdapter))
		{
			apiBr.AddError(HttpStatusCode.Forbidden,
						   "The authenticated user does not have the right to add/modify/delete a contract in the national reference frame.",
						   "0001");
			return StatusCode((int)HttpStatusCode.Forbidden, apiBr);
		}

		PVBusinessResult result = await _contractService.DeleteObsolete(contractId);
		if (result.HasError)
		{
			return ComputeErrorResult(result.Error, apiBr);
		}

		return StatusCode((int)HttpStatusCode.OK, contractId);
	}

	/// <summary>
	/// Détermine si un contrat est valable pour un partenaire.
	/// </summary>
	/// <response code="404">Contrat non trouvé</response>
	/// <response code="200">
	/// Si le contrat est valable, result vaut <c>true</c>.<br /><br />
	/// La partie <c>warnings</c> de la réponse contient une <c>CONTRACT_NOT_VALID_BY_EXPIRY_DATE</c> si le contrat
	/// n'est pas valable pour une raison de date d'expiration.
	/// </response>
	[HttpGet]
	[MapToApiVersion("2.0")]
	[ApiAccessLevel(ApiAccessLevel.Internal)]
	[SwaggerResponse(200)]
	[SwaggerResponse(500)]
	[SwaggerResponse(400)]
	[SwaggerResponse(409)]
	[ProducesResponseType(typeof(object), 200)]
	[Obsolete("Modification de route et retours")]
	[Route("partnercontracts/{contractId:guid}/validity")]
	public IActionResult GetPartnerContractsValidity([Shared.Required(true)] Guid contractId,
													 [FromQuery][System.ComponentModel.DataAnnotations.Required] Guid partnerId)
	{
		// The service yields a validity flag plus warnings; on success both go into an anonymous
		// object with result and warnings members, so a false result is still a 200.
		return _contractService.IsContractValidObsolete(contractId, partnerId).Match(
			(result, warnings) => Ok( new { result = result, warnings = warnings }),
			Problem
		);
	}

	/// <summary>
	/// Maps a PVError to a status code, records the error's message and code in the envelope under
	/// that status and returns the envelope with it. Example: ErrorKind.Conflict gives 409 and an
	/// envelope error carrying error.Code.
	/// </summary>
	private ObjectResult ComputeErrorResult(Shared.PVError error, ApiBusinessResult apiBr)
	{
		int httpCode;

		switch (error.Kind)
		{
			case ErrorKind.InvalidFormat:
				httpCode = (int)HttpStatusCode.BadRequest;
				break;
			case ErrorKind.Conflict:
				httpCode = (int)HttpStatusCode.Conflict;
				break;
			case ErrorKind.NotFound:
				httpCode = (int)HttpStatusCode.NotFound;
				break;
			// Any ErrorKind other than the three above throws NotImplementedException, so a new
			// kind from the service surfaces as an exception rather than a status.
			default:
				throw new NotImplementedException();
		}

		apiBr.AddError((HttpStatusCode)httpCode, error.Message, error.Code);

		return StatusCode(httpCode, apiBr);
	}
}
