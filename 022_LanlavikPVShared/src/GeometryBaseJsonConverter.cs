using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Projections;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Converters;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Reads and writes a <see cref="GeometryBase"/> as a GeoJSON geometry object, in the spatial
/// reference system of its coordinates (they are not transformed). With
/// <see cref="GeometryBaseJsonFormats.EpsgGeometry"/> the system is written as
/// "crs": { "type": "name", "properties": { "name": "EPSG:2154" } }; a "crs" member is read back
/// whatever the formats.
/// </summary>
public sealed class GeometryBaseJsonConverter(
    TransformationCache transformationCache,
    GeometryBaseJsonFormats formats = GeometryBaseJsonFormats.GeoJson) : JsonConverter<GeometryBase>
{
    private const string CrsMember = "crs";

    private static readonly JsonSerializerOptions GeoJsonOptions = new() { Converters = { new GeoJsonConverterFactory() } };

    public TransformationCache TransformationCache { get; } = transformationCache;

    public GeometryBaseJsonFormats Formats { get; } = formats;

    public override GeometryBase? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (JsonNode.Parse(ref reader) is not JsonObject node)
            return null;

        string? srsId = null;
        if (node.TryGetPropertyValue(CrsMember, out var crs))
        {
            srsId = crs?["properties"]?["name"]?.GetValue<string>();
            node.Remove(CrsMember);
        }

        var geometry = node.Deserialize<Geometry>(GeoJsonOptions);
        return geometry is null ? null : new GeometryBase(geometry, srsId!);
    }

    public override void Write(Utf8JsonWriter writer, GeometryBase value, JsonSerializerOptions options)
    {
        var node = JsonSerializer.SerializeToNode(value.Geometry, GeoJsonOptions)!.AsObject();
        if (Formats.HasFlag(GeometryBaseJsonFormats.EpsgGeometry) && value.SrsId is not null)
        {
            node[CrsMember] = new JsonObject
            {
                ["type"] = "name",
                ["properties"] = new JsonObject { ["name"] = value.SrsId }
            };
        }

        node.WriteTo(writer);
    }
}
