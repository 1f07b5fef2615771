/*
 * Binds a contract validity request, with the contract id taken from the route and the partner id
 * from the query string.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;

namespace Lanlavik.PV.Consent.PartnerContract.Entities;

public record GetPartnerContractsValidityParameters
{
    [FromRoute]
    public Guid ContractId { get; set; }

    [Required]
    [FromQuery]
    public Guid PartnerId { get; set; }
}
