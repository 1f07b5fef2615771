/*
 * Reads and writes the SQL Server tables behind a map: its categories, the sheets in each
 * category, and each sheet's display settings with their label aspect and legend graph links.
 * LoadMap runs one joined query and drops the sheets that the caller's rights refuse. It groups
 * the remaining rows into categories, then resolves sheet settings by falling back from user rows
 * to domain rows to rows of the Lanlavik domain, and builds defaults where none exist. UpdateMap
 * reloads the stored map, compares it with the given one and passes only new or changed category
 * and sheet settings to the MERGE-based writers. AddOrUpdateMapSheetSettings settles each
 * setting's stored Id before the label aspect and graph writers run, because both key their rows
 * by that Id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.Data.SqlClient;
using System.Data.SqlTypes;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Sync;
using BellatroProg = Lanlavik.Progiciel;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Common.Map.Representation;
using System.Globalization;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Common.Analysis;
using Lanlavik.PV.Core.Map.Labels;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.BusinessFilter;


namespace Lanlavik.PV.Core.Map
{
    using Map = Lanlavik.PV.Common.Map.Map;

    /// <summary>
    /// Class that manage the methods that interact with the database of SQL Server for the map management.
    /// </summary>
    public class MapDalService
    {
        /// <summary>
        /// Rights cache for this instance. GetFunctionManager fills it on first use, and every
        /// later load on the same instance reuses it.
        /// </summary>
        private FunctionManager _functionManager;
        /// <summary>
        /// Sync concept that the category and sheet settings writers pass to SyncSqlQueryService
        /// along with their commands.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get
            {
                return SyncConcept.PVMap;
            }
        }

        /// <summary>
        /// Returns the cached FunctionManager and queries ComputeRightDalService only while the
        /// cache is null. If that query returns null, the next call queries again.
        /// </summary>
        public FunctionManager GetFunctionManager(BellatroProg.Data.Connect connect, BusinessResult br)
        {
            if (this._functionManager == null)
            {
                this._functionManager = ComputeRightDalService.GetFunctions(connect, br, false);
            }
            return this._functionManager;
        }

        /// <summary>
        /// Replaces the cached rights, so GetFunctionManager returns this value without querying.
        /// Passing null makes the next call query again.
        /// </summary>
        public void SetFunctionManager(FunctionManager value)
        {
            this._functionManager = value;
        }

        #region Loading methods

        /// <summary>
        /// Load a map depending the MapKind's parameter.
        /// </summary>
        /// <param name="mapKind">map kind's parameter</param>
        public Map LoadMap(MapKind mapKind, Guid thirdId, bool autoSaveMissingSettings, ConnectBase conn, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(mapKind, "mapKind");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            // The map is filled inside the reader loop below; the early returns before it hand
            // back a different object.
            Map map = new Map();

            using (DataAccessSession<SqlDataExceptionHandler<Map>> session =
                new DataAccessSession<SqlDataExceptionHandler<Map>>(conn, businessResult))
            {
                // An empty thirdId means the current third from the session's context. If none can
                // be resolved, a new Map is returned instead of null, so the caller cannot tell
                // this case from a map that has no sheets.
                Guid currentThirdId = thirdId;
                if (currentThirdId == Guid.Empty)
                {
                    currentThirdId = PVContextService.GetCurrentThird(session.Connection as BellatroProg.Data.Connect, businessResult);
                    if (businessResult.HasViolations() || currentThirdId == Guid.Empty)
                    {
                        return new Map();
                    }
                }

                // Rights must be known before any row is read, because ReadMapCategorySheet
                // filters each sheet through them. A violation here returns null, which UpdateMap
                // treats as nothing to update.
                var functionManager = GetFunctionManager(session.Connection as BellatroProg.Data.Connect,
                    businessResult);
                if (businessResult.HasViolations())
                {
                    return null;
                }

                // One row per sheet of the map in the current domain. MapCategorySettings is
                // left-joined on the resolved third, so IsExpanded is NULL when that third never
                // stored it. The ORDER BY keeps each category's rows together, which the grouping
                // loop below relies on.
                String query =
@"
SELECT 
    PV.MapCategory.Id as MapCategoryId, 
    PV.MapCategory.SheetCategoryId,
    PV.MapCategory.CategoryOrder,
    PV.MapCategorySheet.Id as MapCategorySheetId,
    PV.MapCategorySheet.SheetId, 
    PV.MapCategorySheet.SheetOrder,
    PV.MapCategorySettings.IsExpanded,
    PV.SheetBusinessKind.Id as SheetBusinessKindId,
    PV.SheetBusinessKind.ConceptId as ConceptSheetId,
    PV.SheetBusinessKind.SheetBusinessKindKindId,
    PV.SheetBusinessKind.Type as SheetBusinessKindType,
    PV_System.SheetBusinessKindKind.FunctionnalRightId AS FunctionnalRightId,
    PV_System.SheetBusinessKindKind.DomainRightId AS DomainRightId,
    PV_System.SheetBusinessKindKind.FarmGroupRightId AS FarmGroupRightId,
    PV_System.SheetBusinessKindKind.FarmRightId AS FarmRightId,
    PV.Sheet_Domain.MinScale as SheetMinScale,
    PV.Sheet_Domain.MaxScale as SheetMaxScale,
    PV.Sheet_Domain.RightsLinkLevelId as RightLinkLevel,
    PV.Sheet_Domain.Name AS SheetUserName,
    " + SqlQueryService.GetResourceStringFromTarget("PV.Sheet_Domain.NameResourceId", "SheetResourceName") + @",
    PV.SheetBusinessKind.IsVirtualSheet as SheetBusinessKindIsVirtualSheet,
    PV.SheetBusinessKind.IsZoomable as SheetBusinessKindIsZoomableSheet,
    PV_System.SheetDataSource.Id as SheetDataSourceId, 
    PV_System.SheetDataSource.Description as SheetDataSourceDescriptionIndiv,
    PV_System.SheetDataSource.DescriptionOrga as SheetDataSourceDescriptionOrga,
	PV.SheetDataSource_User.Description as SheetDataSourceUserDescription,
    PV.SheetDataSource_User.DataSourceFormatId,
    PV_System.SheetDataSource.DataSourceKindId as DataSourceKind
FROM PV.MapCategorySheet
    INNER JOIN PV.MapCategory ON PV.MapCategory.Id = PV.MapCategorySheet.MapCategoryId AND PV.MapCategory.DomainId = PV.MapCategorySheet.DomainId 
        LEFT OUTER JOIN PV.MapCategorySettings ON (PV.MapCategorySettings.MapCategoryId = PV.MapCategory.Id 
            AND PV.MapCategorySettings.DomainId = PV.MapCategory.DomainId AND PV.MapCategorySettings.ThirdId = @ThirdId )
    INNER JOIN PV.Sheet_Domain on PV.Sheet_Domain.SheetId = PV.MapCategorySheet.SheetId and PV.Sheet_Domain.DomainId = @DomainId
    INNER JOIN PV.Sheet on PV.Sheet.Id = PV.MapCategorySheet.SheetId 
        INNER JOIN PV.SheetBusinessKind on PV.SheetBusinessKind.Id = PV.Sheet.SheetBusinessKindId  
        LEFT JOIN PV_System.SheetDataSource ON PV_System.SheetDataSource.Id = PV.Sheet_Domain.SheetDataSourceId
        LEFT JOIN PV.SheetDataSource_User ON PV.SheetDataSource_User.Id = PV.Sheet_Domain.SheetDataSourceUserId AND PV.SheetDataSource_User.DomainId = @DomainId
            INNER JOIN PV_System.SheetBusinessKindKind ON PV_System.SheetBusinessKindKind.Id = PV.SheetBusinessKind.SheetBusinessKindKindId
WHERE
    PV.MapCategory.DomainId = @DomainId
    AND PV.MapCategory.MapId = @MapId
ORDER BY PV.MapCategory.CategoryOrder, PV.MapCategorySheet.SheetOrder;";

                using (var command = session.CreateSqlCommand(query))
                {
                    // The MapKind value is both the MapId filter and, below, the map's Id.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@MapId", (int)mapKind));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", currentThirdId));

                    // Concept id of each kept sheet. It is used later to choose a default theme
                    // for sheets that have no stored settings.
                    Dictionary<Guid, int> mapCategorySheetIdToConceptSheetId = new Dictionary<Guid, int>();
                    // Sheets whose Name still holds a resource key. They are translated in one
                    // batch once all rows are read.
                    List<MapCategorySheet> sheetsToTranslate = new List<MapCategorySheet>();

                    using (var reader = command.ExecuteReader())
                    {
                        map.Id = (int)mapKind;
                        map.MapCategories = new MapCategoryCollection();

                        // Rows arrive sorted by category, so a new MapCategory starts only when
                        // MapCategoryId differs from the previous kept row. For example, kept rows
                        // of categories A, A, B give two categories holding two sheets and one
                        // sheet.
                        Guid lastMapCategoryId = Guid.Empty;
                        while (reader.Read())
                        {
                            MapCategorySheet mapCategorySheet = ReadMapCategorySheet(reader, functionManager, sheetsToTranslate);
                            // A null sheet was refused by the rights check, and its row is skipped
                            // before the category is read. A category whose sheets are all refused
                            // therefore never appears in the map.
                            if (mapCategorySheet != null)
                            {
                                Guid currentMapCategoryId = reader.GetValue<Guid>("MapCategoryId");
                                if (lastMapCategoryId != currentMapCategoryId)
                                {
                                    lastMapCategoryId = currentMapCategoryId;
                                    MapCategory mapCategory = ReadMapCategory(reader);
                                    map.MapCategories.Add(mapCategory);
                                }

                                // Dictionary.Add throws if the same MapCategorySheetId comes
                                // twice. A missing concept id is stored as -1.
                                mapCategorySheetIdToConceptSheetId.Add(mapCategorySheet.Id, reader.GetValue<int>("ConceptSheetId", -1));
                                // The sheet joins the last category added, which is its own
                                // because that category was created just above when the id
                                // changed.
                                map.MapCategories[map.MapCategories.Count - 1].MapCategorySheets.Add(mapCategorySheet);
                            }
                        }
                    }

                    // One call fetches the translations of all queued names. Each Name is then
                    // replaced by the value found under the resource key it held.
                    if (sheetsToTranslate.Count > 0)
                    {
                        var translations = SqlQueryService.LoadResourceStringFromTarget(sheetsToTranslate.Select(item => item.Name).ToList(), session.Connection, businessResult);
                        foreach (var sheet in sheetsToTranslate)
                        {
                            sheet.Name = translations[sheet.Name];
                        }
                    }

                    // Settings are resolved with the caller's thirdId, not currentThirdId. An
                    // empty argument therefore loads no user-level sheet settings, even when a
                    // current third was found above.
                    LoadMapSheetSettings(map, thirdId, mapCategorySheetIdToConceptSheetId, autoSaveMissingSettings, functionManager, session.Connection as BellatroProg.Data.Connect, businessResult);
                }

                // The session is completed only when no violation was recorded during the load.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return map;
        }

        /// <summary>
        /// Builds a category from the current row's category columns. IsExpanded comes from a left
        /// join, so NULL reads as -1 and gives false; only a stored 1 gives true.
        /// </summary>
        private static MapCategory ReadMapCategory(DataAccessReaderResult r)
        {
            MapCategory mapCategory = new MapCategory
            {
                Id = r.GetValue<Guid>("MapCategoryId"),
                Order = r.GetValue("CategoryOrder", -1),
                SheetCategoryId = r.GetValue<Guid>("SheetCategoryId"),
                IsExpanded = r.GetValue("IsExpanded", (short)-1) == 1,
                MapCategorySheets = new MapCategorySheetCollection()
            };

            return mapCategory;
        }

        /// <summary>
        /// Turns one query row into a sheet, or returns null when SheetRule.CanAddSheet refuses the
        /// row's rights and link level. A refused sheet is not added to sheetsToTranslate either.
        /// </summary>
        private static MapCategorySheet ReadMapCategorySheet(DataAccessReaderResult r, FunctionManager functionManager, List<MapCategorySheet> sheetsToTranslate)
        {
            int functionnalRight = r.GetValue<int>("FunctionnalRightId", -1);
            int? domainRight = r.GetNullableValue<int>("DomainRightId");
            int? farmGroupRight = r.GetNullableValue<int>("FarmGroupRightId");
            int? farmRight = r.GetNullableValue<int>("FarmRightId");
            SheetBusinessKindType sheetBusinessKindType = EnumHelperPV.EnumValueOf<SheetBusinessKindType>(SqlQueryService.GetStringFromDataReader(r, "SheetBusinessKindType"));
            RightLinkLevel userLinkLevel = (RightLinkLevel)r.GetValue<int>("RightLinkLevel", -1);

            if (!SheetRule.CanAddSheet(functionnalRight, domainRight, farmGroupRight, farmRight, userLinkLevel, functionManager.GetFunction, sheetBusinessKindType))
            {
                return null;
            }

            MapCategorySheet mapCategorySheet = new MapCategorySheet();
            mapCategorySheet.Id = r.GetValue<Guid>("MapCategorySheetId");
            mapCategorySheet.SheetId = r.GetValue<Guid>("SheetId");
            mapCategorySheet.Order = r.GetValue("SheetOrder", -1);
            // Both flags are stored as smallint. NULL reads as -1 and counts as false, the same as
            // 0.
            mapCategorySheet.IsVirtualSheet = r.GetValue("SheetBusinessKindIsVirtualSheet", (short)-1) == 1;
            mapCategorySheet.IsZoomable = r.GetValue("SheetBusinessKindIsZoomableSheet", (short)-1) == 1;
            mapCategorySheet.MinScale = r.GetValue<int>("SheetMinScale");
            mapCategorySheet.MaxScale = r.GetValue<int>("SheetMaxScale");
            mapCategorySheet.SheetBusinessKindKind = (SheetBusinessKindKind)r.GetValue<int>("SheetBusinessKindKindId");

            mapCategorySheet.RightLinkLevel = userLinkLevel;
            // A domain-specific name is used as it is. Otherwise Name keeps the resource key
            // column and the sheet is queued so that LoadMap replaces the key with its
            // translation.
            mapCategorySheet.Name = r.GetValue("SheetUserName", (string)null);
            if (mapCategorySheet.Name == null) // non translated sheetname in PV.Sheet_Domain
            {
                mapCategorySheet.Name = r.GetValue("SheetResourceName", (string)null);
                sheetsToTranslate.Add(mapCategorySheet);
            }

            mapCategorySheet.SheetBusinessKindId = r.GetValue<Guid>("SheetBusinessKindId");


            // Choice of connection string: in an Orga solution, a user data source description
            // takes precedence over the Orga description. Any other customer kind takes the Indiv
            // description and ignores the user one.
            string dsUserDescription = r.GetValue("SheetDataSourceUserDescription", (string)null);
            if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Orga)
            {
                if (dsUserDescription == null)
                {
                    mapCategorySheet.ConnectionString = r.GetValue("SheetDataSourceDescriptionOrga", (string)null);
                }
                else
                {
                    mapCategorySheet.ConnectionString = dsUserDescription;
                }
            }
            else
            {
                mapCategorySheet.ConnectionString = r.GetValue("SheetDataSourceDescriptionIndiv", (string)null);
            }

            // Whichever string was chosen, possibly null, passes through MapHelper.DecryptCsPwd
            // before it is stored on the sheet.
            mapCategorySheet.ConnectionString = MapHelper.DecryptCsPwd(mapCategorySheet.ConnectionString);
            // Without a user data source or a system data source, these read as
            // DataSourceFormat._Undefined and Guid.Empty.
            mapCategorySheet.UserDataSourceFormat = r.GetValue("DataSourceFormatId", DataSourceFormat._Undefined);
            mapCategorySheet.DataSourceId = r.GetValue("SheetDataSourceId", Guid.Empty);

            // Same test as above: a user data source in an Orga solution is UserExecutable.
            // Otherwise the system data source's kind is cast, and -1 is used when the left join
            // found none.
            if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Orga && dsUserDescription != null)
            {
                mapCategorySheet.DataSourceKind = DataSourceKind.UserExecutable;
            }
            else
            {
                mapCategorySheet.DataSourceKind = (DataSourceKind)r.GetValue<int>("DataSourceKind", -1);
            }

            return mapCategorySheet;
        }

        /// <summary>
        /// Pairs a settings row with the DomainId and ThirdId it was read from. The loader uses
        /// these to tell the requested level's own row from a domain or Lanlavik fallback.
        /// </summary>
        private class MapSheetSettingsWithLevel
        {
            public int DomainId { get; set; }
            public Guid? ThirdId { get; set; }
            public MapSheetSettings Settings { get; set; }
        }

        /// <summary>
        /// Gives every sheet of the map a MapSheetSettings. It loads stored or inherited settings,
        /// builds defaults for the rest, and assigns fresh ids to any not stored at the requested
        /// level, optionally saving them. Last, it swaps theme variables the user may not read for
        /// the Lanlavik domain's choice.
        /// </summary>
        private static void LoadMapSheetSettings(Map map, Guid thirdId, Dictionary<Guid, int> conceptSheetIds, bool autoSaveMissing, FunctionManager functions, BellatroProg.Data.Connect connect, BusinessResult br)
        {
            // categorySheets is a lazy query over the map and is walked three times. Every pass
            // sees the same sheets because the map's collections do not change in between.
            var categorySheets = map.MapCategories.SelectMany(item => item.MapCategorySheets);
            Dictionary<Guid, MapSheetSettings> settings = LoadMapSheetSettings(categorySheets.Select(item => item.Id), thirdId,  SqlQueryService.GetCurrentDomainId(), connect, br);

            foreach (var sheet in categorySheets)
            {
                // No row exists at any level, so a default is built. Its Id stays Guid.Empty so
                // the step below treats it like an inherited setting.
                if (!settings.ContainsKey(sheet.Id))
                {
                    MapSheetSettings sheetSettings = new MapSheetSettings();
                    sheetSettings.Id = Guid.Empty;
                    sheetSettings.MapCategorySheetId = sheet.Id;
                    sheetSettings.AspectDisplayKind = AspectDisplayKind.Fill;
                    sheetSettings.IsVisible = true;
                    sheetSettings.IsActivated = false;
                    // conceptSheetIds holds every sheet LoadMap kept, so this lookup finds each
                    // sheet of the map.
                    sheetSettings.ThemeVariableId = new AspectDalService().GetDefaultThemeForConcept(conceptSheetIds[sheet.Id], connect, br);
                    sheetSettings.SortVariable = "ThemeValue";
                    sheetSettings.SortDirection = ListSortDirection.Ascending;
                    sheetSettings.SurfaceWidth = 50;
                    // Activity log category sheets default to 0.25 opacity; all other sheets
                    // default to 1.
                    if (sheet.SheetBusinessKindKind == SheetBusinessKindKind.ActivityLogCategory)
                    {
                        sheetSettings.Opacity = 0.25;
                    }
                    else
                    {
                        sheetSettings.Opacity = 1;
                    }

                    sheetSettings.IsGraphEnable = true;
                    sheetSettings.LabelAspect = LabelRule.InitializeDefaultAspect();
                    settings.Add(sheet.Id, sheetSettings);
                }
            }

            // An empty Id marks both the defaults built above and the rows inherited from another
            // level, whose ids the inner loader blanked. Each gets a new Guid so it can be
            // inserted as the requested level's own row.
            List<MapSheetSettings> missingsettings = settings.Values.Where(item => item.Id == Guid.Empty).ToList();
            foreach (MapSheetSettings setting in missingsettings)
            {
                setting.Id = Guid.NewGuid();
            }
            // An empty thirdId saves these settings at domain level with no third.
            if (autoSaveMissing)
            {
                AddOrUpdateMapSheetSettings(missingsettings, thirdId == Guid.Empty ? (Guid?)null : thirdId, connect, br);
            }

            // Each theme id is checked once. The returned set holds the ids of variables that the
            // rights do not allow the user to read.
            HashSet<Guid> unallowedThemeIds = GetUnallowedThemeVariableId(settings.Values.Select(item => item.ThemeVariableId).Distinct().ToList(), functions, connect, br);
            if (unallowedThemeIds.Count != 0)
            {
                var unallowedThemeSettings = settings.Values.Where(item => unallowedThemeIds.Contains(item.ThemeVariableId));
                // Replacement themes come from the Lanlavik domain's settings for the same sheets.
                // With an empty third and the Lanlavik domain id, the inner loader skips the user
                // and domain levels. The indexer throws KeyNotFoundException for a sheet that has
                // no Lanlavik row. The swap happens after the optional save above, so saved rows
                // keep their original theme.
                var replacedSettings = LoadMapSheetSettings(unallowedThemeSettings.Select(item => item.MapCategorySheetId), Guid.Empty, SqlQueryService.GetLanlavikDomainId(), connect, br);
                foreach (var item in unallowedThemeSettings)
                {
                    item.ThemeVariableId = replacedSettings[item.MapCategorySheetId].ThemeVariableId;
                }
            }

            // Every sheet received an entry above, so TryGetValue finds one for each.
            foreach (var sheet in categorySheets)
            {
                MapSheetSettings sheetSettings;
                settings.TryGetValue(sheet.Id, out sheetSettings);
                sheet.MapSheetSettings = sheetSettings;
            }
        }

        /// <summary>
        /// Resolves settings sheet by sheet and level by level: thirdId's rows in the current
        /// domain first, then that domain's rows with no third, then the Lanlavik domain's rows.
        /// Each level asks only for the sheets still missing. For example, with sheets S1, S2 and
        /// S3, where only S1 has a user row and S2 a domain row, the Lanlavik query receives S3
        /// alone.
        /// </summary>
        private static Dictionary<Guid, MapSheetSettings> LoadMapSheetSettings(IEnumerable<Guid> mapCategorySheetIds, Guid thirdId, int domainId, ConnectBase connect, BusinessResult br)
        {
            var localIds = new HashSet<Guid>(mapCategorySheetIds);
            var result = new List<MapSheetSettingsWithLevel>();

            // All level queries, and the graph lookup, run on this session's connection.
            using (var session = new DataAccessSession<BellatroProg.Data.SqlClient.DataAccessExceptionHandler>(connect, br))
            {
                // An empty thirdId skips the user level.
                if (localIds.Count != 0 && thirdId != Guid.Empty)
                {
                    var userSpecific = LoadMapSheetSettingsClient(localIds, thirdId, session.Connection, br);
                    localIds.ExceptWith(userSpecific.Select(item => item.Settings.MapCategorySheetId));
                    result.AddRange(userSpecific);
                }

                // When the requested domain is the Lanlavik domain itself, its rows are read by
                // the last query, so this level is skipped.
                if (localIds.Count != 0 && domainId != SqlQueryService.GetLanlavikDomainId())
                {
                    var domainSpecific = LoadMapSheetSettingsClient(localIds, null, session.Connection, br);
                    localIds.ExceptWith(domainSpecific.Select(item => item.Settings.MapCategorySheetId));
                    result.AddRange(domainSpecific);
                }

                // The Lanlavik level is the last fallback. Sheets it does not cover get no entry,
                // and the caller builds defaults for them.
                if (localIds.Count != 0)
                {
                    var domainless = LoadMapSheetSettingsLanlavik(localIds, session.Connection, br);
                    localIds.ExceptWith(domainless.Select(item => item.Settings.MapCategorySheetId));
                    result.AddRange(domainless);
                }

                // Graph links are looked up with each row's real domain and Id, so this lookup
                // must run before the loop below blanks ids.
                Dictionary<Guid, List<LegendChart>> graphs = LoadGraphSettings(result.Select(item => Tuple.Create(item.DomainId, item.Settings.Id)), session.Connection as BellatroProg.Data.Connect, br);
                foreach (var item in result)
                {
                    List<LegendChart> legendGraphSettings;
                    if (graphs.TryGetValue(item.Settings.Id, out legendGraphSettings))
                    {
                        item.Settings.LegendGraphSettings = legendGraphSettings;
                    }
                }
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            foreach (var item in result)
            {
                //we set id to empty guid if setting is lanlavik default or other user setting
                if (item.DomainId != domainId || item.ThirdId.GetValueOrDefault() != thirdId)
                {
                    // For example, with domain D and third T, a row read as (D, T) keeps its id,
                    // while (D, no third) and (Lanlavik, no third) get Guid.Empty. With an empty
                    // thirdId, a (D, no third) row keeps its id, because a null ThirdId reads as
                    // Guid.Empty.
                    item.Settings.Id = Guid.Empty;
                }
            }

            // Keyed by MapCategorySheetId. Each sheet comes from at most one level, because every
            // level removed the ids it found from localIds.
            return result.ToDictionary(item => item.Settings.MapCategorySheetId, item => item.Settings);
        }

        /// <summary>
        /// Reads the settings and label aspect of the given sheets in the current domain, either
        /// for one third or, when thirdId is null, for the rows with no third. A setting without a
        /// LabelAspect row is dropped by the inner join.
        /// </summary>
        private static List<MapSheetSettingsWithLevel> LoadMapSheetSettingsClient(IEnumerable<Guid> mapCategorySheetIds, Guid? thirdId, ConnectBase connect, BusinessResult br)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            string query =
@"
SELECT
    PV.MapSheetSettings.MapCategorySheetId, 
    PV.MapSheetSettings.DomainId,
    PV.MapSheetSettings.ThirdId,

    PV.MapSheetSettings.Id as MapSheetSettingsId,
    PV.MapSheetSettings.IsActivated,
    PV.MapSheetSettings.IsVisible,
    PV.MapSheetSettings.AspectDisplayKindId,
    PV.MapSheetSettings.ThemeVariableId,
    PV.MapSheetSettings.ListSortDirection,
    PV.MapSheetSettings.SortVariable,
    PV.MapSheetSettings.ThemeValueWidth as SurfaceWidth,
    PV.MapSheetSettings.Opacity as Opacity,
    PV.MapSheetSettings.IsGraphEnable,
    PV.LabelAspect.FontName,
    PV.LabelAspect.FontSize,
    PV.LabelAspect.FontColor,
    PV.LabelAspect.IsBoldFont,
    PV.LabelAspect.Opacity as FontOpacity,
    PV.LabelAspect.BackGroundColor

FROM PV.MapSheetSettings
    INNER JOIN PV.LabelAspect ON PV.LabelAspect.MapSheetSettingsId = PV.MapSheetSettings.Id AND PV.LabelAspect.DomainId = PV.MapSheetSettings.DomainId
WHERE
    PV.MapSheetSettings.DomainId = @DomainId
    AND PV.MapSheetSettings.MapCategorySheetId IN (SELECT Id FROM @MapCategorySheetIds)";

            parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // Sheet ids are sent as a table-valued parameter, so any number of them fits in one
            // query.
            parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapCategorySheetIds", mapCategorySheetIds));
            if (thirdId == null)
            {
                query += @"
    AND PV.MapSheetSettings.ThirdId IS NULL";
            }
            else
            {
                query += @"
    AND PV.MapSheetSettings.ThirdId = @ThirdId";

                parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId.Value));
            }

            return SqlQueryService.ExecuteReader(query, ReadMapSheetSettings, connect, br, parameters);
        }

        /// <summary>
        /// Reads the Lanlavik domain's settings that have no third and matches them to the current
        /// domain's sheets showing the same SheetId on the same MapId. MapCategorySheetId is
        /// returned as the current domain's sheet id so the rows match the caller's keys. DomainId
        /// still reports the Lanlavik domain, which makes LoadMapSheetSettings blank the id.
        /// </summary>
        private static List<MapSheetSettingsWithLevel> LoadMapSheetSettingsLanlavik(IEnumerable<Guid> mapCategorySheetIds, ConnectBase connect, BusinessResult br)
        {
            return SqlQueryService.ExecuteReader(
@"
SELECT
    MCS.Id AS MapCategorySheetId, 
    BellatroMSS.DomainId,
    BellatroMSS.ThirdId,

    BellatroMSS.Id as MapSheetSettingsId,
    BellatroMSS.IsActivated,
    BellatroMSS.IsVisible,
    BellatroMSS.AspectDisplayKindId,
    BellatroMSS.ThemeVariableId,
    BellatroMSS.ListSortDirection,
    BellatroMSS.SortVariable,
    BellatroMSS.ThemeValueWidth as SurfaceWidth,
    BellatroMSS.Opacity as Opacity,
    BellatroMSS.IsGraphEnable,
    BellatroLA.FontName,
    BellatroLA.FontSize,
    BellatroLA.FontColor,
    BellatroLA.IsBoldFont,
    BellatroLA.Opacity as FontOpacity,
    BellatroLA.BackGroundColor

FROM PV.MapSheetSettings BellatroMSS
    INNER JOIN PV.LabelAspect BellatroLA ON BellatroLA.MapSheetSettingsId = BellatroMSS.Id AND BellatroLA.DomainId = BellatroMSS.DomainId

    INNER JOIN PV.MapCategorySheet BellatroMCS ON BellatroMSS.MapCategorySheetId = BellatroMCS.Id AND BellatroMSS.DomainId = BellatroMCS.DomainId
        INNER JOIN PV.MapCategory BellatroMC ON (BellatroMC.Id = BellatroMCS.MapCategoryId AND BellatroMC.DomainId = BellatroMCS.DomainId)
        
            INNER JOIN PV.MapCategory MC ON (MC.MapId = BellatroMC.MapId AND MC.DomainId = @DomainId)
                INNER JOIN PV.MapCategorySheet MCS ON (MC.Id = MCS.MapCategoryId AND MC.DomainId = MCS.DomainId AND MCS.SheetId = BellatroMCS.SheetId)

WHERE
    BellatroMSS.DomainId = @LanlavikDomainId
    AND BellatroMSS.ThirdId IS NULL
    AND MCS.Id IN (SELECT Id FROM @MapCategorySheetIds)
", ReadMapSheetSettings, connect, br, SqlQueryService.CreateDomainIdParameter("@DomainId"), SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"), SqlQueryService.CreateGuidTableParameter("@MapCategorySheetIds", mapCategorySheetIds));
        }

        /// <summary>
        /// Maps one settings row and its label aspect. Nullable columns fall back to a Guid.Empty
        /// theme, the "ThemeValue" sort, direction 0 and width 50. FontSize is read as a double and
        /// truncated, so 11.8 becomes 11.
        /// </summary>
        private static MapSheetSettingsWithLevel ReadMapSheetSettings(DataAccessReaderResult r)
        {
            MapSheetSettings settings = new MapSheetSettings();
            settings.Id = r.GetValue<Guid>("MapSheetSettingsId");
            settings.MapCategorySheetId = r.GetValue<Guid>("MapCategorySheetId");
            settings.IsVisible = r.GetValue<short>("IsVisible") == 1;
            settings.IsActivated = r.GetValue<short>("IsActivated") == 1;
            settings.AspectDisplayKind = (AspectDisplayKind)r.GetValue<int>("AspectDisplayKindId");
            settings.ThemeVariableId = r.GetValue("ThemeVariableId", Guid.Empty);
            settings.SortVariable = r.GetValue("SortVariable", "ThemeValue");
            settings.SortDirection = (ListSortDirection)r.GetValue("ListSortDirection", 0);
            settings.SurfaceWidth = r.GetValue("SurfaceWidth", 50d);
            settings.Opacity = r.GetValue<double>("Opacity");
            settings.IsGraphEnable = SqlQueryService.GetShortAsBoolFromDataReader(r, "IsGraphEnable");
            settings.LabelAspect = new LabelAspect();
            settings.LabelAspect.FontName = EnumHelper.GetValueOfEnum<LabelFont>(r.GetValue("FontName", (string)null));
            settings.LabelAspect.FontSize = (int)r.GetValue<double>("FontSize");
            settings.LabelAspect.FontColor = ColorConverter.FromInt(r.GetValue<int>("FontColor"));
            settings.LabelAspect.IsBold = r.GetValue<short>("IsBoldFont") == 1;
            settings.LabelAspect.Opacity = r.GetValue<double>("FontOpacity");
            settings.LabelAspect.BackGroundColor = ColorConverter.FromInt(r.GetValue<int>("BackGroundColor"));

            int domainId = r.GetValue<int>("DomainId");
            Guid? thirdId = r.GetNullableValue<Guid>("ThirdId");
            return new MapSheetSettingsWithLevel { Settings = settings, DomainId = domainId, ThirdId = thirdId };
        }

        /// <summary>
        /// Returns every settings row stored in this domain at one level, for sync: the given
        /// third, or, when thirdId is empty, the rows with no third. Label aspect and graph links
        /// are included. Ids are returned as stored, and no other level is used as a fallback.
        /// </summary>
        public static List<MapSheetSettings> GetAddedOrUpdatedMapSheetSettingsSync(Guid thirdId, ConnectBase conn, BusinessResult br)
        {
            List<MapSheetSettings> mapSheetSettings = new List<MapSheetSettings>();
            string query =
@"
@SELECT
    PV.MapSheetSettings.Id,
    PV.MapSheetSettings.DomainId,
    PV.MapSheetSettings.ThirdId,
    PV.MapSheetSettings.MapCategorySheetId,

    PV.MapSheetSettings.IsActivated as IsActivated,
    PV.MapSheetSettings.IsVisible as IsVisible,
    PV.MapSheetSettings.AspectDisplayKindId as AspectDisplayKindId,
    PV.MapSheetSettings.ThemeVariableId as ThemeVariableId,
    PV.MapSheetSettings.ListSortDirection as ListSortDirection,
    PV.MapSheetSettings.SortVariable as SortVariable,
    PV.MapSheetSettings.ThemeValueWidth as SurfaceWidth,
    PV.MapSheetSettings.Opacity as Opacity,
    PV.MapSheetSettings.IsGraphEnable as IsGraphEnable,
    PV.LabelAspect.FontName,
    PV.LabelAspect.FontSize,
    PV.LabelAspect.FontColor,
    PV.LabelAspect.IsBoldFont,
    PV.LabelAspect.Opacity as FontOpacity,
    PV.LabelAspect.BackGroundColor

@FROM PV.MapSheetSettings
    INNER JOIN PV.LabelAspect ON PV.LabelAspect.MapSheetSettingsId = PV.MapSheetSettings.Id AND PV.LabelAspect.DomainId = PV.MapSheetSettings.DomainId
@WHERE PV.MapSheetSettings.DomainId = @DomainId";
            if (thirdId == Guid.Empty)
            {
                query += @"
    AND PV.MapSheetSettings.ThirdId IS NULL";
            }
            else
            {
                query += @"
    AND PV.MapSheetSettings.ThirdId = @ThirdId";
            }

            using (var session = new DataAccessSession<BellatroProg.Data.SqlClient.DataAccessExceptionHandler>(conn, br))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    // The current domain serves both as the row filter and as the domain paired
                    // with each id in the graph lookup.
                    int domainId = SqlQueryService.GetCurrentDomainId();
                    command.Parameters.Add(new SqlParameter("@DomainId", domainId));
                    if (thirdId != Guid.Empty)
                    {
                        command.Parameters.Add(new SqlParameter("@ThirdId", thirdId));
                    }

                    // CompleteQuery receives the command with the settings table name, its Id
                    // column and no filter before the command is executed.
                    SqlQueryService.CompleteQuery(command, "PV.MapSheetSettings", "Id", (FilterBase)null);

                    using (var r = command.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            MapSheetSettings settings = new MapSheetSettings();
                            settings.Id = r.GetValue<Guid>("Id");
                            settings.MapCategorySheetId = r.GetValue<Guid>("MapCategorySheetId");
                            settings.IsVisible = r.GetValue<short>("IsVisible") == 1;
                            settings.IsActivated = r.GetValue<short>("IsActivated") == 1;
                            settings.AspectDisplayKind = (AspectDisplayKind)r.GetValue<int>("AspectDisplayKindId");
                            settings.ThemeVariableId = r.GetValue("ThemeVariableId", Guid.Empty);
                            settings.SortVariable = r.GetValue("SortVariable", "ThemeValue");
                            int sortDirection = r.GetValue<int>("ListSortDirection");
                            // A stored -1 is read as 0 before the cast, so it gives Ascending; 1
                            // stays Descending.
                            settings.SortDirection = (ListSortDirection)(sortDirection == -1 ? 0 : sortDirection);
                            settings.SurfaceWidth = r.GetValue("SurfaceWidth", 50d);
                            settings.Opacity = r.GetValue<double>("Opacity");
                            settings.IsGraphEnable = SqlQueryService.GetShortAsBoolFromDataReader(r, "IsGraphEnable");
                            settings.LabelAspect = new LabelAspect();
                            settings.LabelAspect.FontName = EnumHelper.GetValueOfEnum<LabelFont>(r.GetValue("FontName", (string)null));
                            settings.LabelAspect.FontSize = (int)r.GetValue<double>("FontSize");
                            settings.LabelAspect.FontColor = ColorConverter.FromInt(r.GetValue<int>("FontColor"));
                            settings.LabelAspect.IsBold = r.GetValue<short>("IsBoldFont") == 1;
                            settings.LabelAspect.Opacity = r.GetValue<double>("FontOpacity");
                            settings.LabelAspect.BackGroundColor = ColorConverter.FromInt(r.GetValue<int>("BackGroundColor"));
                            mapSheetSettings.Add(settings);
                        }
                    }

                    Dictionary<Guid, List<LegendChart>> graphs = LoadGraphSettings(mapSheetSettings.Select(item => Tuple.Create(domainId, item.Id)), session.Connection as BellatroProg.Data.Connect, br);
                    foreach (var settings in mapSheetSettings)
                    {
                        List<LegendChart> legendGraphSettings;
                        // A setting with no graph rows is not given LegendGraphSettings by this
                        // method.
                        if (graphs.TryGetValue(settings.Id, out legendGraphSettings))
                        {
                            settings.LegendGraphSettings = legendGraphSettings;
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return mapSheetSettings;
        }

        /// <summary>
        /// Load the analysis graph settings
        /// </summary>
        /// <param name="mapSheetSettingsIds">generic legend choice ids</param>
        /// <param name="connect">connection</param>
        /// <param name="br">Business result</param>
        /// <returns>List of analysis graph settings</returns>
        private static Dictionary<Guid, List<LegendChart>> LoadGraphSettings(IEnumerable<Tuple<int, Guid>> mapSheetSettingsIds, BellatroProg.Data.Connect connect, BusinessResult br)
        {
            // Rows are ordered by settings id, so all links of one setting arrive together.
            string query =
@"
SELECT
    G.MapSheetSettingsId,
    G.LegendVariableId,
    G.GraphId
FROM @MapSheetSettingsIds Ids
    INNER JOIN PV.MapSheetLegendGraphSettings AS G ON Ids.DomainId = G.DomainId AND Ids.Value = G.MapSheetSettingsId
ORDER BY G.MapSheetSettingsId";
            using (var session = new DataAccessSession<BellatroProg.Data.SqlClient.DataAccessExceptionHandler>(connect, br))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    // Each (domain, id) tuple is turned into a KeyValuePair of id then domain for
                    // the table parameter.
                    command.Parameters.Add(SqlQueryService.CreateGuidPerDomainTableParameter("@MapSheetSettingsIds", mapSheetSettingsIds.Select(item => new KeyValuePair<Guid, int>(item.Item2, item.Item1))));
                    Dictionary<Guid, List<LegendChart>> result = new Dictionary<Guid, List<LegendChart>>();

                    // A new list starts whenever the id changes. currentList == null also starts
                    // one on the first row, even if that row's id equals the initial Guid.Empty.
                    // For example, ids A, A, B give A two charts and B one. Add would throw if an
                    // id reappeared after another, which the ORDER BY prevents.
                    Guid lastMapSheetSettingsId = Guid.Empty;
                    List<LegendChart> currentList = null;
                    using (DataAccessReaderResult r = command.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            Guid currentId = r.GetValue<Guid>("MapSheetSettingsId");
                            if (currentId != lastMapSheetSettingsId || currentList == null)
                            {
                                lastMapSheetSettingsId = currentId;
                                currentList = new List<LegendChart>();
                                result.Add(lastMapSheetSettingsId, currentList);
                            }

                            LegendChart item = new LegendChart();
                            item.LegendId = r.GetValue<Guid>("LegendVariableId");
                            item.ChartId = r.GetValue<int>("GraphId");
                            currentList.Add(item);
                        }
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }

                    return result;
                }
            }
        }

        #endregion Loading methods

        /// <summary>
        /// Writes the differences between map and what is stored. It reloads the stored map without
        /// auto-saving defaults and writes category expansion for thirdId when one is given. When
        /// allowed, it also writes the sheet settings that are new or different. Every write uses
        /// this session's connection, and the session completes only on success.
        /// </summary>
        public void UpdateMap(Map map, Guid? thirdId, bool allowUpdateMapSheetSettings, ConnectBase conn, BusinessResult br)
        {
            using (DataAccessSession<SqlDataExceptionHandler<Map>> session =
                new DataAccessSession<SqlDataExceptionHandler<Map>>(conn, br))
            {
                //retrieve current map
                Map currentMap = LoadMap((MapKind)map.Id, thirdId.GetValueOrDefault(), false, session.Connection as BellatroProg.Data.Connect, br);
                // A null map from a rights failure, or a map without categories, ends the update
                // with nothing written.
                if (currentMap == null || currentMap.MapCategories == null)
                {
                    return;
                }

                #region MapCategorySettings
                // Category expansion is stored per third only, so a null thirdId skips this part.
                // Categories missing from the stored map, such as ones whose sheets were all
                // filtered out by rights, count as new.
                if (thirdId != null)
                {
                    Dictionary<Guid, MapCategory> originalMapCategories = currentMap.MapCategories.ToDictionary(item => item.Id);
                    List<MapCategory> newCategories = new List<MapCategory>();
                    List<MapCategory> changedCategories = new List<MapCategory>();
                    foreach (var category in map.MapCategories)
                    {
                        MapCategory existingCategory;
                        if (!originalMapCategories.TryGetValue(category.Id, out existingCategory))
                        {
                            newCategories.Add(category);
                        }
                        else
                        {
                            // Only IsExpanded is compared, so other category changes are not
                            // written here.
                            if (category.IsExpanded != existingCategory.IsExpanded)
                            {
                                changedCategories.Add(category);
                            }
                        }
                    }

                    AddOrUpdateMapCategorySettings(newCategories.Concat(changedCategories), thirdId.Value, session.Connection, br);
                }
                #endregion MapCategorySettings

                #region MapSheetSettings
                // Sheets missing from the stored map are new. The others are written only when
                // MapSheetSettings.Equals finds the two settings different.
                if (allowUpdateMapSheetSettings)
                {
                    Dictionary<Guid, MapCategorySheet> originalMapCategorySheets = currentMap.MapCategories.SelectMany(item => item.MapCategorySheets).ToDictionary(item => item.Id);
                    List<MapSheetSettings> newMapSheetSettings = new List<MapSheetSettings>();
                    List<MapSheetSettings> changedMapSheetSettings = new List<MapSheetSettings>();
                    foreach (var mapCategorySheet in map.MapCategories.SelectMany(item => item.MapCategorySheets))
                    {
                        MapCategorySheet existingCategorySheets;
                        if (!originalMapCategorySheets.TryGetValue(mapCategorySheet.Id, out existingCategorySheets))
                        {
                            newMapSheetSettings.Add(mapCategorySheet.MapSheetSettings);
                        }
                        else
                        {
                            if (!MapSheetSettings.Equals(mapCategorySheet.MapSheetSettings, existingCategorySheets.MapSheetSettings))
                            {
                                changedMapSheetSettings.Add(mapCategorySheet.MapSheetSettings);
                            }
                        }
                    }

                    // A null thirdId writes the settings at domain level.
                    AddOrUpdateMapSheetSettings(newMapSheetSettings.Concat(changedMapSheetSettings), thirdId, session.Connection, br);
                }
                #endregion MapSheetSettings

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        #region MapCategorySettings

        /// <summary>
        /// Returns each category's stored expansion in the current domain at one level: the given
        /// third, or the rows with no third when thirdId is empty. A NULL IsExpanded reads as
        /// false.
        /// </summary>
        public static List<MapCategory> GetAllMapCategorySettingsSync(Guid thirdId, ConnectBase conn, BusinessResult br)
        {
            List<MapCategory> mapCategories = new List<MapCategory>();
            string query =
@"
SELECT
    PV.MapCategorySettings.MapCategoryId, 
    PV.MapCategorySettings.IsExpanded
FROM PV.MapCategorySettings
WHERE PV.MapCategorySettings.DomainId = @DomainId";
            if (thirdId == Guid.Empty)
            {
                query += @"
    AND PV.MapCategorySettings.ThirdId IS NULL";
            }
            else
            {
                query += @"
    AND PV.MapCategorySettings.ThirdId = @ThirdId";
            }
            using (var session = new DataAccessSession<BellatroProg.Data.SqlClient.DataAccessExceptionHandler>(conn, br))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    int domainId = SqlQueryService.GetCurrentDomainId();
                    command.Parameters.Add(new SqlParameter("@DomainId", domainId));
                    if (thirdId != Guid.Empty)
                    {
                        command.Parameters.Add(new SqlParameter("@ThirdId", thirdId));
                    }

                    using (var r = command.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            MapCategory mapCategory = new MapCategory();
                            mapCategory.Id = r.GetValue<Guid>("MapCategoryId");
                            mapCategory.IsExpanded = r.GetValue("IsExpanded", (short)-1) == 1;
                            mapCategories.Add(mapCategory);
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return mapCategories;
        }

        /// <summary>
        /// Insert or update the map category settings
        /// </summary>
        /// <param name="categories">MapCategory concerned</param>
        /// <param name="thirdId">third id</param>
        public static void AddOrUpdateMapCategorySettings(IEnumerable<MapCategory> categories, Guid thirdId, ConnectBase conn, BusinessResult br)
        {
            // An empty sequence returns before any session is opened. The loop walks categories
            // again, so a lazy sequence must yield the same items both times.
            if (!categories.Any()) return;

            // HOLDLOCK on the MERGE holds the key range between the match test and the insert, so
            // two concurrent saves of the same category and third cannot both insert. A matched
            // row is updated only when IsExpanded differs.
            string query =
@"
MERGE INTO PV.MapCategorySettings WITH (HOLDLOCK) AS Dst
USING 
    (VALUES (@MapCategoryId, @ThirdId, @DomainId, @IsExpanded)) 
    AS Src (MapCategoryId, ThirdId, DomainId, IsExpanded)
ON (Dst.DomainId = Src.DomainId 
    AND Dst.MapCategoryId = Src.MapCategoryId 
    AND Dst.ThirdId = Src.ThirdId)
WHEN NOT MATCHED THEN
    INSERT (MapCategoryId, ThirdId, DomainId, IsExpanded)
    VALUES (Src.MapCategoryId, Src.ThirdId, Src.DomainId, Src.IsExpanded)
WHEN MATCHED AND Src.IsExpanded != Dst.IsExpanded THEN
    UPDATE SET 
        IsExpanded = Src.IsExpanded
;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<Map>>(conn, br))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    // The context query is added to the command text once, while its parameter is
                    // re-added after every Clear below.
                    SyncSqlQueryService.AddContextQuery(command);
                    foreach (var category in categories)
                    {
                        // One command runs once per category. Clearing and re-adding all
                        // parameters, the sync context one included, stops the previous category's
                        // values from staying on the command.
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsExpanded", (short)(category.IsExpanded ? 1 : 0)));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapCategoryId", category.Id));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId));
                        SyncSqlQueryService.AddContextParameter(SyncConcept, command);
                        command.ExecuteNonQuery();
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the ids, among themeVariableIds, of Lanlavik-domain variables whose
        /// ComputedRightId is not readable, meaning the function is missing or its RightType is
        /// below Read. Variables with no right, and ids not found in PV.Variable, are never
        /// returned. An empty input returns an empty set without running a query.
        /// </summary>
        private static HashSet<Guid> GetUnallowedThemeVariableId(IEnumerable<Guid> themeVariableIds, FunctionManager functions, BellatroProg.Data.Connect connect, BusinessResult br)
        {
            HashSet<Guid> unallowedThemeVariableIds = new HashSet<Guid>();
            if (!themeVariableIds.Any())
            {
                return unallowedThemeVariableIds;
            }
            string query =
@"
SELECT Id, ComputedRightId
FROM PV.Variable
WHERE DomainId = @LanlavikDomainId AND Id IN (SELECT Id FROM @VariableIds)
";

            using (var session = new DataAccessSession<BellatroProg.Data.SqlClient.DataAccessExceptionHandler>(connect, br))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@VariableIds", themeVariableIds));
                    using (var r = command.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // The value read here is the variable's Id column, and that is the
                            // value added to the result.
                            Guid computedRightId = r.GetValue<Guid>("Id");
                            int? rightId = r.GetNullableValue<int>("ComputedRightId");
                            if (rightId.HasValue)
                            {
                                // Functions are looked up by the right id written as an
                                // invariant-culture string, so 42 becomes "42".
                                Function function = functions.GetFunction(rightId.Value.ToString(CultureInfo.InvariantCulture));
                                if (function == null || function.RightType < RightAccessType.Read)
                                {
                                    unallowedThemeVariableIds.Add(computedRightId);
                                }
                            }
                        }
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }

                    return unallowedThemeVariableIds;
                }
            }
        }
        #endregion MapCategorySettings

        #region MapSheetSettings

        /// <summary>
        /// Save the MapSheetSettings
        /// </summary>
        /// <param name="mapSheetsSettings">map sheet settings</param>
        /// <param name="thirdId">third id</param>
        public static void AddOrUpdateMapSheetSettings(IEnumerable<MapSheetSettings> mapSheetsSettings, Guid? thirdId, ConnectBase connect, BusinessResult br)
        {
            // Stores settings in the current domain at thirdId's level, with null meaning domain
            // level, then writes their graph links and label aspects. An empty sequence returns at
            // once.
            if (!mapSheetsSettings.Any()) return;
            // A row matches on domain, sheet and third, and ISNULL makes two missing thirds
            // compare equal. A match updates the stored row but keeps its Id. OUTPUT reports the
            // action together with the Id sent and the Id stored.
            string query =
@"
MERGE INTO PV.MapSheetSettings WITH (HOLDLOCK) AS Dst
USING (
    SELECT Id, MapCategorySheetId, ThirdId, @DomainId AS DomainId, IsVisible, 
        IsActivated, AspectDisplayKindId, ThemeVariableId, SortVariable, ListSortDirection,
        ThemeValueWidth, Opacity, IsGraphEnable
    FROM @Src) AS Src
ON (Dst.DomainId = Src.DomainId 
    AND Dst.MapCategorySheetId = Src.MapCategorySheetId 
    AND ISNULL(Dst.ThirdId, '00000000-0000-0000-0000-000000000000') = ISNULL(Src.ThirdId, '00000000-0000-0000-0000-000000000000'))
WHEN NOT MATCHED THEN
    INSERT (
        Id, MapCategorySheetId, ThirdId, DomainId, IsVisible, 
        IsActivated, AspectDisplayKindId, ThemeVariableId, SortVariable, ListSortDirection,
        ThemeValueWidth, Opacity, IsGraphEnable)
    VALUES (
        Src.Id, Src.MapCategorySheetId, Src.ThirdId, Src.DomainId, Src.IsVisible, 
        Src.IsActivated, Src.AspectDisplayKindId, Src.ThemeVariableId, Src.SortVariable, Src.ListSortDirection,
        Src.ThemeValueWidth, Src.Opacity, Src.IsGraphEnable)
WHEN MATCHED THEN
    UPDATE SET 
        IsVisible = Src.IsVisible, 
        IsActivated = Src.IsActivated, 
        ThemeVariableId = Src.ThemeVariableId, 
        AspectDisplayKindId = Src.AspectDisplayKindId,
        SortVariable = Src.SortVariable,
        ListSortDirection = Src.ListSortDirection,
        ThemeValueWidth = Src.ThemeValueWidth,
        Opacity = Src.Opacity,
        IsGraphEnable = Src.IsGraphEnable
OUTPUT $action AS Action, Src.Id AS SrcId, INSERTED.Id AS DbId;
";

            // Keyed by Id so each output row can find its object. ToDictionary throws when two
            // settings share an Id, for example two that still hold Guid.Empty.
            Dictionary<Guid, MapSheetSettings> settingsMap = mapSheetsSettings.ToDictionary(item => item.Id);

            using (var session = new DataAccessSession<SqlDataExceptionHandler<Map>>(connect, br))
            {
                using (DataTable table = MapSheetSettingsDataTable.Create())
                {
                    using (var command = session.CreateSqlCommand(query))
                    {
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                        MapSheetSettingsDataTable.Insert(table, thirdId, mapSheetsSettings);

                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@Src", "PV.MapSheetSettingsTableType", table));

                        using (var r = command.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                string action = r.GetString(0);
                                Guid srcId = r.GetGuid(1);
                                Guid dbId = r.GetGuid(2);

                                // When a row already existed at this level under another Id, the
                                // object takes the stored Id: a setting sent as A onto a row
                                // stored as B ends with Id = B. The graph and label writers below
                                // key by Id, so this must run before them.
                                if (action == "UPDATE" && dbId != srcId)
                                {
                                    settingsMap[srcId].Id = dbId;
                                }
                            }
                        }

                        // Both writers receive the same objects, with the ids just corrected, and
                        // run on the session's connection.
                        AddOrUpdateLegendGraphSettings(mapSheetsSettings, session.Connection, br);

                        AddOrUpdateLabelAspect(mapSheetsSettings, session.Connection, br);

                        if (br.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Upserts one LabelAspect row per setting in the current domain, keyed by the setting's
        /// Id. An empty sequence returns without a query.
        /// </summary>
        private static void AddOrUpdateLabelAspect(IEnumerable<MapSheetSettings> mapSheetsSettings, ConnectBase connect, BusinessResult br)
        {
            if (!mapSheetsSettings.Any()) return;
            string query =
@"
MERGE INTO PV.LabelAspect WITH (HOLDLOCK) As Dst
USING (
    SELECT
        MapSheetSettingsId,
        @DomainId AS DomainId,
        FontName,
        FontSize,
        FontColor,
        IsBoldFont,
        Opacity,
        BackGroundColor
    FROM @Src) AS Src
    ON (Dst.DomainId = Src.DomainId AND Dst.MapSheetSettingsId = Src.MapSheetSettingsId)
WHEN MATCHED THEN
    UPDATE SET FontName = Src.FontName, FontSize = Src.FontSize, FontColor = Src.FontColor, IsBoldFont = Src.IsBoldFont, Opacity = Src.Opacity, BackGroundColor = Src.BackGroundColor 
WHEN NOT MATCHED THEN
    INSERT (MapSheetSettingsId, DomainId, FontName, FontSize, FontColor, IsBoldFont, Opacity, BackGroundColor)
    VALUES (Src.MapSheetSettingsId, Src.DomainId, Src.FontName, Src.FontSize, Src.FontColor, Src.IsBoldFont, Src.Opacity, Src.BackGroundColor);";

            using (DataTable table = LabelAspectDataTable.Create())
            {
                // Each table row pairs a setting's Id with its LabelAspect.
                LabelAspectDataTable.Insert(table, mapSheetsSettings.Select(item => Tuple.Create(item.Id, item.LabelAspect)));
                SqlQueryService.ExecuteNonQuery(query, connect, br, SqlQueryService.CreateDomainIdParameter(), SqlQueryService.CreateDataTableParameter("@Src", "PV.LabelAspectTableType", table));
            }
        }

        /// <summary>
        /// Upserts the graph links of settings whose LegendGraphSettings is not null, keyed by
        /// domain, setting Id and legend variable. Links removed from a list stay in the table,
        /// because the MERGE has no delete branch.
        /// </summary>
        private static void AddOrUpdateLegendGraphSettings(IEnumerable<MapSheetSettings> mapSheetsSettings, ConnectBase connect, BusinessResult br)
        {
            mapSheetsSettings = mapSheetsSettings.Where(item => item.LegendGraphSettings != null);
            if (!mapSheetsSettings.Any()) return;
            string query =
@"
MERGE INTO PV.MapSheetLegendGraphSettings WITH (HOLDLOCK) AS Dst
USING (
    SELECT A.Value1 AS MapSheetSettingsId, A.Value2 AS LegendVariableId, B.Value1 AS GraphId
    FROM @A A
        INNER JOIN @B B ON A.N = B.N
    ) AS Src
ON (Dst.DomainId = @DomainId AND Dst.MapSheetSettingsId = Src.MapSheetSettingsId AND Dst.LegendVariableId = Src.LegendVariableId)
WHEN MATCHED THEN
    UPDATE SET GraphId = Src.GraphId
WHEN NOT MATCHED THEN
    INSERT (MapSheetSettingsId, LegendVariableId, GraphId, DomainId)
    VALUES (Src.MapSheetSettingsId, Src.LegendVariableId, Src.GraphId, @DomainId);";

            // values is lazy and read twice below. Both reads walk the same lists in the same
            // order, and the query pairs the rows of @A and @B on N, so each graph id lines up
            // with its (setting, legend) pair.
            var values = mapSheetsSettings.SelectMany(item => item.LegendGraphSettings.Select(item2 => Tuple.Create(item, item2)));
            SqlQueryService.ExecuteNonQuery(query, connect, br, SqlQueryService.CreateDomainIdParameter(), SqlQueryService.CreateNListParameter("@A", values.Select(item => Tuple.Create(item.Item1.Id, item.Item2.LegendId)).ToList()), SqlQueryService.CreateNListParameter("@B", values.Select(item => item.Item2.ChartId).ToList()));
        }
        #endregion MapSheetSettings

        /// <summary>
        /// Finds the sheet and the map of a settings row, searching both the given domain and the
        /// Lanlavik domain. Only the first row is read.
        /// </summary>
        public static SheetIdMapId GetSheetIdMapId(ConnectBase connect, BusinessResult br, Guid mapSheetSettingsId, int domainId)
        {
            string query =
@"
SELECT PV.MapCategorySheet.SheetId, PV.MapCategory.MapId
FROM PV.MapSheetSettings
    INNER JOIN PV.MapCategorySheet ON PV.MapSheetSettings.MapCategorySheetId = PV.MapCategorySheet.Id and PV.MapSheetSettings.DomainId = PV.MapCategorySheet.DomainId
    INNER JOIN PV.MapCategory ON PV.MapCategorySheet.MapCategoryId = PV.MapCategory.Id and PV.MapCategorySheet.DomainId = PV.MapCategory.DomainId
WHERE PV.MapSheetSettings.Id = @MapSheetSettingsId 
    AND (PV.MapSheetSettings.DomainId = @DomainId OR PV.MapSheetSettings.DomainId = @LanlavikDomainId);";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@MapSheetSettingsId", mapSheetSettingsId);
                    command.SetParam("@DomainId", domainId);
                    command.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());

                    SheetIdMapId result = new SheetIdMapId();
                    using (var r = command.ExecuteReader())
                    {
                        r.Read();
                        result.SheetId = r.GetValue<Guid>("SheetId");
                        result.MapId = (MapKind)r.GetValue<int>("MapId");
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }

                    return result;
                }
            }
        }

        public static Guid? GetMapSheetSettings(ConnectBase connect, BusinessResult br, SheetIdMapId sheetIdMapId, int domainId, Guid? thirdId = null)
        {
            StringBuilder query = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();
            query.Append(
@"
SELECT PV.MapSheetSettings.Id
FROM PV.MapSheetSettings
    INNER JOIN PV.MapCategorySheet ON PV.MapSheetSettings.MapCategorySheetId = PV.MapCategorySheet.Id and PV.MapSheetSettings.DomainId = PV.MapCategorySheet.DomainId
        INNER JOIN PV.MapCategory ON PV.MapCategorySheet.MapCategoryId = PV.MapCategory.Id and PV.MapCategorySheet.DomainId = PV.MapCategory.DomainId
WHERE
    PV.MapSheetSettings.DomainId = @DomainId 
    AND PV.MapCategorySheet.SheetId = @SheetId
    AND PV.MapCategory.MapId = @MapId");
            parameters.Add(new SqlParameter("@DomainId", domainId));
            parameters.Add(new SqlParameter("@SheetId", sheetIdMapId.SheetId));
            parameters.Add(new SqlParameter("@MapId", (int)sheetIdMapId.MapId));

            if (thirdId == null)
            {
                query.Append(@"
    AND PV.MapSheetSettings.ThirdId IS NULL");
            }
            else
            {
                query.Append(@"
    AND PV.MapSheetSettings.ThirdId = @ThirdId");
                parameters.Add(new SqlParameter("@ThirdId", thirdId.Value));
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (var command = session.CreateSqlCommand(query.ToString()))
                {
                    foreach (var parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }

                    Guid? result = command.ExecuteScalar().CommandResultAsGuid;

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Looks up a settings id by map category sheet and third in the current domain, using its
        /// own BusinessResult and a session opened without a given connection. The OR clause lets a
        /// null thirdId match rows with no third, which plain equality would not, and TOP (1)
        /// limits the result to one id.
        /// </summary>
        public static BusinessResult<Guid?> GetMapSheetSettings(Guid mapCategorySheetId, Guid? thirdId)
        {
            var result = new BusinessResult<Guid?>();
            string query =
@"
SELECT TOP (1) Id
FROM PV.MapSheetSettings
WHERE
    MapCategorySheetId = @MapCategorySheetId
    AND (ThirdId = @ThirdId OR (ThirdId IS NULL AND @ThirdId IS NULL))
    AND DomainId = @DomainId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapCategorySheetId", mapCategorySheetId));
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    result.Value = command.ExecuteScalar().CommandResultAsGuid;

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Returns the ThirdId of a settings row in the current domain, or Guid.Empty when no row
        /// has that id.
        /// </summary>
        public static Guid GetThirdIdFromMapSheetSettings(Guid mapSheetSettingsId, BellatroProg.Data.Connect connect, BusinessResult br)
        {
            Guid thirdId = Guid.Empty;
            string query =
@"
SELECT ThirdId
FROM PV.MapSheetSettings
WHERE DomainId = @DomainId
    AND Id = @MapSheetSettingsId;";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapSheetSettingsId", mapSheetSettingsId));

                    using (var r = command.ExecuteReader())
                    {
                        if (r.Read())
                        {
                            thirdId = SqlQueryService.GetGuidFromDataReader(r, "ThirdId");
                        }
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return thirdId;
        }
    }
}
