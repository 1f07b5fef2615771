using Lanlavik.PV.ParcelActivity.Fields.Entities;

namespace Lanlavik.PV.ParcelActivity.Fields.Converters;

/// <summary>
/// A field's specifications (contracts) as the API shows them.
/// </summary>
public sealed class FieldSpecificationConverter
{
    public FieldSpecificationWebDTO ConvertBusinessObjectToDTO(FieldSpecification specification) => new()
    {
        Id = specification.Id,
        Name = specification.Name,
        ContractNumber = specification.ContractNumber
    };

    public List<FieldSpecificationWebDTO> ConvertBusinessObjectsToDTO(IEnumerable<FieldSpecification> specifications)
        => specifications.Select(ConvertBusinessObjectToDTO).ToList();
}
