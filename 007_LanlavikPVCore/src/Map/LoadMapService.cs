/*
 * Reads map configuration lookups from SQL Server: sheet business kinds, spreading units, sheet
 * categories, sheets, data sources, spatial reference systems, themes, object business kinds,
 * right link levels and cultural practices. Each loader builds its SQL text clause by clause and
 * then adds exactly the parameters that match the clauses it appended. It reads each row into a
 * lookup object and passes any SqlException to an exception handler, which records it in a
 * BusinessResult. Right checks run in memory against a FunctionManager loaded through
 * ComputeRightDalService. Some loaders wrap the work in a TransactionScope or DataAccessSession
 * and complete it only when the result reports no error, while others just open a Connect. Private
 * helpers map rows, derive a data source format from its connection string, and group system data
 * sources by the kinds they serve.
 */
namespace Lanlavik.PV.Core.Map
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.IC.Core.Geometries;
    using Lanlavik.IC.Projections;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Core.Right;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using Lanlavik.Progiciel.Data;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Transactions;
    using Microsoft.Data.SqlClient;
    using System.Data.Common;

    using Lanlavik.PV.Common.Map;
    using Lanlavik.PV.Common.Map.Config;
    using Lanlavik.PV.Common.Map.Config.Sheet;
    using Lanlavik.PV.Common.Map.Representation;
    using Lanlavik.PV.Common.Map.Config.SheetCategory;
    using Lanlavik.PV.Common.Map.Config.SheetDataSource;
    using Lanlavik.PV.Common.Map.Spreading;
    using Lanlavik.PV.Core.Map.Config;
    using Lanlavik.PV.Core.Map.Config.Sheet;
    using Lanlavik.PV.Common.Map.Config.SRS;
    using Lanlavik.PV.Core.Map.Config.SheetDataSource;

    /// <summary>
    /// Load map service.
    /// </summary>
    public class LoadMapService : ServiceBase, ILoadMapService
    {
        /// <summary>
        /// Charge toutes les nature de carte.
        /// </summary>
        /// <param name="businessResult">businessResult</param>
        /// <returns>LookupSheetBusinessKindCollection</returns>
        public LookupSheetBusinessKindCollection LoadSheetBusinessKinds(out BusinessResult businessResult)
        {
            // Returns business kinds of the current domain and of the shared Lanlavik domain, but
            // only those whose kind-of-kind has a data source registered in the Lanlavik domain
            // for the solution's managed country. The localized name is aliased Name by
            // GetResourceString, and the raw PV.SheetBusinessKind.Name is aliased UserName so the
            // loop can fall back to it. RightsId comes from the kind-of-kind row and drives the
            // in-memory right filter.
            string query = @"
SELECT 
    PV.SheetBusinessKind.Id as Id,
    PV.SheetBusinessKind.MinScale as MinScale,
    PV.SheetBusinessKind.MaxScale as MaxScale,
    PV.SheetBusinessKind.IsMultiple as IsMultiple,
    PV.SheetBusinessKind.IsNameable as IsNameable,
    " + SqlQueryService.GetResourceString("PV.SheetBusinessKind.ResourceNameId", "Name") + @",
    PV_System.SheetBusinessKindKind.FunctionnalRightId as RightsId,
    PV.SheetBusinessKind.SheetBusinessKindKindId,
    PV.SheetBusinessKind.Type as SheetBusinessKindType,
    PV.SheetBusinessKind.Name as UserName
FROM PV.SheetBusinessKind
    INNER JOIN PV_System.SheetBusinessKindKind ON PV_System.SheetBusinessKindKind.Id = PV.SheetBusinessKind.SheetBusinessKindKindId
WHERE (PV.SheetBusinessKind.DomainId=@DomainId OR PV.SheetBusinessKind.DomainId=@LanlavikDomainId)
    AND EXISTS (
        SELECT 1 
        FROM PV_System.DataSource_ShBusKdKd_MgCountry DSC 
        WHERE DSC.DomainId = @LanlavikDomainId 
            AND DSC.ManagedCountryId = @ManagedCountryId
            AND DSC.SheetBusinessKindKindId = PV_System.SheetBusinessKindKind.Id)
";
            // Stays null until the reader opens, so a SqlException raised before that point leaves
            // nothing to return except the null from the catch block.
            LookupSheetBusinessKindCollection sheetBusinessKindCollection = null;
            businessResult = new BusinessResult();
            using (var scope = TransactionScopeHelper.GetNewTransactionScope())
            {
                using (var connect = new Connect())
                {
                    connect.Open();
                    // The function manager is loaded once on the open connection and reused for
                    // every row's right check and for the MapFile check below. Any error from
                    // loading it goes into businessResult.
                    var functionManager = ComputeRightDalService.GetFunctions(connect, businessResult);
                    try
                    {
                        using (var command = connect.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            // The managed country is read through a new FunctionManager instance,
                            // not through the one loaded above, and is bound to @ManagedCountryId
                            // in the EXISTS clause.
                            var managedCountryId = FunctionManagerServerHelper.GetSolutionManagedCountryId(new FunctionManager(), businessResult);
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ManagedCountryId", managedCountryId));
                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                sheetBusinessKindCollection = new LookupSheetBusinessKindCollection();
                                while (dataReader.Read())
                                {
                                    int? sheetBusinessKindRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "RightsId");
                                    // A row is kept when RightsId is NULL, meaning the kind is not
                                    // guarded by a right, or when the function with that id exists
                                    // and its RightType is Reading or higher. For example,
                                    // RightsId 12 looks up function "12": if it is absent, or
                                    // present with a type below Reading, the row is skipped.
                                    if (!sheetBusinessKindRightId.HasValue || (functionManager.GetFunction(sheetBusinessKindRightId.ToString()) != null && functionManager.GetFunction(sheetBusinessKindRightId.ToString()).RightType >= RightType.Reading))
                                    {
                                        LookupSheetBusinessKind lookupSheetBinessKind = new LookupSheetBusinessKind();
                                        lookupSheetBinessKind.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                        lookupSheetBinessKind.MinScale = SqlQueryService.GetIntFromDataReader(dataReader, "MinScale");
                                        lookupSheetBinessKind.MaxScale = SqlQueryService.GetIntFromDataReader(dataReader, "MaxScale");
                                        lookupSheetBinessKind.IsMultiple = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsMultiple");
                                        lookupSheetBinessKind.IsNameable = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsNameable");
                                        // The numeric kind-of-kind id is cast straight to the
                                        // enum, without a range check.
                                        lookupSheetBinessKind.SheetBusinessKindKind = (SheetBusinessKindKind)SqlQueryService.GetIntFromDataReader(dataReader, "SheetBusinessKindKindId");
                                        lookupSheetBinessKind.SheetBusinessKindType = EnumHelperPV.EnumValueOf<SheetBusinessKindType>(SqlQueryService.GetStringFromDataReader(dataReader, "SheetBusinessKindType"));
                                        // The localized name is used first. When it is null or
                                        // empty, the raw user name column takes its place.
                                        lookupSheetBinessKind.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                        if (string.IsNullOrEmpty(lookupSheetBinessKind.Name))
                                        {
                                            lookupSheetBinessKind.Name = SqlQueryService.GetStringFromDataReader(dataReader, "UserName");
                                        }

                                        // Kinds of type MapFile are listed only if HasRight
                                        // reports read access on function "279". Every other type
                                        // passes this check once the row-level right test above
                                        // has succeeded.
                                        if (lookupSheetBinessKind.SheetBusinessKindType != SheetBusinessKindType.MapFile ||
                                            FunctionManagerServerHelper.HasRight(functionManager, "279", RightKind.Read))
                                        {
                                            // Only the first row seen for each Id is kept. Each
                                            // row scans every id collected so far, so the cost
                                            // grows with the square of the number of kept rows.
                                            if (!sheetBusinessKindCollection.Select(item => item.Id).Contains(lookupSheetBinessKind.Id))
                                            {
                                                sheetBusinessKindCollection.Add(lookupSheetBinessKind);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // SQL errors are translated by the sheet-specific handler into
                        // businessResult. The method then returns null rather than a partial
                        // collection, so callers must check both the return value and the result.
                        SqlDataExceptionHandlerSheet exceptionHandler = new SqlDataExceptionHandlerSheet();
                        exceptionHandler.Analyze(sqlException, businessResult);
                        return null;
                    }
                }
            }

            // When the query succeeds but no row passes the filters, this is an empty collection,
            // not null, because it was created before the read loop.
            return sheetBusinessKindCollection;
        }

        /// <inheritdoc />
        public BusinessResult<List<LookupSpreadingUnit>> LoadSpreadingUnits(LookupSpreadingUnitFilter filter)
        {
            // Value starts as an empty list, so callers get an empty list rather than null when no
            // row matches or when reading fails before the first row.
            var result = new BusinessResult<List<LookupSpreadingUnit>>();
            result.Value = new List<LookupSpreadingUnit>();
            var qb = new SpreadingUnitQueryBuilder();
            // The column names read below are Id, Name, FarmName, IsletReference and Surface. Any
            // change to these field expressions or aliases must be matched in the read loop.
            qb.Fields.Set("PV.SpreadingUnit.Id", "PV.SpreadingUnit.Name", "ThirdFarm.Name as FarmName", "PV.SpreadingUnit.IsletReference", "PV.SpreadingUnit.Surface");

            // The filter must be applied before Build, because Build produces qb.Query from the
            // Ids and FarmIds set here, and CopyParams then copies the matching parameters onto
            // the command.
            SetFilter(qb, filter);

            qb.Build();

            var busnessResult = new BusinessResult();
            // The session reports SQL errors through the generic handler into busnessResult, which
            // is kept separate from result and merged into it after reading.
            using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(busnessResult))
            {
                using (var sqlCommand = scope.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(sqlCommand.Parameters);
                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var lookup = new LookupSpreadingUnit();
                            lookup.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            lookup.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");
                            lookup.FarmName = SqlQueryService.GetStringFromDataReader(reader, "FarmName");
                            lookup.IsletReference = SqlQueryService.GetStringFromDataReader(reader, "IsletReference");
                            lookup.Surface = SqlQueryService.GetDecimalFromDataReader(reader, "Surface");
                            result.Value.Add(lookup);
                        }
                    }
                }
                // The errors are merged first. The session is completed only when no error was
                // recorded, and on failure the caller still receives whatever rows were read
                // before the error, together with the errors.
                result.Merge(busnessResult);
                if (busnessResult.IsSuccess)
                {
                    scope.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Requires a non-null filter, because LoadingLevel is read without a check.
        /// </summary>
        private static void SetFilter(SpreadingUnitQueryBuilder qb, LookupSpreadingUnitFilter filter)
        {
            // For All and Minimal, results are restricted to IdsToLoad only when it has at least
            // one entry; an empty list adds no id restriction at all. A null IdsToLoad makes
            // Enumerable.Any throw ArgumentNullException. AssociatedToFarm adds no id restriction,
            // and any other level, such as Filtered, throws NotImplementedException.
            switch (filter.LoadingLevel)
            {
                case LoadingLevel.All:
                case LoadingLevel.Minimal:
                    if (filter.IdsToLoad.Any())
                    {
                        qb.Ids = filter.IdsToLoad.ToList();
                    }

                    break;

                case LoadingLevel.AssociatedToFarm:
                    break;

                default:
                    throw new NotImplementedException();
            }

            // FarmIds is copied for every level that reaches this line, including when it is null.
            qb.FarmIds = filter.FarmIds;
        }

        /// <summary>
        /// Charge toutes les catégories de carte pour la filtre donnée.
        /// </summary>
        /// <param name="lookupSheetCategoryFilter">Filtre du lookup</param>
        /// <param name="businessResult">Résultat</param>
        /// <returns>Collection de catégories de carte.</returns>
        public LookupSheetCategoryCollection LoadSheetCategories(
            LookupSheetCategoryFilter lookupSheetCategoryFilter, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Checks the filter and its level first. Filtered additionally requires FilterValue
            // and Minimal requires IdsToLoad, since both are bound as parameters further down.
            ParameterHelper.CheckNullParameter(lookupSheetCategoryFilter, "lookupSheetCategoryFilter");
            ParameterHelper.CheckNullParameter(lookupSheetCategoryFilter.LoadingLevel, "LoadingLevel");
            if (lookupSheetCategoryFilter.LoadingLevel == LoadingLevel.Filtered)
            {
                ParameterHelper.CheckNullParameter(lookupSheetCategoryFilter.FilterValue, "FilterValue");
            }

            if (lookupSheetCategoryFilter.LoadingLevel == LoadingLevel.Minimal)
            {
                ParameterHelper.CheckNullParameter(lookupSheetCategoryFilter.IdsToLoad, "IdsToLoad");
            }

            LookupSheetCategoryCollection sheetCategoryCollection = null;

            // This loader opens a bare connection with no transaction scope or session around it.
            using (var connect = new Connect())
            {
                connect.Open();

                // Returns categories of both the current and the Lanlavik domain. The display name
                // is the localized resource, and ISNULL falls back to the raw Name column when no
                // resource exists.
                string sqlText =
                    @"SELECT 
                            Id,
                            ISNULL(" + SqlQueryService.GetFilterResourceString() + " , PV.SheetCategory.Name) as SheetCategoryName" +
                    @"
                    FROM PV.SheetCategory
                    WHERE DomainId IN (@LanlavikDomainId, @DomainId)";
                // Each appended clause introduces a parameter (@SheetCategoryIds or @FilterValue),
                // which is added below under the same LoadingLevel test. Keep both places in step,
                // or the command fails with an undeclared variable.
                if (lookupSheetCategoryFilter.LoadingLevel == LoadingLevel.Minimal)
                {
                    sqlText = sqlText + @" AND PV.SheetCategory.Id IN (SELECT id FROM @SheetCategoryIds)";
                }

                if (lookupSheetCategoryFilter.LoadingLevel == LoadingLevel.Filtered)
                {
                    // The LIKE compares the raw Name column, not the localized name shown in
                    // SheetCategoryName.
                    sqlText = sqlText + @" AND Name LIKE @FilterValue";
                }

                sqlText = sqlText + ";";
                try
                {
                    using (var connection = connect.CreateSqlCommand(sqlText))
                    {
                        connection.Parameters.Clear();
                        connection.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // The out businessResult is replaced here by the result that
                        // GetLanlavikDomain returns. Any later SQL error is analyzed into that
                        // object.
                        connection.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", PVContextService.GetLanlavikDomain(out businessResult)));
                        if (lookupSheetCategoryFilter != null)
                        {
                            if (lookupSheetCategoryFilter.LoadingLevel == LoadingLevel.Minimal)
                            {
                                // The ids are passed as a table-valued parameter, which the IN
                                // subquery reads through its id column.
                                connection.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SheetCategoryIds", lookupSheetCategoryFilter.IdsToLoad));
                            }

                            if (lookupSheetCategoryFilter.LoadingLevel == LoadingLevel.Filtered)
                            {
                                connection.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", lookupSheetCategoryFilter.FilterValue));
                            }
                        }

                        using (SqlDataReader dataReader = connection.ExecuteReader())
                        {
                            // The collection is created only once the reader is open, so a failure
                            // while executing the command leaves it null.
                            sheetCategoryCollection = new LookupSheetCategoryCollection();
                            while (dataReader.Read())
                            {
                                LookupSheetCategory lookupSheetCategory = new LookupSheetCategory();
                                lookupSheetCategory.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                lookupSheetCategory.Name = SqlQueryService.GetStringFromDataReader(dataReader, "SheetCategoryName");
                                sheetCategoryCollection.Add(lookupSheetCategory);
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // Returns null after recording the error, so a caller cannot distinguish "no
                    // categories" from "failed" by the return value alone; the result tells them
                    // apart.
                    SqlDataExceptionHandlerConfigMap exceptionHandler = new SqlDataExceptionHandlerConfigMap();
                    exceptionHandler.Analyze(sqlException, businessResult);
                    return null;
                }
            }

            return sheetCategoryCollection;
        }

        /// <summary>
        /// Charge une collection de carte pour le filtre donné.
        /// </summary>
        /// <param name="lookupSheetFilter">Filtre</param>
        /// <param name="businessResult">Contient le résultat de l'interrogation.</param>
        /// <returns>LookupSheetCollection</returns>
        public LookupSheetCollection LoadSheets(LookupSheetFilter lookupSheetFilter, out BusinessResult businessResult)
        {
            LookupSheetCollection sheetCollection = null;
            ParameterHelper.CheckNullParameter(lookupSheetFilter, "lookupSheetCategoryFilter");
            ParameterHelper.CheckNullParameter(lookupSheetFilter.LoadingLevel, "LoadingLevel");
            if (lookupSheetFilter.LoadingLevel == LoadingLevel.Filtered)
            {
                ParameterHelper.CheckNullParameter(lookupSheetFilter.FilterValue, "FilterValue");
            }

            if (lookupSheetFilter.LoadingLevel == LoadingLevel.Minimal)
            {
                ParameterHelper.CheckNullParameter(lookupSheetFilter.IdsToLoad, "IdsToLoad");
            }

            businessResult = new BusinessResult();
            // The work runs inside a transaction scope that is completed at the end only when
            // businessResult holds no violations.
            using (var scope = TransactionScopeHelper.GetNewTransactionScope())
            {
                using (var connect = new Connect())
                {
                    connect.Open();
                    // The current user's functions are loaded once on this connection.
                    // SheetRule.CanAddSheet looks up rights through them for each row.
                    var functions = ComputeRightDalService.GetFunctions(connect, businessResult);

                    // Reads sheet entries of the current domain only, each joined to its sheet,
                    // its business kind and that kind's kind-of-kind. The four right ids come from
                    // the kind-of-kind, RightLinkLevel comes from the sheet-domain row, and every
                    // other column is consumed by GetLookupSheet under the aliases given here.
                    string sqlText =
                        @"SELECT 
			                        PV.Sheet_Domain.SheetId as Id,
                                    PV_System.SheetBusinessKindKind.FunctionnalRightId,
                                    PV_System.SheetBusinessKindKind.DomainRightId,
                                    PV_System.SheetBusinessKindKind.FarmGroupRightId,
                                    PV_System.SheetBusinessKindKind.FarmRightId,
                                    PV.Sheet_Domain.SheetDataSourceId as SheetDataSourceId,
                                    PV.Sheet_Domain.SheetDataSourceUserId as SheetDataSourceUserId,
                                    PV.Sheet_Domain.Name as Name,
                                    " + SqlQueryService.GetResourceString("PV.Sheet_Domain.NameResourceId", "SheetResourceName", true) + @",
                                    PV.Sheet_Domain.MinScale as MinScale,
                                    PV.Sheet_Domain.MaxScale as MaxScale,
                                    PV.Sheet_Domain.RightsLinkLevelId as RightLinkLevel,
                                    PV.SheetBusinessKind.IsVirtualSheet as SheetBusinessKindIsVirtualSheet,
                                    PV.SheetBusinessKind.Id as SheetBusinessKindId,
                                    PV.SheetBusinessKind.SheetBusinessKindKindId as SheetBusinessKindKindId,
                                    PV.SheetBusinessKind.Type as SheetBusinessKindType,
                                    " + SqlQueryService.GetResourceString("PV.SheetBusinessKind.ResourceNameId", "SheetBusinessKindName") + @",
                                    PV.SheetBusinessKind.IsMultiple as SheetBusinessKindIsMultiple,
                                    PV.SheetBusinessKind.MinScale as SheetBusinessKindMinScale,
                                    PV.SheetBusinessKind.MaxScale as SheetBusinessKindMaxScale,
                                    PV.SheetBusinessKind.IsZoomable as SheetBusinessKindIsZoomable,
                                    PV.SheetBusinessKind.IsNameable as SheetBusinessKindIsNameable,
                                    PV.SheetBusinessKind.IsSecondaryObject as SheetBusinessKindIsSecondaryObject,
                                    PV.SheetBusinessKind.AvailableSideBarTabs as SheetBusinessKindAvailableSideBarTools,
                                    PV.SheetBusinessKind.Icon as SheetBusinessKindIcon,
                                    PV.SheetBusinessKind.Name as UserName
                                FROM PV.SheetBusinessKind
                                    INNER JOIN PV.Sheet on PV.Sheet.SheetBusinessKindId  = PV.SheetBusinessKind.Id
                                    INNER JOIN PV.Sheet_Domain on PV.Sheet_Domain.SheetId = PV.Sheet.Id
                                    INNER JOIN PV_System.SheetBusinessKindKind ON PV_System.SheetBusinessKindKind.Id = PV.SheetBusinessKind.SheetBusinessKindKindId
                                WHERE PV.Sheet_Domain.DomainId = @DomainId";
                    if (lookupSheetFilter.LoadingLevel == LoadingLevel.Minimal)
                    {
                        sqlText = sqlText + @" AND PV.Sheet.Id IN (SELECT id FROM @SheetIds)";
                    }

                    if (lookupSheetFilter.LoadingLevel == LoadingLevel.Filtered)
                    {
                        sqlText = sqlText + @" AND PV.Sheet_Domain.Name LIKE @FilterValue";
                    }

                    // The ORDER BY is appended last, after any Minimal or Filtered clause, so
                    // sheets come back sorted by their sheet-domain name.
                    sqlText = sqlText + @" ORDER BY PV.Sheet_Domain.Name;";
                    try
                    {
                        using (var connection = connect.CreateSqlCommand(sqlText))
                        {
                            connection.Parameters.Clear();
                            connection.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            if (lookupSheetFilter != null)
                            {
                                if (lookupSheetFilter.LoadingLevel == LoadingLevel.Minimal)
                                {
                                    connection.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SheetIds", lookupSheetFilter.IdsToLoad));
                                }

                                if (lookupSheetFilter.LoadingLevel == LoadingLevel.Filtered)
                                {
                                    connection.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", lookupSheetFilter.FilterValue));
                                }
                            }

                            using (var dataReader = connection.ExecuteReader())
                            {
                                sheetCollection = new LookupSheetCollection();
                                while (dataReader.Read())
                                {
                                    // FunctionnalRightId is read as a non-nullable int here;
                                    // GetLookupSheet reads the same column as nullable and
                                    // defaults it to 0.
                                    var functionnalRightId = SqlQueryService.GetIntFromDataReader(dataReader, "FunctionnalRightId");
                                    var domainRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "DomainRightId");
                                    var farmGroupRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "FarmGroupRightId");
                                    var farmRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "FarmRightId");
                                    var rightLinkLevel = (RightLinkLevel)SqlQueryService.GetIntFromDataReader(dataReader, "RightLinkLevel");
                                    var sheetBusinessKindType = EnumHelperPV.EnumValueOf<SheetBusinessKindType>(SqlQueryService.GetStringFromDataReader(dataReader, "SheetBusinessKindType"));
                                    // When ApplyRights is false, every row is added without
                                    // checking. Otherwise CanAddSheet decides from the right ids,
                                    // the link level and the sheet type, using
                                    // functions.GetFunction as a delegate to resolve each right
                                    // id.
                                    if (!lookupSheetFilter.ApplyRights || SheetRule.CanAddSheet(
                                            functionnalRightId,
                                            domainRightId,
                                            farmGroupRightId,
                                            farmRightId,
                                            rightLinkLevel,
                                            functions.GetFunction,
                                            sheetBusinessKindType))
                                    {
                                        sheetCollection.Add(GetLookupSheet(dataReader));
                                    }
                                }
                            }
                        }

                        // Runs after the reader is disposed, on the same connection, and loads the
                        // object business kinds into each sheet's SheetBusinessKind.
                        // GetLookupSheet creates a separate SheetBusinessKind per row, so two
                        // sheets of the same kind pass two distinct instances.
                        SheetDalService.LoadObjectBusinessKindCollection(sheetCollection.Select(item => item.SheetBusinessKind).ToList(), connect);
                    }
                    catch (SqlException sqlException)
                    {
                        // On a SQL error the method returns null before reaching the completion
                        // check, so the transaction scope is disposed without being completed.
                        SqlDataExceptionHandlerConfigMap exceptionHandler = new SqlDataExceptionHandlerConfigMap();
                        exceptionHandler.Analyze(sqlException, businessResult);
                        return null;
                    }
                }

                // Violations recorded by GetFunctions or by the exception handler both prevent
                // completion.
                if (!businessResult.HasViolations())
                {
                    scope.Complete();
                }
            }

            return sheetCollection;
        }

        /// <summary>
        /// Maps the current row of the LoadSheets reader. It expects exactly the column aliases of
        /// that query, and the reader must be positioned on a row.
        /// </summary>
        private static LookupSheet GetLookupSheet(SqlDataReader dataReader)
        {
            LookupSheet lookupSheet = new LookupSheet();

            lookupSheet.SheetBusinessKind = new SheetBusinessKind();
            lookupSheet.SheetBusinessKind.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "SheetBusinessKindId");
            lookupSheet.SheetBusinessKind.SheetBusinessKindKind = (SheetBusinessKindKind)SqlQueryService.GetIntFromDataReader(dataReader, "SheetBusinessKindKindId");
            lookupSheet.SheetBusinessKind.SheetBusinessKindType = EnumHelperPV.EnumValueOf<SheetBusinessKindType>(SqlQueryService.GetStringFromDataReader(dataReader, "SheetBusinessKindType"));
            lookupSheet.SheetBusinessKind.IsMultiple = SqlQueryService.GetSmallIntFromDataReader(dataReader, "SheetBusinessKindIsMultiple");
            // Exchange sheets show the raw user-entered kind name. All other kinds show the
            // localized name.
            if (lookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.ExchangeSheet)
            {
                lookupSheet.SheetBusinessKind.Name = SqlQueryService.GetStringFromDataReader(dataReader, "UserName");
            }
            else
            {
                lookupSheet.SheetBusinessKind.Name = SqlQueryService.GetStringFromDataReader(dataReader, "SheetBusinessKindName");
            }

            lookupSheet.SheetBusinessKind.MinScale = SqlQueryService.GetIntFromDataReader(dataReader, "SheetBusinessKindMinScale");
            lookupSheet.SheetBusinessKind.MaxScale = SqlQueryService.GetIntFromDataReader(dataReader, "SheetBusinessKindMaxScale");
            lookupSheet.SheetBusinessKind.IsVirtualSheet = SqlQueryService.GetSmallIntFromDataReader(dataReader, "SheetBusinessKindIsVirtualSheet");
            lookupSheet.SheetBusinessKind.IsZoomable = SqlQueryService.GetSmallIntFromDataReader(dataReader, "SheetBusinessKindIsZoomable");
            lookupSheet.SheetBusinessKind.IsNameable = SqlQueryService.GetSmallIntFromDataReader(dataReader, "SheetBusinessKindIsNameable");
            lookupSheet.SheetBusinessKind.IsSecondaryObject = SqlQueryService.GetSmallIntFromDataReader(dataReader, "SheetBusinessKindIsSecondaryObject");
            // The integer column is cast directly to SideBarTabs, without validation.
            lookupSheet.SheetBusinessKind.AvailableSideBarTabs = (SideBarTabs)SqlQueryService.GetIntFromDataReader(dataReader, "SheetBusinessKindAvailableSideBarTools");

            // A NULL FunctionnalRightId in PV_System.SheetBusinessKindKind reads as 0.
            lookupSheet.SheetBusinessKind.FunctionnalRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "FunctionnalRightId").GetValueOrDefault();
            lookupSheet.SheetBusinessKind.DomainRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "DomainRightId");
            lookupSheet.SheetBusinessKind.FarmGroupRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "FarmGroupRightId");
            lookupSheet.SheetBusinessKind.FarmRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "FarmRightId");

            lookupSheet.SheetBusinessKind.Icon = SqlQueryService.GetStringFromDataReader(dataReader, "SheetBusinessKindIcon");

            lookupSheet.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
            Guid? sheetDataSourceUserId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "SheetDataSourceUserId");
            // A user data source overrides the system one. When neither is set, the id is empty.
            if (sheetDataSourceUserId.HasValue)
            {
                lookupSheet.SheetDataSourceId = sheetDataSourceUserId.Value;
            }
            else
            {
                lookupSheet.SheetDataSourceId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "SheetDataSourceId").GetValueOrDefault();
            }

            lookupSheet.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
            // The sheet's own name is used first. When it is null or empty, the localized resource
            // name takes its place.
            if (lookupSheet.Name.IsNullOrEmpty())
            {
                lookupSheet.Name = SqlQueryService.GetStringFromDataReader(dataReader, "SheetResourceName");
            }

            lookupSheet.MinScale = SqlQueryService.GetIntFromDataReader(dataReader, "MinScale");
            lookupSheet.MaxScale = SqlQueryService.GetIntFromDataReader(dataReader, "MaxScale");

            // The kind-of-kind is set again, this time by parsing the numeric id as an
            // invariant-culture string through EnumValueOf. This replaces the value cast earlier
            // in this method; for example, id 3 becomes "3" and is then parsed.
            lookupSheet.SheetBusinessKind.SheetBusinessKindKind = EnumHelperPV.EnumValueOf<SheetBusinessKindKind>(SqlQueryService.GetIntFromDataReader(dataReader, "SheetBusinessKindKindId").ToString(CultureInfo.InvariantCulture));
            // Every sheet receives this same fixed image resource id, whatever its kind.
            lookupSheet.ImageResourceId = "IconeParcelleCulturale";
            // The link level is parsed from its invariant numeric string. LoadSheets has already
            // cast the same column separately for its rights check.
            lookupSheet.RightLinkLevel = EnumHelperPV.EnumValueOf<RightLinkLevel>(SqlQueryService.GetIntFromDataReader(dataReader, "RightLinkLevel").ToString(CultureInfo.InvariantCulture));
            return lookupSheet;
        }

        /// <summary>
        /// Charge toutes les carte en fonction de leur DataSources.
        /// </summary>
        /// <param name="filter">Un filtre</param>
        /// <param name="br">Un object contenant les erreurs si besoin</param>
        /// <returns>Une collection de carte pour un DataSource donné</returns>
        public LookupSheetDataSourceCollection LoadSheetDataSources(LookupSheetDataSourceFilter filter, out BusinessResult br)
        {
            // DISTINCT keeps each system data source once, even though the EXISTS clause below
            // could match several country mapping rows.
            var sqlText = @"
SELECT DISTINCT
    PV_System.SheetDataSource.Id as DataSourceId,
    " + SqlQueryService.GetResourceString("PV_System.SheetDataSource.ResourceNameId", "SheetDataSourceName") + ",";
            // Orga customers read the Description column; all other customers read
            // DescriptionOrga. Both are aliased Description, and the loop treats that value as the
            // encrypted connection string.
            if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Orga)
            {
                sqlText = sqlText + @"
    PV_System.SheetDataSource.Description as Description,";
            }
            else
            {
                sqlText = sqlText + @"
    PV_System.SheetDataSource.DescriptionOrga as Description,";
            }

            sqlText = sqlText + @"
    PV_System.SheetDataSource.DataSourceKindId as DataSourceKindId
