// Stand-in for the maker's framework class Lanlavik.IC.Core.Web.Wfs.Feature: a feature a WFS service gives, its GML id,
// its attributes and its geometries (by the name of their property).
using System.Collections.Generic;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.IC.Core.Web.Wfs
{
    public class Feature
    {
        public Feature(string gmlId)
        {
            GmlId = gmlId;
        }

        public string GmlId { get; }

        public List<KeyValuePair<string, string>> Properties { get; } = new List<KeyValuePair<string, string>>();

        public List<KeyValuePair<string, GeometryBase>> Geometries { get; } = new List<KeyValuePair<string, GeometryBase>>();
    }
}
