// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolUnion: unites the geometries selected on the
// active sheet into one new geometry of that sheet (within a tolerance, in map units) and tells why when it cannot.
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Core.Geometries;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Union;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolUnion : Tool
    {
        private readonly MapEngineRef _content;

        public enum Results
        {
            /// <summary>Nothing was done.</summary>
            None,

            /// <summary>The union was made: the new geometry is on the active sheet.</summary>
            Executed,

            /// <summary>The selected geometries give nothing.</summary>
            Empty,

            /// <summary>The selected geometries are of different kinds.</summary>
            HeterogenousGeometries,

            /// <summary>A selected geometry is not valid.</summary>
            BadGeometry,

            /// <summary>The union does not make a valid geometry.</summary>
            BadTopology,

            /// <summary>The surfaces do not touch: their union is several polygons.</summary>
            ManyPolygon,

            /// <summary>The union's outline touches itself.</summary>
            SelfTouching,

            /// <summary>The union failed.</summary>
            Error,

            /// <summary>The tolerance is not a distance.</summary>
            INVALID_PARAMETER,

            /// <summary>The map has no active sheet.</summary>
            NO_ACTIVE_LAYER,

            /// <summary>Fewer than two geometries are selected.</summary>
            TOO_FEW_SELECTION,

            /// <summary>The outline touches itself (the name some callers give <see cref="SelfTouching"/>).</summary>
            AutoTouch = SelfTouching
        }

        public ToolUnion(MapEngineRef content)
        {
            _content = content;
        }

        /// <summary>How far apart (map units) two outlines may be and still be united.</summary>
        public double Tolerance { get; set; }

        /// <summary>
        /// Unites the selected geometries of the active sheet; when it is done (<see cref="Results.Executed"/>), the new
        /// geometry is added to the sheet under a new id, given in <paramref name="geometryId"/>.
        /// </summary>
        public Results Execute(ref Guid geometryId)
        {
            if (Tolerance < 0 || double.IsNaN(Tolerance))
                return Results.INVALID_PARAMETER;
            SheetRef sheet = _content.Map.ActiveSheet;
            if (sheet == null)
                return Results.NO_ACTIVE_LAYER;
            List<GeometryRef> selected = _content.Selection.ToList();
            if (selected.Count < 2)
                return Results.TOO_FEW_SELECTION;
            List<Geometry> geometries = selected.Select(item => item.Geometry?.Geometry).ToList();
            if (geometries.Any(item => item == null || item.IsEmpty))
                return Results.Empty;
            if (geometries.Select(item => item.Dimension).Distinct().Count() > 1)
                return Results.HeterogenousGeometries;
            if (geometries.Any(item => !item.IsValid))
                return Results.BadGeometry;
            Geometry union;
            try
            {
                union = UnaryUnionOp.Union(Tolerance > 0 ? geometries.Select(item => item.Buffer(Tolerance / 2)).ToList() : geometries);
                if (Tolerance > 0)
                    union = union.Buffer(-Tolerance / 2);
            }
            catch (TopologyException)
            {
                return Results.Error;
            }
            if (union.IsEmpty)
                return Results.Empty;
            if (union is NetTopologySuite.Geometries.MultiPolygon)
                return Results.ManyPolygon;
            if (!union.IsValid)
                return Results.BadTopology;
            if (union is NetTopologySuite.Geometries.Polygon polygon && !polygon.Shell.IsSimple)
                return Results.SelfTouching;
            geometryId = Guid.NewGuid();
            sheet.Add(new GeoObject(geometryId, new GeometryBase(union, selected[0].Geometry.SrsId)));
            return Results.Executed;
        }
    }
}
