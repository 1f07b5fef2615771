/*
 * Writes map objects into a map object table through one data-access session. Rows go either
 * straight in with a prepared insert, or into a #MapObjectTmp temp table that is copied to the
 * real table in batches. The constructor picks the mode and prepares the commands, Execute binds
 * and inserts one object, and Dispose flushes what is left, drops the temp table and completes the
 * session only if the BusinessResult reports success. Only an explicit Dispose call writes the
 * last batch, because the finalizer passes false and does nothing. SRS identifiers are converted
 * to integer codes once per adder and cached.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Lanlavik.PV.Core.Map
{
    public sealed class MapObjectAdder : IDisposable
    {
        private DataAccessSession<SqlDataExceptionHandlerMapObject> _session;
        private DataAccessCommand _insert;
        private DataAccessCommand _flushTmpTable;
        private DataAccessCommand _deleteTmpTable;
        /// <summary>
        /// Caches each SRS identifier string to its integer code, so PVProjectionHelper is asked
        /// once per distinct identifier. The default string comparer makes the keys case-sensitive.
        /// </summary>
        private readonly Dictionary<string, int> _srsIdCodes;

        /// <summary>
        /// Counts rows inserted since the last flush. Only temp-table mode compares it with
        /// _flushThreshold.
        /// </summary>
        private int _count;
        private readonly int _flushThreshold;

        public Connect Connect => _session.Connection as Connect;

        public BusinessResult Br { get; private set; }

        public SyncConcept SyncConcept { get; private set; }

        public bool UseTmpTable { get; private set; }

        public MapObjectAdder(SyncConcept syncConcept, Connect connect, BusinessResult br, MapObjectTables tbl, bool useTmpTable)
        {
            SyncConcept = syncConcept;
            Br = br;
            UseTmpTable = useTmpTable;
            _srsIdCodes = new Dictionary<string, int>();

            _session = new DataAccessSession<SqlDataExceptionHandlerMapObject>(connect, br);

            if (UseTmpTable)
            {
                CreateTmpTable();

                // The temp table always has a SheetId column, so this insert always binds SheetId.
                // The flush query decides whether SheetId reaches the real table.
                _insert = _session.CreateSqlCommand(GetInsertQuery("#MapObjectTmp", true));
                _deleteTmpTable = _session.CreateSqlCommand("DELETE FROM #MapObjectTmp");

                _flushTmpTable = _session.CreateSqlCommand(GetFlushQuery(MapObjectDalService.GetTableName(tbl), MapObjectDalService.HaveSheetIdColumn(tbl)));
                _flushTmpTable.TimeOut = 1800;

                // In temp-table mode the sync context is attached to the flush command, not to the
                // insert that fills the temp table.
                if (SyncConcept != SyncConcept.None)
                {
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, _flushTmpTable);
                }
            }
            else
            {
                _insert = _session.CreateSqlCommand(GetInsertQuery(MapObjectDalService.GetTableName(tbl), MapObjectDalService.HaveSheetIdColumn(tbl)));

                if (SyncConcept != SyncConcept.None)
                {
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, _insert);
                }
            }

            _flushThreshold = 10000;
            _count = 0;
        }

        ~MapObjectAdder()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // Rows still staged are flushed before the table is dropped, so a partial last batch
            // is not lost. The session is completed only when Br reports success.
            if (disposing && _session != null)
            {
                if (UseTmpTable)
                {
                    FlushTmpTable();
                    DropTmpTable();
                }

                if (Br.IsSuccess)
                {
                    _session.Complete();
                }

                if (disposing)
                {
                    _insert.Dispose();

                    if (UseTmpTable)
                    {
                        _deleteTmpTable.Dispose();
                        _flushTmpTable.Dispose();
                    }

                    _session.Dispose();
                }

                // Clearing _session turns any later Dispose call into a no-op.
                _deleteTmpTable = null;
                _flushTmpTable = null;
                _insert = null;
                _session = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Execute(Guid sheetId, PVMapObject mapObject)
        {
            // The insert command is reused for every object, so the previous call's parameters
            // must be removed first. In direct mode this also removes the sync context parameter,
            // which is then added again just below.
            _insert.Parameters.Clear();

            if (!UseTmpTable && SyncConcept != SyncConcept.None)
            {
                SyncSqlQueryService.AddContextParameter(SyncConcept, _insert);
            }


            _insert.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", mapObject.Id));
            _insert.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetId", sheetId));
            // Bottom becomes Ymin and Top becomes Ymax, so the bounding box is read with Y
            // increasing upward.
            _insert.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Xmin", (decimal?)mapObject.Bounding.Left));
            _insert.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Ymin", (decimal?)mapObject.Bounding.Bottom));
            _insert.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Xmax", (decimal?)mapObject.Bounding.Right));
            _insert.Parameters.Add(SqlQueryService.CreateDecimalParameter("@Ymax", (decimal?)mapObject.Bounding.Top));
            _insert.Parameters.Add(SqlQueryService.CreateByteArrayParameter("@BellatroWKB", mapObject.Wkb));
            _insert.Parameters.Add(SqlQueryService.CreateGuidParameter("@ObjectBusinessKindId", mapObject.ObjectBusinessKindId));
            _insert.Parameters.Add(SqlQueryService.CreateDecimalParameter("@MapSurface", (decimal?)mapObject.Area));
            // The string SRS identifier is stored as an integer code in the
            // SpatialReferenceSystemId column.
            _insert.Parameters.Add(SqlQueryService.CreateIntParameter("@SrsId", GetSrsCode(mapObject.SrsId)));
            _insert.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

            _insert.ExecuteNonQuery();

            _count++;

            // For example, 25000 calls flush and empty the temp table at the 10000th and 20000th
            // rows. The remaining 5000 rows are flushed in Dispose.
            if (UseTmpTable && _count >= _flushThreshold)
            {
                FlushTmpTable();
                DeleteTmpTable();
                _count = 0;
            }
        }

        private static string GetInsertQuery(string tblName, bool haveSheetIdCol)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("INSERT INTO ");
            sb.AppendLine(tblName);
            sb.Append("(Id, ");
            if (haveSheetIdCol)
            {
                sb.Append("SheetId, ");
            }
            sb.AppendLine("DomainId, ObjectBusinessKindId, SpatialReferenceSystemId, Xmin, Ymin, Xmax, Ymax, MapSurface, BellatroWKB)");
            sb.AppendLine("VALUES");
            sb.Append("(@Id, ");
            if (haveSheetIdCol)
            {
                sb.Append("@SheetId, ");
            }
            sb.AppendLine("@DomainId, @ObjectBusinessKindId, @SrsId, @Xmin, @Ymin, @Xmax, @Ymax, @MapSurface, @BellatroWKB)");


            return sb.ToString();
        }

        /// <summary>
        /// Builds an INSERT ... SELECT that copies every row currently in #MapObjectTmp into
        /// tblName. When the target has no SheetId column, the staged SheetId values are left
        /// behind.
        /// </summary>
        public static string GetFlushQuery(string tblName, bool haveSheetIdCol)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("INSERT INTO ");
            sb.AppendLine(tblName);
            sb.Append("(Id, ");
            if (haveSheetIdCol)
            {
                sb.Append("SheetId, ");
            }
            sb.AppendLine("DomainId, ObjectBusinessKindId, SpatialReferenceSystemId, Xmin, Ymin, Xmax, Ymax, MapSurface, BellatroWKB)");
            sb.AppendLine("SELECT");
            sb.Append("Id, ");
            if (haveSheetIdCol)
            {
                sb.Append("SheetId, ");
            }
            sb.AppendLine("DomainId, ObjectBusinessKindId, SpatialReferenceSystemId, Xmin, Ymin, Xmax, Ymax, MapSurface, BellatroWKB");
            sb.AppendLine("FROM #MapObjectTmp");

            return sb.ToString();
        }

        /// <summary>
        /// A # table in SQL Server is local to its connection, so it is created through _session.
        /// The insert, flush, delete and drop commands use that same session.
        /// </summary>
        private void CreateTmpTable()
        {
            using (DataAccessCommand cr = _session.CreateSqlCommand(@"
CREATE TABLE #MapObjectTmp (
    DomainId int NOT NULL,
    SheetId uniqueidentifier NULL,
    Id uniqueidentifier NOT NULL,
    ObjectBusinessKindId uniqueidentifier NOT NULL,
    SpatialReferenceSystemId int NOT NULL,
    Xmin float NULL,
    Ymin float NULL,
    Xmax float NULL,
    Ymax float NULL,
    MapSurface float NULL,
    BellatroWKB varbinary(max) NULL
)"))
            {
                cr.ExecuteNonQuery();
            }
        }

        private void DropTmpTable()
        {
            using (DataAccessCommand cr = _session.CreateSqlCommand("DROP TABLE #MapObjectTmp"))
            {
                cr.ExecuteNonQuery();
            }
        }

        private void FlushTmpTable()
        {
            var sw = Stopwatch.StartNew();
            _flushTmpTable.ExecuteNonQuery();
            sw.Stop();
        }

        /// <summary>
        /// Empties the temp table but keeps it for the next batch. Execute calls it only right
        /// after a flush, so staged rows are copied before they are deleted.
        /// </summary>
        private void DeleteTmpTable()
        {
            _deleteTmpTable.ExecuteNonQuery();
        }

        /// <summary>
        /// On the first lookup of an identifier the helper's projection value is cast to int and
        /// cached. Later lookups return the cached code.
        /// </summary>
        private int GetSrsCode(string srsId)
        {
            int code;
            if (!_srsIdCodes.TryGetValue(srsId, out code))
            {
                code = (int)PVProjectionHelper.GetProjection(srsId);
                _srsIdCodes.Add(srsId, code);
            }

            return code;
        }
    }
}
