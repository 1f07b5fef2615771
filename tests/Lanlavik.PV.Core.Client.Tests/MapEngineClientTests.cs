using Lanlavik.IC.Core;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map;
using NetTopologySuite.IO;
using Xunit;

namespace Lanlavik.PV.Core.Client.Tests;

public class MapEngineClientTests
{
    private sealed class RecordingTool : ToolBase
    {
        public List<string> Calls { get; } = new();

        public override void Start() => Calls.Add("start");

        public override void Stop() => Calls.Add("stop");
    }

    private static PVMapObject MapObject(string wkt) =>
        new() { Id = Guid.NewGuid(), SrsId = "EPSG:3857", Wkb = new WKBWriter().Write(new WKTReader().Read(wkt)) };

    [Fact]
    public void StartTool_StopsTheRunningToolFirst_StopActiveToolLeavesNone()
    {
        var engine = new PVMapEngine(new MapEngine());
        var move = new RecordingTool();
        var cut = new RecordingTool();
        var changes = new List<string?>();
        engine.PropertyChanged += (_, e) => changes.Add(e.PropertyName);

        engine.StartTool(move);
        engine.StartTool(cut);

        Assert.Same(cut, engine.ActiveTool);
        Assert.Equal(new[] { "start", "stop" }, move.Calls);
        Assert.Equal(new[] { "start" }, cut.Calls);

        engine.StopActiveTool();
        // Nothing runs any more: a second stop stops nothing.
        engine.StopActiveTool();

        Assert.Null(engine.ActiveTool);
        Assert.Equal(new[] { "start", "stop" }, cut.Calls);
        // The bindings on the running tool hear of each change.
        Assert.Equal(new[] { "ActiveTool", "ActiveTool", "ActiveTool", "ActiveTool" }, changes);
    }

    [Fact]
    public void LoadedMapObjects_AreCountedWhenSelected_AndRemovingThemUnselectsThem()
    {
        var engine = new PVMapEngine(new MapEngine());
        Guid sheetId = Guid.NewGuid();
        PVMapObject field = MapObject("POLYGON((0 0, 10 0, 0 10, 0 0))");
        PVMapObject well = MapObject("POINT(5 5)");
        engine.LoadGeometries(sheetId, null, null, new List<PVMapObject> { field, well });
        engine.ActiveSheetId = sheetId;
        var unselected = new List<Guid>();
        engine.ToolManager.Select.SelectionChanged += (_, e) => unselected.AddRange(e.IdsUnselect);

        engine.ToolManager.Select.Select(new[] { field.Id, well.Id });

        Assert.Equal(50d, engine.Content.Map.ActiveSheet.Get(field.Id).Geometry.Area());
        Assert.Equal(2, engine.Selection.TotalCount);
        Assert.Equal(1, engine.Selection.SelectedPolygonsCount);
        Assert.Equal(1, engine.Selection.SelectedPointsCount);

        engine.RemoveGeometries(sheetId, new[] { field.Id });

        Assert.Null(engine.Content.Map.Sheets.Get(sheetId).Get(field.Id));
        Assert.Equal(new[] { field.Id }, unselected);
        Assert.Equal(1, engine.Selection.TotalCount);
    }
}
