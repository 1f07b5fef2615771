/*
 * Extension methods that copy a field into a FieldWithGeometries and attach an optional geometry.
 * The sequence overload looks up each field's geometry by id and passes it to the single-field
 * overload.
 */
using Lanlavik.PV.ParcelActivity.Fields.Entities;

namespace Lanlavik.PV.ParcelActivity.Fields.Converters;

public static class FieldToFieldWithGeometriesMapper
{
    /// <summary>
    /// The result is lazy, so the lookups and copying run only when it is enumerated, and later
    /// changes to the dictionary are seen.
    /// </summary>
    public static IEnumerable<FieldWithGeometries> ToFieldWithGeometries(
        this IEnumerable<Field> fields,
        IReadOnlyDictionary<Guid, FieldGeometry> geometries)
    {
        // A field with no entry in the dictionary gets a null geometry instead of throwing.
        return fields.Select(field =>
            field.ToFieldWithGeometries(geometries.GetValueOrDefault(field.Id)));
    }

    public static FieldWithGeometries ToFieldWithGeometries(this Field field,
        FieldGeometry? geometry = null)
    {
        return new FieldWithGeometries
        {
            Id = field.Id,
            FarmId = field.FarmId,
            HarvestYearId = field.HarvestYear.Id,
            Name = field.Name,
            Kind = field.Kind,
            FieldCode = field.FieldCode,
            PreviousFieldId = field.PreviousFieldId,
            MainFieldId = field.MainFieldId,
            Surface = field.Surface,
            CropId = field.CropId,
            ExternalCode = field.ExternalId,
            CityId = field.CityId,
            VarietyId = field.VarietyId,
            RealizedYield = field.RealizedYield,
            ObjectiveYield = field.ObjectiveYield,
            YieldUnitId = field.YieldUnitId,
            SowingDate = field.SowingDate,
            HarvestDate = field.HarvestDate,
            Geometries = geometry,
            SoilKindId = field.SoilKindId,
            FarmName = field.FarmName,
            CropName = field.CropName,
            TillageKindId = (int?)field.FarmingPractice,
            OrganicStatusId = (int?)field.OrganicAgricultureConduct,
            IrrigationKindId = field.IrrigationKind,
            ResidueDestructionId = field.ResiduesId
        };
    }
}
