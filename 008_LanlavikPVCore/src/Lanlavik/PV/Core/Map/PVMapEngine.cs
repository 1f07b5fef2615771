using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Map.Representation;

namespace Lanlavik.PV.Core.Map
{
    /// <summary>
    /// The product's side of a map engine (the one of a map control, or of a map drawn for printing): its sheets of map
    /// objects, loaded from the product's <see cref="PVMapObject"/>s, the selection summary the status bar shows, and the
    /// product's tool running on the map (one at a time).
    /// </summary>
    public class PVMapEngine : INotifyPropertyChanged
    {
        public PVMapEngine(MapEngine engine)
        {
            Engine = engine;
            Selection = new PVMapEngineSelection(engine.Content, engine.ToolManager.Select);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The map engine wrapped.</summary>
        public MapEngine Engine { get; }

        public MapEngineRef Content => Engine.Content;

        public ToolManager ToolManager => Engine.ToolManager;

        /// <summary>What is selected on the map, as the status bar and the commands count it.</summary>
        public PVMapEngineSelection Selection { get; }

        /// <summary>Name of the engine (the map it serves), for the usage reports.</summary>
        public string Name { get; set; }

        /// <summary>Factor applied to the labels' font sizes (the screen's scaling; 1 when printing).</summary>
        public double LabelScaleFactor { get; set; } = 1d;

        /// <summary>Id of the sheet the tools work on.</summary>
        public Guid ActiveSheetId
        {
            get => ToolManager.Sheet.ActiveSheetId;
            set => ToolManager.Sheet.ActiveSheetId = value;
        }

        /// <summary>The product's tool running on the map; null when none.</summary>
        public ToolBase ActiveTool { get; private set; }

        /// <summary>Stops the running tool, then starts <paramref name="tool"/>.</summary>
        public void StartTool(ToolBase tool)
        {
            StopActiveTool();
            ActiveTool = tool;
            tool.Start();
            OnPropertyChanged(nameof(ActiveTool));
        }

        /// <summary>Stops and releases the running tool, if any.</summary>
        public void StopActiveTool()
        {
            ToolBase tool = ActiveTool;
            if (tool == null)
                return;
            ActiveTool = null;
            tool.Stop();
            tool.Dispose();
            OnPropertyChanged(nameof(ActiveTool));
        }

        /// <summary>Adds an empty sheet of that id to the map (or keeps the one it has).</summary>
        public SheetRef AddSheet(Guid sheetId)
        {
            return Content.Map.Sheets.Add(sheetId);
        }

        /// <summary>The label style of each sheet (by sheet id), kept by the map as the style of the labels of its objects.</summary>
        public void UpdateLabelStyles(IEnumerable<KeyValuePair<Guid, LabelAspect>> labelAspects)
        {
            foreach (KeyValuePair<Guid, LabelAspect> labelAspect in labelAspects)
                LabelStyles[labelAspect.Key] = labelAspect.Value;
        }

        /// <summary>The label style of the sheets, by sheet id.</summary>
        public Dictionary<Guid, LabelAspect> LabelStyles { get; } = new Dictionary<Guid, LabelAspect>();

        /// <summary>The aspects the map's objects are drawn with, by id: those set on the objects, as their provider gives
        /// them or as updated since.</summary>
        public Dictionary<Guid, Aspect> Aspects { get; } = new Dictionary<Guid, Aspect>();

        /// <summary>The images the point aspects are drawn with; null until an aspect is set.</summary>
        public IImageProvider Images { get; private set; }

        /// <summary>The user's map settings the map is drawn with (compass, grid, points, labels, traces...); null until set.</summary>
        public MapUserSettings UserSettings { get; private set; }

        /// <summary>Draws the map with the user's settings from now on.</summary>
        public void UpdateSettings(MapUserSettings settings)
        {
            UserSettings = settings;
            OnPropertyChanged(nameof(UserSettings));
        }

        /// <summary>An aspect was modified: the objects drawn with it are drawn with its new state.</summary>
        public void UpdateAspect(Aspect aspect, IImageProvider images)
        {
            if (aspect == null)
                return;
            Aspects[aspect.Id] = aspect;
            Images = images;
            OnPropertyChanged(nameof(Aspects));
        }

        /// <summary>
        /// Sets the aspect of objects of the sheet (object id, aspect id; an empty aspect id: the sheet's default), the
        /// aspects not yet known read through <paramref name="aspects"/>. The objects the sheet does not hold are passed over.
        /// </summary>
        public void SetAspects(Guid sheetId, IAspectProvider aspects, IImageProvider images, List<KeyValuePair<Guid, Guid>> objectAspects)
        {
            SheetRef sheet = Content.Map.Sheets.Get(sheetId);
            if (sheet == null)
                return;
            List<Guid> unknown = objectAspects.Select(item => item.Value).Where(id => id != Guid.Empty && !aspects.ContainsKey(id)).Distinct().ToList();
            if (unknown.Count != 0)
                aspects.Load(unknown, out Lanlavik.Data.BusinessResult _);
            Images = images;
            foreach (KeyValuePair<Guid, Guid> objectAspect in objectAspects)
            {
                GeometryRef geometry = sheet.Get(objectAspect.Key);
                if (geometry == null)
                    continue;
                GeoObject geoObject = geometry.Get();
                geoObject.IdAspect = objectAspect.Value;
                sheet.Add(geoObject);
                if (objectAspect.Value != Guid.Empty && aspects.TryGetValue(objectAspect.Value, out Aspect aspect))
                    Aspects[objectAspect.Value] = aspect;
            }
        }

        /// <summary>Takes the sheet and its objects out of the map.</summary>
        public void RemoveSheet(Guid sheetId)
        {
            ToolManager.Sheet.Delete(sheetId);
        }

        /// <summary>Unloads the objects of the sheet; the sheet stays in the map, empty.</summary>
        public void UnloadSheet(Guid sheetId)
        {
            SheetRef sheet = Content.Map.Sheets.Get(sheetId);
            if (sheet == null)
                return;
            ToolManager.Select.Unselect(sheet.GetGeometries(GeometryOrder.StorageId).Select(item => item.Id).ToList());
            sheet.Clear();
        }

        /// <summary>
        /// Loads the map objects into the sheet (added to the map when missing), each drawn with its aspect, as
        /// <paramref name="aspects"/> and <paramref name="images"/> give them.
        /// </summary>
        public void LoadGeometries(Guid sheetId, IAspectProvider aspects, IImageProvider images, IEnumerable<PVMapObject> mapObjects)
        {
            AddSheet(sheetId).AddRange(mapObjects.Select(ToGeoObject));
        }

        /// <summary>Loads the objects into the sheet (added to the map when missing).</summary>
        public void LoadGeometries(Guid sheetId, IAspectProvider aspects, IImageProvider images, params GeoObject[] geoObjects)
        {
            AddSheet(sheetId).AddRange(geoObjects);
        }

        /// <summary>Takes the objects of those ids out of the sheet (and out of the selection).</summary>
        public void RemoveGeometries(Guid sheetId, IEnumerable<Guid> mapObjectIds)
        {
            SheetRef sheet = Content.Map.Sheets.Get(sheetId);
            if (sheet == null)
                return;
            List<Guid> ids = mapObjectIds.ToList();
            ToolManager.Select.Unselect(ids);
            sheet.Remove(ids);
        }

        /// <summary>Stops the running tool and empties the map.</summary>
        public void Clear()
        {
            StopActiveTool();
            foreach (Guid sheetId in ToolManager.Sheet.GetSheetsIds())
                RemoveSheet(sheetId);
        }

        /// <summary>Stops the running tool and releases the map engine.</summary>
        public void Close()
        {
            StopActiveTool();
            Selection.GetMapObjectLabel = null;
            Engine.Dispose();
        }

        /// <summary>The map object as the engine holds it: its geometry read from the WKB in its SRS, its aspect and label.</summary>
        private static GeoObject ToGeoObject(PVMapObject mapObject)
        {
            GeometryBase geometry = GeometryBase.FromWKB(mapObject.Wkb, mapObject.SrsId);
            return new GeoObject(mapObject.Id, geometry, mapObject.IdAspect)
            {
                Label = mapObject.Label != null ? new Label(mapObject.Label) : null
            };
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
