using Lanlavik.PV.ParcelActivity.Fields.Entities;
using Lanlavik.PV.ParcelActivity.Fields.Enums;

namespace Lanlavik.PV.ParcelActivity.Fields.Converters;

/// <summary>
/// A field's sheet as the API shows it.
/// </summary>
public sealed class FieldConverter
{
    public FieldGetDTO ConvertBusinessObjectToDTO(Field field) => new()
    {
        Id = field.Id,
        FarmId = field.FarmId,
        HarvestYearId = field.HarvestYear?.Id ?? Guid.Empty,
        HarvestYear = int.TryParse(field.HarvestYear?.Name, out var year) ? year : 0,
        Name = field.Name,
        Kind = field.Kind,
        FieldCode = field.FieldCode,
        PreviousFieldId = field.PreviousFieldId,
        FieldGroup = field.FieldGroup,
        IrrigationKind = field.IrrigationKind,
        IsletCode = field.IsletCode,
        Surface = field.Surface,
        MapSurface = field.MapSurface,
        TraceabilityCode = field.TraceabilityCode,
        IsPlowing = field.FarmingPractice == FarmingPractice.Ploughing,
        MainFieldId = field.MainFieldId,
        IsDrained = field.IsDrained,
        SoilKindName = field.SoilKindName,
        CityNationalCode = field.CityNationalCode,
        ExternalCode = field.ExternalId,
        NonSpreadableAreas = field.NonSpreadableAreas?
            .Select(area => new NonSpreadableAreaGetDTO
            {
                Id = area.Id,
                Name = area.Name,
                ZNTKind = (int)area.ZNTKind,
                Distance = area.Distance,
                SpreadingSurface = area.SpreadingSurface
            })
            .ToList(),
        IsTraceabilityValidated = field.IsTraceabilityValidated,
        TraceabilityValidationUser = field.TraceabilityValidationUser,
        TraceabilityValidationDate = field.TraceabilityValidationDate,
        CropId = field.CropId
    };

    public List<FieldGetDTO> ConvertBusinessObjectsToDTO(IEnumerable<Field> fields)
        => fields.Select(ConvertBusinessObjectToDTO).ToList();
}
