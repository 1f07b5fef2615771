/*
 * Loads, deletes and merges per-farm cuaderno data (code, autonomous community, management unit)
 * in PV.CuadernoFarm, together with each farm's preventive-measure rows, which it hands to
 * PreventiveMeasureInfoDAL. Load, Delete and Merge each run in one session over Connect and BR.
 * They pass session.Connection and the same BR to the nested PreventiveMeasureInfoDAL, and
 * complete the session only when BR still reports success after both steps. Farm ids travel to SQL
 * as the Guid table parameter @FarmIds. GetManagementUnits uses the connection passed to it and
 * its own result object.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using System.Data;
using Lanlavik.Data;
using System.Linq;
using Lanlavik.Data.SqlClient;
using System.Globalization;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.PV.Core.Third.Farm;

namespace Lanlavik.PV.Core.Third.Farm.Cuaderno
{
    public sealed class CuadernoInfoDAL : ICuadernoInfoDataAccess
    {
        #region Private

        #region Fields

        Lanlavik.Data.BusinessResult _br;

        #endregion

        #region Constants

        const string LoadQuery = @"SELECT CF.FarmId AS FarmId
, CF.Code AS Code
, CF.AutonomousCommunityId
, CF.ManagementUnit
FROM @FarmIds FIds
INNER JOIN PV.CuadernoFarm CF ON CF.FarmId = FIds.Id AND CF.DomainId = @DomainId;";

        const string DeleteQuery = @"DELETE CF
FROM @FarmIds FIds
INNER JOIN PV.CuadernoFarm CF ON CF.FarmId = FIds.Id AND CF.DomainId = @DomainId;";

        /// <summary>
        /// Upsert keyed on (DomainId, FarmId): a farm with no row is inserted, and an existing one
        /// has Code, AutonomousCommunityId and ManagementUnit overwritten. Stored rows absent from
        /// the source are left alone. HOLDLOCK keeps the checked key range locked for the
        /// statement, so two concurrent merges for the same farm cannot both take the insert
        /// branch.
        /// </summary>
        const string MergeQuery = @"MERGE INTO PV.CuadernoFarm WITH (HOLDLOCK) CF
USING @CuadernoFarmsTable AS SOURCE
ON (SOURCE.DomainId = CF.DomainId AND SOURCE.FarmId = CF.FarmId)
WHEN NOT MATCHED THEN
    INSERT (FarmId, DomainId, Code, AutonomousCommunityId, ManagementUnit)
    VALUES (FarmId, DomainId, Code, AutonomousCommunityId, ManagementUnit)
WHEN MATCHED THEN
    UPDATE SET
    Code = SOURCE.Code, AutonomousCommunityId = SOURCE.AutonomousCommunityId, ManagementUnit = SOURCE.ManagementUnit
;";

        const string GetManagementUnitsQuery = @"SELECT CF.FarmId AS FarmId, CF.ManagementUnit AS ManagementUnit
FROM PV.CuadernoFarm CF
INNER JOIN @FarmIds FIds ON CF.FarmId = FIds.Id
WHERE CF.DomainId = @DomainId;";

        #endregion

        #endregion

        #region Public

        #region Properties

        public Lanlavik.Data.ConnectBase Connect { get; set; }

        public Lanlavik.Data.BusinessResult BR { get { if (this._br == null) { this._br = new Lanlavik.Data.BusinessResult(); } return this._br; } set { this._br = value; } }

        #endregion

        #region Methods

        /// <summary>
        /// Builds an entry for each requested farm first, so every id comes back even without a
        /// stored row; such a farm keeps a fresh CuadernoInfo with an empty measure list. A
        /// repeated id in farmIds makes Dictionary.Add throw before any query runs.
        /// </summary>
        public Dictionary<Guid, CuadernoInfo> Load(IEnumerable<Guid> farmIds)
        {
            Dictionary<Guid, CuadernoInfo> cuadernoInfo = new Dictionary<Guid, CuadernoInfo>();

            foreach (Guid farmId in farmIds)
            {
                cuadernoInfo.Add(farmId, new CuadernoInfo() { PreventiveMeasureInfo = new List<PreventiveMeasureInfo>() });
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

                            cuadernoInfo[farmId].Code = dataReader.GetStringValue("Code");
                            cuadernoInfo[farmId].AutonomousCommunityId = dataReader.GetNullableValue<Int16>("AutonomousCommunityId");
                            cuadernoInfo[farmId].ManagementUnit = dataReader.GetStringValue("ManagementUnit");
                        }
                    }
                }

                // Measures are loaded on the same connection and into the same BR only if the farm
                // query succeeded. Each farm's measures are appended to the list created above, so
                // a farm with two stored measures ends with two entries.
                if (this.BR.IsSuccess) {
                    PreventiveMeasureInfoDAL preventiveMeasureInfoDataAccess = new PreventiveMeasureInfoDAL();
                    preventiveMeasureInfoDataAccess.Connect = session.Connection;
                    preventiveMeasureInfoDataAccess.BR = this.BR;

                    Dictionary<Guid, List<PreventiveMeasureInfo>> preventiveMeasureInfo = preventiveMeasureInfoDataAccess.Load(farmIds);
                    foreach (var item in preventiveMeasureInfo)
                    {
                        cuadernoInfo[item.Key].PreventiveMeasureInfo.AddRange(item.Value);
                    }
                }

                if (this.BR.IsSuccess) { session.Complete(); }
            }

            return cuadernoInfo;
        }

        /// <summary>
        /// Removes the farms' preventive-measure rows first and runs the CuadernoFarm delete only
        /// if that succeeded, both on one connection. The session is completed only if both steps
        /// left BR successful.
        /// </summary>
        public void Delete(IEnumerable<Guid> farmIds)
        {
            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(this.Connect, this.BR))
            {
                new PreventiveMeasureInfoDAL() { Connect = session.Connection, BR = this.BR }.Delete(farmIds);

                if (this.BR.IsSuccess)
                {
                    using (DataAccessCommand cmd = session.CreateSqlCommand(DeleteQuery))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

                        cmd.ExecuteNonQuery();
                    }
                }

                if (this.BR.IsSuccess) { session.Complete(); }
            }
        }

        /// <summary>
        /// Writes all entries in one MERGE, then merges each farm's PreventiveMeasureInfo list
        /// through PreventiveMeasureInfoDAL on the same connection. If the first step fails, the
        /// method returns before the measures step and without completing the session.
        /// </summary>
        public void Merge(Dictionary<Guid, CuadernoInfo> cuadernoInfo)
        {
            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(this.Connect, this.BR))
            {
                using (DataTable tbl = CreateTable())
                {
                    PopulateTable(tbl, cuadernoInfo, SqlQueryService.GetCurrentDomainId());
                    using (DataAccessCommand cmd = session.CreateSqlCommand(MergeQuery))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@CuadernoFarmsTable", "PV.CuadernoFarmTableType", tbl));

                        cmd.ExecuteNonQuery();
                    }
                }

                if (!this.BR.IsSuccess)
                {
                    return;
                }

                PreventiveMeasureInfoDAL preventiveMeasureInfoDAL = new PreventiveMeasureInfoDAL();
                preventiveMeasureInfoDAL.Connect = session.Connection;
                preventiveMeasureInfoDAL.BR = this.BR;
                // Re-keys the measure lists by farm id. Every farm in cuadernoInfo is passed, so a
                // farm whose list is empty loses all its stored measures in the nested merge.
                var preventiveMeasureInfo = cuadernoInfo.ToDictionary(item => item.Key, item => item.Value.PreventiveMeasureInfo);
                preventiveMeasureInfoDAL.Merge(preventiveMeasureInfo);

                if (this.BR.IsSuccess) { session.Complete(); }
            }
        }

        /// <summary>
        /// The columns mirror the CuadernoFarm fields that the merge writes. If adding them throws,
        /// the table is disposed before the exception is rethrown.
        /// </summary>
        private static DataTable CreateTable()
        {
            DataTable tbl = new DataTable();

            try
            {
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("FarmId", typeof(Guid));
                tbl.Columns.Add("DomainId", typeof(Int32));
                tbl.Columns.Add("Code", typeof(string));
                tbl.Columns.Add("AutonomousCommunityId", typeof(Int16));
                tbl.Columns.Add("ManagementUnit", typeof(string));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }

            return tbl;
        }

        /// <summary>
        /// Adds one row per farm, each stamped with the given domain id. A null
        /// AutonomousCommunityId is written as DBNull, so a farm saved with no community merges SQL
        /// NULL into that column.
        /// </summary>
        private static void PopulateTable(DataTable tbl, Dictionary<Guid, CuadernoInfo> cuadernoInfo, Int32 domainId)
        {
            foreach (var item in cuadernoInfo)
            {
                DataRow row = tbl.NewRow();
                row["FarmId"] = item.Key;
                row["DomainId"] = domainId;
                row["Code"] = item.Value.Code;

                if (item.Value.AutonomousCommunityId.HasValue)
                {
                    row["AutonomousCommunityId"] = item.Value.AutonomousCommunityId;
                }
                else
                {
                    row["AutonomousCommunityId"] = DBNull.Value;
                }

                row["ManagementUnit"] = item.Value.ManagementUnit;

                tbl.Rows.Add(row);
            }
        }

        /// <summary>
        /// Returns a map with an entry for each requested farm; farms without a CuadernoFarm row in
        /// the domain keep a null management unit. Throws ArgumentException when farmIds is null or
        /// empty, and a repeated id makes ToDictionary throw. The result object is also the
        /// session's error sink, so callers check its IsSuccess.
        /// </summary>
        public Lanlavik.Data.BusinessResult<Dictionary<Guid, String>> GetManagementUnits(IEnumerable<Guid> farmIds, ConnectBase connect)
        {
            if (farmIds == null || !farmIds.Any())
            {
                throw new ArgumentException("farmIds");
            }

            Lanlavik.Data.BusinessResult<Dictionary<Guid,string>> data = new Lanlavik.Data.BusinessResult<Dictionary<Guid, string>>();
            data.Value = farmIds.ToDictionary(id => id, farmerNationalIdentification => (String)null);

            using (DataAccessSession<SqlDataExceptionHandlerFarm> session = new DataAccessSession<SqlDataExceptionHandlerFarm>(connect, data))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(GetManagementUnitsQuery))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));

                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            Guid farmId = dataReader.GetGuidValue("FarmId");
                            string managementUnit = dataReader.GetStringValue("ManagementUnit");

                            // The indexer replaces the null placeholder. The query returns only
                            // ids from @FarmIds, so no new keys are added.
                            data.Value[farmId] = managementUnit;
                        }
                    }
                }

                if (data.IsSuccess) { session.Complete(); }
            }

            return data;
        }
        #endregion

        #endregion
    }
}
