/*
 * Builds a print map of one map kind into a PVMapEngine. It loads the map setup, settings and SRS,
 * resets the engine and fills the sheet cache. Then, for each chosen Sheet found in the map setup,
 * it adds the sheet and, for real, visible, non-screenshot sheets, loads, sorts and hands over its
 * objects' geometries. Sheets must be set before Load, and the three providers are shared with the
 * engine, with aspects cleared on every Load while sheets and images stay cached. Afterwards it
 * sets the active sheet, selection aspect, label styles and fixed layout values; Unload and
 * Dispose do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Config.SRS;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Loading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing.IterationParameters;
// The printed sheet of the document parameters (Common.Map.Config.Sheet names the map configuration's).
using Sheet = Lanlavik.PV.Engine.Printing.IterationParameters.Sheet;
using Lanlavik.ServiceModel;
using SheetRef = Lanlavik.IC.Core.SheetRef;

namespace Lanlavik.PV.Core.Printing.Map;

public class GenericMapLoader : MapLoader
{
    #region Properties

    public MapKind MapKind { get; private set; }

    /// <summary>
    /// Each entry's Id is looked up both in SheetsProvider and in the map's category sheets, and
    /// its Filter and Kind decide how the sheet is loaded.
    /// </summary>
    public List<Sheet> Sheets { get; set; }

    /// <summary>
    /// Becomes the engine's active sheet; when it is in the map setup, it also decides whether that
    /// sheet stays on top.
    /// </summary>
    public Guid ActiveSheetId { get; set; }

    public AspectsProvider Aspects { get; private set; }

    public ImagesProvider Images { get; private set; }

    public SheetsProvider SheetsProvider { get; private set; }

    #endregion

    #region Constructors

    public GenericMapLoader(MapKind mapKind)
    {
        this.MapKind = mapKind;
        this.Aspects = new();
        this.Images = new();
        this.SheetsProvider = new();
    }

    #endregion

    #region Methods

    public override void Load(PVMapEngine printEngine)
    {
        // The business result is discarded here, as are those of the SRS and sheet loads below.
        var map = ServiceProviderHelper<IMapService>.Instance.LoadMap(this.MapKind, PVContextManager.CurrentSettingMode, out _);
        printEngine.Clear();
        // The internal SRS is fixed to Web Mercator (EPSG:3857), while the default map SRS comes
        // from the domain settings below.
        printEngine.ToolManager.General.SetInternalSrsId("EPSG:3857");
        this.Aspects.Clear();
        var settings = SettingsManager.GetSettings<MapSettings>();
        printEngine.UpdateSettings(settings.MapUserSettings);
        var mapService = ServiceProviderHelper<ILoadMapService>.Instance;
        var filter = new LookupSrsFilter
        {
            LoadingLevel = LoadingLevel.VeryLight,
            IdsToLoad = new() { settings.MapDomainSettings.SpatialRefSystemId }
        };
        // Only the domain SRS id is requested, and srs[0] is taken as that SRS.
        var srs = mapService.LoadSrs(filter, out _);
        printEngine.ToolManager.General.DefaultMapSrs = srs[0].SrsId;
        // Missing sheets are fetched in one call so the indexer on the next line finds every
        // chosen sheet.
        this.SheetsProvider.Load(this.Sheets.Select(item => item.Id), out _);
        //List<Common.Map.LookupSheet> used create the ObjectBusinessKind dictionary
        var lookupSheets = this.Sheets.Select(item => this.SheetsProvider[item.Id]).ToList();
        // Merges the object kinds of all chosen sheets, keeping the first one seen per Id; two
        // sheets both listing kind K add K once.
        var objectBusinessKinds = new Dictionary<System.Guid, ObjectBusinessKind>();
        foreach (var objectBusinessKind in lookupSheets.SelectMany(item => item.SheetBusinessKind.ObjectBusinessKinds))
        {
            if (!objectBusinessKinds.ContainsKey(objectBusinessKind.Id))
            {
                objectBusinessKinds.Add(objectBusinessKind.Id, objectBusinessKind);
            }
        }
        //MapCategorySheet to get more complete info on sheet
        var mapSheets = map.MapCategories.SelectMany(item => item.MapCategorySheets).ToDictionary(item => item.SheetId, item => item);
        // Each SheetId must occur once across all categories, as ToDictionary rejects duplicates.
        // Chosen sheets absent from the map setup are skipped entirely.
        foreach(var sheet in this.Sheets)
        {
            if (mapSheets.TryGetValue(sheet.Id, out var mapCategorySheet))
            {
                // Each sheet gets its own one-entry filter map keyed by its id.
                Dictionary<System.Guid, Common.BusinessFilter.FilterBase> printEngineFilters = new();
                printEngineFilters.Add(sheet.Id, sheet.Filter);
                printEngine.AddSheet(mapCategorySheet, printEngineFilters, this.SheetsProvider, this.Aspects, this.Images);
                // Virtual, hidden and screenshot sheets are still added to the engine and get
                // their settings below, but no objects or geometries are loaded for them.
                if (!mapCategorySheet.IsVirtualSheet && mapCategorySheet.MapSheetSettings.IsVisible && sheet.Kind != Common.Map.SheetBusinessKindKind.Screenshot)
                {
                    var mapObjectsLoader = MapObjectsLoaderFactory.CreateMapObjectsLoader(mapCategorySheet, objectBusinessKinds);
                    mapObjectsLoader.Filter = sheet.Filter;
                    mapObjectsLoader.ZoneToLoad = null;
                    mapObjectsLoader.Load();
                    mapObjectsLoader.Sort();
                    // Sorting runs before the geometries reach the engine, so they arrive in the
                    // loader's sorted order.
                    printEngine.LoadGeometries(sheet.Id, this.Aspects, this.Images, mapObjectsLoader.MapObjectsResult);
                    if(UIMapHelper.IsRasterSheet(sheet.Kind))
                    {
                        // Runs after LoadGeometries because it edits the rasters now held by the
                        // engine's sheet.
                        SetRasterAttribution(printEngine.Content.Map.Sheets.Get(sheet.Id));
                    }
                }
                printEngine.UpdateSheetSettings(mapCategorySheet);
            }
        }
        printEngine.ActiveSheetId = this.ActiveSheetId;
        if (mapSheets.TryGetValue(this.ActiveSheetId, out var activeSheet))
        {
            // The active sheet is forced on top only when its business kind differs from the kind
            // tied to this loader's map kind.
            printEngine.Engine.ToolManager.Sheet.ActiveSheetAlwaysOnTop = activeSheet.SheetBusinessKindKind != MapHelper.GetSheetBusinessKindKind(this.MapKind);
        }
        printEngine.ToolManager.Select.SetSelectAspect(new Lanlavik.IC.Core.Representation.AspectOver());
        // As in the loop above, chosen sheets that are not in the map setup are skipped.
        printEngine.UpdateLabelStyles(this.Sheets.Where(item => mapSheets.ContainsKey(item.Id)).Select(item => mapSheets[item.Id]).Select(item => new KeyValuePair<System.Guid, LabelAspect>(item.SheetId, item.MapSheetSettings.LabelAspect)));
        // Fixed print layout: label scale 1, compass shown with right margin 5, scale bar height
        // 2.5, raster attribution size 3.75 and automatic label display.
        printEngine.LabelScaleFactor = 1;
        printEngine.Content.Settings.Compass.Visible = true;
        printEngine.Content.Settings.Compass.MarginRight = 5;
        printEngine.Content.Settings.ScaleBar.Height = 2.5;
        printEngine.Content.Settings.RasterAttributionSettings.Size = 3.75;
        printEngine.SetLabelVisibilityType(IC.Core.LabelVisibility.AutomaticDisplay);
    }

    private static void SetRasterAttribution(SheetRef sheet)
    {
        foreach (var geometry in sheet.GetGeometries(IC.Core.GeometryOrder.ById))
        {
            if (geometry.Geometry is IC.Core.Geometries.Raster raster)
            {
                if ((raster.ConnectionString["Type"] == "Wmts")
                    && (raster.ConnectionString["BaseUrl"].StartsWith("https://wxs.ign.fr", StringComparison.OrdinalIgnoreCase))
                    && (raster.ConnectionString.TryGetValue("Attribution") != null))
                {
                    // The connection string is rebuilt through a builder and assigned back to the
                    // raster.
                    ConnectionStringBuilder cs = new(raster.ConnectionString.ToString());
                    cs["Attribution"] = ApplicationResources.Instance.GetString("Engine.Printing.MapPrinting.IGNCopyrightWithNoReproduction");
                    raster.ConnectionString = cs.ToConnectionString();
                }
            }
        }
    }

    public override void Unload()
    {
    }

    protected override void Dispose(bool disposing)
    {
    }

    #endregion
}
