using Lanlavik.PV.Consent.PartnerContract.Entities;

namespace Lanlavik.PV.Consent;

/// <summary>
/// Converter class for ContractValidityResult.
/// Provides methods to convert from business entity to DTO entity.
/// </summary>
public static class ContractValidityResultConverter
{
    /// <summary>
    /// Converts a ContractValidityResult business entity to a ContractValidityResultDTO.
    /// </summary>
    /// <param name="businessEntity">The business entity representing the contract validity result.</param>
    /// <returns>A ContractValidityResultDTO representing the contract validity result.</returns>
    public static ContractValidityResultDTO FromBusinessEntityToDtoEntity(this ContractValidityResult businessEntity)
    {
        // A null InvalidityReasons list stays null in the DTO rather than becoming an empty list,
        // so clients must handle both null and empty.
        return new ContractValidityResultDTO()
        {
            IsValid = businessEntity.IsValid,
            InvalidityReasons = businessEntity.InvalidityReasons?
                                              .Select(reason => new InvalidityReasonDTO()
                                              {
                                                  Code = reason.Code,
                                                  Message = reason.Message,
                                              })
                                              .ToList(),
        };
    }

}
