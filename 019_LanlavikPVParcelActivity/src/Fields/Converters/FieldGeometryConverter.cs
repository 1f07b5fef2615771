using Lanlavik.PV.ParcelActivity.Fields.Entities;

namespace Lanlavik.PV.ParcelActivity.Fields.Converters;

/// <summary>
/// A field's geometries (outline, centre point, non-spreadable areas) as the API shows them.
/// </summary>
public sealed class FieldGeometryConverter
{
    public FieldGeometryWebDto ConvertBusinessObjectToDTO(FieldGeometry geometry) => new()
    {
        FieldId = geometry.PlotId,
        CenterPoint = geometry.Centroid,
        Polygon = geometry.Polygon,
        MapSurface = geometry.MapSurface,
        NonSpreadableAreaGeometries = geometry.NonSpreadableAreaGeometries?
            .Select(area => new NonSpreadableAreaFieldGeometryWebDto { Id = area.Id, Name = area.NonSpreadableAreaName, Polygon = area.Polygon })
            .ToList()
    };
}
