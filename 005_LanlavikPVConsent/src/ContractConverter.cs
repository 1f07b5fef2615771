/*
 * Copies contract data between the web DTOs and the Contract and ContractDetail business objects,
 * field by field in each direction. Create and update bodies map the same way, and detail arrays
 * go through index-aligned loops that keep order and length; a null details array becomes an empty
 * one.
 */
using Lanlavik.PV.Shared;

namespace Lanlavik.PV.Consent;

public static class ContractConverter
{
	/// <summary>
	/// Null input gives null. A DTO with no Version gives a contract of version 0.
	/// </summary>
	public static Contract? ConvertDTOToBusinessObject(ContractCreateWebDto? contractWebDto)
	{
		if (contractWebDto == null) return null;

		return new Contract()
		{
			Name = contractWebDto.Name,
			Description = contractWebDto.Description,
			Version = contractWebDto.Version ?? 0,
			ExpiryDate = contractWebDto.ExpiryDate,
			Details = ConvertDTOToBusinessObject(contractWebDto.Details),
		};
	}

	/// <summary>
	/// Same mapping as the create overload; neither sets Id, so an update's target comes only from
	/// the route id the controller passes alongside.
	/// </summary>
	public static Contract? ConvertDTOToBusinessObject(ContractUpdateWebDto? contractWebDto)
	{
		if (contractWebDto == null) return null;

		return new Contract()
		{
			Name = contractWebDto.Name,
			Description = contractWebDto.Description,
			Version = contractWebDto.Version ?? 0,
			ExpiryDate = contractWebDto.ExpiryDate,
			Details = ConvertDTOToBusinessObject(contractWebDto.Details),
		};
	}

	/// <summary>
	/// Detail Ids are taken from the request as sent; an empty input array gives an empty result.
	/// </summary>
	public static ContractDetail[] ConvertDTOToBusinessObject(ContractDetailWebDto[]? contractDetailWebDto)
	{
		if (contractDetailWebDto == null) return Array.Empty<ContractDetail>();

		ContractDetail[] contractDetail = new ContractDetail[contractDetailWebDto.Length];

		for (int i = 0; i < contractDetailWebDto.Length; i++)
		{
			contractDetail[i] = new ContractDetail()
			{
				Id = contractDetailWebDto[i].Id,
				Name = contractDetailWebDto[i].Name,
				Description = contractDetailWebDto[i].Description,
				ConceptId = contractDetailWebDto[i].ConceptId,
				ConceptActionCodes = contractDetailWebDto[i].ConceptActionCodes,
			};
		}
		return contractDetail;
	}

	public static ContractWebDto? ConvertBusinessObjectToDTto(Contract? businessObject)
	{
		if (businessObject == null) return null;

		// CreationDate!.Value throws when the business object has no creation date, so this
		// expects a contract that already has one, as returned by the service.
		return new ContractWebDto()
		{
			Id = businessObject.Id,
			Name = businessObject.Name,
			Description = businessObject.Description,
			ModificationDate = businessObject.ModificationDate,
			ExpiryDate = businessObject.ExpiryDate,
			CreationDate = businessObject.CreationDate!.Value,
			Version = businessObject.Version,
			Details = ConvertBusinessObjectToDTto(businessObject.Details),
		};
	}

	/// <summary>
	/// Private because it serves only the Contract overload above; null details become an empty
	/// array, so responses built here never carry null Details.
	/// </summary>
	private static ContractDetailWebDto[] ConvertBusinessObjectToDTto(ContractDetail[]? contractDetail)
	{
		if (contractDetail == null) return Array.Empty<ContractDetailWebDto>();

		ContractDetailWebDto[] contractDetailWebDto = new ContractDetailWebDto[contractDetail.Length];

		for (int i = 0; i < contractDetail.Length; i++)
		{
			contractDetailWebDto[i] = new ContractDetailWebDto()
			{
				Id = contractDetail[i].Id,
				Name = contractDetail[i].Name,
				Description = contractDetail[i].Description,
				ConceptId = contractDetail[i].ConceptId,
				ConceptActionCodes = contractDetail[i].ConceptActionCodes,
			};
		}

		return contractDetailWebDto;
	}
}
