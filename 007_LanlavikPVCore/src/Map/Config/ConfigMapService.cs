/*
 * Reads and writes map configuration: each map holds ordered categories, and each category holds
 * ordered sheets, stored in the map category and map category sheet tables. LoadMapIds and
 * LoadConfigMap build the in-memory tree with two queries, and LoadConfigMap filters sheets by the
 * caller's rights unless told not to; LoadAllConfigMap repeats that load for each map id.
 * UpdateConfigMap reloads the stored tree, then inserts, updates and deletes rows inside one new
 * transaction to bring the stored tree in line with the submitted one. The delete helpers and the
 * two next-order queries work on the same tables. SqlExceptions raised inside the try blocks go
 * with the business result to SqlDataExceptionHandlerConfigMap.Analyze instead of being rethrown.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Map.Config
{
    /// <summary>
    /// Methods that take a Connect run on the caller's connection; the other methods that query the
    /// database open and dispose their own Connect for the length of the call.
    /// </summary>
    public class ConfigMapService : ServiceBase, IConfigMapService
    {

        #region Public Methods

        /// <summary>
        /// Loads all maps
        /// </summary>
        /// <param name="businessResult">Récupéré avec out réserver exlusivement aux violations BLL</param>
        /// <returns>List of maps of configuration</returns>
        public MapCollection LoadAllConfigMap(bool loadReferentielData, FilterBase configMapFilter, out BusinessResult businessResult)
        {
            // Stays null, not empty, when the id query fails or finds no maps, so callers must
            // handle a null collection.
            MapCollection result = null;
            businessResult = new();
            // The ids are read without regard to loadReferentielData; only the per-map category
            // load below honours that flag.
            BusinessResult<List<int>> loadMapIdsResult = LoadMapIds();
            businessResult.Merge(loadMapIdsResult);
            // The per-map loads run only when the id query succeeded.
            if (businessResult.IsSuccess && loadMapIdsResult is not null)
            {
                // Value can be unset when the query failed before the list was created; the
                // null-conditional makes that case skip the loop just like an empty list.
                if (loadMapIdsResult.Value?.Count > 0)
                {
                    result = new();
                    foreach (int Id in loadMapIdsResult.Value)
                    {
                        var map = new Lanlavik.PV.Common.Map.Map
                        {
                            Id = Id
                        };
                        // IsNotRightApplied is forced to true, so every sheet of the map is kept
                        // whatever the caller's rights. Each call replaces businessResult, so
                        // after the loop the out value reflects the last map loaded, not the id
                        // query or earlier maps. configMapFilter is first dereferenced here, so a
                        // null filter fails only when at least one map id exists.
                        map.MapCategories = LoadConfigMap(new ConfigMapFilter { MapId = Id, LoadReferentialData = loadReferentielData, IsNotRightApplied = true, FilterInfoLevels = configMapFilter.FilterInfoLevels }, out businessResult);
                        // A map whose load failed is left out of the result, while the remaining
                        // ids are still loaded.
                        if (map.MapCategories is not null && !businessResult.HasViolations())
                        {
                            result.Add(map);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Load all map ids
        /// </summary>
        /// <returns>Business result containing list of map ids</returns>
        public static BusinessResult<List<int>> LoadMapIds()
        {
            BusinessResult<List<int>> businessResult = new();

            using Connect connect = new();
            // Open runs before the try, so a failure to open the connection reaches the caller as
            // an exception instead of being analyzed into the result.
            connect.Open();
            // Map ids are always read under the Lanlavik domain id, never the caller's domain.
            string request = @"  SELECT PV_System.Map.Id 
                                                FROM PV_System.Map
                                                WHERE PV_System.Map.DomainId = @DomainId";
            try
            {
                using SqlCommand command = connect.CreateSqlCommand(request);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                using SqlDataReader dataReader = command.ExecuteReader();
                // The list is created only once the reader is obtained. An empty table gives an
                // empty list, an error in ExecuteReader leaves Value as the constructor left it,
                // and an error mid-read leaves the ids read so far.
                businessResult.Value = new List<int>();
                while (dataReader.Read())
                {
                    businessResult.Value.Add(SqlQueryService.GetIntFromDataReader(dataReader, "Id"));
                }
            }
            catch (SqlException ex)
            {
                // The exception is not rethrown; callers detect it through the result's success or
                // violations.
                new SqlDataExceptionHandlerConfigMap().Analyze(ex, businessResult);
            }

            return businessResult;
        }

        /// <summary>
        /// Load map config
        /// </summary>
        /// <param name="businessResult">Récupéré avec out réserver exlusivement aux violations BLL</param>
        public MapCategoryCollection LoadConfigMap(ConfigMapFilter configMapFilter, out BusinessResult businessResult)
        {
            // 'IDENTIFIANTS UNIQUES
            //@DomainId

            // 'PARAMETRES
            //@MapId
            ParameterHelper.CheckNullParameter(configMapFilter, nameof(configMapFilter));
            ParameterHelper.CheckNullParameter(configMapFilter.MapId, "MapId");

            businessResult = new();
            // Once the first query completes, this is a collection, empty when the map has no
            // categories in the chosen domain; the catch block returns null instead.
            MapCategoryCollection mapCategories = null;
            using Connect request = new();
            request.Open();
            // Categories come back ordered by CategoryOrder, so the collection keeps display
            // order. The inner join on SheetCategory drops any category whose sheet category row
            // is missing.
            string firstRequest = @"SELECT  PV.MapCategory.Id as MapCategoryId,
                                            PV.MapCategory.SheetCategoryId as SheetCategoryId,
	                                        PV.MapCategory.CategoryOrder as MapCategoryOrder
                                    FROM PV.MapCategory
	                                        inner join PV.SheetCategory on PV.SheetCategory.Id = PV.MapCategory.SheetCategoryId
	                                        inner join PV_System.Map on PV_System.Map.Id = PV.MapCategory.MapId
                                    WHERE PV_System.Map.Id =@MapId 
                                    AND PV.MapCategory.DomainId=@DomainId
                                    ORDER BY PV.MapCategory.CategoryOrder;";
            // Returns one row per sheet in any loaded category, joined to its business kind and
            // the four right ids that SheetRule.CanAddSheet needs. Rows are ordered by SheetOrder,
            // so each category receives its sheets already sorted. Sheets not linked to the chosen
            // domain through Sheet_Domain drop out.
            string request2 = @"SELECT PV.MapCategory.Id as MapCategoryId,
                                        PV.MapCategorySheet.Id as MapCategorySheetId,
                                        PV.MapCategorySheet.SheetId as SheetId,
		                                PV.MapCategorySheet.SheetOrder as MapCategorySheetOrder,
                                        PV_System.SheetBusinessKindKind.FunctionnalRightId AS FunctionnalRightId,
                                        PV_System.SheetBusinessKindKind.DomainRightId AS DomainRightId,
                                        PV_System.SheetBusinessKindKind.FarmGroupRightId AS FarmGroupRightId,
                                        PV_System.SheetBusinessKindKind.FarmRightId AS FarmRightId,
                                        PV.Sheet_Domain.RightsLinkLevelId as RightLinkLevel ,
                                        PV.SheetBusinessKind.Type as SheetBusinessKindType
                                FROM PV.MapCategorySheet
	                                INNER JOIN PV.Sheet on PV.Sheet.Id = PV.MapCategorySheet.SheetId
	                                INNER JOIN PV.Sheet_Domain on PV.Sheet_Domain.SheetId = PV.Sheet.Id
	                                INNER JOIN PV.MapCategory on PV.MapCategory.Id = PV.MapCategorySheet.MapCategoryId
                                    INNER JOIN PV.SheetBusinessKind on PV.SheetBusinessKind.Id = PV.Sheet.SheetBusinessKindId
                                    INNER JOIN PV_System.SheetBusinessKindKind ON PV_System.SheetBusinessKindKind.Id = PV.SheetBusinessKind.SheetBusinessKindKindId
                                WHERE PV.MapCategory.Id IN (@MapCategoryIds)
                                AND PV.Sheet_Domain.DomainId =@DomainId
                                ORDER BY PV.MapCategorySheet.SheetOrder;";
            try
            {
                // firstresult
                using var firstAction = request.CreateSqlCommand(firstRequest);
                firstAction.Parameters.Clear();
                firstAction.Parameters.Add(SqlQueryService.CreateIntParameter("@MapId", configMapFilter.MapId));
                // LoadReferentialData picks the Lanlavik domain id instead of the current domain.
                // The second query makes the same choice, so categories and sheets are always read
                // from the same domain.
                if (configMapFilter.LoadReferentialData)
                {
                    firstAction.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                }
                else
                {
                    firstAction.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                }
                using SqlDataReader firstResult = firstAction.ExecuteReader();
                mapCategories = new MapCategoryCollection();
                while (firstResult.Read())
                {
                    var mapCategory = new MapCategory();

                    mapCategory.Id = SqlQueryService.GetGuidFromDataReader(firstResult, "MapCategoryId");
                    mapCategory.SheetCategoryId = SqlQueryService.GetGuidFromDataReader(firstResult, "SheetCategoryId");
                    mapCategory.Order = SqlQueryService.GetIntFromDataReader(firstResult, "MapCategoryOrder");
                    // Each category gets an empty sheet collection up front, so a category with no
                    // readable sheets still appears with zero sheets rather than a null
                    // collection.
                    mapCategory.MapCategorySheets = new MapCategorySheetCollection();

                    mapCategories.Add(mapCategory);
                }

                // The function lookup and the second query are skipped for a map with no
                // categories. This also avoids building an IN list from zero ids.
                if (mapCategories.Count > 0)
                {
                    // The function set is fetched once on the same connection, and its GetFunction
                    // is handed to every CanAddSheet call below.
                    FunctionManager _functionManager = Lanlavik.PV.Common.Right.ComputeRightDalService.GetFunctions(request, businessResult);

                    #region secondresult
                    // CreateGuidArrayParameter returns rewritten query text for the list of
                    // category ids, so the command is built from the returned string and not from
                    // the original text.
                    request2 = SqlQueryService.CreateGuidArrayParameter(request2, "@MapCategoryIds", mapCategories.Select(item => item.Id).ToArray());

                    using var secondAction = request.CreateSqlCommand(request2);
                    secondAction.Parameters.Clear();
                    if (configMapFilter.LoadReferentialData)
                    {
                        secondAction.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    }
                    else
                    {
                        secondAction.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    }
                    using SqlDataReader secondResult = secondAction.ExecuteReader();
                    while (secondResult.Read())
                    {
                        // The type column holds the enum name as text and is converted with
                        // EnumValueOf; the link level is stored as an int and cast directly to
                        // RightLinkLevel.
                        SheetBusinessKindType type = SqlQueryService.GetStringFromDataReader(secondResult, "SheetBusinessKindType").EnumValueOf<SheetBusinessKindType>();
                        int functionnalRightId = SqlQueryService.GetIntFromDataReader(secondResult, "FunctionnalRightId");
                        int? domainRightId = SqlQueryService.GetNullableIntFromDataReader(secondResult, "DomainRightId");
                        int? farmGroupRightId = SqlQueryService.GetNullableIntFromDataReader(secondResult, "FarmGroupRightId");
                        int? farmRightId = SqlQueryService.GetNullableIntFromDataReader(secondResult, "FarmRightId");
                        RightLinkLevel rightLinkLevel = (RightLinkLevel)SqlQueryService.GetIntFromDataReader(secondResult, "RightLinkLevel");
                        // Computed for every row, even when one of the bypass conditions below
                        // makes it irrelevant.
                        bool canAddSheet = SheetRule.CanAddSheet(functionnalRightId, domainRightId, farmGroupRightId, farmRightId, rightLinkLevel, _functionManager.GetFunction, type);
                        // A sheet is kept when any one of three conditions holds: the DataAdm info
                        // level is requested, the filter switches rights off, or the rule grants
                        // the sheet. Example: with FilterInfoLevels lacking DataAdm and
                        // IsNotRightApplied false, a row for which CanAddSheet returns false is
                        // dropped and never reaches its category.
                        if (configMapFilter.FilterInfoLevels.HasFlag(FilterInfoLevels.DataAdm) || configMapFilter.IsNotRightApplied || canAddSheet)
                        {
                            var mapCategorySheet = new MapCategorySheet();

                            mapCategorySheet.Id = SqlQueryService.GetGuidFromDataReader(secondResult, "MapCategorySheetId");
                            mapCategorySheet.SheetId = SqlQueryService.GetGuidFromDataReader(secondResult, "SheetId");
                            mapCategorySheet.Order = SqlQueryService.GetIntFromDataReader(secondResult, "MapCategorySheetOrder");

                            var mapCategoryId = SqlQueryService.GetGuidFromDataReader(secondResult, "MapCategoryId");
                            // Rows are matched back to their category by MapCategoryId with a
                            // linear search, so the cost grows with rows times categories.
                            var mapCategory = mapCategories.FirstOrDefault(category => category.Id.Equals(mapCategoryId));
                            if (mapCategory is not null && mapCategory.MapCategorySheets is not null)
                            {
                                // The same MapCategorySheetId is added at most once per category,
                                // so rows repeated by the joins do not duplicate sheets.
                                if (!mapCategory.MapCategorySheets.Select(item => item.Id).Contains(mapCategorySheet.Id))
                                {
                                    mapCategory.MapCategorySheets.Add(mapCategorySheet);
                                }
                            }
                        }
                    }
                    #endregion // secondresult
                }
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandlerConfigMap().Analyze(ex, businessResult);
                // Partial results are discarded: a SqlException in either query yields null, with
                // the details in businessResult.
                return null;
            }

            return mapCategories;
        }

        /// <summary>
        /// Update map config in database
        /// </summary>
        /// <param name="businessResult">Récupéré avec out réserver exlusivement aux violations BLL</param>
        public void UpdateConfigMap(ConfigMapFilter configMapFilter, int mapId, MapCategoryCollection mapCategories, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(mapId, nameof(mapId));
            ParameterHelper.CheckNullParameter(mapCategories, nameof(mapCategories));

            businessResult = new();

            List<MapCategory> serverCategories = null;
            List<MapCategorySheet> serverSheets = null;

            var mapRuleService = new MapRuleService();
            // Business rules run first; any violation returns before the database is read or
            // written.
            mapRuleService.CheckConfigMap(mapId, mapCategories, businessResult);

            if (businessResult.HasViolations())
            {
                return;
            }

            // The stored tree is read in the current domain, because LoadReferentialData stays
            // false, and with rights applied unless DataAdm is set. Sheets hidden by rights are
            // therefore absent from serverSheets: they never enter the delete list, and a
            // submitted sheet with such an id takes the insert branch. configMapFilter must not be
            // null here.
            serverCategories = LoadConfigMap(new ConfigMapFilter { MapId = mapId, FilterInfoLevels = configMapFilter.FilterInfoLevels }, out BusinessResult loadResult);
            if (loadResult.HasViolations())
            {
                businessResult.Merge(loadResult);
                return;
            }
            // Sheets of all stored categories are flattened into one list, so a sheet moved to
            // another category is still found and updated instead of inserted.
            serverSheets = serverCategories.SelectMany(item => item.MapCategorySheets).ToList();

            using TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew);
            try
            {
                using Connect connect = new();
                connect.Open();

                try
                {
                    #region INSERT/UPDATE MapCategory
                    // Categories whose SheetCategoryId equals Guid.Empty are not written, and
                    // neither are their sheets. They remain in mapCategories, so the delete steps
                    // still treat their ids and their sheets' ids as kept.
                    foreach (var mapCategory in mapCategories.Where(item => item.SheetCategoryId != Guid.Empty))
                    {
                        #region UPDATE
                        // An id that is already stored updates its row. Any other id is inserted
                        // using the id supplied by the caller, so a new category must already
                        // carry its own Guid.
                        if (serverCategories.Find(item => item.Id.Equals(mapCategory.Id)) is not null)
                        {
                            string updateMapCategoryRequest = @"UPDATE PV.MapCategory
                                                        SET PV.MapCategory.SheetCategoryId = @SheetCategoryId,
                                                            PV.MapCategory.CategoryOrder = @CategoryOrder
                                                        WHERE PV.MapCategory.DomainId = @DomainId AND PV.MapCategory.Id = @Id;";

                            using var updateMapCategoryCommand = connect.CreateSqlCommand(updateMapCategoryRequest);
                            updateMapCategoryCommand.Parameters.Clear();
                            updateMapCategoryCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", mapCategory.Id));
                            updateMapCategoryCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetCategoryId", mapCategory.SheetCategoryId));
                            updateMapCategoryCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@CategoryOrder", mapCategory.Order));
                            updateMapCategoryCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            updateMapCategoryCommand.ExecuteNonQuery();
                        }
                        #endregion
                        #region INSERT
                        else
                        {
                            string insertMapCategoryRequest = @"INSERT INTO PV.MapCategory (Id,MapId,DomainId,SheetCategoryId, CategoryOrder)
                                        VALUES (@Id,@MapId,@DomainId,@SheetCategoryId, @CategoryOrder);";

                            using var insertSheetCommand = connect.CreateSqlCommand(insertMapCategoryRequest);
                            insertSheetCommand.Parameters.Clear();
                            insertSheetCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", mapCategory.Id));
                            insertSheetCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@MapId", mapId));
                            insertSheetCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            insertSheetCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetCategoryId", mapCategory.SheetCategoryId));
                            insertSheetCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@CategoryOrder", mapCategory.Order));
                            insertSheetCommand.ExecuteNonQuery();
                        }
                        #endregion

                        #region INSERT/UPDATE MapCategorySheet
                        // Sheets are written after their category, so an inserted sheet can refer
                        // to a category inserted just before it. Sheets whose SheetId equals
                        // Guid.Empty are skipped.
                        foreach (var mapSheet in mapCategory.MapCategorySheets.Where(item => item.SheetId != Guid.Empty))
                        {
                            #region UPDATE
                            if (serverSheets.Find(item => item.Id.Equals(mapSheet.Id)) is not null)
                            {
                                // Setting MapCategoryId on update is what moves a sheet from one
                                // category of the map to another.
                                string updateMapSheetRequest = @"UPDATE PV.MapCategorySheet
                                                        SET PV.MapCategorySheet.SheetId = @SheetId,
                                                            PV.MapCategorySheet.SheetOrder = @SheetOrder,
                                                            PV.MapCategorySheet.MapCategoryId = @MapCategoryId
                                                        WHERE PV.MapCategorySheet.DomainId = @DomainId AND PV.MapCategorySheet.Id = @Id;";

                                using var updateSheetCommand = connect.CreateSqlCommand(updateMapSheetRequest);
                                updateSheetCommand.Parameters.Clear();
                                updateSheetCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", mapSheet.Id));
                                updateSheetCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetId", mapSheet.SheetId));
                                updateSheetCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SheetOrder", mapSheet.Order));
                                updateSheetCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapCategoryId", mapCategory.Id));
                                updateSheetCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                updateSheetCommand.ExecuteNonQuery();
                            }
                            #endregion
                            #region INSERT
                            else
                            {
                                string insertMapSheetRequest = @"INSERT INTO PV.MapCategorySheet (Id, MapCategoryId, DomainId, SheetId, SheetOrder)
                                                                            VALUES (@Id, @MapCategoryId, @DomainId, @SheetId, @SheetOrder);";

                                using var insertSheetCommand = connect.CreateSqlCommand(insertMapSheetRequest);
                                insertSheetCommand.Parameters.Clear();
                                insertSheetCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", mapSheet.Id));
                                insertSheetCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapCategoryId", mapCategory.Id));
                                insertSheetCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                insertSheetCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetId", mapSheet.SheetId));
                                insertSheetCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SheetOrder", mapSheet.Order));
                                insertSheetCommand.ExecuteNonQuery();
                            }
                            #endregion
                        }
                        #endregion
                    }
                    #endregion // "INSERT/UPDATE MapCategory"

                    #region DELETE MapCategorySheet
                    // Stored sheets whose id appears in no submitted category are deleted.
                    // Example: stored A, B, C and submitted A, C, D gives updates for A and C, an
                    // insert for D and a delete for B.
                    List<Guid> mapSheetIdsToDelete = serverSheets.Select(databaseSheet => databaseSheet.Id).Where(databaseSheetId => !mapCategories.SelectMany(newSheet => newSheet.MapCategorySheets).Any(newSheet => databaseSheetId.Equals(newSheet.Id))).ToList();
                    if (mapSheetIdsToDelete.Count > 0)
                    {
                        // Violations from the sheet deletion are merged so that they block
                        // Complete below.
                        businessResult.Merge(SheetDalService.DeleteMapCategorySheet(connect, mapSheetIdsToDelete));
                    }
                    #endregion // "DELETE MapCategorySheet"

                    #region DELETE MapCategory
                    // Categories missing from the submitted list are removed through
                    // DeleteMapCategory, which also deletes their remaining sheets and settings.
                    // It runs after the sheet updates, so a sheet already moved out of a removed
                    // category points elsewhere and is not removed with it.
                    List<Guid> mapCategoryIdsToDelete = serverCategories.Select(databaseCategory => databaseCategory.Id).Where(databaseCategoryId => !mapCategories.Select(newCategory => newCategory.Id).Contains(databaseCategoryId)).ToList();
                    if (mapCategoryIdsToDelete.Count > 0)
                    {
                        DeleteMapCategory(connect, mapCategoryIdsToDelete, businessResult);
                    }
                    #endregion //  "DELETE MapCategory"
                }
                catch (SqlException ex)
                {
                    // If Analyze records a violation, Complete is skipped and disposing the scope
                    // rolls back every insert, update and delete made above.
                    new SqlDataExceptionHandlerConfigMap().Analyze(ex, businessResult);
                }

                // Roolback suffit pais on fait un cancel !
                if (!businessResult.HasViolations())
                {
                    transaction.Complete();
                }
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// Delete mapCategory settings in database
        /// </summary>
        /// <param name="businessResult">Récupéré avec out réserver exlusivement aux violations BLL</param>
        /// <param name="connect">connect</param>
        /// <param name="thirdIds">Third identifiants</param>
        public void DeleteMapCategorySettings(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(connect, nameof(connect));
            ParameterHelper.CheckNullParameter(thirdIds, nameof(thirdIds));

            // A null result is replaced by a local one, and the caller then never sees its
            // violations.
            businessResult ??= new BusinessResult();

            using TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required);
            try
            {
                // Deletes the settings of every listed third in the current domain through a table
                // parameter; an empty list matches no rows.
                string removeMapCategorySettingRequest = @" DELETE PV.MapCategorySettings 
                                                  WHERE PV.MapCategorySettings.DomainId = @DomainId
                                                  AND PV.MapCategorySettings.ThirdId IN (SELECT id FROM @thirdIds);";

                using SqlCommand removeMapCategorySettingCommand = connect.CreateSqlCommand(removeMapCategorySettingRequest);
                removeMapCategorySettingCommand.Parameters.Clear();
                removeMapCategorySettingCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                removeMapCategorySettingCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                removeMapCategorySettingCommand.ExecuteNonQuery();

                // Complete sits inside the try, so a SqlException skips it and the scope is
                // disposed without completing.
                if (!businessResult.HasViolations())
                {
                    transaction.Complete();
                }
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandlerConfigMap().Analyze(ex, businessResult);
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// Delete mapCategory in database then sheetOrBookCategory
        /// </summary>
        /// <param name="businessResult">Récupéré avec out réserver exlusivement aux violations BLL</param>
        /// <param name="connect">connect</param>
        /// <param name="mapCategoryIdsToDelete">Ids cateegory to remove</param>
        public static void DeleteMapCategory(Connect connect, List<Guid> mapCategoryIdsToDelete, BusinessResult businessResult)
        {
            // debut sheet suppression
            string getSheetToRemoveRequest = @"SELECT Id FROM PV.MapCategorySheet
		                                WHERE PV.MapCategorySheet.MapCategoryId
                                        IN (Select Id From @mapCategoryIdsToDelete)
                                        AND PV.MapCategorySheet.DomainId = @DomainId;";

            // businessResult may be null, but mapCategoryIdsToDelete may not, because Count is
            // read without a check. An empty list returns before any transaction or query.
            businessResult ??= new BusinessResult();

            if (mapCategoryIdsToDelete.Count == 0)
            {
                return;
            }

            using TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect));
            Connect connectLocal = null;
            try
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                // Sheet ids are gathered first so that the sheets can be removed through
                // SheetDalService before the category rows they point at.
                List<Guid> mapSheetsIdsToDelete = new();
                using (var getSheetToRemoveCommand = connectLocal.CreateSqlCommand(getSheetToRemoveRequest))
                {
                    getSheetToRemoveCommand.Parameters.Clear();
                    getSheetToRemoveCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    getSheetToRemoveCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@mapCategoryIdsToDelete", mapCategoryIdsToDelete));
                    using var result = getSheetToRemoveCommand.ExecuteReader();
                    while (result.Read())
                    {
                        mapSheetsIdsToDelete.Add(SqlQueryService.GetGuidFromDataReader(result, "Id"));
                    }
                }

                // Sheet suppression
                businessResult.Merge(SheetDalService.DeleteMapCategorySheet(connectLocal, mapSheetsIdsToDelete));
                // fin sheet suppression

                // delete mapCategorySettings
                string deleteMapCAtegorySettingRequest = @"DELETE FROM PV.MapCategorySettings
		                                WHERE PV.MapCategorySettings.MapCategoryId IN (Select Id From @mapCategoryIdsToDelete)
                                        AND PV.MapCategorySettings.DomainId = @DomainId;";

                // Settings that refer to the categories are deleted before the category rows
                // themselves.
                using (var deleteMapCAtegorySettingCommand = connectLocal.CreateSqlCommand(deleteMapCAtegorySettingRequest))
                {
                    deleteMapCAtegorySettingCommand.Parameters.Clear();
                    deleteMapCAtegorySettingCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@mapCategoryIdsToDelete", mapCategoryIdsToDelete));
                    deleteMapCAtegorySettingCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    deleteMapCAtegorySettingCommand.ExecuteNonQuery();
                }

                // Category sheet suppression
                string mapCategoryCategorySheetDeleteRequest = @"DELETE FROM PV.MapCategory
		                                WHERE PV.MapCategory.Id IN (Select Id From @mapCategoryIdsToDelete)
                                        AND PV.MapCategory.DomainId = @DomainId;";

                using (var mapCategoryCategorySheetDeleteCommand = connectLocal.CreateSqlCommand(mapCategoryCategorySheetDeleteRequest))
                {
                    mapCategoryCategorySheetDeleteCommand.Parameters.Clear();
                    mapCategoryCategorySheetDeleteCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@mapCategoryIdsToDelete", mapCategoryIdsToDelete));
                    mapCategoryCategorySheetDeleteCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    mapCategoryCategorySheetDeleteCommand.ExecuteNonQuery();
                }

                // Roolback suffit pais on fait un cancel !
                if (!businessResult.HasViolations())
                {
                    transaction.Complete();
                }
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandlerConfigMap().Analyze(ex, businessResult);
            }
            finally
            {
                // connectLocal can still be null if GetConnectLocal threw; both it and the
                // caller's connect are handed to DalHelper for release.
                DalHelper.DisposeConnectLocal(connectLocal, connect);
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// Do business result to method
        /// </summary>
        /// <param name="mapCategoryId">MapCategory id to get next sheet in this category</param>
        /// <param name="businessResult">Récupéré avec out réserver exlusivement aux violations BLL</param>
        public int NextSheetOrder(Guid mapCategoryId, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(mapCategoryId, nameof(mapCategoryId));


            int result = 0;
            businessResult = new();

            using Connect connect = new();
            connect.Open();

            // Example: stored orders 1, 2 and 5 give 6. For a category without sheets, MAX is NULL
            // and so is NextOrder, and the result is whatever GetIntFromDataReader yields for a
            // NULL column.
            string request = @"SELECT MAX(PV.MapCategorySheet.SheetOrder) + 1 AS NextOrder
                          FROM PV.MapCategorySheet
                          WHERE MapCategorySheet.MapCategoryId = @MapCategoryId
                          AND MapCategorySheet.DomainId = @DomainId;";
            try
            {
                using var command = connect.CreateSqlCommand(request);

                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("MapCategoryId", mapCategoryId));

                using SqlDataReader dataReader = command.ExecuteReader();
                // An aggregate without GROUP BY returns exactly one row, so Read is normally true
                // here.
                if (dataReader.Read())
                {
                    result = SqlQueryService.GetIntFromDataReader(dataReader, "NextOrder");
                }
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandlerConfigMap().Analyze(ex, businessResult);
            }

            // After a SqlException the method returns 0 and records the error in businessResult,
            // so callers must check the result before using the order.
            return result;
        }

        /// <summary>
        /// Do business result to method
        /// </summary>
        /// <param name="mapId">Map id to get next category in this map</param>
        /// <param name="businessResult">Récupéré avec out réserver exlusivement aux violations BLL</param>
        public int NextCategoryOrder(int mapId, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(mapId, nameof(mapId));

            int result = 0;
            businessResult = new();


            using Connect connect = new();
            connect.Open();

            // Applies the same MAX plus one rule per map. Example: categories ordered 10 and 20
            // give 21, and a map with no categories yields a NULL NextOrder.
            string request = @"SELECT MAX(PV.MapCategory.CategoryOrder) + 1 AS NextOrder
                          FROM PV.MapCategory
                          WHERE MapCategory.MapId = @MapId
                          AND MapCategory.DomainId = @DomainId";
            try
            {
                using var command = connect.CreateSqlCommand(request);

                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateIntParameter("MapId", mapId));

                using SqlDataReader dataReader = command.ExecuteReader();
                if (dataReader.Read())
                {
                    result = SqlQueryService.GetIntFromDataReader(dataReader, "NextOrder");
                }

            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandlerConfigMap().Analyze(ex, businessResult);
            }

            // 0 is also what comes back after a SqlException, with the error in businessResult.
            return result;
        }


        #endregion Public Methods
    }
}
