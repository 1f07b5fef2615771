/*
 * Stores and reads the links between Cuaderno planted grapes and grass cover activity ids in
 * PV.CuadernoPlantedGrape_GrassCoverActivity, scoped to the current domain. Load fills the
 * GrassCoverActivityIds list of each grape that has a CuadernoPlantedGrape. Add writes every id in
 * those lists through a table-valued parameter built by CreateTable and PopulateTable. Delete
 * removes all links of the given grape ids, and Update runs Delete then Add so the stored set ends
 * up equal to the lists in memory. Load, Add and Delete each open their own data access session on
 * Connect and report errors into Br.
 */
using Lanlavik.PV.Common.DalTools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Cuaderno;

namespace Lanlavik.PV.Core.Parcels.Plot.Cuaderno
{
    public class CuadernoPlantedGrapeGrassCoverActivityDal
    {
        /// <summary>
        /// Must be set before Load, Add or Delete, since each passes it to its session; only the
        /// three-argument constructor sets it.
        /// </summary>
        public ConnectBase Connect { get; set; }
        /// <summary>
        /// Add and Delete complete their session only while IsSuccess is true here, so a failure
        /// recorded in this shared result also stops later writes from completing.
        /// </summary>
        public BusinessResult Br { get; private set; }
        #region Constructeur

        /// <summary>
        /// Starts with a fresh result; Connect stays unset until assigned.
        /// </summary>
        public CuadernoPlantedGrapeGrassCoverActivityDal()
        {
            this.Br = new BusinessResult();
        }

        /// <summary>
        /// Shares the caller's result object so errors land where the caller reads them.
        /// </summary>
        public CuadernoPlantedGrapeGrassCoverActivityDal(BusinessResult br)
        {
            this.Br = br;
        }

        public CuadernoPlantedGrapeGrassCoverActivityDal(ConnectBase connect, BusinessResult br)
        {
            Connect = connect;
            Br = br;
        }

        #endregion

        #region Querys
        private const string LoadQuery = @"     SELECT 
                                                    CPG_GCA.CuadernoPlantedGrapeId,
                                                    CPG_GCA.GrassCoverActivityId
                                                FROM
                                                    PV.CuadernoPlantedGrape_GrassCoverActivity CPG_GCA
                                                WHERE 
                                                    CPG_GCA.CuadernoPlantedGrapeId IN (SELECT Id FROM @PlantedGrapeIds)
                                                AND 
                                                    CPG_GCA.DomainId = @DomainId;";
        /// <summary>
        /// The insert lists no target columns, so the table type's column order (grape id, activity
        /// id, domain id, as built in CreateTable) must match the target table's.
        /// </summary>
        private const string AddQuery = @"      INSERT INTO PV.CuadernoPlantedGrape_GrassCoverActivity
                                                SELECT CuadernoPlantedGrapeId, GrassCoverActivityId, DomainId
                                                FROM @Activities;
                                         ";
        /// <summary>
        /// Removes every link of the listed grapes in the current domain, whichever activities they
        /// hold.
        /// </summary>
        private const string DeleteQuery = @"   DELETE PV.CuadernoPlantedGrape_GrassCoverActivity
                                                WHERE CuadernoPlantedGrapeId IN (SELECT Id FROM @CuadernoPlantedGrapeIds)
                                                AND DomainId = @DomainId;
                                         ";
        #endregion

