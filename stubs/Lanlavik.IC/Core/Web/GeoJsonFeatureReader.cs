// Stand-in helper of the maker's framework web clients (Lanlavik.IC.Core.Web): reads the features of a GeoJSON
// FeatureCollection (points, lines, polygons and their multi forms) as geometries of the given system.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Web.Wfs;
using NetTopologySuite.Geometries;

namespace Lanlavik.IC.Core.Web
{
    internal static class GeoJsonFeatureReader
    {
        private static readonly GeometryFactory Factory = new GeometryFactory();

        /// <summary>The features of the document; null when it is no GeoJSON feature collection.</summary>
        public static List<Feature> Read(string json, string srsId)
        {
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    if (!document.RootElement.TryGetProperty("features", out JsonElement features) || features.ValueKind != JsonValueKind.Array)
                    {
                        return null;
                    }
                    var result = new List<Feature>();
                    int index = 0;
                    foreach (JsonElement item in features.EnumerateArray())
                    {
                        string id = item.TryGetProperty("id", out JsonElement idElement) ? idElement.ToString() : index.ToString(CultureInfo.InvariantCulture);
                        var feature = new Feature(id);
                        if (item.TryGetProperty("properties", out JsonElement properties) && properties.ValueKind == JsonValueKind.Object)
                        {
                            foreach (JsonProperty property in properties.EnumerateObject())
                            {
                                feature.Properties.Add(new KeyValuePair<string, string>(property.Name, property.Value.ToString()));
                            }
                        }
                        if (item.TryGetProperty("geometry", out JsonElement geometryElement) && geometryElement.ValueKind == JsonValueKind.Object)
                        {
                            Geometry geometry = ReadGeometry(geometryElement);
                            if (geometry != null)
                            {
                                feature.Geometries.Add(new KeyValuePair<string, GeometryBase>("geometry", Wrap(geometry, srsId)));
                            }
                        }
                        result.Add(feature);
                        index++;
                    }
                    return result;
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static GeometryBase Wrap(Geometry geometry, string srsId)
        {
            return geometry is NetTopologySuite.Geometries.Polygon polygon
                ? new Lanlavik.IC.Core.Geometries.Polygon(polygon, srsId)
                : new GeometryBase(geometry, srsId);
        }

        private static Geometry ReadGeometry(JsonElement element)
        {
            string type = element.TryGetProperty("type", out JsonElement typeElement) ? typeElement.GetString() : null;
            if (!element.TryGetProperty("coordinates", out JsonElement coordinates))
            {
                return null;
            }
            switch (type)
            {
                case "Point":
                    return Factory.CreatePoint(ReadCoordinate(coordinates));
                case "LineString":
                    return Factory.CreateLineString(ReadCoordinates(coordinates));
                case "Polygon":
                    return ReadPolygon(coordinates);
                case "MultiPolygon":
                    return Factory.CreateMultiPolygon(coordinates.EnumerateArray().Select(ReadPolygon).ToArray());
                case "MultiLineString":
                    return Factory.CreateMultiLineString(coordinates.EnumerateArray().Select(line => Factory.CreateLineString(ReadCoordinates(line))).ToArray());
                default:
                    return null;
            }
        }

        private static NetTopologySuite.Geometries.Polygon ReadPolygon(JsonElement rings)
        {
            LinearRing[] all = rings.EnumerateArray().Select(ring => Factory.CreateLinearRing(ReadCoordinates(ring))).ToArray();
            return all.Length == 0 ? Factory.CreatePolygon() : Factory.CreatePolygon(all[0], all.Skip(1).ToArray());
        }

        private static Coordinate[] ReadCoordinates(JsonElement points) => points.EnumerateArray().Select(ReadCoordinate).ToArray();

        private static Coordinate ReadCoordinate(JsonElement point) => new Coordinate(point[0].GetDouble(), point[1].GetDouble());
    }
}
