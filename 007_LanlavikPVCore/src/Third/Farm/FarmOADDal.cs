/*
 * Reads, inserts and deletes rows of the PV.FarmOAD table, each row holding one technician
 * assignment for a farm in a harvest year, scoped to the current domain. Loading folds the rows
 * into one FarmOAD per harvest year, each with a list of technician infos. Add writes one row per
 * technician info, and AddOrUpdate deletes each farm and year pair before adding the items again.
 * All methods share the Connect connection and the Br result, and each opens its own
 * DataAccessSession, which is completed only when Br shows no failure.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Third.Farm
{


    public class FarmOADDal
    {
        /// <summary>
        /// One BusinessResult for the whole instance, handed to every DataAccessSession; the
        /// methods never reset it, so the state left by one call is seen by the next on the same
        /// instance unless a caller replaces it through Br.
        /// </summary>
        BusinessResult br = new BusinessResult();
        public BusinessResult Br { get => br; set => br = value; }
        /// <summary>
        /// Set by the caller and passed to each DataAccessSession as the connection.
        /// </summary>
        public ConnectBase Connect { get; set; }

        #region Load
        /// <summary>
        /// Only the first id of filter.Ids is read, as the farm to load.
        /// </summary>
        public List<Common.Third.Farm.OAD.FarmOAD> LoadFarmOADs(Common.Third.Farm.OAD.FarmOADFilter filter)
        {
            List<Common.Third.Farm.OAD.FarmOAD> farmOADs = new();
            using (var dataAccess = new DataAccessSession<SqlDataExceptionHandlerFarm>(Connect, Br))
            {
                // ORDER BY HarvestYearId is needed by the grouping loop below, which opens a new
                // FarmOAD whenever the year differs from the previous row.
                var sql = @"SELECT 
                                    FOAD.FarmId,
                                    FOAD.HarvestYearId,
                                    FOAD.PartnerId,
                                    FOAD.ContractId,
                                    FOAD.MainTechnicianId,
                                    FOAD.SecondTechnicianId,
                                    FOAD.Comment
                                FROM
                                    PV.FarmOAD FOAD
                                WHERE
                                    FOAD.FarmId = @FarmId
                                AND
                                    FOAD.DomainId = @DomainId
                                ORDER BY
                                    FOAD.HarvestYearId;";
                using (var cmd = dataAccess.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", filter.Ids.FirstOrDefault()));

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // Tracks the year of the FarmOAD being filled.
                        Guid currentHarvestYearId = Guid.Empty;
                        Common.Third.Farm.OAD.FarmOAD farmOAD = null;

                        while (reader.Read())
                        {
                            Guid harvestYearId = reader.GetGuidValue(nameof(Common.Third.Farm.OAD.FarmOAD.HarvestYearId));

                            // Example: rows with years A, A, B give two FarmOADs, A with two
                            // technician infos and B with one; the finished group is added to the
                            // list when the year changes.
                            if (!harvestYearId.IsEqual(currentHarvestYearId))
                            {
                                if (farmOAD != null)
                                {
                                    farmOADs.Add(farmOAD);
                                }

                                Guid farmId = reader.GetGuidValue(nameof(Common.Third.Farm.OAD.FarmOAD.FarmId));

                                farmOAD = new Common.Third.Farm.OAD.FarmOAD
                                {
                                    HarvestYearId = harvestYearId,
                                    FarmId = farmId,
                                    TechnicianInfos = new List<Common.Third.Farm.OAD.FarmOADTechnicianInfo>()
                                };

                                currentHarvestYearId = harvestYearId;
                            }

                            // ContractId comes back as null when the stored value is null or
                            // empty, matching Add, which stores a missing contract as Guid.Empty;
                            // SecondTechnicianId is read as nullable.
                            var technicianInfo = new Common.Third.Farm.OAD.FarmOADTechnicianInfo
                            {
                                PartnerId = reader.GetGuidValue(nameof(Common.Third.Farm.OAD.FarmOADTechnicianInfo.PartnerId)),
                                ContractId = reader.GetValue<Guid>(nameof(Common.Third.Farm.OAD.FarmOADTechnicianInfo.ContractId)).IsNullOrEmpty() ? null : reader.GetValue<Guid>(nameof(Common.Third.Farm.OAD.FarmOADTechnicianInfo.ContractId)),
                                MainTechnicianId = reader.GetGuidValue(nameof(Common.Third.Farm.OAD.FarmOADTechnicianInfo.MainTechnicianId)),
                                SecondTechnicianId = reader.GetNullableValue<Guid>(nameof(Common.Third.Farm.OAD.FarmOADTechnicianInfo.SecondTechnicianId)),
                                Comment = reader.GetStringValue(nameof(Common.Third.Farm.OAD.FarmOADTechnicianInfo.Comment))
                            };

                            farmOAD?.TechnicianInfos.Add(technicianInfo);
                        }

                        // The last group has no following year change, so it is added after the
                        // loop.
                        if (farmOAD != null)
                        {
                            farmOADs.Add(farmOAD);
                        }
                    }
                }
                // The session is completed only if Br reports success.
                if (Br.IsSuccess)
                {
                    dataAccess.Complete();
                }
            }

            return farmOADs;
        }
        #endregion
        #region AddOrUpdate
        public void AddOrUpdate(List<Common.Third.Farm.OAD.FarmOAD> items)
        {
            if(items.IsNullOrEmpty())
            {
                return;
            }
            // Rows are replaced by deleting first and then inserting. Each farm and harvest year
            // pair is deleted on its own, so only the exact pairs given are removed.
            foreach (var pair in items.Select(i => (i.FarmId, i.HarvestYearId)).Distinct())
            {
                // Example: items for (F, Y1), (F, Y1) and (F, Y2) produce two deletes, one per
                // distinct pair, before a single Add of all items; an item with no technician
                // infos still clears its pair but adds nothing back.
                Delete(new DeleteFarmOADParameters { FarmIds = new[] { pair.FarmId }, HarvestYearIds = new[] { pair.HarvestYearId } });
            }
            Add(items);
        }
        #endregion

        #region Add

        public void Add(List<Common.Third.Farm.OAD.FarmOAD> items)
        {
            // Every technician info of every item becomes one row, so an item with an empty
            // TechnicianInfos list writes nothing.
            ParameterHelper.CheckNullParameter(items, "items");

            using (var dataAccess = new DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.OAD.FarmOAD>>(Connect, Br))
            {
                var sql = @"
                            INSERT INTO PV.FarmOAD (FarmId, HarvestYearId, PartnerId, ContractId, MainTechnicianId, SecondTechnicianId, Comment, DomainId)
                            VALUES (@FarmId, @HarvestYearId, @PartnerId, @ContractId, @MainTechnicianId, @SecondTechnicianId, @Comment, @DomainId)";

                using (var cmd = dataAccess.CreateSqlCommand(sql))
                {

                    foreach (var item in items)
                    {
                        foreach (var technicianInfo in item.TechnicianInfos)
                        {
                            // One command is reused for all rows, so its parameters are cleared
                            // and set again before each insert.
                            cmd.Parameters.Clear();
                            cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            cmd.SetParam("@FarmId", item.FarmId);
                            cmd.SetParam("@HarvestYearId", item.HarvestYearId);
                            cmd.SetParam("@Comment", technicianInfo.Comment);
                            cmd.SetParam("@PartnerId", technicianInfo.PartnerId);
                            // A missing ContractId is stored as Guid.Empty, which LoadFarmOADs
                            // turns back into null.
                            cmd.SetParam("@ContractId", !technicianInfo.ContractId.HasValue? Guid.Empty:technicianInfo.ContractId);
                            cmd.SetParam("@MainTechnicianId", technicianInfo.MainTechnicianId);
                            cmd.SetParam("@SecondTechnicianId", technicianInfo.SecondTechnicianId);

                            cmd.ExecuteNonQuery();
                        }
                    }
                    // All inserts run in one session, which is completed only when Br has no
                    // violations after the last row.
                    if (!Br.HasViolations())
                    {
                        dataAccess.Complete();
                    }
                }
            }
        }
        #endregion

        #region Delete

        public void Delete(DeleteFarmOADParameters param)
        {
            
            var sql = @"
                    DELETE FROM PV.FarmOAD
                    WHERE DomainId = @DomainId";

            // Each filter adds an AND clause only when its list has items; with all three empty
            // the statement removes every FarmOAD row of the current domain.
            if (param.FarmIds.IsNotNullOrEmpty())
            {
                sql += " AND FarmId IN (SELECT Id FROM @FarmIds)";
            }

            if (param.HarvestYearIds.IsNotNullOrEmpty())
            {
                sql += " AND HarvestYearId  IN (SELECT Id FROM @HarvestYearIds)";
            }
            if (param.ThirdIds.IsNotNullOrEmpty())
            {
                // A third id matches a row where it is either the main or the second technician.
                sql += @" AND (MainTechnicianId IN (SELECT Id FROM @ThirdIds) OR 
                                 SecondTechnicianId IN (SELECT Id FROM @ThirdIds))";
            }

            using (var dataAccess = new DataAccessSession<SqlDataExceptionHandler<Common.Third.Farm.OAD.FarmOAD>>(Connect, Br))
            {
                using (var cmd = dataAccess.CreateSqlCommand(sql))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    // Table parameters are added under the same conditions as the clauses above,
                    // so the SQL text and the parameter list stay in step.
                    if (param.FarmIds.IsNotNullOrEmpty())
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", param.FarmIds));
                    }

                    if (param.HarvestYearIds.IsNotNullOrEmpty())
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", param.HarvestYearIds));
                    }
                    if (param.ThirdIds.IsNotNullOrEmpty())
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", param.ThirdIds));
                    }

                    cmd.ExecuteNonQuery();
                }
                if (Br.IsSuccess)
                {
                    dataAccess.Complete();
                }
            }
        }
        #endregion
    }



    /// <summary>
    /// Filters for Delete; a null or empty list leaves its column unfiltered, and the lists that
    /// are given are combined with AND.
    /// </summary>
    public class DeleteFarmOADParameters
    {
        public IEnumerable<Guid> FarmIds { get; set; }
        public IEnumerable<Guid> HarvestYearIds { get; set; }
        public IEnumerable<Guid> ThirdIds { get; set; }
    }
}