        /// <summary>
        /// Appends the stored activity ids to each grape's list without clearing it first, so ids
        /// already present stay and loading twice repeats them. Example: grapes A and B with rows
        /// (A,3) and (A,7) leave A with 3 and 7 and B unchanged.
        /// </summary>
        public void Load(IEnumerable<PlantedGrape> plantedGrapes)
        {
            // Only grapes that already carry a CuadernoPlantedGrape are queried; with none, no
            // session is opened.
            List<Guid> ids = plantedGrapes.Where(item => item.CuadernoPlantedGrape != null).Select(item => item.Id).ToList();

            if (ids.Count > 0)
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandler<CuadernoPlantedGrape>>(Connect, this.Br))
                {
                    using (DataAccessCommand cmd = session.CreateSqlCommand(LoadQuery))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlantedGrapeIds", ids));
                        using (DataAccessReaderResult reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var plantedGrapeId = reader.GetGuidValue("CuadernoPlantedGrapeId");
                                // A linear search per row matches the returned id back to its
                                // grape object.
                                var plantedGrape = plantedGrapes.FirstOrDefault(item => GuidHelper.IsEqual(item.Id, plantedGrapeId));
                                if (plantedGrape != null)
                                {
                                    if (plantedGrape.CuadernoPlantedGrape == null)
                                    {
                                        plantedGrape.CuadernoPlantedGrape =  new CuadernoPlantedGrape();
                                    }
                                    if (plantedGrape.CuadernoPlantedGrape.GrassCoverActivityIds == null)
                                    {
                                        plantedGrape.CuadernoPlantedGrape.GrassCoverActivityIds = new List<short>();
                                    }
                                    var grassCoverActivityId = reader.GetValue<short>("GrassCoverActivityId");
                                    plantedGrape.CuadernoPlantedGrape.GrassCoverActivityIds.Add(grassCoverActivityId);
                                }

                            }
                        }
                    }
                    session.Complete();
                }
            }


        }

        /// <summary>
        /// Inserts one row per grape and activity id pair; grapes without ids add nothing, and an
        /// empty table still runs the insert, which then writes no rows. Existing links are left in
        /// place, which is why Update deletes first.
        /// </summary>
        public void Add(IEnumerable<PlantedGrape> plantedGrapes)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandler<CuadernoPlantedGrape>>(Connect, this.Br))
            {
                using (var dtb = CreateTable())
                {
                    // The domain id is stamped into each row here, while Load and Delete pass it
                    // as a query parameter.
                    PopulateTable(dtb, plantedGrapes, SqlQueryService.GetCurrentDomainId());
                    using (DataAccessCommand cmd = session.CreateSqlCommand(AddQuery))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@Activities", "PV.CuadernoPlantedGrapeGrassCoverActivityTableType", dtb));
                        cmd.ExecuteNonQuery();
                    }
                }
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Does nothing for null or empty input, so no session is opened.
        /// </summary>
        public void Delete(IEnumerable<Guid> plantedGrapeIds)
        {
            if (plantedGrapeIds != null && plantedGrapeIds.Any())
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandler<CuadernoPlantedGrape>>(Connect, this.Br))
                {
                    using (DataAccessCommand cmd = session.CreateSqlCommand(DeleteQuery))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CuadernoPlantedGrapeIds", plantedGrapeIds));
                        cmd.ExecuteNonQuery();
                    }
                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Delete runs on every grape id, including grapes with no activities, so their links are
        /// cleared and nothing is added back. Example: grape A stored with 3 and 7 and now holding
        /// 7 and 9 ends with 7 and 9.
        /// </summary>
        public void Update(IEnumerable<PlantedGrape> plantedGrapes)
        {

            Delete(plantedGrapes.Select(item => item.Id));
            Add(plantedGrapes);
        }

        /// <summary>
        /// Column order and types must match PV.CuadernoPlantedGrapeGrassCoverActivityTableType; if
        /// setup fails the table is disposed before rethrowing, and on success the caller owns and
        /// disposes it.
        /// </summary>
        private static DataTable CreateTable()
        {
            var tbl = new DataTable();
            try
            {
                tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
                tbl.Columns.Add("CuadernoPlantedGrapeId", typeof(Guid));
                tbl.Columns.Add("GrassCoverActivityId", typeof(short));
                tbl.Columns.Add("DomainId", typeof(int));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        private static void PopulateTable(DataTable tbl, IEnumerable<PlantedGrape> plantedGrapes, int domainId)
        {
            // The null-conditional Count compares as false when the Cuaderno or its list is null,
            // so those grapes and empty lists are skipped. Example: a grape holding ids 2 and 5
            // yields two rows.
            foreach (var plantedGrape in plantedGrapes.Where(item => item.CuadernoPlantedGrape?.GrassCoverActivityIds?.Count > 0))
            {
                foreach (var grassCoverActivityId in plantedGrape.CuadernoPlantedGrape.GrassCoverActivityIds)
                {
                    var row = tbl.NewRow();
                    row["CuadernoPlantedGrapeId"] = plantedGrape.Id;
                    row["GrassCoverActivityId"] = grassCoverActivityId;
                    row["DomainId"] = domainId;
                    tbl.Rows.Add(row);
                }
            }
        }
    }
}
