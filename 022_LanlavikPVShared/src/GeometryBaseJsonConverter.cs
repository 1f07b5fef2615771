/*
 * Converts GeometryBase to and from JSON. Write picks either GeoJSON or an object holding epsg and
 * the geometry as WKT, according to JsonFormat. Read accepts both forms by checking for a "type"
 * member, and GeoJSON input always yields a null SrsId. The converter itself never reads
 * TransformationCache; it only exposes it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Projections;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.IO.Converters;

namespace Lanlavik.PV.Shared;

/// <summary>
/// Writes and reads map geometries in JSON, in the format asked for; reading takes both formats (an
/// object with a "type" member is GeoJSON, whose system is not known). The transformation cache is
/// kept for the geometries whose system must be changed on the way.
/// </summary>
public sealed class GeometryBaseJsonConverter(TransformationCache transformationCache, GeometryBaseJsonFormats jsonFormat = GeometryBaseJsonFormats.EpsgGeometry)
    : JsonConverter<GeometryBase>
{
    private const string EpsgPropertyName = "epsg";
    private const string GeometryPropertyName = "geometry";
    private const string GeoJsonTypePropertyName = "type";

    private static readonly JsonSerializerOptions GeoJsonOptions = new() { Converters = { new GeoJsonConverterFactory() } };

    public TransformationCache TransformationCache { get; } = transformationCache;

    public GeometryBaseJsonFormats JsonFormat { get; } = jsonFormat;

    public override bool CanConvert(Type typeToConvert) => typeof(GeometryBase).IsAssignableFrom(typeToConvert);

    public override GeometryBase? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        // ParseValue consumes the whole value, leaving the reader at its end, as a converter must.
        using var document = JsonDocument.ParseValue(ref reader);
        var root = document.RootElement;
        // The "type" match is case-sensitive, as TryGetProperty is. For example
        // {"type":"Point","coordinates":[1,2]} goes to NetTopologySuite.
        if (root.TryGetProperty(GeoJsonTypePropertyName, out _))
        {
            var geoJson = root.Deserialize<Geometry>(GeoJsonOptions);
            return geoJson is null ? null : new GeometryBase(geoJson, null);
        }

        // The epsg member must be a JSON string for GetString to succeed. If the geometry member
        // is missing, the result is null even when epsg is present.
        var srsId = root.TryGetProperty(EpsgPropertyName, out var epsg) ? epsg.GetString() : null;
        var wkt = root.TryGetProperty(GeometryPropertyName, out var geometry) ? geometry.GetString() : null;
        return wkt is null ? null : new GeometryBase(new WKTReader().Read(wkt), srsId);
    }

    public override void Write(Utf8JsonWriter writer, GeometryBase value, JsonSerializerOptions options)
    {
        if (value?.Geometry is null)
        {
            writer.WriteNullValue();
            return;
        }

        if (JsonFormat == GeometryBaseJsonFormats.GeoJson)
        {
            // GeoJSON output carries only the geometry, so SrsId is not written.
            JsonSerializer.Serialize(writer, value.Geometry, GeoJsonOptions);
            return;
        }

        writer.WriteStartObject();
        // The output looks like {"epsg": SrsId, "geometry": "POINT (1 2)"}. A null SrsId is
        // written as JSON null.
        writer.WriteString(EpsgPropertyName, value.SrsId);
        writer.WriteString(GeometryPropertyName, value.ToWKT());
        writer.WriteEndObject();
    }
}
