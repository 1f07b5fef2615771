using Lanlavik.PV.ParcelActivity.Fields.Entities;

namespace Lanlavik.PV.ParcelActivity.Fields.Converters;

/// <summary>
/// A field's crop (variety, yields, destination, previous crops) as the API shows it.
/// </summary>
public sealed class FieldCropConverter
{
    public FieldCropGetDTO ConvertBusinessObjectToDTO(FieldCrop crop) => new()
    {
        FieldId = crop.FieldId,
        CropId = crop.CropId,
        EDICropCode = crop.EDICropCode,
        CropName = crop.CropName,
        VarietyId = crop.VarietyId,
        VarietyName = crop.VarietyName,
        VarietyCode = crop.VarietyCode,
        VarietyNationalCode = crop.VarietyNationalCode,
        YieldUnitKind = (int)crop.YieldUnitKind,
        RealizedYield = crop.RealizedYield,
        RealizedYieldUnitSymbol = crop.RealizedYieldUnitSymbol,
        RealizedYieldUnitConversion = crop.RealizedYieldUnitConversion,
        ObjectiveYield = crop.ObjectiveYield,
        ObjectiveYieldUnitSymbol = crop.ObjectiveYieldUnitSymbol,
        ObjectiveYieldUnitConversion = crop.ObjectiveYieldUnitConversion,
        CropDestinationId = crop.CropDestinationId,
        CropDestinationName = crop.CropDestinationName,
        SowingDate = crop.SowingDate,
        SowingWeekNumber = crop.SowingWeekNumber,
        HarvestDate = crop.HarvestDate,
        PreviousCropDestinationId = crop.RegrowthId,
        ResiduesDestructionId = crop.ResiduesId,
        ResiduesDestructionName = crop.ResiduesName,
        NDoseAdvised = crop.NDoseBeforeIntake,
        N1EdiCropCode = crop.N1EdiCropCode,
        N1EdiCropName = crop.N1EdiCropName,
        N2EdiCropCode = crop.N2EdiCropCode,
        N2EdiCropName = crop.N2EdiCropName,
        N3EdiCropCode = crop.N3EdiCropCode,
        N3EdiCropName = crop.N3EdiCropName
    };
}
