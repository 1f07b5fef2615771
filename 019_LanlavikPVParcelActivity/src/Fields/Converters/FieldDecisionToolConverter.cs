using Lanlavik.PV.ParcelActivity.Fields.Entities;

namespace Lanlavik.PV.ParcelActivity.Fields.Converters;

/// <summary>
/// A field's decision tools as the API shows them.
/// </summary>
public sealed class FieldDecisionToolConverter
{
    public FieldDecisionToolWebDto ConvertBusinessObjectToDTO(FieldDecisionTool decisionTool) => new()
    {
        Id = decisionTool.Id,
        Name = decisionTool.Name
    };

    public List<FieldDecisionToolWebDto> ConvertBusinessObjectsToDTO(IEnumerable<FieldDecisionTool> decisionTools)
        => decisionTools.Select(ConvertBusinessObjectToDTO).ToList();
}
