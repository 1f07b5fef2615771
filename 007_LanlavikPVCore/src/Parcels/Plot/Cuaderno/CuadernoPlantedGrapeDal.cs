/*
 * Reads and writes the cuaderno fields of PlantedGrape objects (coverage width, free projection
 * width, covered date and inert covered date) in PV.CuadernoPlantedGrape, limited to the current
 * domain. Load fills each object's CuadernoPlantedGrape in place, creating an empty one where no
 * row exists, and then has CuadernoPlantedGrapeGrassCoverActivityDal load the grass-cover
 * activities on the same session connection. Merge splits its input: grapes with no cuaderno data
 * or empty cuaderno data go to Delete, and the rest are upserted by MergeInternal through a
 * table-valued parameter built by CreateTable and PopulateTable. Load, MergeInternal and Delete
 * report errors into the shared Br, and each completes its session only while Br is still
 * successful.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Cuaderno;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;


namespace Lanlavik.PV.Core.Parcels.Plot.Cuaderno
{
    public class CuadernoPlantedGrapeDal
    {
        /// <summary>
        /// Selects rows by the ids passed in a table-valued parameter and by the current domain; a
        /// grape with no stored row produces no result line.
        /// </summary>
        private const string LoadQuery = " SELECT \r\n" +
                                               "   CPG.PlantedGrapeId,\r\n" +
                                               "   CPG.CoverageWidth,\r\n" +
                                               "   CPG.FreeProjectionWidth,\r\n" +
                                               "   CPG.CoveredDate,\r\n" +
                                               "   CPG.InertCoveredDate\r\n" +
                                               " FROM\r\n" +
                                               "   PV.CuadernoPlantedGrape CPG\r\n" +
                                               " WHERE \r\n" +
                                               "   CPG.PlantedGrapeId IN (SELECT Id FROM @PlantedGrapeIds)\r\n" +
                                               " AND \r\n" +
                                               "   CPG.DomainId = @DomainId;";

        /// <summary>
        /// Upserts on the pair DomainId and PlantedGrapeId. New pairs are inserted, and existing
        /// pairs have all four data columns overwritten, so a null in the source clears the stored
        /// value. HOLDLOCK keeps the key range locked between the match check and the insert, so
        /// two concurrent merges of the same new pair cannot both insert it.
        /// </summary>
        private const string MergeQuery = "MERGE INTO \r\n" +
                                            "   PV.CuadernoPlantedGrape WITH (HOLDLOCK) CF\r\n" +
                                            "USING \r\n" +
                                            "   @CuadernoPlantedGrapes AS SOURCE\r\n" +
                                            "ON \r\n" +
                                            "   (SOURCE.DomainId = CF.DomainId AND SOURCE.PlantedGrapeId = CF.PlantedGrapeId)\r\n" +
                                            "WHEN NOT MATCHED THEN\r\n" +
                                            "   INSERT (PlantedGrapeId, DomainId, CoverageWidth, FreeProjectionWidth, CoveredDate, InertCoveredDate)\r\n" +
                                            "   VALUES (PlantedGrapeId, DomainId, CoverageWidth, FreeProjectionWidth, CoveredDate, InertCoveredDate)\r\n" +
                                            "WHEN MATCHED THEN\r\n" +
                                            "   UPDATE SET\r\n" +
                                            "   CoverageWidth = SOURCE.CoverageWidth, \r\n" +
                                            "   FreeProjectionWidth = SOURCE.FreeProjectionWidth, \r\n" +
                                            "   CoveredDate = SOURCE.CoveredDate, \r\n" +
                                            "   InertCoveredDate = SOURCE.InertCoveredDate ;";

        /// <summary>
        /// Removes rows for the given ids, but only within the current domain.
        /// </summary>
        private const string DeleteQuery = "   DELETE PV.CuadernoPlantedGrape\r\n" +
                                            "   WHERE PlantedGrapeId IN (SELECT Id FROM @CuadernoPlantedGrapeIds)\r\n" +
                                            "   AND DomainId = @DomainId;";

        /// <summary>
        /// Connection handed to each DataAccessSession this class opens.
        /// </summary>
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Collects errors from every call. IsSuccess decides whether each session is completed,
        /// and the same instance is passed on to the grass-cover activity DAL.
        /// </summary>
        public BusinessResult Br { get; private set; }

        public CuadernoPlantedGrapeDal()
        {
            this.Br = new BusinessResult();
        }

        public CuadernoPlantedGrapeDal(BusinessResult br)
        {
            this.Br = br;
        }

        public CuadernoPlantedGrapeDal(ConnectBase connect, BusinessResult br)
        {
            this.Connect = connect;
            this.Br = br;
        }
        /// <summary>
        /// Changes the given objects rather than returning data. Example: for grapes A, B and C
        /// with stored rows only for A and B, A and B receive the stored widths and dates. C keeps
        /// the empty CuadernoPlantedGrape, with an empty GrassCoverActivityIds list, set by
        /// InitializeEmptyCuadernoData.
        /// </summary>
        public void Load(IEnumerable<PlantedGrape> plantedGrapes)
        {
            // The ids are collected before any query so they can feed the @PlantedGrapeIds table
            // parameter.
            List<Guid> ids = plantedGrapes.Select(item => item.Id).ToList();

            // initialisation des cuadernoPlantedGrapes à null
            InitializeEmptyCuadernoData(plantedGrapes);

            using (DataAccessSession<SqlDataExceptionHandler<CuadernoPlantedGrape>> session = new DataAccessSession<SqlDataExceptionHandler<CuadernoPlantedGrape>>(this.Connect, Br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(LoadQuery))
                {
                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@PlantedGrapeIds", ids));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid plantedGrapeId = reader.GetGuidValue("PlantedGrapeId");
                            // Each row is matched back to its grape by a linear search, so the
                            // work grows with rows times grapes; a row with no matching grape is
                            // ignored.
                            PlantedGrape plantedGrape = plantedGrapes.FirstOrDefault(item => item.Id.IsEqual(plantedGrapeId));

                            if (plantedGrape != null)
                            {

                                if (plantedGrape.CuadernoPlantedGrape == null)
                                {
                                    plantedGrape.CuadernoPlantedGrape = new CuadernoPlantedGrape();
                                }

                                plantedGrape.CuadernoPlantedGrape.CoverageWidth = reader.GetNullableValue<decimal>("CoverageWidth");
                                plantedGrape.CuadernoPlantedGrape.FreeProjectionWidth = reader.GetNullableValue<decimal>("FreeProjectionWidth");
                                plantedGrape.CuadernoPlantedGrape.CoveredDate = reader.GetNullableValue<DateTime>("CoveredDate");
                                plantedGrape.CuadernoPlantedGrape.InertCoveredDate = reader.GetNullableValue<DateTime>("InertCoveredDate");
                            }
                        }
                    }
                }

                // Grass-cover activities are loaded on the session's own connection, after the
                // cuaderno objects exist to receive them.
                new CuadernoPlantedGrapeGrassCoverActivityDal(session.Connection, this.Br).Load(plantedGrapes);

                // The session is completed only if neither read recorded an error in Br.
                if (Br.IsSuccess)
                {
                    session.Complete();
                }

            }
        }

        /// <summary>
        /// Example: for A with data, B with a null CuadernoPlantedGrape and C whose IsEmpty() is
        /// true, B and C are deleted and only A is merged.
        /// </summary>
        public void Merge(IEnumerable<PlantedGrape> plantedGrapes)
        {
            // On delete ceux qui sont à vide
            IEnumerable<Guid> emptyIds = plantedGrapes.Where(item => item.CuadernoPlantedGrape == null || item.CuadernoPlantedGrape.IsEmpty())
                                                        .Select(item => item.Id);

            // Delete does nothing when no grape is empty.
            this.Delete(emptyIds);

            IEnumerable<PlantedGrape> filteredPlantedGrapes = plantedGrapes.Where(item => !emptyIds.Contains(item.Id));

            this.MergeInternal(filteredPlantedGrapes);
        }

        /// <summary>
        /// The DataTable carries the current domain id on every row so that the MERGE matches on
        /// it.
        /// </summary>
        private void MergeInternal(IEnumerable<PlantedGrape> plantedGrapes)
        {
            using (DataAccessSession<SqlDataExceptionHandler<CuadernoPlantedGrape>> session = new DataAccessSession<SqlDataExceptionHandler<CuadernoPlantedGrape>>(this.Connect, Br))
            {
                using (DataTable tbl = CreateTable())
                {
                    PopulateTable(tbl, plantedGrapes, Lanlavik.PV.Common.DalTools.SqlQueryService.GetCurrentDomainId());

                    using (DataAccessCommand cmd = session.CreateSqlCommand(MergeQuery))
                    {
                        // The table's column order must match PV.CuadernoPlantedGrapeTableType,
                        // because a DataTable passed as a table-valued parameter is mapped to the
                        // type's columns by position.
                        cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDataTableParameter("@CuadernoPlantedGrapes", "PV.CuadernoPlantedGrapeTableType", tbl));
                        cmd.ExecuteNonQuery();
                    }
                }

                // Grass-cover activities are written on the same connection, after the cuaderno
                // rows, for the same filtered grapes.
                new CuadernoPlantedGrapeGrassCoverActivityDal(session.Connection, this.Br).Update(plantedGrapes);

                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// A null or empty id list opens no session and runs no query.
        /// </summary>
        public void Delete(IEnumerable<Guid> plantedGrapeIds)
        {
            if (plantedGrapeIds != null && plantedGrapeIds.Any())
            {
                using (DataAccessSession<SqlDataExceptionHandler<CuadernoPlantedGrape>> session = new DataAccessSession<SqlDataExceptionHandler<CuadernoPlantedGrape>>(this.Connect, Br))
                {
                    // Grass-cover activity data for these ids is deleted first, on the same
                    // connection, before the cuaderno rows.
                    new CuadernoPlantedGrapeGrassCoverActivityDal(session.Connection, this.Br).Delete(plantedGrapeIds);

                    using (DataAccessCommand cmd = session.CreateSqlCommand(DeleteQuery))
                    {
                        cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@CuadernoPlantedGrapeIds", plantedGrapeIds));
                        cmd.ExecuteNonQuery();
                    }

                    if (Br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
        }

        // On initialise les valeurs non présentes (GrassCoverActivityIds, CuadernoPlantedGrapes)
        private static void InitializeEmptyCuadernoData(IEnumerable<PlantedGrape> plantedGrapes)
        {
            plantedGrapes.Where(item => item.CuadernoPlantedGrape == null)
                         .ToList()
                         .ForEach(item =>
                         {
                             item.CuadernoPlantedGrape = new CuadernoPlantedGrape()
                             {
                                 GrassCoverActivityIds = new List<short>()
                             };
                         });
        }

        /// <summary>
        /// Column names and types mirror the MERGE source columns. The locale is fixed to the
        /// invariant culture so the table does not depend on the thread culture.
        /// </summary>
        private static DataTable CreateTable()
        {
            DataTable tbl = new DataTable();
            try
            {
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("PlantedGrapeId", typeof(Guid));
                tbl.Columns.Add("DomainId", typeof(int));
                tbl.Columns.Add("CoverageWidth", typeof(decimal));
                tbl.Columns.Add("FreeProjectionWidth", typeof(decimal));
                tbl.Columns.Add("CoveredDate", typeof(DateTime));
                tbl.Columns.Add("InertCoveredDate", typeof(DateTime));
            }
            catch
            {
                // A partly built table is disposed before the exception is rethrown, since the
                // caller never receives it.
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        /// <summary>
        /// Writes one row per grape whose CuadernoPlantedGrape is not null, and turns every unset
        /// value into DBNull.Value. Example: CoverageWidth 1.5 with the other three unset gives a
        /// row of 1.5, NULL, NULL, NULL, and the MERGE then sets those three stored columns to
        /// NULL.
        /// </summary>
        private static void PopulateTable(DataTable tbl, IEnumerable<PlantedGrape> plantedGrapes, int domainId)
        {
            foreach (PlantedGrape plantedGrape in plantedGrapes.Where(item => item.CuadernoPlantedGrape != null))
            {
                DataRow row = tbl.NewRow();
                row["PlantedGrapeId"] = plantedGrape.Id;

                // Every row carries the same domain id, read once by the caller.
                row["DomainId"] = domainId;

                if (plantedGrape.CuadernoPlantedGrape.CoverageWidth.HasValue)
                {
                    row["CoverageWidth"] = plantedGrape.CuadernoPlantedGrape.CoverageWidth;
                }
                else
                {
                    row["CoverageWidth"] = DBNull.Value;
                }

                if (plantedGrape.CuadernoPlantedGrape.FreeProjectionWidth.HasValue)
                {
                    row["FreeProjectionWidth"] = plantedGrape.CuadernoPlantedGrape.FreeProjectionWidth;
                }
                else
                {
                    row["FreeProjectionWidth"] = DBNull.Value;
                }

                if (plantedGrape.CuadernoPlantedGrape.CoveredDate.HasValue)
                {
                    row["CoveredDate"] = plantedGrape.CuadernoPlantedGrape.CoveredDate;
                }
                else
                {
                    row["CoveredDate"] = DBNull.Value;
                }

                if (plantedGrape.CuadernoPlantedGrape.InertCoveredDate.HasValue)
                {
                    row["InertCoveredDate"] = plantedGrape.CuadernoPlantedGrape.InertCoveredDate;
                }
                else
                {
                    row["InertCoveredDate"] = DBNull.Value;
                }

                tbl.Rows.Add(row);
            }
        }
    }
}