FROM PV_System.SheetDataSource
WHERE 
    PV_System.SheetDataSource.DomainId IN (@LanlavikDomainId, @DomainId)";

            // Keeps only system data sources that have a mapping row for the requested country in
            // their own domain.
            sqlText += @"
    AND EXISTS (
        SELECT 1 
        FROM PV_System.DataSource_ShBusKdKd_MgCountry
        WHERE DomainId = PV_System.SheetDataSource.DomainId 
            AND SheetDataSourceId = PV_System.SheetDataSource.Id 
            AND ManagedCountryId = @ManagedCountryId)";
            // A null IdsToLoad adds no id restriction. A non-null but empty list produces an empty
            // table parameter, so the IN clause matches no row and no system data source is
            // returned.
            if (filter.IdsToLoad != null)
            {
                sqlText += @"
    AND PV_System.SheetDataSource.Id IN (SELECT id FROM @SheetDataSourceIds)";
            }

            var collection = new LookupSheetDataSourceCollection();
            br = new BusinessResult();
            using (var scope = new DataAccessSession<SqlDataExceptionHandlerConfigMap>(br))
            {
                using (var command = scope.CreateSqlCommand(sqlText))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // The country is bound as its enum integer value, and the same value is passed
                    // later to LoadSystemSheetDataSourceSbkk.
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ManagedCountryId", (int)filter.Country));
                    if (filter.IdsToLoad != null)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SheetDataSourceIds", filter.IdsToLoad.ToList()));
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var lookup = new LookupSheetDataSource();
                            lookup.Id = reader.GetValue<Guid>("DataSourceId");
                            lookup.Name = reader.GetValue<string>("SheetDataSourceName");
                            // The stored value is decrypted by DecryptCsPwd before the format is
                            // derived, so GetDataSourceFormat always parses the decrypted text.
                            lookup.ConnectionString = reader.GetValue<string>("Description");
                            lookup.ConnectionString = MapHelper.DecryptCsPwd(lookup.ConnectionString);
                            lookup.DataSourceKind = (DataSourceKind)reader.GetValue<int>("DataSourceKindId");
                            lookup.DataSourceFormat = GetDataSourceFormat(lookup.ConnectionString);
                            collection.Add(lookup);
                        }
                    }
                }

                // Runs after the reader is closed, on the same session connection. It looks up
                // kinds only for the system sources collected so far, because user sources are
                // added afterwards.
                var sbkks = LoadSystemSheetDataSourceSbkk(collection.Select(item => item.Id), filter.Country, scope.Connection, br);
                // After this call, every system source has a non-null SheetBusinessKindKinds set,
                // which the in-memory kind filter below relies on.
                Dispatch(collection, sbkks);
                //User data source (i.e. users digital bases)
                var filterUser = new FilterBase();
                filterUser.Ids = filter.IdsToLoad;
                // User data sources are loaded with the same id filter, reusing the session's
                // connection and br.
                var userSds = new SheetDataSourceDalService() { Connect = scope.Connection }.LoadNoSync(filterUser, br);
                // User sources are added only if nothing has failed so far. An error in the system
                // query or the kind lookup therefore leaves them out.
                if (br.IsSuccess)
                {
                    collection.AddRange(userSds.Select(item => MakeLookupSheetDataSource(item)));
                }

                if (br.IsSuccess)
                {
                    scope.Complete();
                }
            }

            // The remaining filters run in memory after the session is disposed. Undefined, or
            // None for the format, means no filtering on that criterion. A source whose set lacks
            // the requested kind is removed; for example, filtering on BingSheet drops a Shp user
            // source.
            if (filter.SheetBusinessKindKind != SheetBusinessKindKind.Undefined)
            {
                collection.RemoveAll(item => !item.SheetBusinessKindKinds.Contains(filter.SheetBusinessKindKind));
            }

            if (filter.DataSourceFormat != DataSourceFormat.None)
            {
                collection.RemoveAll(item => item.DataSourceFormat != filter.DataSourceFormat);
            }

            // User sources always have DataSourceKind.Image, so requesting any other kind removes
            // every one of them.
            if (filter.DataSourceKind != DataSourceKind.Undefined)
            {
                collection.RemoveAll(item => item.DataSourceKind != filter.DataSourceKind);
            }

            return collection;
        }

        /// <summary>
        /// Builds a lookup from a user data source. Its connection string comes from
        /// SheetDataSourceRule, not from the encrypted description column, and its kind is always
        /// Image. The format decides which sheet kinds it can serve: Jpg and Png serve three raster
        /// kinds, and Shp serves four vector kinds.
        /// </summary>
        private static LookupSheetDataSource MakeLookupSheetDataSource(SheetDataSource userSds)
        {
            var sds = new LookupSheetDataSource();
            sds.Id = userSds.Id;
            sds.Name = userSds.Name;
            sds.ConnectionString = SheetDataSourceRule.GetConnectionString(userSds).ToString();
            sds.DataSourceKind = DataSourceKind.Image;
            sds.DataSourceFormat = userSds.Format;
            sds.SheetBusinessKindKinds = new HashSet<SheetBusinessKindKind>();
            switch (userSds.Format)
            {
                case DataSourceFormat.Jpg:
                case DataSourceFormat.Png:
                    sds.SheetBusinessKindKinds.Add(SheetBusinessKindKind.OpenStreetMapSheet);
                    sds.SheetBusinessKindKinds.Add(SheetBusinessKindKind.BingSheet);
                    sds.SheetBusinessKindKinds.Add(SheetBusinessKindKind.GoogleMap);
                    break;
                case DataSourceFormat.Shp:
                    sds.SheetBusinessKindKinds.Add(SheetBusinessKindKind.VectorFileSheet);
                    sds.SheetBusinessKindKinds.Add(SheetBusinessKindKind.RegistreParcellaire);
                    sds.SheetBusinessKindKinds.Add(SheetBusinessKindKind.AgriCarto);
                    sds.SheetBusinessKindKinds.Add(SheetBusinessKindKind.ExchangeSheet);
                    break;
                // Any other format throws NotImplementedException, and the exception escapes
                // LoadSheetDataSources while its session is still open.
                default:
                    throw new NotImplementedException();
            }

            return sds;
        }

        /// <summary>
        /// Derives the format from the Type entry of the connection string. A null string, or one
        /// without Type, gives None. The match is a case-sensitive string switch, so "Type=Wms"
        /// gives Jpg and "Type=Sigpac" gives Shp, while "Type=wms" or an unknown value gives None.
        /// </summary>
        private static DataSourceFormat GetDataSourceFormat(string connectionString)
        {
            if (connectionString == null)
            {
                return DataSourceFormat.None;
            }

            var csb = new IC.Common.ConnectionString(connectionString);
            var connectionType = csb.TryGetValue("Type");
            if (connectionType == null)
            {
                return DataSourceFormat.None;
            }

            switch (connectionType.Value)
            {
                case "Wfs":
                case "Sigpac":
                    return DataSourceFormat.Shp;
                case "Wms":
                    return DataSourceFormat.Jpg;
                case "Wmts":
                case "Bing":
                case "Sentinel":
                    return DataSourceFormat.Png;
                default:
                    return DataSourceFormat.None;
            }
        }

        /// <summary>
        /// Returns, for each system data source id, the list of kind-of-kind ids it serves in the
        /// given country within the Lanlavik domain. Ids with no mapping row are absent from the
        /// dictionary, and an empty id list yields an empty dictionary.
        /// </summary>
        private static Dictionary<Guid, List<SheetBusinessKindKind>> LoadSystemSheetDataSourceSbkk(IEnumerable<Guid> dataSourceIds, ManagedCountry country, ConnectBase connect, BusinessResult br)
        {
            var sqlText = @"
SELECT SheetDataSourceId, SheetBusinessKindKindId
FROM PV_System.DataSource_ShBusKdKd_MgCountry
WHERE DomainId = @LanlavikDomainId AND ManagedCountryId = @ManagedCountryId AND SheetDataSourceId IN (SELECT Id FROM @Ids)
ORDER BY SheetDataSourceId
";
            var ret = new Dictionary<Guid, List<SheetBusinessKindKind>>();
            // This nested session reuses the caller's connection and business result, and
            // completes only when br shows no error.
            using (var scope = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (var command = scope.CreateSqlCommand(sqlText))
                {
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateTableParameter("@Ids", dataSourceIds));
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@ManagedCountryId", (int)country));
                    // The grouping relies on ORDER BY SheetDataSourceId, so that all rows of one
                    // source arrive consecutively. For example, rows (A,1), (A,3), (B,2) give A →
                    // [1,3] and B → [2].
                    Guid currentDsId = Guid.Empty;
                    List<SheetBusinessKindKind> l = null;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var dsId = reader.GetValue<Guid>("SheetDataSourceId");
                            // The null test opens the first group even when the first id happens
                            // to equal the Guid.Empty starting value.
                            if (l == null || dsId != currentDsId)
                            {
                                l = new List<SheetBusinessKindKind>();
                                currentDsId = dsId;
                                // Dictionary.Add throws ArgumentException if an id that was
                                // already closed shows up again, which the ordering prevents.
                                ret.Add(currentDsId, l);
                            }

                            var sbkk = (SheetBusinessKindKind)reader.GetValue<int>("SheetBusinessKindKindId");
                            l.Add(sbkk);
                        }
                    }

                    if (br.IsSuccess)
                    {
                        scope.Complete();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Gives every data source a fresh set of its kinds. A source missing from the dictionary
        /// gets an empty set, so any later filter on a specific kind removes it.
        /// </summary>
        private static void Dispatch(IEnumerable<LookupSheetDataSource> dataSources, IReadOnlyDictionary<Guid, List<SheetBusinessKindKind>> sbkks)
        {
            foreach (var lookup in dataSources)
            {
                if (sbkks.TryGetValue(lookup.Id, out var list))
                {
                    lookup.SheetBusinessKindKinds = new HashSet<SheetBusinessKindKind>(list);
                }
                else
                {
                    lookup.SheetBusinessKindKinds = new HashSet<SheetBusinessKindKind>();
                }
            }
        }

        /// <summary>
        /// Charge les systemes de reference spatial en fonction du filtre donné.
        /// </summary>
        /// <param name="lookupSrsFilter">Filtre.</param>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>Collection des systemes de reference sptial.</returns>
        public LookupSrsCollection LoadSrs(LookupSrsFilter lookupSrsFilter, out BusinessResult businessResult)
        {
            LookupSrsCollection srsCollection = null;
            businessResult = new BusinessResult();
            // Checks the filter and its level. Filtered requires FilterValue, Minimal requires
            // IdsToLoad, and AssociatedToFarm requires ManagedCountry.
            ParameterHelper.CheckNullParameter(lookupSrsFilter, "lookupSrsFilter");
            ParameterHelper.CheckNullParameter(lookupSrsFilter.LoadingLevel, "LoadingLevel");
            if (lookupSrsFilter.LoadingLevel == LoadingLevel.Filtered)
            {
                ParameterHelper.CheckNullParameter(lookupSrsFilter.FilterValue, "FilterValue");
            }

            if (lookupSrsFilter.LoadingLevel == LoadingLevel.Minimal)
            {
                ParameterHelper.CheckNullParameter(lookupSrsFilter.IdsToLoad, "IdsToLoad");
            }

            if (lookupSrsFilter.LoadingLevel == LoadingLevel.AssociatedToFarm)
            {
                ParameterHelper.CheckNullParameter(lookupSrsFilter.ManagedCountry, "ManagedCountry");
            }

            using (var connect = new Connect())
            {
                connect.Open();

                // Each SRS is joined to its country links, so one that is linked to two countries
                // yields two lookups unless a country filter narrows the result.
                string sqlText =
                    @"SELECT 
                            PV_System.SpatialReferenceSystem.Id as Id,
                            " + SqlQueryService.GetResourceString("PV_System.SpatialReferenceSystem.ResourceNameId", "SpatialReferenceSystemName") + @",
                            PV_System.SpatialReferenceSystem.SrsId as SpatialReferenceSystemId,
                            PV_System.ManagedCountry_SRS.ManagedCountryId as CountryId
                        FROM PV_System.SpatialReferenceSystem
                        INNER JOIN PV_System.ManagedCountry_SRS ON (PV_System.SpatialReferenceSystem.Id = PV_System.ManagedCountry_SRS.SpatialReferenceSystemId)
                        WHERE  PV_System.SpatialReferenceSystem.DomainId = @DomainId";
                if (lookupSrsFilter.LoadingLevel == LoadingLevel.Minimal)
                {
                    sqlText = sqlText + @" AND PV_System.SpatialReferenceSystem.Id IN (SELECT id FROM @SpatialReferenceSystemIds)";
                }

                if (lookupSrsFilter.LoadingLevel == LoadingLevel.Filtered)
                {
                    // The filtered search matches against the localized name expression built by
                    // GetFilterResourceString, not against a raw column.
                    sqlText = sqlText + @" AND " + SqlQueryService.GetFilterResourceString("PV_System.SpatialReferenceSystem.ResourceNameId") + @"  LIKE @FilterValue";
                }

                // The country clause is applied at any loading level whenever ManagedCountry is
                // not None, and its parameter is added below under the same test.
                if (lookupSrsFilter.ManagedCountry != ManagedCountry.None)
                {
                    sqlText = sqlText + @" AND PV_System.ManagedCountry_SRS.ManagedCountryId = @ManagedCountryId";
                }

                sqlText = sqlText + @" ORDER BY PV_System.SpatialReferenceSystem.Id ;";
                try
                {
                    using (var connection = connect.CreateSqlCommand(sqlText))
                    {
                        connection.Parameters.Clear();
                        connection.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        if (lookupSrsFilter != null)
                        {
                            if (lookupSrsFilter.LoadingLevel == LoadingLevel.Minimal)
                            {
                                // SRS ids are integers, so this uses an int table parameter rather
                                // than the guid table used by the other loaders.
                                connection.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SpatialReferenceSystemIds", lookupSrsFilter.IdsToLoad.ToList()));
                            }

                            if (lookupSrsFilter.LoadingLevel == LoadingLevel.Filtered)
                            {
                                connection.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", lookupSrsFilter.FilterValue));
                            }

                            if (lookupSrsFilter.ManagedCountry != ManagedCountry.None)
                            {
                                connection.Parameters.Add(SqlQueryService.CreateIntParameter("@ManagedCountryId", (int)lookupSrsFilter.ManagedCountry));
                            }
                        }

                        using (SqlDataReader dataReader = connection.ExecuteReader())
                        {
                            srsCollection = new LookupSrsCollection();
                            // A single TransformationCache serves every row of this read and is
                            // disposed as soon as reading ends.
                            using (TransformationCache transformationCache = new TransformationCache())
                            {
                                while (dataReader.Read())
                                {
                                    LookupSrs lookupSrs = new LookupSrs();
                                    lookupSrs.Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                    lookupSrs.Name = SqlQueryService.GetStringFromDataReader(dataReader, "SpatialReferenceSystemName");
                                    lookupSrs.SrsId = SqlQueryService.GetStringFromDataReader(dataReader, "SpatialReferenceSystemId");
                                    lookupSrs.ManagedCountryId = SqlQueryService.GetIntFromDataReader(dataReader, "CountryId");
                                    // An SRS is geographic when the system returned for its SrsId
                                    // reports IsLatLon.
                                    lookupSrs.IsGeoSystem = transformationCache.Get(lookupSrs.SrsId, true).IsLatLon();
                                    // Projected systems are always kept; geographic ones only when
                                    // IsGeoSystemNeeded is set. For example, a lat/lon SRS with
                                    // IsGeoSystemNeeded false is skipped.
                                    if (!lookupSrs.IsGeoSystem || (lookupSrs.IsGeoSystem && lookupSrsFilter.IsGeoSystemNeeded))
                                    {
                                        srsCollection.Add(lookupSrs);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    SqlDataExceptionHandlerConfigMap exceptionHandler = new SqlDataExceptionHandlerConfigMap();
                    exceptionHandler.Analyze(sqlException, businessResult);
                    return null;
                }
            }

            return srsCollection;
        }

        /// <inheritdoc />
        public LookupThemeCollection LoadThemes(out BusinessResult businessResult)
        {
            // Loads the functions without passing a connection and discards the BusinessResult of
            // that load. Only the result of the theme query reaches the caller.
            return LoadThemes(ComputeRightDalService.GetFunctions(null, new BusinessResult()), out businessResult);
        }

        /// <summary>
        /// Charge les thèmes
        /// Note: Plus léger puisqu'on ne récupère que les données du Lookup
        /// (Les variables sont chargés à la volée au besoin).
        /// </summary>
        /// <param name="functionManager">FunctionManager utilisé pour le filtrage des famille de carte.</param>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>LookupThemeCollection</returns>
        public static LookupThemeCollection LoadThemes(FunctionManager functionManager, out BusinessResult businessResult)
        {
            LookupThemeCollection themeCollection = null;
            businessResult = new BusinessResult();

            using (Connect connect = new Connect())
            {
                connect.Open();
                // Returns each Lanlavik-domain variable that has a legend entry, once for every
                // sheet business kind linked to that entry. A variable linked to three kinds
                // therefore yields three themes, each carrying one SheetBusinessKindId, in the
                // order given by DisplayOrder.
                string sqlText = @"
SELECT
    PV.Variable.Id as Id, 
    " + SqlQueryService.GetResourceStringFromTarget("PV.Variable.ResourceId", "Name") + @",
    PV.Variable.ConceptId as ConceptId, 
    PV.Variable.Code as Code, 
    PV.SheetBusinessKind_LegendVariable.SheetBusinessKindId as SheetBusinessKindId,
    PV.Variable.ComputedRightId,
    PV.LegendVariable.ThemeKindId
FROM PV.Variable
    INNER JOIN PV.LegendVariable ON PV.Variable.Id = PV.LegendVariable.VariableId
        INNER JOIN PV.SheetBusinessKind_LegendVariable ON (PV.SheetBusinessKind_LegendVariable.LegendVariableId = PV.LegendVariable.VariableId)
WHERE PV.Variable.DomainId = @LanlavikDomainId                                           
ORDER BY PV.SheetBusinessKind_LegendVariable.DisplayOrder";

                using (SqlCommand connection = connect.CreateSqlCommand(sqlText))
                {
                    try
                    {
                        connection.Parameters.Clear();
                        connection.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("LanlavikDomainId"));

                        using (var dataReader = connection.ExecuteReader())
                        {
                            themeCollection = new LookupThemeCollection();
                            while (dataReader.Read())
                            {
                                var lookupTheme = new LookupTheme();
                                lookupTheme.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");

                                lookupTheme.Concept = (Concept)SqlQueryService.GetIntFromDataReader(dataReader, "ConceptId");
                                lookupTheme.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                // The theme value is resolved from the variable's code by
                                // MapHelper.
                                lookupTheme.Theme = MapHelper.GetThemeFromCode(SqlQueryService.GetStringFromDataReader(dataReader, "Code"));
                                lookupTheme.SheetBusinessKindId = SqlQueryService.GetGuidFromDataReader(dataReader, "SheetBusinessKindId");
                                lookupTheme.ComputedRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "ComputedRightId");
                                lookupTheme.ThemeKind = (ThemeKind)SqlQueryService.GetInt32FromDataReader(dataReader, "ThemeKindId");
                                themeCollection.Add(lookupTheme);
                            }
                        }

                        // The rights step is skipped entirely when no theme was read.
                        if (themeCollection.Any())
                        {
                            // Collects distinct non-null rights; for example, [5, 5, null, 7]
                            // becomes [5, 7].
                            List<int?> computedRightIds = themeCollection.Where(item => item.ComputedRightId.HasValue).Select(item => item.ComputedRightId).Distinct().ToList();

                            BusinessResult<List<int?>> autorizedRightsResult = new RightRuleService().GetAuthorizedComputedRights(computedRightIds, functionManager);
                            businessResult.Merge(autorizedRightsResult);
                            // If the authorization call fails, no theme is removed, and the full
                            // list is returned along with the errors in businessResult.
                            if (businessResult.IsSuccess)
                            {
                                HashSet<int?> autorizedRights = new HashSet<int?>(autorizedRightsResult.Value);
                                // A theme without a ComputedRightId is always kept. A theme whose
                                // right is not in the authorized set is removed.
                                themeCollection.RemoveAll(item => item.ComputedRightId.HasValue && !autorizedRights.Contains(item.ComputedRightId));
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // SQL errors go to the sheet handler and the method returns null,
                        // discarding any themes already read.
                        SqlDataExceptionHandlerSheet exceptionHandler = new SqlDataExceptionHandlerSheet();
                        exceptionHandler.Analyze(sqlException, businessResult);
                        return null;
                    }
                }
            }

            return themeCollection;
        }

        /// <summary>
        /// Charge les objets.
        /// </summary>
        /// <param name="filter">Le filtre à appliquer.</param>
        /// <returns>Une collection d'objets.</returns>
        public BusinessResult<LookupObjectBusinessKindCollection> LoadObjectBusinessKinds(LookupObjectBusinessKindFilter filter)
        {
            LookupObjectBusinessKindCollection okbCollection = null;
            BusinessResult<LookupObjectBusinessKindCollection> businessResult = new BusinessResult<LookupObjectBusinessKindCollection>();
            ParameterHelper.CheckNullParameter(filter, "filter");
            // OnlyAssociated bypasses every other filter field except SheetBusinessKindId and
            // returns the associated exclusion-cause kinds.
            if (filter.OnlyAssociated)
            {
                businessResult = LoadOnlyAssociatedObjectBusinessKinds(filter.SheetBusinessKindId);
            }
            else
            {
                ParameterHelper.CheckNullParameter(filter.LoadingLevel, "LoadingLevel");
                if (filter.LoadingLevel == LoadingLevel.Filtered)
                {
                    ParameterHelper.CheckNullParameter(filter.FilterValue, "FilterValue");
                }
                else if (filter.LoadingLevel == LoadingLevel.Minimal)
                {
                    ParameterHelper.CheckNullParameter(filter.IdsToLoad, "IdsToLoad");
                }
                else if (filter.LoadingLevel == LoadingLevel.AssociatedToFarm && filter.MapObjectId.IsNullOrEmpty())
                {
                    ParameterHelper.CheckNullParameter(filter.SheetBusinessKindId, "SheetBusinessKindId");
                }

                using (Connect connect = new Connect())
                {
                    connect.Open();
                    // The localized name uses GetResourceString, and the raw name is aliased
                    // UserName as a fallback. The join through ObjectBusKind_SheetBusKind yields
                    // one row per link between an object kind and a sheet kind, and DisplayOrder
                    // comes from that link.
                    string sqlText = @"
SELECT 
    PV.ObjectBusinessKind.Id
    ,PV.ObjectBusinessKind.AspectId
    ,PV.ObjectBusinessKind.ObjectKindId
    ," + SqlQueryService.GetResourceString("PV.ObjectBusinessKind.ResourceId", "Name", true) + @"
    ,PV.ObjectBusinessKind.Name AS UserName
    ,PV.ObjectBusinessKind.MapObjectKindId
    ,PV.ObjectBusinessKind.OpenModalAfterCreated
    ,PV.ObjectBusKind_SheetBusKind.DisplayOrder
    ,PV.ObjectBusinessKind.Visible
    ,PV.ObjectBusinessKind.Icon
    ,PV.ObjectBusinessKind.IsDefault
    ,PV.ObjectBusinessKind.AssociatedExclusionCauseId
FROM PV.ObjectBusinessKind
    INNER JOIN PV.ObjectBusKind_SheetBusKind ON PV.ObjectBusinessKind.Id = PV.ObjectBusKind_SheetBusKind.ObjectBusinessKindId 
    INNER JOIN PV.SheetBusinessKind ON PV.ObjectBusKind_SheetBusKind.SheetBusinessKindId = PV.SheetBusinessKind.Id ";
                    // The MapObject join is added only when a map object id is given, and it must
                    // precede the WHERE clause that references PV.MapObject.Id.
                    if (!filter.MapObjectId.IsNullOrEmpty())
                    {
                        sqlText += @" INNER JOIN PV.MapObject ON PV.MapObject.ObjectBusinessKindId = PV.ObjectBusinessKind.Id ";
                    }

                    sqlText += @"
WHERE 
    PV.ObjectBusinessKind.DomainId = @DomainId ";
                    // Minimal selects by ids alone. Every other level filters either by sheet
                    // kind, and by geometry unless AllType is set, or by map object, with Visible
                    // added when VisibleOnly is set. For example, Filtered with no map object and
                    // AllType false checks DomainId, SheetBusinessKindId, MapObjectKind, an
                    // optional Visible, and then the LIKE.
                    if (filter.LoadingLevel == LoadingLevel.Minimal)
                    {
                        sqlText = sqlText + @" AND PV.ObjectBusinessKind.Id IN (SELECT id FROM @ObjectBusinessKindIds)";
                    }
                    else
                    {
                        if (filter.MapObjectId.IsNullOrEmpty())
                        {
                            sqlText = sqlText + @" AND PV.SheetBusinessKind.Id = @SheetBusinessKindId ";
                            if (!filter.AllType)
                            {
                                sqlText = sqlText + @" AND PV.ObjectBusinessKind.MapObjectKindId = @MapObjectKind ";
                            }
                        }
                        else
                        {
                            sqlText = sqlText + @" AND PV.MapObject.Id = @MapObjectId ";
                        }

                        if (filter.VisibleOnly)
                        {
                            sqlText = sqlText + @" AND PV.ObjectBusinessKind.Visible = 1 ";
                        }
                    }

                    if (filter.LoadingLevel == LoadingLevel.Filtered)
                    {
                        sqlText = sqlText + @" AND " + SqlQueryService.GetFilterResourceString("PV.ObjectBusinessKind.ResourceId") + " like @FilterValue ";
                    }

                    // Ordering by the link's DisplayOrder, combined with the sheet-kind filter,
                    // gives the display order within that sheet kind.
                    sqlText = sqlText + @" ORDER BY PV.ObjectBusKind_SheetBusKind.DisplayOrder ";

                    using (SqlCommand connection = connect.CreateSqlCommand(sqlText))
                    {
                        try
                        {
                            connection.Parameters.Clear();
                            connection.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            // These parameter branches mirror the SQL branches above exactly;
                            // changing one without the other leaves an undeclared or unused
                            // variable.
                            if (filter.LoadingLevel == LoadingLevel.Minimal)
                            {
                                connection.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ObjectBusinessKindIds", filter.IdsToLoad));
                            }
                            else
                            {
                                if (filter.MapObjectId.IsNullOrEmpty())
                                {
                                    if (!filter.AllType)
                                    {
                                        // The geometry type is bound as its integer value to match
                                        // MapObjectKindId, which is read back as GeometryType
                                        // below.
                                        connection.Parameters.Add(SqlQueryService.CreateIntParameter("@MapObjectKind", (int)filter.GeometryType));
                                    }

                                    connection.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetBusinessKindId", filter.SheetBusinessKindId));
                                }
                                else
                                {
                                    connection.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjectId", filter.MapObjectId));
                                }
                            }

                            if (filter.LoadingLevel == LoadingLevel.Filtered)
                            {
                                connection.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", filter.FilterValue));
                            }

                            using (SqlDataReader dataReader = connection.ExecuteReader())
                            {
                                okbCollection = new LookupObjectBusinessKindCollection();
                                while (dataReader.Read())
                                {
                                    LookupObjectBusinessKind lookupObk = new LookupObjectBusinessKind();
                                    lookupObk.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                    lookupObk.AspectId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "AspectId");
                                    lookupObk.GeometryType = (GeometryType)SqlQueryService.GetIntFromDataReader(dataReader, "MapObjectKindId");
                                    lookupObk.Icon = SqlQueryService.GetStringFromDataReader(dataReader, "Icon");
                                    // Smallint flags become booleans: any non-zero value is true.
                                    lookupObk.IsDefault = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsDefault") != 0;
                                    lookupObk.ObjectKind = (ObjectKind)SqlQueryService.GetIntFromDataReader(dataReader, "ObjectKindId");
                                    lookupObk.OpenModalAfterCreated = SqlQueryService.GetSmallIntFromDataReader(dataReader, "OpenModalAfterCreated") != 0;
                                    lookupObk.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                    if (string.IsNullOrEmpty(lookupObk.Name))
                                    {
                                        lookupObk.Name = SqlQueryService.GetStringFromDataReader(dataReader, "UserName");
                                    }

                                    // SheetBusinessKindId is copied from the filter, not from the
                                    // row, so it keeps the filter's value even for Minimal or
                                    // map-object lookups.
                                    lookupObk.SheetBusinessKindId = filter.SheetBusinessKindId;
                                    lookupObk.AssociatedOBKId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "AssociatedExclusionCauseId");
                                    okbCollection.Add(lookupObk);
                                }

                                businessResult.Value = okbCollection;
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            SqlDataExceptionHandlerConfigMap exceptionHandler = new SqlDataExceptionHandlerConfigMap();
                            exceptionHandler.Analyze(sqlException, businessResult);
                            // On a SQL error this returns null, not the business result holding
                            // the analyzed error.
                            return null;
                        }
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Returns the object kinds that serve as the associated exclusion cause of other kinds in
        /// the current domain, optionally limited to kinds linked to the given sheet kind.
        /// </summary>
        private static BusinessResult<LookupObjectBusinessKindCollection> LoadOnlyAssociatedObjectBusinessKinds(Guid sheetBusinessKindId)
        {
            LookupObjectBusinessKindCollection okbCollection = null;
            BusinessResult<LookupObjectBusinessKindCollection> businessResult = new BusinessResult<LookupObjectBusinessKindCollection>();

            using (var connect = new Connect())
            {
                connect.Open();
                // OBK1 is the referring kind and OBK2 is the kind it points to through
                // AssociatedExclusionCauseId in the same domain. Only OBK2 columns are selected,
                // and DISTINCT returns a target once even if several kinds refer to it.
                var sqlText = @"
SELECT DISTINCT
    OBK2.Id
    ,OBK2.AspectId
    ,OBK2.ObjectKindId
    ," + SqlQueryService.GetResourceString("OBK2.ResourceId", "Name", true) + @"
    ,OBK2.Name AS UserName
    ,OBK2.MapObjectKindId
    ,OBK2.OpenModalAfterCreated
    ,OBK2.Visible
    ,OBK2.Icon
    ,OBK2.IsDefault
FROM PV.ObjectBusinessKind as OBK1
    INNER JOIN PV.ObjectBusinessKind AS OBK2 ON (OBK2.DomainId = OBK1.DomainId AND OBK1.AssociatedExclusionCauseId = OBK2.Id)";
                // With Guid.Empty no sheet-kind join is added, so referrers from the whole domain
                // count. The WHERE clause below uses the same test, since it references the joined
                // table.
                if (sheetBusinessKindId != Guid.Empty)
                {
                    sqlText = sqlText + @"
    INNER JOIN PV.ObjectBusKind_SheetBusKind ON OBK1.Id = PV.ObjectBusKind_SheetBusKind.ObjectBusinessKindId
    INNER JOIN PV.SheetBusinessKind ON PV.ObjectBusKind_SheetBusKind.SheetBusinessKindId = PV.SheetBusinessKind.Id";
                }

                sqlText = sqlText + @"
WHERE
    OBK1.DomainId = @DomainId
    AND OBK1.AssociatedExclusionCauseId IS NOT NULL";
                if (sheetBusinessKindId != Guid.Empty)
                {
                    sqlText = sqlText + @"
    AND PV.SheetBusinessKind.Id = @SheetBusinessKindId";
                }

                using (SqlCommand connection = connect.CreateSqlCommand(sqlText))
                {
                    try
                    {
                        connection.Parameters.Clear();
                        connection.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        if (sheetBusinessKindId != Guid.Empty)
                        {
                            connection.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetBusinessKindId", sheetBusinessKindId));
                        }

                        using (SqlDataReader dataReader = connection.ExecuteReader())
                        {
                            okbCollection = new LookupObjectBusinessKindCollection();
                            while (dataReader.Read())
                            {
                                LookupObjectBusinessKind lookupObk = new LookupObjectBusinessKind();
                                lookupObk.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                lookupObk.AspectId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "AspectId");
                                lookupObk.GeometryType = (GeometryType)SqlQueryService.GetIntFromDataReader(dataReader, "MapObjectKindId");
                                lookupObk.Icon = SqlQueryService.GetStringFromDataReader(dataReader, "Icon");
                                lookupObk.IsDefault = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsDefault") != 0;
                                lookupObk.ObjectKind = (ObjectKind)SqlQueryService.GetIntFromDataReader(dataReader, "ObjectKindId");
                                lookupObk.OpenModalAfterCreated = SqlQueryService.GetSmallIntFromDataReader(dataReader, "OpenModalAfterCreated") != 0;
                                lookupObk.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                if (string.IsNullOrEmpty(lookupObk.Name))
                                {
                                    lookupObk.Name = SqlQueryService.GetStringFromDataReader(dataReader, "UserName");
                                }

                                // The argument is copied onto each lookup, so it is Guid.Empty
                                // when no sheet kind restricted the query.
                                lookupObk.SheetBusinessKindId = sheetBusinessKindId;
                                okbCollection.Add(lookupObk);
                            }

                            businessResult.Value = okbCollection;
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandlerConfigMap exceptionHandler = new SqlDataExceptionHandlerConfigMap();
                        exceptionHandler.Analyze(sqlException, businessResult);
                        // On a SQL error the result is returned carrying the analyzed error, with
                        // Value still null if the failure happened before the read loop completed.
                        return businessResult;
                    }
                }
            }

            businessResult.Value = okbCollection;
            return businessResult;
        }

        /// <summary>
        /// Charge les droits relatifs aux sheets.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns>Une collection de droit</returns>
        public BusinessResult<LookupSheetRightLinkLevelCollection> LoadSheetRightLinkLevel(LookupSheetRightLinkLevelFilter filter)
        {
            string sqlText = "";
            var rightIdList = new List<int>();
            var rightLinkLevelCollection = new LookupSheetRightLinkLevelCollection();
            var br = new BusinessResult<LookupSheetRightLinkLevelCollection>();

            ParameterHelper.CheckNullParameter(filter, "filter");
            ParameterHelper.CheckNullParameter(filter.LoadingLevel, "LoadingLevel");
            if (filter.LoadingLevel == LoadingLevel.Filtered)
            {
                ParameterHelper.CheckNullParameter(filter.FilterValue, "FilterValue");
            }

            if (filter.LoadingLevel == LoadingLevel.Minimal)
            {
                ParameterHelper.CheckNullParameter(filter.IdsToLoad, "IdsToLoad");
            }

            // C'est le niveau de chargement, où il faut filtrer sur le type de carte.
            if (filter.LoadingLevel == LoadingLevel.AssociatedToFarm)
            {
                ParameterHelper.CheckNullParameter(filter.SheetBusinessKindKind, "SheetBusinessKindKind");
                // The right ids are computed before any connection is opened here; passing null
                // lets GetRightsId manage its own connection.
                rightIdList = GetRightsId(null, filter.SheetBusinessKindKind, br);
                // When no right applies, an empty collection is returned at once, without running
                // the link-level query.
                if (rightIdList.Count == 0)
                {
                    br.Value = rightLinkLevelCollection;
                    return br;
                }
            }

            using (Connect connect = new Connect())
            {
                connect.Open();
                sqlText = "";
                // Each loading level supplies its own complete SELECT. Only one of these three
                // tests can hold for a given level, so the concatenation yields a single
                // statement.
                if (filter.LoadingLevel == LoadingLevel.Minimal)
                {
                    sqlText = @"  SELECT PV_System.RightsLinkLevel.Id as Id,
                            PV_System.RightsLinkLevel.Name as Name
                            FROM PV_System.RightsLinkLevel
                            WHERE PV_System.RightsLinkLevel.Id IN (SELECT id FROM @IdsToLoad)
                            and DomainId = @DomainId";
                }

                if (filter.LoadingLevel == LoadingLevel.Filtered)
                {
                    sqlText = sqlText + @" SELECT PV_System.RightsLinkLevel.Id as Id,
                            PV_System.RightsLinkLevel.Name as Name
                            FROM PV_System.RightsLinkLevel
                            WHERE  DomainId = @DomainId
                            AND Name LIKE @FilterValue";
                }

                if (filter.LoadingLevel == LoadingLevel.AssociatedToFarm)
                {
                    // Lists the link level of each authorized right. With no DISTINCT, a level
                    // shared by two rights appears twice.
                    sqlText = sqlText + @" SELECT PV_System.Rights.RightsLinkLevelId as Id,
                            PV_System.RightsLinkLevel.Name as Name
                            FROM PV_System.Rights
                            INNER JOIN PV_System.RightsLinkLevel ON PV_System.Rights.RightsLinkLevelId = PV_System.RightsLinkLevel.Id 
                            WHERE PV_System.Rights.Id IN (Select id From @RightIds)
                            and PV_System.Rights.DomainId = @DomainId";
                }

                using (SqlCommand connection = connect.CreateSqlCommand(sqlText))
                {
                    try
                    {
                        connection.Parameters.Clear();
                        connection.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        if (filter != null)
                        {
                            if (filter.LoadingLevel == LoadingLevel.Minimal)
                            {
                                // IdsToLoad holds link level ids and is sent as an int table
                                // parameter.
                                connection.Parameters.Add(SqlQueryService.CreateIntTableParameter("@IdsToLoad", filter.IdsToLoad));
                            }

                            if (filter.LoadingLevel == LoadingLevel.Filtered)
                            {
                                connection.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", filter.FilterValue));
                            }

                            if (filter.LoadingLevel == LoadingLevel.AssociatedToFarm)
                            {
                                connection.Parameters.Add(SqlQueryService.CreateIntTableParameter("@RightIds", rightIdList));
                            }
                        }

                        using (SqlDataReader dataReader = connection.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                LookupSheetRightLinkLevel lookupSheetLinkLevel = new LookupSheetRightLinkLevel();
                                // The numeric id becomes the RightLinkLevel enum value. The
                                // display name comes from EnumHelper's resource for that value,
                                // and the Name column is not read.
                                lookupSheetLinkLevel.RightLinkLevel = (RightLinkLevel)SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                                // The kind-of-kind is copied from the filter, so it is meaningful
                                // only for AssociatedToFarm requests.
                                lookupSheetLinkLevel.SheetBusinessKindKind = filter.SheetBusinessKindKind;
                                lookupSheetLinkLevel.Name = EnumHelper.GetResourceString(lookupSheetLinkLevel.RightLinkLevel);
                                rightLinkLevelCollection.Add(lookupSheetLinkLevel);
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        SqlDataExceptionHandlerConfigMap exceptionHandler = new SqlDataExceptionHandlerConfigMap();
                        exceptionHandler.Analyze(sqlException, br);
                        // Returns null, not br, after the error has been recorded in br.
                        return null;
                    }
                }
            }

            br.Value = rightLinkLevelCollection;
            return br;
        }

        /// <summary>
        /// Returns the ids of the rights, in the current domain, that share a concept with any
        /// sheet business kind of the given kind-of-kind and that the current user actually holds.
        /// </summary>
        private List<int> GetRightsId(Connect connect, SheetBusinessKindKind sheetBusinessKindKind, BusinessResult br)
        {
            //Je joins avec les familles, pour ne par charger les right pour la figure machine
            var sqlText = @"   SELECT PV_System.Rights.Id 
                                    FROM PV_System.Rights
                                    INNER JOIN PV.SheetBusinessKind ON (PV.SheetBusinessKind.ConceptId = PV_System.Rights.ConceptId
                                                                        AND PV.SheetBusinessKind.SheetBusinessKindKindId = @SheetBusinessKindKindId)
                                    WHERE PV_System.Rights.DomainId = @DomainId";

            List<int> rightIdList = new List<int>();
            // connect may be null. GetConnectLocal supplies the connection to use, and the finally
            // block hands it back through DisposeConnectLocal together with the caller's connect.
            var localConnect = DalHelper.GetConnectLocal(connect);
            using (var command = localConnect.CreateSqlCommand(sqlText))
            {
                // The function manager is loaded on the same local connection, and any error is
                // recorded in br.
                var functionManager = ComputeRightDalService.GetFunctions(localConnect, br);
                command.Parameters.Clear();
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@SheetBusinessKindKindId", (int)sheetBusinessKindKind));
                try
                {
                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            int rightId = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                            // A right is kept only if its function exists and is not of right type
                            // None. Both lookups use the invariant-culture string of the id, for
                            // example "42".
                            if (functionManager.GetFunction(rightId.ToString(CultureInfo.InvariantCulture)) != null && !FunctionManagerServerHelper.IsRightTypeNone(functionManager, rightId.ToString(CultureInfo.InvariantCulture)))
                            {
                                rightIdList.Add(rightId);
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // The SQL error is recorded in br but not rethrown, so the caller receives the
                    // ids read before the failure and must check br.
                    SqlDataExceptionHandler<object> exceptionHandler = new SqlDataExceptionHandler<object>();
                    exceptionHandler.Analyze(sqlException, br);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }

            return rightIdList;
        }

        /// <summary>
        /// Charge les pratiques culturales
        /// Note: Appel à l'initialisation des filtres de carte
        /// </summary>
        /// <param name="filter">Filtre</param>
        /// <returns>BusinessResult&lt;LookupCulturalPracticeCollection&gt;</returns>
        public BusinessResult<LookupCulturalPracticeCollection> LoadCulturalPractices(LookupCulturalPracticeFilter filter)
        {
            BusinessResult<LookupCulturalPracticeCollection> businessResult = new BusinessResult<LookupCulturalPracticeCollection>();
            LookupCulturalPracticeCollection list = new LookupCulturalPracticeCollection();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // Produces one row per pairing of a Lanlavik-domain practice with an aspect
                // configured in the current domain. The inner join drops practices that have no
                // aspect in that domain, and the rows are ordered by localized name.
                string sqlCommand = @"SELECT PV_System.CulturalPractice.Id as Id, 
                                        " + SqlQueryService.GetResourceString("PV_System.CulturalPractice.NameResourceId", "Name") + @",
                                        CA.AspectId
                                FROM PV_System.CulturalPractice
                                INNER JOIN PV.CulturalPractice_Aspect AS CA ON CA.CulturalPracticeId = PV_System.CulturalPractice.Id AND  CA.DomainId = @DomainId
                                WHERE PV_System.CulturalPractice.DomainId = @LanlavikDomainId
                                ORDER BY Name";
                using (SqlCommand command = session.Connection.CreateSqlCommand(sqlCommand))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (SqlDataReader sqlReader = command.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            LookupCulturalPractice lookup = new LookupCulturalPractice();
                            lookup.Id = SqlQueryService.GetIntFromDataReader(sqlReader, "Id");
                            lookup.Name = SqlQueryService.GetStringFromDataReader(sqlReader, "Name");
                            lookup.Aspect = new Lanlavik.PV.Common.Map.Representation.Aspect() { Id = SqlQueryService.GetGuidFromDataReader(sqlReader, "AspectId") };
                            list.Add(lookup);
                        }
                    }

                    // Case "pas de pratique culturale"
                    if (filter.NeedsNoneLabel)
                    {
                        // The "none" entry is appended after the ordered rows, so it always comes
                        // last. It uses int.MaxValue as its id and an aspect with Guid.Empty, and
                        // its label comes from the resource strings.
                        list.Add(new LookupCulturalPractice() { Id = int.MaxValue, Name = ResourcesString.GetString("Core.Map.Spreading.SpreadingUnit.NoneLabel"), Aspect = new Lanlavik.PV.Common.Map.Representation.Aspect() { Id = Guid.Empty } });
                    }
                }

                // The session is completed only if no error was recorded while reading.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Value is set even on failure, holding the practices read before the error.
            businessResult.Value = list;
            return businessResult;
        }
    }
}
