using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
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
    public partial class PVMapEngine : INotifyPropertyChanged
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
        public PVLabelStyles LabelStyles { get; } = new PVLabelStyles();

        /// <summary>Whether the map shows where the cursor is (its coordinates in the status bar).</summary>
        public bool ShowCursorPosition
        {
            get => _showCursorPosition;
            set
            {
                if (_showCursorPosition == value)
                    return;
                _showCursorPosition = value;
                OnPropertyChanged(nameof(ShowCursorPosition));
            }
        }

        private bool _showCursorPosition;

        /// <summary>The size on the map, in millimetres, of a label font of that size in points (at the labels' scale).</summary>
        public double GetDefaultLabelSize(double fontSize)
        {
            return fontSize * 25.4d / 72d * LabelScaleFactor;
        }

        /// <summary>The label style of the sheet (the map's default when the sheet has none) as the label renderer draws it.</summary>
        public LabelSheetStyles GetLabelSheetStyles(Guid sheetId)
        {
            LabelStyles.TryGetValue(sheetId, out LabelAspect labelAspect);
            var attribs = new LabelAspectRendererAttribs();
            if (labelAspect != null)
            {
                attribs.FontName = labelAspect.FontName.ToString();
                attribs.FontSize = labelAspect.FontSize;
                attribs.FontColor = labelAspect.FontColor;
                attribs.IsBold = labelAspect.IsBold;
                attribs.BackColor = labelAspect.BackGroundColor;
                attribs.Opacity = labelAspect.Opacity;
            }
            attribs.FontSizeMm = GetDefaultLabelSize(attribs.FontSize);
            return new LabelSheetStyles(sheetId, attribs);
        }

        /// <summary>How the labels of the map are shown, whatever their style (None hides them all).</summary>
        public LabelVisibility LabelVisibilityType { get; private set; } = LabelVisibility.Normal;

        /// <summary>Shows the labels of every label style of the map that way.</summary>
        public void SetLabelVisibilityType(LabelVisibility visibility)
        {
            LabelVisibilityType = visibility;
            foreach (LabelStyleRef style in Content.LabelStyles)
                style.Visibility = visibility;
        }

        /// <summary>
        /// Gives those objects of the sheet the sheet's own label style again (made from the sheet's label aspect, under
        /// the sheet's id, when the map has none yet).
        /// </summary>
        public void SetGeometryLabelStyle(Guid sheetId, IEnumerable<Guid> mapObjectIds)
        {
            SheetRef sheet = Content.Map.Sheets.Get(sheetId);
            if (sheet == null)
                return;
            LabelStyleRef style = Content.LabelStyles.Get(sheetId);
            if (style == null)
            {
                LabelAspectRendererAttribs attribs = GetLabelSheetStyles(sheetId).AspectAttribs;
                style = Content.LabelStyles.Add(sheetId);
                style.SizeMode = LabelSizeMode.Fit;
                style.Visibility = LabelVisibilityType;
                style.Size = attribs.FontSizeMm;
                style.Tag = attribs;
            }
            sheet.VisibleLabelStyles.Add(style.Id);
            foreach (Guid id in mapObjectIds)
            {
                GeometryRef geometry = sheet.Get(id);
                if (geometry != null)
                    geometry.LabelStyle = style;
            }
        }

        /// <summary>
        /// Gives those objects of the sheet the label texts given (object id, text; a null text: no label). The objects
        /// the sheet does not hold are passed over.
        /// </summary>
        public void SetGeometryLabelContent(Guid sheetId, IEnumerable<KeyValuePair<Guid, string>> labels)
        {
            SheetRef sheet = Content.Map.Sheets.Get(sheetId);
            if (sheet == null)
                return;
            foreach (KeyValuePair<Guid, string> label in labels)
            {
                GeometryRef geometry = sheet.Get(label.Key);
                if (geometry != null)
                    geometry.Label = label.Value != null ? new Label(label.Value) : null;
            }
        }

        /// <summary>
        /// The diagnoses shown beside the objects of each sheet (sheet id, then object id), as the diagnosis screens gave
        /// them by <see cref="UpdateDiagnosisLabels"/>.
        /// </summary>
        public Dictionary<Guid, Dictionary<Guid, Lanlavik.PV.Core.Parcels.Diagnosis>> DiagnosisLabels { get; } = new Dictionary<Guid, Dictionary<Guid, Lanlavik.PV.Core.Parcels.Diagnosis>>();

        /// <summary>
        /// Shows those diagnoses beside those objects of the sheet (object id, diagnosis); a null diagnosis takes the
        /// object's diagnosis away.
        /// </summary>
        public void UpdateDiagnosisLabels(Guid sheetId, IEnumerable<KeyValuePair<Guid, Lanlavik.PV.Core.Parcels.Diagnosis>> diagnoses)
        {
            if (!DiagnosisLabels.TryGetValue(sheetId, out Dictionary<Guid, Lanlavik.PV.Core.Parcels.Diagnosis> sheetDiagnoses))
            {
                sheetDiagnoses = new Dictionary<Guid, Lanlavik.PV.Core.Parcels.Diagnosis>();
                DiagnosisLabels[sheetId] = sheetDiagnoses;
            }
            foreach (KeyValuePair<Guid, Lanlavik.PV.Core.Parcels.Diagnosis> diagnosis in diagnoses)
            {
                if (diagnosis.Value != null)
                    sheetDiagnoses[diagnosis.Key] = diagnosis.Value;
                else
                    sheetDiagnoses.Remove(diagnosis.Key);
            }
            OnPropertyChanged(nameof(DiagnosisLabels));
        }

        /// <summary>
        /// Drops the positions the user gave the labels of those objects of the sheet: the map places them again (on
        /// their geometry as it now stands).
        /// </summary>
        public void DeleteUserLabelPosition(Guid sheetId, IEnumerable<Guid> mapObjectIds)
        {
            SheetRef sheet = Content.Map.Sheets.Get(sheetId);
            if (sheet == null || mapObjectIds == null)
                return;
            foreach (Guid id in mapObjectIds)
            {
                GeometryRef geometry = sheet.Get(id);
                if (geometry != null)
                    geometry.LabelPosition = null;
            }
        }

        /// <summary>Ids of the sheets whose points are drawn flat, at the size of their aspect on screen whatever the zoom
        /// (2D), rather than at their size on the map (3D).</summary>
        public HashSet<Guid> Point2dSheets { get; } = new HashSet<Guid>();

        /// <summary>
        /// Draws the points of the active sheet flat, at the size of their aspect on screen whatever the zoom (2D), when
        /// <paramref name="preservezoom"/>, else at their size on the map (3D); the objects' aspects are set again, those
        /// not yet known read through <paramref name="aspectsProvider"/>.
        /// </summary>
        public void SetAspectPoint2dOnActiveSheet(bool preservezoom, IAspectProvider aspectsProvider, IImageProvider imagesProvider)
        {
            SheetRef sheet = Content.Map.ActiveSheet;
            if (sheet == null)
                return;
            if (preservezoom)
                Point2dSheets.Add(sheet.Id);
            else
                Point2dSheets.Remove(sheet.Id);
            SetAspects(sheet.Id, aspectsProvider, imagesProvider, sheet.Select(geometry => new KeyValuePair<Guid, Guid>(geometry.Id, geometry.IdAspect)).ToList());
            OnPropertyChanged(nameof(Point2dSheets));
        }

        /// <summary>Which sheets' labels are shown (the tools' kinds hide the sheets' own).</summary>
        public DisplayLabelKind LabelKind { get; private set; } = DisplayLabelKind.ActiveSheet;

        /// <summary>Whether the sheets' labels are shown.</summary>
        public bool IsLabelVisible { get; private set; }

        /// <summary>The kinds of geometries whose labels are shown.</summary>
        public LabelGeometriesKind LabelGeometries { get; private set; } = LabelGeometriesKind.Geometry;

        /// <summary>
        /// Shows the labels of the objects of the active sheet only, or of every sheet, as <paramref name="kind"/> says, of
        /// the kinds of geometries given, when <paramref name="visible"/>; hides every other label (all of them when not
        /// visible, or when a tool shows labels of its own).
        /// </summary>
        public void UpdateLabelVisibilitySettings(DisplayLabelKind kind, bool visible, LabelGeometriesKind geometries)
        {
            LabelKind = kind;
            IsLabelVisible = visible;
            LabelGeometries = geometries;
            bool sheetsLabels = visible && (kind == DisplayLabelKind.ActiveSheet || kind == DisplayLabelKind.AllSheet);
            Guid activeSheetId = ActiveSheetId;
            foreach (SheetRef sheet in Content.Map.Sheets)
            {
                bool sheetShown = sheetsLabels && (kind == DisplayLabelKind.AllSheet || sheet.Id == activeSheetId);
                foreach (GeometryRef geometry in sheet)
                    geometry.LabelVisible = sheetShown && (geometries & GeometryKind(geometry.Geometry)) != 0;
            }
            OnPropertyChanged(nameof(IsLabelVisible));
        }

        /// <summary>The kind of the geometry as the label settings name it (none for an empty one).</summary>
        private static LabelGeometriesKind GeometryKind(GeometryBase geometry)
        {
            switch (geometry?.Geometry)
            {
                case NetTopologySuite.Geometries.IPuntal _:
                    return LabelGeometriesKind.Points;
                case NetTopologySuite.Geometries.ILineal _:
                    return LabelGeometriesKind.Lines;
                case NetTopologySuite.Geometries.IPolygonal _:
                    return LabelGeometriesKind.Polygons;
                default:
                    return LabelGeometriesKind.Nothing;
            }
        }

        /// <summary>
        /// Draws the sheet as its settings say: shown or hidden, with its opacity (0 to 1), its label style and aspect
        /// display as they are.
        /// </summary>
        public void UpdateSheetSettings(MapCategorySheet mapCategorySheet)
        {
            SheetRef sheet = Content.Map.Sheets.Get(mapCategorySheet.SheetId);
            MapSheetSettings settings = mapCategorySheet.MapSheetSettings;
            if (sheet == null || settings == null)
                return;
            sheet.IsVisible = settings.IsVisible;
            sheet.Opacity = (byte)(Math.Max(0d, Math.Min(1d, settings.Opacity)) * 255d);
            if (settings.LabelAspect != null)
                LabelStyles[mapCategorySheet.SheetId] = settings.LabelAspect;
        }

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

        /// <summary>
        /// Gives the engine the aspects of a tool of the product's (their ids are those its objects name; an aspect of an id
        /// already given replaces it).
        /// </summary>
        public void AddToolAspect(IEnumerable<AspectRef> aspects)
        {
            foreach (AspectRef aspect in aspects)
            {
                Content.Aspects.Remove(aspect.Id);
                Content.Aspects.Add(aspect);
            }
            OnPropertyChanged(nameof(Aspects));
        }

        /// <summary>Takes the aspects of a tool (given with <see cref="AddToolAspect"/>) out of the engine.</summary>
        public void DeleteToolAspect(IEnumerable<Guid> aspectIds)
        {
            foreach (Guid aspectId in aspectIds)
                Content.Aspects.Remove(aspectId);
            OnPropertyChanged(nameof(Aspects));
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
            LoadGeometries(sheetId, aspects, images, (IEnumerable<GeoObject>)geoObjects);
        }

        /// <summary>Loads the objects into the sheet (added to the map when missing).</summary>
        public void LoadGeometries(Guid sheetId, IAspectProvider aspects, IImageProvider images, IEnumerable<GeoObject> geoObjects)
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
