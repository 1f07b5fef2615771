using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
    /// <summary>
    /// The parameter of a map creation command: the business kind of the object to create, the tool drawing its
    /// geometry (a zone for a polygon kind, a line, a point) and whether its form opens once it is drawn.
    /// </summary>
    public class MapTool
    {
        public MapTool(ObjectBusinessKind objectBusinessKind)
        {
            ObjectBusinessKind = objectBusinessKind;
            MapToolKind = ToolOf(objectBusinessKind.GeometryType);
            ShowModal = objectBusinessKind.OpenModalAfterCreated;
        }

        public ObjectBusinessKind ObjectBusinessKind { get; }

        public MapToolKind MapToolKind { get; }

        /// <summary>Whether the object's form opens once its geometry is drawn (the kind's setting unless changed).</summary>
        public bool ShowModal { get; set; }

        private static MapToolKind ToolOf(GeometryType geometryType)
        {
            switch (geometryType)
            {
                case GeometryType.Point:
                    return MapToolKind.AddPoint;
                case GeometryType.Line:
                case GeometryType.LineString:
                case GeometryType.Polyline:
                    return MapToolKind.AddLine;
                default:
                    return MapToolKind.AddZone;
            }
        }
    }
}
