/*
 * Reads and writes map sheet configuration for the current domain. A sheet is a PV.Sheet row plus
 * a per-domain PV.Sheet_Domain row that holds its name, data source, scales and right link level.
 * LoadSheets builds Sheet objects with their business kind, object business kinds and a geometry
 * flag. AddSheets, UpdateSheets and DeleteSheets write sheets back, and the delete path first
 * clears the map objects, raster tiles, map category placements, label data and printing settings
 * that refer to the sheets. Most queries are scoped by the current domain id, while some read or
 * copy rows of the reference domain bound through CreateLanlavikDomainIdParameter. Work runs
 * either in a TransactionScope the method opens or in a DataAccessSession over a caller's
 * connection, and most methods commit only when the BusinessResult reports no failure.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Labels;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Transactions;
namespace Lanlavik.PV.Core.Map.Config.Sheet
{
    using SheetBusinessKind = Lanlavik.PV.Common.Map.Config.Sheet.SheetBusinessKind;
    /// <summary>
    /// The class has no fields, so instances carry no state. LoadSheets, DeleteMapSheetSettings and
    /// DuplicateLanlavikSheetDomain are instance methods only in form and behave like the static
    /// ones. Each method gets its connection from a new Connect, from DalHelper.GetConnectLocal, or
    /// from the arguments it is given.
    /// </summary>
    public class SheetDalService
    {
        #region Public methods

        #region Public methods

        /// <summary>
        /// Loads the sheets visible to the current domain with one joined query over Sheet_Domain,
        /// Sheet, SheetBusinessKind and SheetBusinessKindKind. A row is dropped when the client
        /// lacks Consult on the kind's functional right, or when its type is OTHER and the client
        /// lacks administration on function "279". Object business kinds and HasGeometry are filled
        /// in afterwards. The method returns null after a SqlException, and otherwise returns a
        /// collection that may be empty.
        /// </summary>
        public SheetCollection LoadSheets(SheetFilter sheetFilter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(sheetFilter, nameof(sheetFilter));
            SyncSqlQueryService.CheckSyncNullParameter(sheetFilter.FilterInfoLevels == FilterInfoLevels.ConfigSheetWithoutNameableFilter);
            int? functionnalRightId = null;
            // businessResult is passed as an out argument here, so from this point the method
            // works on the object GetLanlavikDomain sets. The null check below guarantees there is
            // an object for the right lookup and the exception handler.
            int currentSheetDomainId = PVContextService.GetLanlavikDomain(out businessResult);
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            var sheets = default(SheetCollection);
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connection = new Progiciel.Data.Connect())
                {
                    connection.Open();
                    // The client's functions are read once, before the main query, and the same
                    // FunctionManager is consulted for every row and for the OTHER-kind
                    // administration check.
                    FunctionManager functionsFromClient = ComputeRightDalService.GetFunctions(connection, businessResult, false);
                    var queryBuilder = new System.Text.StringBuilder();
                    // Every column gets an alias because the reader below fetches values by name.
                    // The two GetResourceString fragments supply the columns read back as
                    // SheetResourceName and SheetBusinessKindName.
                    queryBuilder.Append(@"@SELECT
                                        PV.Sheet.Id, 
                                        PV.Sheet_Domain.Name as SheetName,
                                        " + SqlQueryService.GetResourceString("PV.Sheet_Domain.NameResourceId", "SheetResourceName", true) + @",
                                        PV.Sheet_Domain.SheetDataSourceId as SheetDataSourceId,
                                        PV.Sheet_Domain.SheetDataSourceUserId as SheetDataSourceUserId,
                                        PV.Sheet_Domain.MinScale as SheetMinScale,
                                        PV.Sheet_Domain.MaxScale as SheetMaxScale,
                                        PV.Sheet_Domain.RightsLinkLevelId as RightLinkLevel,
                                        PV.SheetBusinessKind.Id as SheetBusinessKindId,
                                        PV.SheetBusinessKind.SheetBusinessKindKindId as SheetBusinessKindKindId,
                                        PV.SheetBusinessKind.Type as SheetBusinessKindType,
                                        " + SqlQueryService.GetResourceString("PV.SheetBusinessKind.ResourceNameId", "SheetBusinessKindName") + @",
                                        PV.SheetBusinessKind.IsMultiple as SheetBusinessKindIsMultiple,
                                        PV.SheetBusinessKind.MinScale as SheetBusinessKindMinScale,
                                        PV.SheetBusinessKind.MaxScale as SheetBusinessKindMaxScale,
                                        PV.SheetBusinessKind.IsVirtualSheet as SheetBusinessKindIsVirtualSheet,
                                        PV.SheetBusinessKind.IsZoomable as SheetBusinessKindIsZoomable,
                                        PV.SheetBusinessKind.IsNameable as SheetBusinessKindIsNameable,
                                        PV.SheetBusinessKind.IsSecondaryObject as SheetBusinessKindIsSecondaryObject,
                                        PV.SheetBusinessKind.AvailableSideBarTabs as SheetBusinessKindAvailableSideBarTools,
                                        PV.SheetBusinessKind.Icon as SheetBusinessKindIcon,
                                        PV.Sheet.DomainId as CurrentSheetDomainId,
                                        PV_System.SheetBusinessKindKind.FunctionnalRightId,
                                        PV_System.SheetBusinessKindKind.DomainRightId,
                                        PV_System.SheetBusinessKindKind.FarmGroupRightId,
                                        PV_System.SheetBusinessKindKind.FarmRightId
                                    @FROM PV.Sheet_Domain
                                        inner join PV.Sheet on PV.Sheet.Id = PV.Sheet_Domain.SheetId
                                        inner join PV.SheetBusinessKind on PV.SheetBusinessKind.Id = PV.Sheet.SheetBusinessKindId
                                        INNER JOIN PV_System.SheetBusinessKindKind ON PV_System.SheetBusinessKindKind.Id = PV.SheetBusinessKind.SheetBusinessKindKindId");

                    // Only this branch adds the domain condition and the ordering by name. With
                    // ConfigSheetWithoutNameableFilter, the query returns Sheet_Domain rows of
                    // every domain in server order, although @DomainId is still bound below.
                    if (sheetFilter.FilterInfoLevels != FilterInfoLevels.ConfigSheetWithoutNameableFilter)
                    {
                        queryBuilder.Append(@"   @WHERE PV.Sheet_Domain.DomainId = @DomainId
                                            @ORDER BY PV.Sheet_Domain.Name");
                    }

                    queryBuilder.Append(';');
                    try
                    {
                        using (var command = connection.CreateSqlCommand(queryBuilder.ToString()))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            SqlQueryService.CompleteQuery(command, "PV.Sheet_Domain", "SheetId");
                            using (var dataReader = command.ExecuteReader())
                            {
                                sheets = new SheetCollection();
                                while (dataReader.Read())
                                {
                                    // functionnalRightId is declared outside the loop and is read
                                    // from the row only when rights apply and the sync action is
                                    // not Delete. Otherwise it stays null for every row, and every
                                    // row passes the right check that follows.
                                    if (sheetFilter.ApplyRights && syncAction != SyncAction.Delete)
                                    {
                                        functionnalRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "FunctionnalRightId");
                                    }

                                    // A row passes when its kind has no functional right, or when
                                    // the client holds a function with that id whose RightType is
                                    // at least Consult. Example: FunctionnalRightId 12 passes if
                                    // the client has function "12" at Consult or higher, and is
                                    // dropped if GetFunction("12") returns null.
                                    if (!functionnalRightId.HasValue ||
                                        (functionsFromClient.GetFunction(functionnalRightId.ToString()) != null
                                        && functionsFromClient.GetFunction(functionnalRightId.ToString()).RightType >= Rights.FunctionRights.Consult))
                                    {
                                        var sheet = new Common.Map.Config.Sheet.Sheet();
                                        sheet.Id = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "Id");
                                        // For a Delete sync action only the Id is filled.
                                        // SheetBusinessKind stays null, which lets the row through
                                        // the OTHER-type check below and skips the follow-up loads
                                        // after the reader.
                                        if (syncAction != SyncAction.Delete)
                                        {
                                            Guid? sheetSource = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "SheetDataSourceId");
                                            Guid? sheetUserSource = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "SheetDataSourceUserId");
                                            sheet.Name = SqlQueryService.GetStringFromDataReader(dataReader, "SheetName");
                                            if (sheet.Name.IsNullOrEmpty())
                                            {
                                                sheet.Name = SqlQueryService.GetStringFromDataReader(dataReader, "SheetResourceName");
                                            }
                                            // The system data source column wins. Without it the
                                            // user data source is used, and without both the value
                                            // falls back to GetValueOrDefault. Example:
                                            // SheetDataSourceId null and SheetDataSourceUserId X
                                            // gives X. AddSheets and UpdateSheets split this
                                            // single value back into the two columns.
                                            sheet.SheetDataSource = (!sheetSource.HasValue ? sheetUserSource.GetValueOrDefault() : sheetSource.Value);
                                            sheet.MinScale = SqlQueryService.GetNullableIntFromDataReader(dataReader, "SheetMinScale");
                                            sheet.MaxScale = SqlQueryService.GetNullableIntFromDataReader(dataReader, "SheetMaxScale");
                                            // IsSystem is 1 when the sheet row is owned by the
                                            // domain returned by GetLanlavikDomain, meaning the
                                            // sheet is shared from that domain and not created
                                            // locally.
                                            sheet.IsSystem = (short)(SqlQueryService.GetIntFromDataReader(dataReader, "CurrentSheetDomainId") == currentSheetDomainId ? 1 : 0);
                                            sheet.RightLinkLevel = SqlQueryService.GetIntFromDataReader(dataReader, "RightLinkLevel");
                                            // A stored scale of 0 means no limit, and AddSheets
                                            // and UpdateSheets write 0 for a null scale, so the
                                            // round trip keeps null. Example: MinScale 0 in the
                                            // table becomes null here and is written back as 0.
                                            if (sheet.MinScale == 0)
                                            {
                                                sheet.MinScale = null;
                                            }

                                            if (sheet.MaxScale == 0)
                                            {
                                                sheet.MaxScale = null;
                                            }

                                            sheet.SheetBusinessKind = new SheetBusinessKind();
                                            sheet.SheetBusinessKind.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "SheetBusinessKindId");
                                            // The kind id is cast straight to the enum, while the
                                            // type comes from a string column parsed by
                                            // EnumValueOf.
                                            sheet.SheetBusinessKind.SheetBusinessKindKind = (SheetBusinessKindKind)SqlQueryService.GetIntFromDataReader(dataReader, "SheetBusinessKindKindId");
                                            sheet.SheetBusinessKind.SheetBusinessKindType = SqlQueryService.GetStringFromDataReader(dataReader, "SheetBusinessKindType").EnumValueOf<SheetBusinessKindType>();
                                            sheet.SheetBusinessKind.IsMultiple = SqlQueryService.GetSmallIntFromDataReader(dataReader, "SheetBusinessKindIsMultiple");
                                            sheet.SheetBusinessKind.Name = SqlQueryService.GetStringFromDataReader(dataReader, "SheetBusinessKindName");
                                            // Unlike the sheet's own scales above, the business
                                            // kind scales are read as plain ints, and a 0 is kept
                                            // as 0.
                                            sheet.SheetBusinessKind.MinScale = SqlQueryService.GetIntFromDataReader(dataReader, "SheetBusinessKindMinScale");
                                            sheet.SheetBusinessKind.MaxScale = SqlQueryService.GetIntFromDataReader(dataReader, "SheetBusinessKindMaxScale");
                                            sheet.SheetBusinessKind.IsVirtualSheet = SqlQueryService.GetSmallIntFromDataReader(dataReader, "SheetBusinessKindIsVirtualSheet");
                                            sheet.SheetBusinessKind.IsZoomable = SqlQueryService.GetSmallIntFromDataReader(dataReader, "SheetBusinessKindIsZoomable");
                                            sheet.SheetBusinessKind.IsNameable = SqlQueryService.GetSmallIntFromDataReader(dataReader, "SheetBusinessKindIsNameable");
                                            sheet.SheetBusinessKind.IsSecondaryObject = SqlQueryService.GetSmallIntFromDataReader(dataReader, "SheetBusinessKindIsSecondaryObject");
                                            sheet.SheetBusinessKind.AvailableSideBarTabs = (SideBarTabs)SqlQueryService.GetIntFromDataReader(dataReader, "SheetBusinessKindAvailableSideBarTools");
                                            // A null functional right id becomes 0 on the business
                                            // kind, while the domain, farm group and farm right
                                            // ids stay nullable.
                                            sheet.SheetBusinessKind.FunctionnalRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "FunctionnalRightId").GetValueOrDefault();
                                            sheet.SheetBusinessKind.DomainRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "DomainRightId");
                                            sheet.SheetBusinessKind.FarmGroupRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "FarmGroupRightId");
                                            sheet.SheetBusinessKind.FarmRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "FarmRightId");
                                            sheet.SheetBusinessKind.Icon = SqlQueryService.GetStringFromDataReader(dataReader, "SheetBusinessKindIcon");
                                        }

                                        // Sheets whose business kind type is OTHER are added only
                                        // for clients with administration rights on function
                                        // "279". Every other type passes, and so do bare
                                        // Delete-mode sheets whose SheetBusinessKind is null.
                                        if (sheet.SheetBusinessKind == null || sheet.SheetBusinessKind.SheetBusinessKindType != SheetBusinessKindType.OTHER || FunctionManagerServerHelper.HasRight(functionsFromClient, "279", RightKind.Administration))
                                        {
                                            sheets.Add(sheet);
                                        }
                                    }
                                }
                            }
                        }

                        // These follow-up queries run after the reader's using block has ended, so
                        // no reader is open on the shared connection when they execute. They are
                        // skipped for Delete because the business kinds are null in that mode.
                        if (syncAction != SyncAction.Delete)
                        {
                            // Each sheet's own SheetBusinessKind instance is passed in, and the
                            // public overload sets ObjectBusinessKinds on every instance,
                            // including instances that share an Id.
                            LoadObjectBusinessKindCollection(sheets.Select(item => item.SheetBusinessKind).ToList(), connection);

                            foreach (var sheet in sheets)
                            {
                                // One existence query runs per sheet. HasGeometry is 1 when
                                // ContainsGeometry finds at least one map object row for the
                                // sheet, and 0 otherwise.
                                sheet.HasGeometry = (ContainsGeometry(connection, businessResult, sheet.Id, sheet.SheetBusinessKind.SheetBusinessKindKind) ? (short)1 : (short)0);
                            }
                        }
                    }
                    catch (SqlException e)
                    {
                        // The handler records the SQL error on businessResult, and the early
                        // return leaves the scope uncompleted, so it rolls back when disposed.
                        // Callers must handle the null return.
                        new SqlDataExceptionHandlerSheet().Analyze(e, businessResult);
                        return null;
                    }
                }

                // The scope is completed only when no violation was recorded. Otherwise disposing
                // it rolls back the connection's work.
                if (!businessResult.HasViolations())
                {
                    transactionScope.Complete();
                }
            }
            return sheets;
        }

        /// <summary>
        /// Answers whether any map object row exists for a sheet. The table comes from the sheet id
        /// and kind, and rows of the current domain or the reference domain both count. The SheetId
        /// condition is added only when the table has that column, so for a table without it any
        /// row in those two domains makes the result true. The session commits only if br reports
        /// success.
        /// </summary>
        public static bool ContainsGeometry(ConnectBase connect, BusinessResult br, Guid sheetId, SheetBusinessKindKind kind)
        {
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                MapObjectTables mapObjectTable = MapObjectDalService.GetMapObjectTable(dataAccessSession.Connection, br, sheetId, kind);
                bool haveSheetIdColumn = MapObjectDalService.HaveSheetIdColumn(mapObjectTable);

                // The table name is formatted into the script as GetTableName returns it, while
                // the domain and sheet values travel as parameters. InvariantCulture keeps the
                // formatting independent of the thread culture.
                var script = string.Format(CultureInfo.InvariantCulture, @"
IF EXISTS (
    SELECT 1 FROM {0} MO
	WHERE MO.DomainId IN (@DomainId, @DomainReferential)", MapObjectDalService.GetTableName(mapObjectTable));

                if (haveSheetIdColumn)
                {
                    script += @"
        AND MO.SheetId = @SheetId";
                }
                script += ")" +
                          @"
    SELECT 1
ELSE
    SELECT 0;";

                bool res;
                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(script))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainReferential"));
                    if (haveSheetIdColumn)
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetId", sheetId));
                    }

                    DataAccessScalarResult result = cmd.ExecuteScalar();
                    // The script returns 1 when a row exists and 0 otherwise, so the comparison
                    // yields true or false directly.
                    res = (result.CommandResultAsInt.Value == 1);
                }
                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }

                return res;
            }
        }

        private static List<Guid> GetSystemSheetDataSourceIds(ConnectBase connect, BusinessResult br)
        {
            var systemSheetDataSourceIds = new List<Guid>();

            string script = @"
SELECT Id
FROM PV_System.SheetDataSource
WHERE DomainId = @DomainId
";
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(script))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@DomainId"));
                    using (var result = cmd.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            systemSheetDataSourceIds.Add(result.GetGuid(0));
                        }

                    }
                    if (br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }
            return systemSheetDataSourceIds;
        }

        /// <summary>
        /// Loads, in a single query, the object business kinds linked to the given sheet business
        /// kinds in the current domain, grouped per sheet business kind id in display order. The
        /// returned dictionary has an entry for every input id, empty when the kind has no linked
        /// rows. The Name column comes from the resource-string fragment, and UserName is the raw
        /// stored name used as a fallback.
        /// </summary>
        private static Dictionary<Guid, ObjectBusinessKindCollection> LoadObjectBusinessKindCollection(IList<Guid> sheetBusinessKindIds, Progiciel.Data.Connect connection)
        {
            var queryBuilder = new System.Text.StringBuilder();
            queryBuilder.Append(@"
SELECT 
    PV.ObjectBusKind_SheetBusKind.SheetBusinessKindId,
    PV.ObjectBusinessKind.Id,
    PV.ObjectBusinessKind.AspectId,
    PV.ObjectBusinessKind.ObjectKindId,
    PV.ObjectBusinessKind.ResourceId,
    " + Lanlavik.PV.Common.DalTools.SqlQueryService.GetResourceString("PV.ObjectBusinessKind.ResourceId", "Name", true) + @",
    PV.ObjectBusinessKind.Name AS UserName,
    PV.ObjectBusinessKind.MapObjectKindId,
    PV.ObjectBusinessKind.OpenModalAfterCreated,
    PV.ObjectBusKind_SheetBusKind.DisplayOrder,
    PV.ObjectBusinessKind.Visible,
    PV.ObjectBusinessKind.Icon,
    PV.ObjectBusinessKind.IsDefault
FROM PV.ObjectBusinessKind
    INNER JOIN PV.ObjectBusKind_SheetBusKind ON PV.ObjectBusinessKind.Id = ObjectBusinessKindId 
WHERE PV.ObjectBusinessKind.DomainId = @DomainId
    AND PV.ObjectBusKind_SheetBusKind.SheetBusinessKindId IN (SELECT Id FROM @SheetBusinessKindIds)
ORDER BY 
    PV.ObjectBusKind_SheetBusKind.SheetBusinessKindId, 
    PV.ObjectBusKind_SheetBusKind.DisplayOrder
");

            var objectBusinessKindCollections = new Dictionary<Guid, ObjectBusinessKindCollection>();
            using (var command = connection.CreateSqlCommand(queryBuilder.ToString()))
            {
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The ids travel as a table-valued parameter, so the number of kinds does not
                // change the query text.
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("SheetBusinessKindIds", sheetBusinessKindIds));
                using (var dataReader = command.ExecuteReader())
                {
                    ObjectBusinessKindCollection objectBusinessKinds = null;
                    Guid sameId = Guid.Empty;
                    while (dataReader.Read())
                    {
                        var sheetBusinessKindId = SqlQueryService.GetGuidFromDataReader(dataReader, "SheetBusinessKindId");
                        // Rows arrive sorted by SheetBusinessKindId, so a new collection starts
                        // only when the id changes. Example: rows for A, A, B give A with two
                        // entries and B with one. If rows for one id were not contiguous, the
                        // second Add for that id would throw ArgumentException.
                        if (objectBusinessKinds == null || sheetBusinessKindId != sameId)
                        {
                            objectBusinessKinds = new ObjectBusinessKindCollection();
                            objectBusinessKindCollections.Add(sheetBusinessKindId, objectBusinessKinds);
                            sameId = sheetBusinessKindId;
                        }

                        var objectBusinessKind = new ObjectBusinessKind();
                        objectBusinessKinds.Add(objectBusinessKind);
                        objectBusinessKind.Aspect = new Aspect();
                        objectBusinessKind.Aspect.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "AspectId");
                        objectBusinessKind.GeometryType = (GeometryType)SqlQueryService.GetIntFromDataReader(dataReader, "MapObjectKindId");
                        objectBusinessKind.Icon = SqlQueryService.GetStringFromDataReader(dataReader, "Icon");
                        objectBusinessKind.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                        // IsDefault and OpenModalAfterCreated are true for any non-zero smallint,
                        // while Visible below is true only for exactly 1.
                        objectBusinessKind.IsDefault = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsDefault") != 0;
                        objectBusinessKind.ObjectKind = (ObjectKind)SqlQueryService.GetIntFromDataReader(dataReader, "ObjectKindId");
                        objectBusinessKind.OpenModalAfterCreated = SqlQueryService.GetSmallIntFromDataReader(dataReader, "OpenModalAfterCreated") != 0;
                        objectBusinessKind.ResourceId = SqlQueryService.GetStringFromDataReader(dataReader, "ResourceId");
                        objectBusinessKind.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                        // The resource-based name is preferred, and when it is null or empty the
                        // name stored on the row, aliased UserName, is used.
                        if (string.IsNullOrEmpty(objectBusinessKind.Name))
                        {
                            objectBusinessKind.Name = SqlQueryService.GetStringFromDataReader(dataReader, "UserName");
                        }

                        objectBusinessKind.Visible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "Visible") == 1;
                    }
                }
            }

            // Kinds with no linked rows get an empty collection, so the public overload can index
            // every id without KeyNotFoundException. The ContainsKey check also keeps duplicate
            // input ids from causing a second Add.
            foreach (Guid sheetBusinessKindId in sheetBusinessKindIds)
            {
                if (!objectBusinessKindCollections.ContainsKey(sheetBusinessKindId))
                {
                    objectBusinessKindCollections.Add(sheetBusinessKindId, new ObjectBusinessKindCollection());
                }
            }
            return objectBusinessKindCollections;
        }

        /// <summary>
        /// Deduplicates the kind ids, runs the private query once, and then gives each
        /// SheetBusinessKind a new ObjectBusinessKindCollection built from Clone() of each loaded
        /// entry. Kinds that share an Id therefore never share the dictionary's collection object.
        /// Runs on the caller's connection and opens no transaction of its own.
        /// </summary>
        public static void LoadObjectBusinessKindCollection(IList<SheetBusinessKind> sheetBusinessKinds, Lanlavik.Progiciel.Data.Connect conn)
        {
            var objectBusinessKindCollections = LoadObjectBusinessKindCollection(sheetBusinessKinds.Select(item => item.Id).Distinct().ToList(), conn);
            foreach (var sheetBusinessKind in sheetBusinessKinds)
            {
                sheetBusinessKind.ObjectBusinessKinds = new ObjectBusinessKindCollection(objectBusinessKindCollections[sheetBusinessKind.Id].Select(item => item.Clone()));
            }
        }

        /// <summary>
        /// Inserts, for each non-null sheet, a PV.Sheet row and then its PV.Sheet_Domain row in the
        /// current domain, all inside one RequiresNew transaction. Nothing is written when
        /// businessResult already reports a failure. The first SqlException stops the loop, and
        /// unless the handler left businessResult free of violations, none of this call's inserts
        /// are committed.
        /// </summary>
        public static void AddSheets(SheetFilter sheetFilter, SheetCollection sheets, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(sheets, nameof(sheets));
            ParameterHelper.CheckNullParameter(sheetFilter, nameof(sheetFilter));
            SyncSqlQueryService.CheckSyncNullParameter(sheetFilter.FilterInfoLevels == FilterInfoLevels.ConfigSheetWithoutNameableFilter);

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The early return happens before any connection is opened, so a failure from an
            // earlier step is never followed by inserts.
            if (!businessResult.IsSuccess)
            {
                return;
            }

            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connection = new Progiciel.Data.Connect())
                {
                    connection.Open();

                    // The reference-domain system data source ids are loaded once into a HashSet,
                    // giving each sheet a constant-time lookup in the loop.
                    HashSet<Guid> systemSheetDataSourceIds = new HashSet<Guid>(GetSystemSheetDataSourceIds(connection, businessResult));

                    var sqlInsertSheet = @"INSERT INTO PV.Sheet (Id, DomainId, SheetBusinessKindId )
                                            VALUES (@Id, @DomainId, @SheetBusinessKindId);";

                    var sqlInsertSheetDomain = "INSERT INTO PV.Sheet_Domain (SheetId,DomainId,SheetDataSourceId,SheetDataSourceUserId, RightsLinkLevelId, Name, MinScale, MaxScale) VALUES(@SheetId, @DomainId, @SheetDataSourceId,@SheetDataSourceUserId, @RightsLinkLevelId, @Name, @MinScale, @MaxScale); ";

                    foreach (var sheet in sheets)
                    {
                        if (sheet != null)
                        {
                            try
                            {
                                // The PV.Sheet row is written before the Sheet_Domain row that
                                // points to its id. The sync context is attached only to this
                                // insert.
                                using (SqlCommand command = connection.CreateSqlCommand(sqlInsertSheet))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", sheet.Id));
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetBusinessKindId", sheet.SheetBusinessKind.Id));
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                    command.ExecuteNonQuery();
                                }

                                using (SqlCommand command = connection.CreateSqlCommand(sqlInsertSheetDomain))
                                {
                                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetId", sheet.Id));
                                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", sheet.Name, false));
                                    // A data source found among the reference domain's system
                                    // sources goes to SheetDataSourceId with the user column null,
                                    // and any other value goes to SheetDataSourceUserId. This
                                    // reverses the merge done in LoadSheets.
                                    if (systemSheetDataSourceIds.Contains(sheet.SheetDataSource))
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SheetDataSourceId", sheet.SheetDataSource));
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SheetDataSourceUserId", null));
                                    }
                                    else
                                    {
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SheetDataSourceId", null));
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SheetDataSourceUserId", sheet.SheetDataSource));
                                    }
                                    // A null scale is stored as 0, which LoadSheets turns back
                                    // into null.
                                    command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@MinScale", (!sheet.MinScale.HasValue ? 0 : sheet.MinScale)));
                                    command.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@MaxScale", (!sheet.MaxScale.HasValue ? 0 : sheet.MaxScale)));
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@RightsLinkLevelId", sheet.RightLinkLevel));
                                    command.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException e)
                            {
                                // The error is analyzed against the failing sheet, and break skips
                                // the remaining sheets. Whether the inserts already done survive
                                // depends on the violation check that follows.
                                new SqlDataExceptionHandlerSheet().Analyze(e, sheet, businessResult);
                                break;
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the given sheets from the current domain, children first. The order is map
        /// objects and raster tiles, then map category placements with their labels and settings,
        /// then printing settings, then the Sheet_Domain links, and finally the PV.Sheet rows. An
        /// empty list skips all of this, although the geodatabase check still runs. The session
        /// commits only if businessResult is still successful.
        /// </summary>
        public static void DeleteSheets(SheetFilter sheetFilter, System.Collections.Generic.List<Guid> sheetIds, BusinessResult businessResult, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(sheetIds, nameof(sheetIds));
            ParameterHelper.CheckNullParameter(sheetFilter, nameof(sheetFilter));
            SyncSqlQueryService.CheckSyncNullParameter(sheetFilter.FilterInfoLevels == FilterInfoLevels.ConfigSheetWithoutNameableFilter);

            List<Guid> mapCategorySheetIds;
            var secondaryObjectIds = new List<Guid>();
            var defaultObjectIds = new List<Guid>();
            // This check runs before the emptiness test, so it queries the database even for an
            // empty id list.
            bool isGeoDataBase = RasterDalService.ExistGeoDataBase(connect).Value;
            if (sheetIds.Count > 0)
            {
                using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerSheet>(connect, businessResult))
                {
                    // Each sheet is classified with one query. BINGMAP, RASTER and AERIAL_RASTER
                    // sheets go to secondary object deletion, and every other sheet goes to
                    // geometric object deletion. A sheet whose kind lookup fails gets 0 and is
                    // treated as a default sheet.
                    foreach (var sheetId in sheetIds)
                    {
                        SheetBusinessKindKind sheetBusinessKindKind = GetSheetBusinessKindKind(sheetId, (Progiciel.Data.Connect)dataAccessSession.Connection, businessResult);

                        if (sheetBusinessKindKind == SheetBusinessKindKind.BINGMAP || sheetBusinessKindKind == SheetBusinessKindKind.RASTER || sheetBusinessKindKind == SheetBusinessKindKind.AERIAL_RASTER)
                        {
                            secondaryObjectIds.Add(sheetId);
                        }
                        else
                        {
                            defaultObjectIds.Add(sheetId);
                        }
                    }
                    if (isGeoDataBase)
                    {
                        // Raster tiles are deleted for every given sheet, not only the raster-like
                        // ones, and only when a geodatabase exists.
                        RasterDalService.DeleteRasterTiles(sheetIds, businessResult, (Progiciel.Data.Connect)dataAccessSession.Connection);
                    }                    

                    //BAL 54667 : compatibilité synchro web
                    DeleteSecondaryObject((Progiciel.Data.Connect)dataAccessSession.Connection, businessResult, secondaryObjectIds);

                    // Geometric objects of all non-raster sheets are removed in one call. The call
                    // is skipped when every sheet was raster-like.
                    if (defaultObjectIds.Count > 0)
                    {
                        new MapObjectDalService().DeleteMapObject(MapObjectTables.GeometricObject,
                            defaultObjectIds,
                            businessResult,
                            dataAccessSession.Connection);
                    }

                    // The MapCategorySheet ids that place these sheets on maps in the current
                    // domain are collected, so their dependants can be removed before the
                    // Sheet_Domain and Sheet rows.
                    string sqlUserMapCategoryInfo =
                        @"SELECT Id FROM PV.MapCategorySheet
		                                WHERE PV.MapCategorySheet.SheetId
                                        IN (Select Id From @sheetIds)
                                        AND PV.MapCategorySheet.DomainId = @DomainId;";

                    using (var sqlCommand = dataAccessSession.CreateSqlCommand(sqlUserMapCategoryInfo))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@sheetIds", sheetIds));
                        using (var dataReader = sqlCommand.ExecuteReader())
                        {
                            mapCategorySheetIds = new System.Collections.Generic.List<Guid>();
                            while (dataReader.Read())
                            {
                                mapCategorySheetIds.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "Id"));
                            }
                        }
                    }

                    // DeleteMapCategorySheet builds and returns its own BusinessResult, which is
                    // merged here. It returns at once when no placement was found.
                    businessResult.Merge(DeleteMapCategorySheet((Progiciel.Data.Connect)dataAccessSession.Connection, mapCategorySheetIds));

                    // Printing settings that refer to these sheets are removed on the same
                    // connection and report into the same businessResult.
                    DeleteDependantMapPrintingsSettings(dataAccessSession.Connection as Lanlavik.Progiciel.Data.Connect, businessResult, sheetIds);

                    //Suppression de Sheet_Domain.
                    var sqlDeleteSheetDomain =  @"DELETE PV.Sheet_Domain 
									                  FROM PV.Sheet_Domain 
									                  WHERE PV.Sheet_Domain.SheetId IN (SELECT Id FROM @sheetIds) 
									                  AND DomainId = @DomainId;";

                    // Only the current domain's Sheet_Domain rows are removed, and links of these
                    // sheets in other domains are left in place.
                    using (var sqlCommand = dataAccessSession.CreateSqlCommand(sqlDeleteSheetDomain))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@sheetIds", sheetIds));
                        sqlCommand.ExecuteNonQuery();
                    }

                    //Suppression de Sheet.
                    var sqlDeleteSheet = @"DELETE PV.Sheet
									                  FROM PV.Sheet 
									                  WHERE PV.Sheet.Id IN (SELECT Id FROM @sheetIds) 
									                  AND DomainId = @DomainId;";

                    // PV.Sheet rows are deleted only when the sheet is owned by the current
                    // domain. A sheet owned by another domain, such as one linked through
                    // DuplicateLanlavikSheetDomain, keeps its PV.Sheet row and loses only the link
                    // removed above. The sync context is attached to this delete.
                    using (var sqlCommand = dataAccessSession.CreateSqlCommand(sqlDeleteSheet))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@sheetIds", sheetIds));
                        SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                        sqlCommand.ExecuteNonQuery();
                    }

                    if (businessResult.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }
       }

        private static void DeleteSecondaryObject(Progiciel.Data.Connect connect, BusinessResult br, IEnumerable<Guid> sheetIds)
        {
            // Interruption de la méthode pour éviter le lancement de requête après l'insertion d'une violation dans le bussinessResults.
            if (br.HasViolations())
            {
                return;
            }

            // The DAL shares the caller's connection and BusinessResult, so secondary object
            // deletions join the same session and report into the same result.
            var dal = new SecondaryObjectDalService();
            dal.Connect = connect;
            dal.Br = br;

            var secondaryObjectFilter = new SecondaryObjectFilter();
            // One filter object is reused for every sheet. RespectThreshold is switched off before
            // the loop, and only SheetId and SheetRightLinkLevel change per iteration.
            secondaryObjectFilter.RespectThreshold = false;

            foreach (var sheetId in sheetIds)
            {
                secondaryObjectFilter.SheetId = sheetId;
                // Each iteration runs an extra query to read the sheet's right link level in the
                // current domain before deleting its secondary objects.
                secondaryObjectFilter.SheetRightLinkLevel = GetRightLinkLevel(connect, br, sheetId);
                dal.Delete(secondaryObjectFilter);
            }
        }

        /// <summary>
        /// Removes map category placements and everything that hangs off them: sheet labels, label
        /// settings, label aspects, label positions in the geometric and activity object tables,
        /// legend graphs, then MapSheetSettings, and finally the MapCategorySheet rows. Results are
        /// collected in a new BusinessResult that the caller merges. An empty id list does nothing.
        /// </summary>
        internal static BusinessResult DeleteMapCategorySheet(Progiciel.Data.Connect connection, List<Guid> mapCategorySheetIds)
        {
            var br = new BusinessResult();
            //si pas de mapCategorySheetIds , ne rien faire
            if (mapCategorySheetIds.Count == 0)
            {
                return br;
            }

            // The label service call and DeleteDependantLabelSettingsMapCategorySheet return
            // nothing here, so only the merged calls below contribute to br.
            new ConfigSheetLabelService().DeleteSheetLabel(connection, mapCategorySheetIds);

            DeleteDependantLabelSettingsMapCategorySheet(connection, mapCategorySheetIds);

            // Label aspects are found through a join on MapSheetSettings, so they must be deleted
            // before the MapSheetSettings rows further down.
            br.Merge(DeleteLabelAspectFromMapCategories(connection, mapCategorySheetIds));

            br.Merge(LabelDalService.DeleteLabelsPositionFromMapCategorySheet(MapObjectTables.GeometricObject, connection, mapCategorySheetIds));

            br.Merge(LabelDalService.DeleteLabelsPositionFromMapCategorySheet(MapObjectTables.ActivityObject, connection, mapCategorySheetIds));

            br.Merge(LegendGraphDalService.DeleteFromMapCategorySheets(connection, mapCategorySheetIds));

            //Suppression de MapSheetSettings.
            var sqlDeleteMapSheetSettings = @"DELETE FROM PV.MapSheetSettings
                                                                        WHERE PV.MapSheetSettings.MapCategorySheetId in (Select Id From @MapCategorySheetIds)
                                                                        AND PV.MapSheetSettings.DomainId = @DomainId;";

            // Settings rows keyed by MapCategorySheetId are removed before the MapCategorySheet
            // rows they refer to.
            using (var sqlCommand = connection.CreateSqlCommand(sqlDeleteMapSheetSettings))
            {
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapCategorySheetIds", mapCategorySheetIds));
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCommand.ExecuteNonQuery();
            }

            //Suppression de MapCategorySheet.
            var sqlDeleteMapCategorySheet = @"DELETE FROM PV.MapCategorySheet
                                                WHERE PV.MapCategorySheet.Id IN (Select Id From @MapCategorySheetIds) AND PV.MapCategorySheet.DomainId = @DomainId;";

            using (var sqlCommand = connection.CreateSqlCommand(sqlDeleteMapCategorySheet))
            {
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapCategorySheetIds", mapCategorySheetIds));
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCommand.ExecuteNonQuery();
            }
            return br;
        }

        /// <summary>
        /// Runs the printing settings DAL on the caller's connection and BusinessResult to remove
        /// the printing settings tied to the given sheet ids.
        /// </summary>
        private static void DeleteDependantMapPrintingsSettings(Progiciel.Data.Connect connect, BusinessResult br, IList<Guid> sheetIds)
        {
            var sheetDal = new MapPrintingSettingsDalService()
            {
                Connect = connect, Br = br
            };
            sheetDal.DeleteSheets(sheetIds);
        }

        /// <summary>
        /// Deletes label descriptions filtered by map category sheet ids. The DAL gets a
        /// BusinessResult created here, which is not returned to the caller.
        /// </summary>
        private static void DeleteDependantLabelSettingsMapCategorySheet(Progiciel.Data.Connect connect, List<Guid> mapCategorySheetIds)
        {
            var dal = new LabelSettingsDalService()
            {
                Connect = connect, Br = new BusinessResult()
            };
            var filter = new Labels.LabelSettingsFilter();
            filter.MapCategorySheetIds = mapCategorySheetIds;
            dal.DeleteLabelDescription(filter);
        }

        /// <summary>
        /// Same as the map category variant, but the filter is set by ThirdIds. Only
        /// DeleteMapSheetSettings calls it.
        /// </summary>
        private static void DeleteDependantLabelSettingsThirds(Progiciel.Data.Connect connect, List<Guid> thirdIds)
        {
            var dal = new LabelSettingsDalService()
            {
                Connect = connect,
                Br = new BusinessResult()
            };
            var filter = new Labels.LabelSettingsFilter();
            filter.ThirdIds = thirdIds;
            dal.DeleteLabelDescription(filter);
        }

        /// <summary>
        /// Sets SheetDataSourceUserId to NULL on every current-domain Sheet_Domain row that uses
        /// one of the given user data sources. The sheets and any system data source stay
        /// untouched. The sync context is attached, and the session commits only if br reports
        /// success.
        /// </summary>
        public static void ClearUserSheetDataSource(IEnumerable<Guid> sheetDataSourceUserIds, ConnectBase connect, BusinessResult br)
        {
            string script = @"
UPDATE PV.Sheet_Domain 
SET 
    SheetDataSourceUserId = NULL
WHERE DomainId = @DomainId AND SheetDataSourceUserId IN (SELECT Id FROM @SheetDataSourceUserIds);";

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerSheet>(connect, br))
            {
                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(script))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SheetDataSourceUserIds", sheetDataSourceUserIds));
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Updates a batch of sheets with one command of two statements. The first moves PV.Sheet
        /// rows of the current domain to a new business kind. The second rewrites the Sheet_Domain
        /// fields under the sync context. Each property is sent as a separate list parameter, and
        /// the lists are joined on their position N, so the i-th entry of every list describes the
        /// i-th sheet.
        /// </summary>
        public static void UpdateSheets(IList<Common.Map.Config.Sheet.Sheet> sheets, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(sheets, nameof(sheets));

            // The LEFT JOIN on PV_System.SheetDataSource splits the single data source value. A
            // value found there goes to SheetDataSourceId, and any other value goes to
            // SheetDataSourceUserId.
            string script = $@"
WITH
V AS (
    SELECT SheetIds.Value1 AS Id, SheetBusinessKindIds.Value1 AS SheetBusinessKindId
    FROM @SheetIds SheetIds
        INNER JOIN @SheetBusinessKindIds SheetBusinessKindIds ON SheetBusinessKindIds.N = SheetIds.N)
UPDATE PV.Sheet
SET
    SheetBusinessKindId = V.SheetBusinessKindId
FROM PV.Sheet
    INNER JOIN V ON V.Id = PV.Sheet.Id
WHERE DomainId = @DomainId
;

{SyncSqlQueryService.ContextDeclare}
{SyncSqlQueryService.GetContextSetAndWith()},
V AS (
    SELECT SheetIds.Value1 AS SheetId, Names.Value1 AS Name, RightsLinkLevelIds.Value1 AS RightsLinkLevelId, MinScales.Value1 AS MinScale, MaxScales.Value1 AS MaxScale,
        SDS.Id AS SheetDataSourceId,
        CASE WHEN SDS.Id IS NULL THEN SheetDataSourceIds.Value1 ELSE NULL END AS SheetDataSourceUserId
    FROM @SheetIds SheetIds
        INNER JOIN @Names Names ON Names.N = SheetIds.N
        INNER JOIN @SheetDataSourceIds SheetDataSourceIds ON SheetDataSourceIds.N = SheetIds.N
            LEFT OUTER JOIN PV_System.SheetDataSource SDS ON SDS.Id = SheetDataSourceIds.Value1
        INNER JOIN @MinScales MinScales ON MinScales.N = SheetIds.N
        INNER JOIN @MaxScales MaxScales ON MaxScales.N = SheetIds.N
        INNER JOIN @RightsLinkLevelIds RightsLinkLevelIds ON RightsLinkLevelIds.N = SheetIds.N)
UPDATE PV.Sheet_Domain
SET
    SheetDataSourceId = V.SheetDataSourceId,
    SheetDataSourceUserId = V.SheetDataSourceUserId,
    RightsLinkLevelId = V.RightsLinkLevelId,
    Name = V.Name,
    MinScale = V.MinScale,
    MaxScale = V.MaxScale
FROM PV.Sheet_Domain
    INNER JOIN V ON V.SheetId = PV.Sheet_Domain.SheetId
WHERE DomainId = @DomainId
;
";

            // The session is created without a connection argument, so this method does not take
            // part in a caller's DataAccessSession connection.
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerSheet>(businessResult))
            {
                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(script))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@SheetIds", sheets.Select(item => item.Id).ToList()));
                    // Sheets with IsSystem other than 0 are sent with a null Name, so their stored
                    // Name becomes NULL and LoadSheets falls back to the resource name. Example:
                    // IsSystem 1 with Name "X" stores NULL.
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@Names", sheets.Select(item => item.IsSystem == 0 ? item.Name : null).ToList()));
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@SheetDataSourceIds", sheets.Select(item => item.SheetDataSource).ToList()));
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@SheetBusinessKindIds", sheets.Select(item => item.SheetBusinessKind.Id).ToList()));
                    // Null scales are sent as 0, the same convention as AddSheets.
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@MinScales", sheets.Select(item => item.MinScale.GetValueOrDefault(0)).ToList()));
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@MaxScales", sheets.Select(item => item.MaxScale.GetValueOrDefault(0)).ToList()));
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@RightsLinkLevelIds", sheets.Select(item => item.RightLinkLevel).ToList()));
                    // This parameter goes with the ContextDeclare and GetContextSetAndWith
                    // fragments placed before the second statement.
                    SyncSqlQueryService.AddContextParameter(SyncConcept, cmd);
                    cmd.ExecuteNonQuery();
                }

                if (!businessResult.HasViolations())
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Removes the per-third map settings in the current domain: sheet labels, label settings,
        /// legend graphs, label aspects, and label positions in four map object tables, then the
        /// MapSheetSettings rows. Runs on the caller's connection. Null thirdIds, connect or
        /// businessResult are rejected through ParameterHelper before anything runs.
        /// </summary>
        public void DeleteMapSheetSettings(List<Guid> thirdIds, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(thirdIds, nameof(thirdIds));
            ParameterHelper.CheckNullParameter(businessResult, nameof(businessResult));
            ParameterHelper.CheckNullParameter(connect, nameof(connect));

            // TransactionScopeOption.Required joins an ambient transaction when one exists, so the
            // caller's transaction decides the final commit.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
            {
                try
                {
                    //Suppression des description de libellé.
                    new ConfigSheetLabelService().DeleteSheetLabelForUser(connect, thirdIds);

                    DeleteDependantLabelSettingsThirds(connect, thirdIds); 

                    businessResult.Merge(LegendGraphDalService.DeleteFromThirds(connect, thirdIds));

                    //Suppression des Label Aspect.
                    businessResult.Merge(DeleteLabelAspectFromThirds(connect, thirdIds));

                    // Label positions are removed from the geometric object, activity object,
                    // spatialized location and road tables.
                    LabelDalService.DeleteLabelsPositionFromThird(MapObjectTables.GeometricObject, thirdIds, connect, businessResult);
                    LabelDalService.DeleteLabelsPositionFromThird(MapObjectTables.ActivityObject, thirdIds, connect, businessResult);
                    LabelDalService.DeleteLabelsPositionFromThird(MapObjectTables.SpatializedLocation, thirdIds, connect, businessResult);
                    LabelDalService.DeleteLabelsPositionFromThird(MapObjectTables.Road, thirdIds, connect, businessResult);



                    //Suppression de MapSheetSettings.
                    var sqlDeleteMapSheetSettings = @" DELETE PV.MapSheetSettings 
                                  WHERE PV.MapSheetSettings.DomainId = @DomainId
                                  AND PV.MapSheetSettings.ThirdId IN (Select id FROM @thirdIds);";

                    // MapSheetSettings go last because the label aspect delete above finds its
                    // rows by joining on them.
                    using (var sqlCommand = connect.CreateSqlCommand(sqlDeleteMapSheetSettings))
                    {
                        sqlCommand.Parameters.Clear();
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));
                        sqlCommand.ExecuteNonQuery();
                    }

                    if (!businessResult.HasViolations())
                    {
                        transactionScope.Complete();
                    }
                }
                catch (SqlException e)
                {
                    // A SqlException skips Complete, so the scope rolls back the deletes made so
                    // far.
                    new SqlDataExceptionHandlerSheet().Analyze(e, businessResult);
                }
            }
        }

        /// <summary>
        /// Deletes LabelAspect rows whose MapSheetSettings row belongs to one of the given thirds
        /// in the current domain. The domain must match on both tables through the join. Returns a
        /// fresh BusinessResult for the caller to merge.
        /// </summary>
        private static BusinessResult DeleteLabelAspectFromThirds(Progiciel.Data.Connect connect, List<Guid> thirdIds)
        {
            var br = new BusinessResult();
            var sqlDeleteLabelAspect = @"   DELETE LA
                                FROM PV.LabelAspect LA
                                INNER JOIN PV.MapSheetSettings MSS
                                    ON (MSS.Id = LA.MapSheetSettingsId AND MSS.Domainid = LA.DomainId)
                                WHERE MSS.ThirdId IN (Select id FROM @ThirdIds)
                                AND MSS.Domainid = @DomainId";

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (var sqlCommand = dataAccessSession.CreateSqlCommand(sqlDeleteLabelAspect))
                {
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.ExecuteNonQuery();
                }
                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Same as DeleteLabelAspectFromThirds, but the MapSheetSettings rows are selected by
        /// MapCategorySheetId. Must run before those settings rows are deleted.
        /// </summary>
        private static BusinessResult DeleteLabelAspectFromMapCategories(Progiciel.Data.Connect connect, List<Guid> mapCategoryIds)
        {
            var br = new BusinessResult();
            var sqlDeleteLabelAspect = @"DELETE LA FROM PV.LabelAspect LA
                            INNER JOIN PV.MapSheetSettings MSS  ON MSS.id = LA.MapSheetSettingsId AND MSS.domainid = LA.DomainId
                                                    WHERE MSS.MapCategorySheetId IN (Select id FROM @mapCategoryIds) AND MSS.DomainId = @DomainId";

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (var sqlCommand = dataAccessSession.CreateSqlCommand(sqlDeleteLabelAspect))
                {
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@mapCategoryIds", mapCategoryIds));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.ExecuteNonQuery();
                }
                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return br;
        }

        /// <summary>
        /// Returns the id of a reference-domain sheet whose business kind has the given kind.
        /// </summary>
        public static Guid GetSystemSheetId(SheetBusinessKindKind kind, ConnectBase conn, BusinessResult br)
        {
            var res = SqlQueryService.ExecuteReader<Guid>(@"
SELECT PV.Sheet.Id as SheetId
FROM PV.Sheet
    INNER JOIN PV.SheetBusinessKind ON (PV.SheetBusinessKind.Id = PV.Sheet.SheetBusinessKindId)
WHERE
    PV.Sheet.DomainId = @LanlavikDomainId
    AND PV.SheetBusinessKind.SheetBusinessKindKindId = @SheetBusinessKindKindId", "SheetId", conn, br, SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"), SqlQueryService.CreateIntParameter("@SheetBusinessKindKindId", (int?)kind));
            // When no sheet matches, the result is Guid.Empty. When several match, the first row
            // returned is used, and without an ORDER BY that row is not fixed.
            if (res.Count == 0)
            {
                return Guid.Empty;
            }

            return res[0];
        }

        /// <summary>
        /// Reads the sheet's RightsLinkLevelId in the current domain as a scalar and casts it to
        /// RightLinkLevel. The session commits before returning when br reports success.
        /// </summary>
        public static RightLinkLevel GetRightLinkLevel(ConnectBase connect, BusinessResult br, Guid sheetId)
        {
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(@"
SELECT RightsLinkLevelId
FROM PV.Sheet_Domain
WHERE DomainId = @DomainId
AND SheetId = @SheetId
"))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    cmd.SetParam("@SheetId", sheetId);
                    int res = cmd.ExecuteScalar().CommandResultAsInt.Value;
                    if (br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                    return (RightLinkLevel)res;
                }
            }
        }

        /// <summary>
        /// Renvoi le SheetBusinessKindKind d'une sheet donnée (Sheet.Id).
        /// </summary>
        public static SheetBusinessKindKind GetSheetBusinessKindKind(Guid sheetId, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // GetConnectLocal and DisposeConnectLocal are paired through the finally block, so the
            // connection obtained here is handed back on every exit path.
            Progiciel.Data.Connect conn = DalHelper.GetConnectLocal(connect);

            var queryBuilder = @"   SELECT PV.SheetBusinessKind.SheetBusinessKindKindId as SheetBusinessKindId
                                    FROM PV.SheetBusinessKind
                                        INNER JOIN PV.Sheet ON (PV.Sheet.SheetBusinessKindId  = PV.SheetBusinessKind.Id AND PV.Sheet.Id = @SheetId )
                                        INNER JOIN PV.Sheet_Domain ON (PV.Sheet_Domain.SheetId = PV.Sheet.Id AND PV.Sheet_Domain.DomainId = @DomainId) ";

            try
            {
                using (var command = conn.CreateSqlCommand(queryBuilder.ToString()))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetId", sheetId));

                    using (var datareader = command.ExecuteReader())
                    {
                        // Only the first row is read. The integer kind id goes through its
                        // invariant string form into EnumValueOf.
                        if (datareader.Read())
                        {
                            var sheetBusinessKindKind = datareader.GetInt32(0);
                            return sheetBusinessKindKind.ToString(CultureInfo.InvariantCulture).EnumValueOf<SheetBusinessKindKind>();
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                new SqlDataExceptionHandlerSheet().Analyze(e, businessResult);
            }
            finally
            {
                DalHelper.DisposeConnectLocal(conn, connect);
            }

            // 0 is returned both when the sheet has no row in the current domain and after a
            // SqlException, so callers cannot tell those cases apart. DeleteSheets treats such a
            // sheet as a non-raster sheet.
            return 0;
        }

        /// <summary>
        /// Permet de duppliquer les couches génériques de Lanlavik dans ce domaine
        /// </summary>
        public void DuplicateLanlavikSheetDomain(Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            // conn starts null so the finally block can call DisposeConnectLocal even if
            // GetConnectLocal threw.
            Progiciel.Data.Connect conn = null;

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The scope option depends on the supplied connect, and the connection itself comes
            // from GetConnectLocal below.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    conn = DalHelper.GetConnectLocal(connect);
                    // Copies into the current domain every reference-domain Sheet_Domain row that
                    // has a system data source. The copy keeps NameResourceId, scales and right
                    // link level, leaves Name NULL so the resource name applies, and does not
                    // carry over user data sources.
                    string query =
@"INSERT INTO PV.Sheet_Domain 
                                                        (   SheetId, 
                                                            DomainId, 
                                                            SheetDataSourceId, 
                                                            RightsLinkLevelId,
                                                            NameResourceId,
                                                            Name, 
                                                            MinScale, 
                                                            MaxScale
                                                        )
                                                    SELECT 
                                                            PV.Sheet_Domain.SheetId, 
                                                            @DomainId,   
                                                            PV.Sheet_Domain.SheetDataSourceId, 
                                                            PV.Sheet_Domain.RightsLinkLevelId,
                                                            PV.Sheet_Domain.NameResourceId,
                                                            null , 
                                                            PV.Sheet_Domain.MinScale,
                                                            PV.Sheet_Domain.MaxScale
                                                    FROM PV.Sheet_Domain
                                                    WHERE PV.Sheet_Domain.DomainId = @LanlavikDomainId
                                                    AND PV.Sheet_Domain.SheetDataSourceId IS NOT NULL; ";

                    using (var sqlCommand = conn.CreateSqlCommand(query))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        sqlCommand.ExecuteNonQuery();
                    }

                    // The scope is completed as soon as the insert runs, without checking
                    // businessResult.
                    transactionScope.Complete();
                }
                catch (SqlException e)
                {
                    new SqlDataExceptionHandlerSheet().Analyze(e, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(conn, connect);
                }
            }
        }

        /// <summary>
        /// Returns the id of a sheet whose business kind has the given concept, or Guid.Empty. When
        /// none is found, NotExistError is added to businessResult. Runs in its own RequiresNew
        /// transaction on a new connection.
        /// </summary>
        public static Guid LoadSheetId(Lanlavik.PV.Common.Concept sheetConcept, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(sheetConcept, nameof(sheetConcept));

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }
            Guid sheetId;
            using (var trans = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connection = new Progiciel.Data.Connect())
                {
                    connection.Open();
                    //Query pour récuperer l'id de la sheet via son conceptId. Seulement la première sheet.
                    var query =
                          @"SELECT TOP 1 PV.Sheet.Id
                          FROM PV.Sheet 
                          INNER JOIN PV.SheetBusinessKind
                           ON PV.SheetBusinessKind.ConceptId = @ConceptId 
                            AND PV.SheetBusinessKind.DomainId= @DomainId
                             AND PV.Sheet.SheetBusinessKindId = PV.SheetBusinessKind.Id;";

                    try
                    {
                        using (var command = connection.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                            // The concept's string value must be an integer. Convert.ToInt32
                            // throws FormatException otherwise, and that exception is not caught
                            // by the SqlException handler.
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", Convert.ToInt32(sheetConcept.StringValueOf(), CultureInfo.InvariantCulture)));
                            var scalar = command.ExecuteScalar();
                            // Both a null scalar and DBNull mean no match. A found value is
                            // converted to a Guid through its string form.
                            sheetId = scalar == null || scalar == DBNull.Value ? Guid.Empty : new Guid(scalar.ToString());
                            // A missing sheet records NotExistError and leaves the scope
                            // uncompleted. Only a found id completes it.
                            if (sheetId == Guid.Empty)
                            {
                                businessResult.AddError(BusinessErrorKindsPV.EntityRef.NotExistError, string.Empty);
                            }
                            else
                            {
                                trans.Complete();
                            }

                        }
                    }
                    catch (SqlException e)
                    {
                        new SqlDataExceptionHandlerSheet().Analyze(e, businessResult);
                        return Guid.Empty;
                    }
                }
            }

            return sheetId;
        }

        /// <summary>
        /// The new MapCategorySheet row is placed by the first rule that finds a target. The first
        /// rule is the named category, which is null here. The second is the category of the
        /// AfterSheetResourceName sheet in the same map, at that sheet's SheetOrder + 1. The last
        /// is the category holding the map's sheet from PV.Map_Sheet. Two ROW_NUMBER passes then
        /// renumber the affected categories, and ties are ordered by -NewItem so the new row comes
        /// first. Example: A 1, Raster 2 and C 3, plus the new row at 3, gives A 1, Raster 2, new
        /// 3, C 4.
        /// </summary>
        public static void AddBingAerialRaster(ConnectBase connect, BusinessResult br)
        {
            // The whole script runs as one batch and is built from MERGE statements keyed on fixed
            // ids, so running it again on a domain that already has the aerial layer updates the
            // existing rows instead of adding a second copy. @DomainId is the domain that receives
            // the layer. @LanlavikDomainId is the reference domain whose business kinds, data
            // sources, categories and legend variables are looked up by resource name. If one of
            // those resource names is missing there, the inner joins yield no source row and that
            // part of the script inserts nothing.
            var script = @"
------------------------
-- Paramétrage du script
------------------------

-- Les couches à ajouter
declare @SheetToInsert table (
   Id uniqueidentifier, NameResourceId varchar(100), Name varchar(100), DataSourceResourceName varchar(100), SheetBusinessKindResourceName varchar(100)
);

insert into @SheetToInsert values
('CC2678B4-1474-4A45-AD6E-805B04FF9EC1', 'PV.Sheet_Domain.BingMap', null, 'PV_System.SheetDataSource.BingSatellite', 'PV.SheetBusinessKind.AerialRaster')
;

-- Les couches à ajouter dans le domaine
-- * CategoryResourceName, SheetOrder doivent être renseignés quand on veut ajouter la couche dans une catégorie. Peut être null.
-- * AfterSheetResourceName doit être renseigné quand on veut ajouter la couche après cette couche. Peut être null.
-- * Quand on n'arrive pas à placer la couche avec les deux règles ci-dessus, la couche est placée en fin de la catégorie contenant la couche principale.
declare @MapCategorySheetToInsert table (
   Id uniqueidentifier, MapId int, CategoryResourceName varchar(100), SheetOrder int, AfterSheetResourceName varchar(100), SheetResourceName varchar(100), 
   MapSheetSettingsId uniqueidentifier, IsVisible smallint, Opacity float, ThemeVariableResourceName varchar(100));

-- on veut insérer la couche PV.Sheet_Domain.BingMap après la couche PV.Sheet_Domain.Raster dans la carte assolement
insert into @MapCategorySheetToInsert values
('9505A80A-AA28-4615-BA52-21C0EE687742', 1, null, null, 'PV.Sheet_Domain.Raster', 'PV.Sheet_Domain.BingMap', 'CB977288-1AA3-473B-985D-AC2AC93CCC5C', 0, 1.0, 'PV.Variable.ObjectKind')
;
-------------------------------------------------------------------------------------------------------------
-- Recense les domaines à mettre à jour
-------------------------------------------------------------------------------------------------------------

declare @Domain table (Id int);
insert into @Domain values (@DomainId);

-------------------------------------------------------------------------------------------------------------
-- Ajoute Sheet
-------------------------------------------------------------------------------------------------------------
merge into PV.Sheet as Dst
using (
   select STI.Id, D.Id as DomainId, SBK.Id as SheetBusinessKindId
   from @SheetToInsert STI
      inner join PV.SheetBusinessKind SBK on SBK.DomainId = @LanlavikDomainId and STI.SheetBusinessKindResourceName = SBK.ResourceNameId
      cross join @Domain D
) as Src on Src.Id = Dst.Id
when not matched then insert (Id, DomainId, SheetBusinessKindId) values (Id, DomainId, SheetBusinessKindId)
when matched then update set SheetBusinessKindId=Src.SheetBusinessKindId
;

-------------------------------------------------------------------------------------------------------------
-- Ajoute Sheet_Domain
-------------------------------------------------------------------------------------------------------------
merge into PV.Sheet_Domain as Dst
using (
   select STI.Id as SheetId, D.Id as DomainId, SDS.Id as SheetDataSourceId, 3 as RightsLinkLevelId, STI.NameResourceId, STI.Name, 25 as MinScale, 100000000 as MaxScale
   from @SheetToInsert STI
      inner join PV_System.SheetDataSource SDS on SDS.DomainId = @LanlavikDomainId and STI.DataSourceResourceName = SDS.ResourceNameId
      cross join @Domain D
   ) as Src on Src.SheetId = Dst.SheetId and Src.DomainId = Dst.DomainId
when not matched then insert (SheetId, DomainId, SheetDataSourceId, RightsLinkLevelId, NameResourceId, Name, MinScale, MaxScale) values (SheetId, DomainId, SheetDataSourceId, RightsLinkLevelId, NameResourceId, Name, MinScale, MaxScale)
when matched then update set SheetDataSourceId=Src.SheetDataSourceId, RightsLinkLevelId=Src.RightsLinkLevelId, NameResourceId=Src.NameResourceId, Name=Src.Name, MinScale=Src.MinScale, MaxScale=Src.MaxScale
;


declare @MapCategorySheet table (IdLanlavikDomain uniqueidentifier, Id uniqueidentifier, OldMapCategoryId uniqueidentifier, NewMapCategoryId uniqueidentifier, DomainId int, SheetId uniqueidentifier, SheetOrder int, NewItem smallint, MapSheetSettingsId uniqueidentifier);

-----------------------------------------------------------------------------------------------------------------
-- insére les couches à ajouter dans cette table, mais on fait attention à voir si elles n'existent pas déjà.
-- dans ce cas, on reprend les id existants. Sinon, on générera des nouveaux ids.
-----------------------------------------------------------------------------------------------------------------

with 
MapCategorySheetUser (DomainId, Id, MapId, MapCategoryId, CategoryResourneName, SheetResourceName) as
   (select MCS.DomainId, MCS.Id, MC.MapId, MCS.MapCategoryId, SC.NameResourceId, SD.NameResourceId
   from PV.MapCategorySheet MCS
      inner join PV.MapCategory MC on MCS.MapCategoryId = MC.Id and MCS.DomainId = MC.DomainId
         inner join PV.SheetCategory SC on MC.SheetCategoryId = SC.Id and SC.DomainId = @LanlavikDomainId
      inner join PV.Sheet_Domain SD on MCS.SheetId = SD.SheetId and MCS.DomainId = SD.DomainId),
MapCategorySheetUserToInsert as (
   select STI.*, D.Id as UserDomainId
   from @MapCategorySheetToInsert STI 
      cross join @Domain D)
merge into @MapCategorySheet as Dst
using (
   select MCSUTI.Id as IdLanlavikDomain, MCSU.Id, MCSU.MapCategoryId as OldMapCategoryId, null as NewMapCategoryId, MCSUTI.UserDomainId as DomainId, null as SheetId, MCSUTI.SheetOrder, 1 as NewItem
   from MapCategorySheetUserToInsert MCSUTI
      inner join PV.Sheet_Domain SD on MCSUTI.UserDomainId = SD.DomainId and MCSUTI.SheetResourceName = SD.NameResourceId
      left outer join MapCategorySheetUser MCSU on MCSUTI.UserDomainId = MCSU.DomainId and MCSUTI.MapId = MCSU.MapId and MCSUTI.SheetResourceName = MCSU.SheetResourceName
   ) as Src on Src.Id = Dst.Id
when not matched then insert (IdLanlavikDomain, Id, OldMapCategoryId, NewMapCategoryId, DomainId, SheetId, SheetOrder, NewItem) values (IdLanlavikDomain, Id, OldMapCategoryId, NewMapCategoryId, DomainId, SheetId, null, NewItem)
when matched then update set IdLanlavikDomain=Src.IdLanlavikDomain, OldMapCategoryId=Src.OldMapCategoryId, NewMapCategoryId=Src.NewMapCategoryId, SheetId=Src.SheetId, SheetOrder=null, NewItem=Src.NewItem;


-- Renseigne les SheetId manquants
update @MapCategorySheet
set SheetId = SD.SheetId
from @MapCategorySheet MCSU
   inner join @MapCategorySheetToInsert MCSTI on MCSU.IdLanlavikDomain = MCSTI.Id
      inner join PV.Sheet_Domain SD on SD.DomainId = MCSU.DomainId and SD.NameResourceId = MCSTI.SheetResourceName
where MCSU.SheetId is null;

-- Renseigne les MapCategoryId manquants à partir de la catégorie d'insertion souhaité, il faut trouver le MapCategory du domaine correspondant
update @MapCategorySheet
set NewMapCategoryId = MC.Id, SheetOrder = MCSTI.SheetOrder
from @MapCategorySheet MCSU
   inner join @MapCategorySheetToInsert MCSTI on MCSU.IdLanlavikDomain = MCSTI.Id
      inner join PV.SheetCategory SC ON SC.NameResourceId = MCSTI.CategoryResourceName and SC.DomainId = @LanlavikDomainId
         inner join PV.MapCategory MC on MC.DomainId = MCSU.DomainId and MC.SheetCategoryId = SC.Id and MC.MapId = MCSTI.MapId
where MCSU.NewMapCategoryId is null;

-- Renseigne les MapCategoryId manquants dans la même catégorie que la couche souhaitée.
update @MapCategorySheet
set NewMapCategoryId = MCS.MapCategoryId, SheetOrder = MCS.SheetOrder + 1
from @MapCategorySheet MCSU
   inner join @MapCategorySheetToInsert MCSTI on MCSU.IdLanlavikDomain = MCSTI.Id
      inner join PV.Sheet_Domain SD on SD.DomainId = MCSU.DomainId and SD.NameResourceId = MCSTI.AfterSheetResourceName
         inner join PV.MapCategorySheet MCS on MCS.SheetId = SD.SheetId and MCS.DomainId = MCSU.DomainId
            inner join PV.MapCategory MC on MCS.DomainId = MC.DomainId and MCS.MapCategoryId = MC.Id and MC.MapId = MCSTI.MapId
where MCSU.NewMapCategoryId is null;


-- Les MapCategoryId qui restent manquants, c'est ceux dont la catégorie est absente dans la carte et la couche souhaitée est absente dans la carte.
-- On prend la catégorie contenant la couche principale de la carte, et on les place juste après
update @MapCategorySheet
set NewMapCategoryId = MC.Id, SheetOrder = MCS.SheetOrder + 1
from @MapCategorySheet MCSU
   inner join @MapCategorySheetToInsert MCSTI on MCSU.IdLanlavikDomain = MCSTI.Id
      inner join PV.Map_Sheet MS on MS.MapId = MCSTI.MapId
         inner join PV.MapCategorySheet MCS on MCS.SheetId = MS.SheetId and MCS.DomainId = MCSU.DomainId
            inner join PV.MapCategory MC on MCS.DomainId = MC.DomainId and MCS.MapCategoryId = MC.Id and MC.MapId = MCSTI.MapId
where MCSU.NewMapCategoryId is null;

--------------------------------------------------------------------------------------------------------------
-- Renseigne les MapSheetSettingsId, si la couche et le settings existe déjà, sinon on en génère des nouveaux
--------------------------------------------------------------------------------------------------------------
update @MapCategorySheet
set MapSheetSettingsId = MSS.Id
from @MapCategorySheet MCSU
   inner join PV.MapSheetSettings MSS ON MCSU.DomainId = MSS.DomainId and MCSU.Id = MSS.MapCategorySheetId and MSS.ThirdId is null
where MCSU.MapSheetSettingsId is null;

update @MapCategorySheet
set MapSheetSettingsId = MCSTI.MapSheetSettingsId
from @MapCategorySheet MCSU
   inner join @MapCategorySheetToInsert MCSTI on MCSU.IdLanlavikDomain = MCSTI.Id
where MCSU.MapSheetSettingsId is null and MCSU.DomainId = @LanlavikDomainId;

update @MapCategorySheet
set MapSheetSettingsId = NEWID()
from @MapCategorySheet MCSU
   inner join @MapCategorySheetToInsert MCSTI on MCSU.IdLanlavikDomain = MCSTI.Id
where MCSU.MapSheetSettingsId is null and MCSU.DomainId != @LanlavikDomainId;

---------------------------------------------------------------------------------------------------------
-- Ajoute toutes les couches des catégories qui vont être touchées parce qu'il va falloir tout réordonner
---------------------------------------------------------------------------------------------------------
insert into @MapCategorySheet (IdLanlavikDomain, Id, OldMapCategoryId, NewMapCategoryId, DomainId, SheetId, SheetOrder, NewItem)
select null, PV.MapCategorySheet.Id, PV.MapCategorySheet.MapCategoryId, PV.MapCategorySheet.MapCategoryId, PV.MapCategorySheet.DomainId, PV.MapCategorySheet.SheetId, PV.MapCategorySheet.SheetOrder, 0
from PV.MapCategorySheet
   inner join @MapCategorySheet MCS on PV.MapCategorySheet.DomainId = MCS.DomainId and PV.MapCategorySheet.MapCategoryId in (MCS.OldMapCategoryId, MCS.NewMapCategoryId) and PV.MapCategorySheet.Id != isnull(MCS.Id, '00000000-0000-0000-0000-000000000000')

-- génére les ids de MapCategorySheet manquants
update @MapCategorySheet
set Id = IdLanlavikDomain
where Id is null and DomainId = @LanlavikDomainId;

update @MapCategorySheet
set Id = NEWID()
where Id is null and DomainId != @LanlavikDomainId;


---------------------------
-- Réordonne les couches
---------------------------
-- réordonner en deux temps, d'abord sans tenir compte des insertions, puis avec.
-- permet de gérer des changements de CategoryOrder dans @MapCategorySheetToInsert

with UpdateData as (
	select *, ROW_NUMBER() over (partition by NewMapCategoryId order by SheetOrder) NewOrder
	from @MapCategorySheet) 
update @MapCategorySheet
set SheetOrder = UpdateData.NewOrder
from @MapCategorySheet MC
	inner join UpdateData on MC.Id = UpdateData.Id
where MC.NewItem = 0;

with UpdateData as (
	select *, ROW_NUMBER() over (partition by NewMapCategoryId order by SheetOrder, -NewItem) NewOrder
	from @MapCategorySheet) 
update @MapCategorySheet
set SheetOrder = UpdateData.NewOrder
from @MapCategorySheet MC
	inner join UpdateData on MC.Id = UpdateData.Id;

---------------------------------
-- Met à jour PV.MapCategorySheet
---------------------------------
merge into PV.MapCategorySheet as Dst
using (
   select Id, NewMapCategoryId, DomainId, SheetId, SheetOrder
   from @MapCategorySheet
   ) as Src on Src.Id = Dst.Id and Src.DomainId = Dst.DomainId
when not matched then insert (Id, MapCategoryId, DomainId, SheetId, SheetOrder) values (Id, NewMapCategoryId, DomainId, SheetId, SheetOrder)
when matched then update set SheetId=Src.SheetId, MapCategoryId=Src.NewMapCategoryId, SheetOrder=Src.SheetOrder;

----------------------------------
-- Met à jour MapSheetSettings
----------------------------------
merge PV.MapSheetSettings as Dst 
using (
   select MCSU.MapSheetSettingsId as Id, MCSU.Id as MapCategorySheetId, null as ThirdId, MCSU.DomainId, MCSTI.IsVisible, 0 as IsActivated, 1 as AspectDisplayKindId, 
		      SBKLV.LegendVariableId as ThemeVariableId, 'ThemeValue' as SortVariable, 0 as ListSortDirection, 50 as ThemeValueWidth, 
		      MCSTI.Opacity, 0 as IsGraphEnable
   from @MapCategorySheet MCSU
      inner join @MapCategorySheetToInsert MCSTI on MCSU.IdLanlavikDomain = MCSTI.Id
      inner join PV.Sheet_Domain SD on MCSU.SheetId = SD.SheetId and SD.DomainId = MCSU.DomainId
      inner join PV.Sheet S on S.Id = SD.SheetId
      left outer join PV.SheetBusinessKind_LegendVariable SBKLV on SBKLV.DomainId = @LanlavikDomainId and S.SheetBusinessKindId = SBKLV.SheetBusinessKindId 
      left outer join PV.Variable V on SBKLV.LegendVariableId = V.Id and SBKLV.DomainId = V.DomainId and V.ResourceId = MCSTI.ThemeVariableResourceName
   where MCSU.MapSheetSettingsId is not null
   ) as Src on Dst.DomainId = Src.DomainId and Dst.Id = Src.Id
when not matched then 
   insert (Id, MapCategorySheetId, ThirdId, DomainId, IsVisible, IsActivated, AspectDisplayKindId, ThemeVariableId, SortVariable, ListSortDirection, ThemeValueWidth, Opacity, IsGraphEnable) 
   values (Id, MapCategorySheetId, ThirdId, DomainId, IsVisible, IsActivated, AspectDisplayKindId, ThemeVariableId, SortVariable, ListSortDirection, ThemeValueWidth, Opacity, IsGraphEnable)
when matched then 
   update set MapCategorySheetId=Src.MapCategorySheetId, ThirdId=Src.ThirdId, IsVisible=Src.IsVisible, IsActivated=Src.IsActivated, AspectDisplayKindId=Src.AspectDisplayKindId, ThemeVariableId=Src.ThemeVariableId, SortVariable=Src.SortVariable, ListSortDirection=Src.ListSortDirection, ThemeValueWidth=Src.ThemeValueWidth, Opacity=Src.Opacity, IsGraphEnable=Src.IsGraphEnable
;

----------------------------------
-- Met à jour LabelAspect
----------------------------------
merge into PV.LabelAspect as Dst
using (
	select 
		MCSU.MapSheetSettingsId, MCSU.DomainId, 'Tahoma' as FontName, 11 as FontSize, 
		convert(int, 0xFF000000) as FontColor, 0 as IsBoldFont, 0.5 as Opacity, convert(int, 0xFFFFFFFF) as BackgroundColor
	from @MapCategorySheet MCSU
   where MCSU.MapSheetSettingsId is not null
) as Src on Dst.MapSheetSettingsId = Src.MapSheetSettingsId and Dst.DomainId = Src.DomainId
when not matched then 
	insert (MapSheetSettingsId, DomainId, FontName, FontSize, FontColor, IsBoldFont, Opacity, BackgroundColor)
	values (MapSheetSettingsId, DomainId, FontName, FontSize, FontColor, IsBoldFont, Opacity, BackgroundColor)
when matched then
	update set FontName=Src.FontName, FontSize=Src.FontSize, FontColor=Src.FontColor, IsBoldFont=Src.IsBoldFont, Opacity=Src.Opacity, BackgroundColor=Src.BackgroundColor
;

";
            // Both domain ids are bound once for the whole batch. New MapCategorySheet and
            // MapSheetSettings rows get the fixed ids from the script only when @DomainId equals
            // the reference domain, and NEWID() values otherwise. The session commits only if br
            // reports success.
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(script))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.ExecuteNonQuery();
                }
                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }
        #endregion Public methods
        #endregion Public methods
        #region Public Properties

        /// <summary>
        /// The sync concept is passed to the sync helpers on the PV.Sheet insert and delete, on the
        /// user data source clearing, and on the Sheet_Domain update.
        /// </summary>
        public static SyncConcept SyncConcept
        {
            get { return SyncConcept.Sheet; }
        }

        #endregion
    }
}
