/*
 * Validates the farm labors referenced by equipment maintenances. CheckFarmLabors gathers the
 * distinct labor ids of maintenances that have labors and loads the matching farm labors, external
 * thirds and companies with a single query. It then records violations on its returned result for
 * each such maintenance: a labor id with no match, or a labor whose period excludes the
 * maintenance's starting date. Errors from loading are merged into the result and skip the
 * per-maintenance checks.
 */
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Equipment;
using Lanlavik.PV.Common.Third;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Equipment
{
    public class EquipmentMaintenanceRuleService : ServiceBase, IEquipmentMaintenanceRuleService
    {
        public BusinessResult CheckFarmLabors(IEnumerable<EquipmentMaintenance> equipmentMaintenances)
        {
            var br = new BusinessResult();

            // The HashSet removes duplicate labor ids across maintenances. Maintenances with null
            // or empty FarmLabors contribute nothing here and are skipped below.
            HashSet<Guid> ids = new HashSet<Guid>(from item in equipmentMaintenances.Where(item => item.FarmLabors != null && item.FarmLabors.Any())
                                                  from farmLabor in item.FarmLabors
                                                  select farmLabor.FarmLaborId);
            // With no labor ids at all, the result stays empty and no query runs.
            if (ids.Any())
            {
                var thirds = LoadThirds(ids);
                br.Merge(thirds);
                if (thirds.IsSuccess)
                {
                    foreach (var maintenance in equipmentMaintenances.Where(item => item.FarmLabors != null && item.FarmLabors.Any()))
                    {
                        CheckFarmLaborDatesAndExisting(br, thirds.Value, maintenance);
                    }
                }
            }

            return br;
        }

        /// <summary>
        /// A labor whose id was not loaded gets a NotExist violation on FarmLaborId. A loaded labor
        /// fails when its start is after the maintenance start or its end is before it, and a null
        /// bound imposes no limit. Any failure also adds one violation on the maintenance's
        /// StartingDate. External thirds and companies load with null dates, so they never fail the
        /// date check.
        /// </summary>
        private static void CheckFarmLaborDatesAndExisting(BusinessResult br, List<LookupThird> thirds, EquipmentMaintenance maintenance)
        {
            // Formatted once with the current culture's short date pattern and reused in every
            // message.
            string startingDate = maintenance.StartingDate.ToShortDateString();
            bool hasDateConsistencyError = false;

            foreach (var farmLabor in maintenance.FarmLabors)
            {
                // Linear search per labor, and the first match wins if an id is returned by more
                // than one branch of the union.
                var third = thirds.FirstOrDefault(item => item.Id == farmLabor.FarmLaborId);
                if(third != null)
                {
                    if ((third.StartingDate != null && third.StartingDate.Value.IsGreaterThan(maintenance.StartingDate)) ||
                        (third.EndingDate != null && third.EndingDate.Value.IsLessThan(maintenance.StartingDate)))
                    {
                        br.EntitiesRef[maintenance].PropertiesRef["FarmLabors"].EntityChildRef[farmLabor].PropertiesRef["FarmLaborId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Equipment.Message.FarmLaborDateConsistencyErrorOne", 
                        third.FirstName, third.Name, 
                        CommonRule.GetStringDate(third.StartingDate), CommonRule.GetStringDate(third.EndingDate), startingDate);
                        hasDateConsistencyError = true;
                    }
                }
                else
                {
                    br.EntitiesRef[maintenance].PropertiesRef["FarmLabors"].EntityChildRef[farmLabor].PropertiesRef["FarmLaborId"].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorUsedEntityNotExist");
                }
            }

            if (hasDateConsistencyError)
            {
                br.EntitiesRef[maintenance].PropertiesRef["StartingDate"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.Equipment.Message.FarmLaborDateConsistencyEquipmentMaintenanceDateError", startingDate);
            }

        }

        /// <summary>
        /// Three UNION ALL branches look the ids up as farm labor, external third or company, each
        /// joined to Third for the names. Only the farm labor branch supplies dates. Ids found in
        /// none of them are absent from the list, which the caller reports as not existing. This
        /// session is built from br alone, without an explicit connection.
        /// </summary>
        private static BusinessResult<List<LookupThird>> LoadThirds(HashSet<Guid> ids)
        {
            const string query =
                @"
SELECT FL.FarmLaborId as Id, T.Name, T.FirstName, FL.StartingDate, FL.EndingDate
FROM PV.FarmLabor FL
INNER JOIN PV.Third T ON (T.Id = FL.FarmLaborId AND T.DomainId = FL.DomainId)
WHERE FL.FarmLaborId IN (SELECT Id FROM @ThirdIds) AND FL.DomainId = @DomainId
UNION ALL 
SELECT ET.ExternalThirdId as Id, T.Name, T.FirstName, NULL, NULL
FROM PV.ExternalThird ET
INNER JOIN PV.Third T ON (T.Id = ET.ExternalThirdId AND T.DomainId = ET.DomainId)
WHERE ET.ExternalThirdId IN (SELECT Id FROM @ThirdIds) AND ET.DomainId = @DomainId
UNION ALL
SELECT C.CompanyId as Id, T.Name, T.FirstName, NULL, NULL
FROM PV.Company C
INNER JOIN PV.Third T ON (T.Id = C.CompanyId AND T.DomainId = C.DomainId)
WHERE C.CompanyId IN (SELECT Id FROM @ThirdIds) AND C.DomainId = @DomainId ;
";

            var br = new BusinessResult<List<LookupThird>>();
            //Par défaut, on dit que cela n'existe pas
            br.Value = new List<LookupThird>();

            if (ids.Any())
            {
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", ids));

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // A new LookupThird is created for every row, so each list entry is
                        // distinct.
                        LookupThird third = null;
                        while (reader.Read())
                        {
                            third = new LookupThird();
                            third.Id = reader.GetGuidValue("Id");
                            third.Name = reader.GetStringValue("Name");
                            third.FirstName = reader.GetStringValue("FirstName");
                            third.StartingDate = reader.GetNullableValue<DateTime>("StartingDate");
                            third.EndingDate = reader.GetNullableValue<DateTime>("EndingDate");

                            br.Value.Add(third);
                        }
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return br;
        }
    }
}
