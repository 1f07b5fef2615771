// Stand-ins for the maker's framework classes of Lanlavik.IC.Core.Tools.DistanceHelper: the sources of the distance
// helper's points of reference (the line, polygon or hole being drawn, the snapping tool), its setup command, and the
// map commands and triggers that bind a tool's changes to a command (a launcher runs the command each time its trigger
// fires, until disposed).
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Tools.Creation;

namespace Lanlavik.IC.Core.Tools.DistanceHelper
{
    /// <summary>A source of points of reference for the distance helper.</summary>
    public abstract class SetupCommandSource
    {
        public abstract IEnumerable<Point2d> GetPoints();
    }

    /// <summary>The snapping tool: it gives no point of its own (the snapped points come through the drawing tools).</summary>
    public class SetupCommandSourceAttraction : SetupCommandSource
    {
        public ToolAttraction Attraction { get; set; }

        public override IEnumerable<Point2d> GetPoints() => Enumerable.Empty<Point2d>();
    }

    /// <summary>The points of the line being drawn.</summary>
    public class SetupCommandSourceLine : SetupCommandSource
    {
        public ToolLine Line { get; set; }

        public override IEnumerable<Point2d> GetPoints() => Line?.Points ?? Enumerable.Empty<Point2d>();
    }

    /// <summary>The points of the polygon being drawn.</summary>
    public class SetupCommandSourcePolygon : SetupCommandSource
    {
        public ToolPolygon Polygon { get; set; }

        public override IEnumerable<Point2d> GetPoints() => Polygon?.Points ?? Enumerable.Empty<Point2d>();
    }

    /// <summary>The points of the hole being drawn.</summary>
    public class SetupCommandSourceHole : SetupCommandSource
    {
        public ToolHole Hole { get; set; }

        public override IEnumerable<Point2d> GetPoints() => Hole?.Points ?? Enumerable.Empty<Point2d>();
    }

    /// <summary>The vertices of the geometries being modified.</summary>
    public class SetupCommandSourceModification : SetupCommandSource
    {
        public Lanlavik.IC.Core.Tools.Modification.ToolModification Modification { get; set; }

        public override IEnumerable<Point2d> GetPoints() => Modification == null
            ? Enumerable.Empty<Point2d>()
            : Modification.Tools.Select(item => item.GetCurrentRef()?.Geometry).Where(item => item != null)
                .SelectMany(item => item.Coordinates).Select(item => new Point2d(item.X, item.Y));
    }

    /// <summary>The points of the cut line or band being drawn.</summary>
    public class SetupCommandSourceCutLine : SetupCommandSource
    {
        public Lanlavik.IC.Core.Tools.Cut.ToolCutBase CutLine { get; set; }

        public override IEnumerable<Point2d> GetPoints() => CutLine?.Points ?? Enumerable.Empty<Point2d>();
    }

    /// <summary>The distance helper's setup: its sources, and the command taking its points of reference from them (which
    /// the helper gives it).</summary>
    public class SetupCommand
    {
        public List<SetupCommandSource> Sources { get; } = new List<SetupCommandSource>();

        internal Action ExecuteAction { get; set; }

        internal Func<bool> CanExecuteFunc { get; set; }

        /// <summary>Whether the setup may run now.</summary>
        public bool CanExecute => CanExecuteFunc == null || CanExecuteFunc();

        public void Execute() => ExecuteAction?.Invoke();
    }

    /// <summary>A command of the map engine.</summary>
    public class MapCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MapCommand(Action execute)
            : this(execute, null)
        {
        }

        public MapCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>Whether the command may run now (always, when it was given no condition).</summary>
        public bool CanExecute => _canExecute == null || _canExecute();

        public void Execute() => _execute();
    }

    /// <summary>Something that happens on the map (a tool's change), that a launcher listens to.</summary>
    public class MapTrigger
    {
        private readonly Action<EventHandler> _subscribe;
        private readonly Action<EventHandler> _unsubscribe;

        public MapTrigger(Action<EventHandler> subscribe, Action<EventHandler> unsubscribe)
        {
            _subscribe = subscribe;
            _unsubscribe = unsubscribe;
        }

        internal void Subscribe(EventHandler handler) => _subscribe(handler);

        internal void Unsubscribe(EventHandler handler) => _unsubscribe(handler);
    }

    /// <summary>The triggers of the drawing tools' changes.</summary>
    public static class MapTriggerBuilder
    {
        public static MapTrigger LineUpdated(ToolLine line) => Updated(line);

        public static MapTrigger PolygonUpdated(ToolPolygon polygon) => Updated(polygon);

        public static MapTrigger HoleUpdated(ToolHole hole) => Updated(hole);

        public static MapTrigger ModificationUpdated(Lanlavik.IC.Core.Tools.Modification.ToolModification modification) =>
            new MapTrigger(handler => modification.Updated += handler, handler => modification.Updated -= handler);

        public static MapTrigger CutLineUpdated(Lanlavik.IC.Core.Tools.Cut.ToolCutLine cutLine) =>
            new MapTrigger(handler => cutLine.Updated += handler, handler => cutLine.Updated -= handler);

        public static MapTrigger CutBandUpdated(Lanlavik.IC.Core.Tools.Cut.ToolCutBand cutBand) =>
            new MapTrigger(handler => cutBand.Updated += handler, handler => cutBand.Updated -= handler);

        public static MapTrigger PointUpdated(ToolPoint point) => new MapTrigger(handler => point.Updated += handler, handler => point.Updated -= handler);

        private static MapTrigger Updated(ToolPointsCreation tool) => new MapTrigger(handler => tool.Updated += handler, handler => tool.Updated -= handler);
    }

    /// <summary>Runs a command each time a trigger fires, until disposed.</summary>
    public class MapCommandLauncher : IDisposable
    {
        private readonly MapTrigger _trigger;
        private readonly MapCommand _command;

        public MapCommandLauncher(MapTrigger trigger, MapCommand command)
        {
            _trigger = trigger;
            _command = command;
            _trigger.Subscribe(OnTriggered);
        }

        private void OnTriggered(object sender, EventArgs e) => _command.Execute();

        public void Dispose() => _trigger.Unsubscribe(OnTriggered);
    }
}
