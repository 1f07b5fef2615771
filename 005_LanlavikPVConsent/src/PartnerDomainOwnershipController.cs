/*
 * Serves a versioned GET endpoint that answers whether a partner owns a given domain. Query values
 * bind into the input DTO, and the injected validator checks them. Only valid input reaches the
 * ownership service, whose boolean goes back in an OK response.
 */
using Asp.Versioning;

using FluentValidation;

using Lanlavik.PV.Shared.ErrorHandler;

using Microsoft.AspNetCore.Mvc;

namespace Lanlavik.PV.Consent;

/// <summary>
/// Controller to get the partner domain ownership
/// </summary>
[Web.Http.Versioning.ApiVersionRange]
[ApiVersion("2.0")]
[Route("api/consent/v{version:apiVersion}/partner-domain-ownership")]
public class PartnerDomainOwnershipController : PV.Shared.PVServiceProviderController
{
    private IPartnerDomainOwnershipService _IPartnerDomainOwnershipService;
    private IValidator<InputGetPartnerDomainOwnershipWebDTO> _InputGetPartnerDomainOwnershipValidator;

    /// <summary>
    /// Controller to get the partner domain ownership
    /// </summary>
    public PartnerDomainOwnershipController(IPartnerDomainOwnershipService partnerDomainOwnershipService, IValidator<InputGetPartnerDomainOwnershipWebDTO> inputGetPartnerDomainOwnershipWebDtoValidator)
    {
        _IPartnerDomainOwnershipService = partnerDomainOwnershipService;
        _InputGetPartnerDomainOwnershipValidator = inputGetPartnerDomainOwnershipWebDtoValidator;
    }

    /// <summary>
    /// Get the GetPartnerDomainOwnership
    /// </summary>
    [HttpGet]
    [Route("")]
    public async Task<ActionResult<bool>> GetPartnerDomainOwnership(InputGetPartnerDomainOwnershipWebDTO inputGetPartnerDomainOwnershipWebDto,
                                                                    CancellationToken cancellationToken)
    {
        FluentValidation.Results.ValidationResult validationResult = await _InputGetPartnerDomainOwnershipValidator.ValidateAsync(inputGetPartnerDomainOwnershipWebDto);

        // Invalid input returns a problem response built from the validation errors, so the
        // service never receives a null id.
        if (!validationResult.IsValid)
        {
            return Problem(validationResult.ToErrors());
        }

        // The .Value reads depend on the validator having rejected null ids; without that check, a
        // missing query value would throw InvalidOperationException here.
        bool isOwned = await _IPartnerDomainOwnershipService.IsOwnedAsync(inputGetPartnerDomainOwnershipWebDto.OwnershipDomainId!.Value, inputGetPartnerDomainOwnershipWebDto.PartnerId!.Value, cancellationToken);

        return Ok(isOwned);
    }
}
