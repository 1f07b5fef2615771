/*
 * Stores the preventive measures recorded for each farm in PV.PreventiveMeasureInfo, one row per
 * farm and measure with an optional efficiency id. Load groups rows by farm, Delete removes every
 * row of the given farms, and Merge makes each given farm's stored rows equal to the supplied
 * list. Each method runs one statement in a session over Connect and BR and completes it only
 * while BR reports success. CuadernoInfoDAL calls them with its own session's connection and BR.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using System.Globalization;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;

namespace Lanlavik.PV.Core.Third.Farm.Cuaderno
{
    public sealed class PreventiveMeasureInfoDAL
    {
        #region Private

        #region Fields

        Lanlavik.Data.BusinessResult _br;

        #endregion

        #region Constants

        const string LoadQuery = @"SELECT PMI.CuadernoFarmId AS FarmId
, PMI.PreventiveMeasureId AS PreventiveMeasureId
, PMI.MeasureEfficiencyId AS MeasureEfficiencyId
FROM @FarmIds FIds
INNER JOIN PV.PreventiveMeasureInfo PMI ON PMI.CuadernoFarmId = FIds.Id AND PMI.DomainId = @DomainId;";

        const string DeleteQuery = @"DELETE PMI
FROM @FarmIds FIds
INNER JOIN PV.PreventiveMeasureInfo PMI ON PMI.CuadernoFarmId = FIds.Id AND PMI.DomainId = @DomainId;";

        const string MergeQuery = @"MERGE INTO PV.PreventiveMeasureInfo WITH (HOLDLOCK) PMI
USING @PreventiveMeasureInfoTable AS SOURCE
ON (SOURCE.DomainId = PMI.DomainId AND SOURCE.CuadernoFarmId = PMI.CuadernoFarmId AND SOURCE.PreventiveMeasureId = PMI.PreventiveMeasureId)
WHEN NOT MATCHED THEN
    INSERT (CuadernoFarmId, DomainId, PreventiveMeasureId, MeasureEfficiencyId)
    VALUES (CuadernoFarmId, DomainId, PreventiveMeasureId, MeasureEfficiencyId)
WHEN MATCHED THEN
    UPDATE SET
    PreventiveMeasureId = SOURCE.PreventiveMeasureId,
    MeasureEfficiencyId = SOURCE.MeasureEfficiencyId
WHEN NOT MATCHED BY SOURCE AND PMI.DomainId = @DomainId AND PMI.CuadernoFarmId IN (SELECT Id FROM @FarmIds) THEN 
    DELETE
;";

        #endregion

        #endregion

        #region Public

        #region Properties

        public Lanlavik.Data.ConnectBase Connect { get; set; }

        public Lanlavik.Data.BusinessResult BR { get { if (this._br == null) { this._br = new Lanlavik.Data.BusinessResult(); } return this._br; } set { this._br = value; } }

        #endregion

        #region Methods

        /// <summary>
        /// Every requested farm gets an empty list up front, so farms without rows still appear. A
        /// repeated id makes Add throw before the query runs.
        /// </summary>
        public Dictionary<Guid, List<PreventiveMeasureInfo>> Load(IEnumerable<Guid> farmIds)
        {
            Dictionary<Guid, List<PreventiveMeasureInfo>> preventiveMeasureByFarmId = new Dictionary<Guid, List<PreventiveMeasureInfo>>();
            foreach (Guid farmId in farmIds)
            {
                preventiveMeasureByFarmId.Add(farmId, new List<PreventiveMeasureInfo>());
            }

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(this.Connect, this.BR))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(LoadQuery))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid farmId = dataReader.GetGuidValue("FarmId");
                            Int16 preventiveMeasureId = dataReader.GetValue<Int16>("PreventiveMeasureId");
                            // The efficiency may be NULL in the table and stays null here.
                            Int16? measureEfficiencyId = dataReader.GetNullableValue<Int16>("MeasureEfficiencyId");

                            PreventiveMeasureInfo preventiveMeasureInfo = new PreventiveMeasureInfo()
                            {
                                PreventiveMeasureId = preventiveMeasureId,
                                MeasureEfficiencyId = measureEfficiencyId,
                            };

                            // The join limits rows to ids in @FarmIds, all of which were added
                            // above, so the indexer finds the farm.
                            preventiveMeasureByFarmId[farmId].Add(preventiveMeasureInfo);
                        }
                    }
                }

                if (this.BR.IsSuccess) { session.Complete(); }
            }

            return preventiveMeasureByFarmId;
        }

        /// <summary>
        /// Removes all measure rows of the given farms in the domain. Farms with no rows are
        /// unaffected.
        /// </summary>
        public void Delete(IEnumerable<Guid> farmIds)
        {
            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(this.Connect, this.BR))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(DeleteQuery))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

                    cmd.ExecuteNonQuery();
                }

                if (this.BR.IsSuccess) { session.Complete(); }
            }
        }

        public void Merge(Dictionary<Guid, List<PreventiveMeasureInfo>> preventiveMeasureInfo)
        {
            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(this.Connect, this.BR))
            {
                using (DataTable tbl = CreateTable())
                {
                    PopulateTable(tbl, preventiveMeasureInfo, SqlQueryService.GetCurrentDomainId());
                    using (DataAccessCommand cmd = session.CreateSqlCommand(MergeQuery))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@PreventiveMeasureInfoTable", "PV.PreventiveMeasureInfoTableType", tbl));
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", preventiveMeasureInfo.Keys));

                        cmd.ExecuteNonQuery();
                    }
                }

                if (this.BR.IsSuccess) { session.Complete(); }
            }
        }

        /// <summary>
        /// The columns mirror the PreventiveMeasureInfo fields written by MergeQuery. If adding
        /// them throws, the table is disposed before the exception is rethrown.
        /// </summary>
        private static DataTable CreateTable()
        {
            DataTable tbl = new DataTable();

            try
            {
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("CuadernoFarmId", typeof(Guid));
                tbl.Columns.Add("DomainId", typeof(Int32));
                tbl.Columns.Add("PreventiveMeasureId", typeof(Int16));
                tbl.Columns.Add("MeasureEfficiencyId", typeof(Int16));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }

            return tbl;
        }

        /// <summary>
        /// Flattens the map to one row per farm and measure, each stamped with the given domain id.
        /// A farm with an empty list contributes no rows.
        /// </summary>
        private static void PopulateTable(DataTable tbl, Dictionary<Guid, List<PreventiveMeasureInfo>> preventiveMeasureInfo, Int32 domainId)
        {
            foreach (var item in preventiveMeasureInfo)
            {
                Guid cuadernoFarmId = item.Key;
                foreach (var preventiveMeasure in item.Value)
                {
                    DataRow row = tbl.NewRow();
                    row["CuadernoFarmId"] = cuadernoFarmId;
                    row["DomainId"] = domainId;
                    row["PreventiveMeasureId"] = preventiveMeasure.PreventiveMeasureId;
                    // This is a lifted comparison: a null efficiency compares false, so null, 0
                    // and negative ids are all written as DBNull. For example, MeasureEfficiencyId
                    // 3 is stored, while 0 becomes NULL.
                    if (preventiveMeasure.MeasureEfficiencyId > 0)
                    {
                        row["MeasureEfficiencyId"] = preventiveMeasure.MeasureEfficiencyId;
                    }
                    else
                    {
                        row["MeasureEfficiencyId"] = DBNull.Value;
                    }
                    tbl.Rows.Add(row);
                }
            }
        }
        #endregion

        #endregion
    }
}
