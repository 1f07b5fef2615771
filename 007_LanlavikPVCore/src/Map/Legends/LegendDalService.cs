/*
 * Builds map legend blocs, one per requested sheet, by pairing each sheet with its theme variable
 * and handing both to LegendLoader. Bloc holds a sheet's settings, variable, filter, titles and
 * legend lines while it is built, and SortedLines lets lines and their sorted flag be assigned
 * together. The single-sheet Load runs one loader directly, while the list overload loads the map,
 * runs a loader for each requested sheet the map contains, drops blocs without lines, then
 * collapses and sorts the rest as a group. Each Bloc is finally copied into a MapLegendBloc that
 * keeps only titles, lines and sheet ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.Representation;
namespace Lanlavik.PV.Core.Map.Legends;

public class Bloc
{
    public Sheet Sheet { get; set; }
    public MapSheetSettings MapSheetSettings { get; set; }
    public LegendVariable Variable { get; set; }
    public FilterBase Filter { get; set; }
    public List<string> Titles { get; set; }
    public List<MapLegendLine> Items { get; set; }
    public List<Sheet> Sheets { get; set; }
    public bool Sorted { get; set; }

    /// <summary>
    /// Takes both the lines and their sorted flag, whereas the list overload below replaces only
    /// Items and leaves Sorted as it was.
    /// </summary>
    public void Assign(SortedLines lines)
    {
        Items = lines.Items;
        Sorted = lines.Sorted;
    }

    public void Assign(List<MapLegendLine> lines)
    {
        Items = lines;
    }
}

public class Sheet
{
    public Guid Id { get; set; }
    public SheetBusinessKindKind Kind { get; set; }
    public RightLinkLevel RightLinkLevel { get; set; }
    public string Name { get; set; }
    public Guid SheetBusinessKindId { get; set; }

    public Sheet()
    {
    }

    public Sheet(MapCategorySheet sheet)
    {
        Id = sheet.SheetId;
        Kind = sheet.SheetBusinessKindKind;
        RightLinkLevel = sheet.RightLinkLevel;
        Name = sheet.Name;
        SheetBusinessKindId = sheet.SheetBusinessKindId;
    }
}

public class SortedLines
{
    public List<MapLegendLine> Items { get; set; }
    public bool Sorted { get; set; }

    public SortedLines()
    {
    }

    public SortedLines(List<MapLegendLine> items, bool sorted)
    {
        Items = items;
        Sorted = sorted;
    }
}


public class LegendDalService
{
    #region Properties

    public Connect Connect { get; set; }

    public BusinessResult Br { get; set; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// First() throws when no sheet or no variable comes back for the given ids. No map sheet
    /// settings are passed to Run on this path.
    /// </summary>
    public MapLegendBloc Load(Guid sheetId, Guid themeVariableId, Guid thirdId, FilterBase filter)
    {
        var loader = new LegendLoader
        {
            Connect = Connect,
            Br = Br
        };

        var sheet = loader.LoadSheets(sheetId.Yield()).First();

        var variable = AspectDalService.GetVariables(themeVariableId.Yield(), Connect, Br).First();

        loader.ThirdId = thirdId;

        var bloc = loader.Run(sheet, variable, filter, null);
        return MakeMapLegendBloc(bloc);
    }

    public List<MapLegendBloc> Load(MapKind mapKind, Guid thirdId, IList<LegendSheetRequest> sheets)
    {
        // Indexes the request by sheet id; ToDictionary throws if two requests share the same id.
        var sheetsIdx = sheets.ToDictionary(item => item.Id);

        var map = new MapDalService().LoadMap(mapKind, thirdId, false, Connect, Br);

        var categories = map.MapCategories;
        // Keeps only the map's sheets that were requested, in the map's category order; requested
        // ids the map does not contain are ignored.
        var sheetInfos = categories.SelectMany(item => item.MapCategorySheets).Where(item => sheetsIdx.ContainsKey(item.SheetId)).ToList();
        // Distinct, so a theme variable shared by several sheets is fetched only once.
        var settingsIds = sheetInfos.Select(item => item.MapSheetSettings.ThemeVariableId).Distinct();

        var variables = AspectDalService.GetVariables(settingsIds, Connect, Br).ToDictionary(item => item.Id);

        var blocs = new List<Bloc>();
        foreach (var sheetInfo in sheetInfos)
        {
            var filter = sheetsIdx[sheetInfo.SheetId];
            var variable = variables[sheetInfo.MapSheetSettings.ThemeVariableId];

            // A new loader per sheet, so no loader state carries over from one sheet to the next.
            var loader = new LegendLoader
            {
                Connect = Connect,
                Br = Br,
                ThirdId = thirdId
            };

            var bloc = loader.Run(new Sheet(sheetInfo), variable, filter.Filter, sheetInfo.MapSheetSettings);
            blocs.Add(bloc);
        }

        // Empty blocs are dropped before Collapse and SortLines, so those steps and the returned
        // list see only blocs that have lines.
        blocs.RemoveAll(item => item.Items.Count == 0);

        LegendLoader.Collapse(blocs);
        LegendLoader.SortLines(blocs);

        return blocs.Select(item => MakeMapLegendBloc(item)).ToList();
    }

    private static MapLegendBloc MakeMapLegendBloc(Bloc bloc)
    {
        var mapBloc = new MapLegendBloc
        {
            Titles = bloc.Titles,
            Items = bloc.Items,
            SheetIds = bloc.Sheets.Select(item => item.Id).ToList()
        };

        return mapBloc;
    }

    #endregion Methods
}
