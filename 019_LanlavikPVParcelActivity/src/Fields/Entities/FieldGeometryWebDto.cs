/*
 * Carries the map geometry of one field, which is its centre point, polygon and map surface, with
 * the polygons of its non-spreadable areas.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.PV.ParcelActivity.Fields.Entities;

public class FieldGeometryWebDto
{
    public Guid FieldId { get; set; }
    public GeometryBase CenterPoint { get; set; }
    public GeometryBase Polygon { get; set; }
    public double MapSurface { get; set; }
    
    /// <summary>
    /// With WhenWritingDefault, a null list is left out of the written JSON; an empty list is still
    /// written.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public List<NonSpreadableAreaFieldGeometryWebDto> NonSpreadableAreaGeometries { get; set; }
}

public class NonSpreadableAreaFieldGeometryWebDto
{
    public Guid Id { get; set; }
    public GeometryBase Polygon { get; set; }
    public string Name { get; set; }
}
