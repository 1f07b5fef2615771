using Lanlavik.PV.ParcelActivity.Fields.Entities;

namespace Lanlavik.PV.ParcelActivity.Fields.Converters;

/// <summary>
/// The grapes planted on a field as the API shows them.
/// </summary>
public sealed class FieldPlantedGrapeConverter
{
    public FieldPlantedGrapeGetDTO ConvertBusinessObjectToDTO(FieldPlantedGrape plantedGrape) => new()
    {
        Id = plantedGrape.Id,
        FieldId = plantedGrape.FieldId,
        RootStock = plantedGrape.RootStock,
        Appelation = plantedGrape.Appelation,
        AppelationClaim = plantedGrape.AppelationClaim,
        CutKind = plantedGrape.CutKind,
        CutKindName = plantedGrape.CutKindName,
        TrellisingKind = plantedGrape.TrellisingKind,
        TrellisingKindName = plantedGrape.TrellisingKindName,
        Surface = plantedGrape.Surface,
        SowingDate = plantedGrape.SowingDate,
        SnatchingDate = plantedGrape.SnatchingDate,
        RealVineFeetNumber = plantedGrape.RealVineFeetNumber,
        DeadVineFeetNumber = plantedGrape.DeadVineFeetNumber,
        TheoreticalFeetNumber = plantedGrape.TheoreticalFeetNumber,
        Density = plantedGrape.Density,
        SpaceBetweenFeet = plantedGrape.SpaceBetweenFeet,
        GapBetweenRows = plantedGrape.GapBetweenRows
    };

    public List<FieldPlantedGrapeGetDTO> ConvertBusinessObjectsToDTO(IEnumerable<FieldPlantedGrape> plantedGrapes)
        => plantedGrapes.Select(ConvertBusinessObjectToDTO).ToList();
}
