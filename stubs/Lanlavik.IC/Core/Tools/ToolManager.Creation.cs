// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolManager (continued): the drawing tools a map engine
// always has (point, line, polygon, hole), its distance helper, its union of the selected geometries, the aspect, drawing
// order and label tools and the transformations between systems, each made the first time it is asked for.
using Lanlavik.IC.Core.Tools.Creation;

namespace Lanlavik.IC.Core.Tools
{
    public partial class ToolManager
    {
        private ToolPoint _point;
        private ToolLine _line;
        private ToolPolygon _polygon;
        private ToolHole _hole;
        private Modification.ToolDeleteHole _deleteHole;
        private ToolDistanceHelper _distanceHelper;
        private ToolUnion _union;
        private ToolAspect _aspect;
        private ToolGeometryOrder _geometryOrder;
        private ToolLabel _label;
        private ToolCopyPaste _copyPaste;
        private Lanlavik.IC.Projections.TransformationCache _transformations;

        /// <summary>The engine content the manager's tools act on.</summary>
        private readonly MapEngineRef _content;

        /// <summary>The engine content the manager's tools act on.</summary>
        internal MapEngineRef Content => _content;

        public ToolPoint Point => _point ??= Kept(new ToolPoint(this));

        public ToolLine Line => _line ??= Kept(new ToolLine(this));

        public ToolPolygon Polygon => _polygon ??= Kept(new ToolPolygon(this));

        public ToolHole Hole => _hole ??= Kept(new ToolHole(this));

        /// <summary>Takes holes out of the polygon selected on the active sheet.</summary>
        public Modification.ToolDeleteHole DeleteHole => _deleteHole ??= Kept(new Modification.ToolDeleteHole(this));

        /// <summary>The distances shown while drawing.</summary>
        public ToolDistanceHelper DistanceHelper => _distanceHelper ??= Kept(new ToolDistanceHelper());

        /// <summary>Unites the geometries selected on the active sheet.</summary>
        public ToolUnion Union => _union ??= Kept(new ToolUnion(_content));

        /// <summary>Gives geometries another aspect.</summary>
        public ToolAspect Aspect => _aspect ??= Kept(new ToolAspect(_content));

        /// <summary>Moves geometries in their sheet's drawing order.</summary>
        public ToolGeometryOrder GeometryOrder => _geometryOrder ??= Kept(new ToolGeometryOrder(_content));

        /// <summary>The labels the tools draw.</summary>
        public ToolLabel Label => _label ??= Kept(new ToolLabel());

        /// <summary>The copy, cut and paste of the selected geometries.</summary>
        public ToolCopyPaste CopyPaste => _copyPaste ??= Kept(new ToolCopyPaste());

        /// <summary>The transformations between spatial reference systems, kept for the engine's life.</summary>
        public Lanlavik.IC.Projections.TransformationCache Transformations => _transformations ??= new Lanlavik.IC.Projections.TransformationCache();

        private T Kept<T>(T tool) where T : Tool
        {
            Add(tool);
            return tool;
        }
    }
}
