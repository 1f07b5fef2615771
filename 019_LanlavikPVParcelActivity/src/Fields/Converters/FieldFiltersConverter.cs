using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Projections;
using Lanlavik.PV.ParcelActivity.Fields.Entities;
using Lanlavik.PV.ParcelActivity.Fields.Requests;

namespace Lanlavik.PV.ParcelActivity.Fields.Converters;

/// <summary>
/// A field found by the filters as the API shows it; its outline and centre point are given as well-known text in
/// WGS 84 (EPSG:4326), reprojected through the transformation cache.
/// </summary>
public sealed class FieldFiltersConverter(TransformationCache transformationCache)
{
    private const string Wgs84 = "EPSG:4326";

    public GetFieldFiltersResponse ConvertBusinessObjectToDTO(FieldWithGeometries field) => new()
    {
        Id = field.Id,
        FarmId = field.FarmId,
        HarvestYearId = field.HarvestYearId,
        Name = field.Name ?? string.Empty,
        Kind = field.Kind,
        FieldCode = field.FieldCode,
        PreviousFieldId = field.PreviousFieldId,
        MainFieldId = field.MainFieldId,
        Surface = field.Surface,
        MapSurface = field.Geometries?.MapSurface,
        CityId = field.CityId,
        ExternalCode = field.ExternalCode,
        CropId = field.CropId,
        VarietyId = field.VarietyId,
        RealizedYield = field.RealizedYield,
        ObjectiveYield = field.ObjectiveYield,
        YieldUnitId = field.YieldUnitId,
        SowingDate = field.SowingDate,
        HarvestDate = field.HarvestDate,
        CenterPoint = ToWgs84Wkt(field.Geometries?.Centroid),
        Polygon = ToWgs84Wkt(field.Geometries?.Polygon),
        SoilKindId = field.SoilKindId,
        FarmName = field.FarmName,
        CropName = field.CropName,
        IrrigationKindId = field.IrrigationKindId,
        ResidueDestructionId = field.ResidueDestructionId,
        TillageKindId = field.TillageKindId,
        OrganicStatusId = field.OrganicStatusId
    };

    private GeometryWkt? ToWgs84Wkt(GeometryBase? geometry)
    {
        if (geometry?.Geometry is null)
        {
            return null;
        }

        var transformation = transformationCache.Get(geometry.SrsId, Wgs84);
        var reprojected = geometry.Geometry.Copy();
        reprojected.Apply(new CoordinateReprojection(transformation));
        return new GeometryWkt(reprojected.AsText(), Wgs84);
    }

    private sealed class CoordinateReprojection(ICoordinateTransformation transformation) : NetTopologySuite.Geometries.IEntireCoordinateSequenceFilter
    {
        public bool Done => false;

        public bool GeometryChanged => true;

        public void Filter(NetTopologySuite.Geometries.CoordinateSequence sequence)
        {
            for (int i = 0; i < sequence.Count; i++)
            {
                var point = transformation.Forward(new Lanlavik.IC.Common.Point2d(sequence.GetX(i), sequence.GetY(i)));
                sequence.SetX(i, point.X);
                sequence.SetY(i, point.Y);
            }
        }
    }
}
