/*
 * Loads and saves soil advances printing settings kept in PV.SoilAdvancesPrintingSettings, one row
 * per domain, document, farm and third, where farm and third are NULL for the shared row.
 * LoadSettings keeps its filter in a field before calling the base class, and LoadDataBaseSettings
 * reads the document and farm from that field. The row is joined to the current third's default
 * filter to find the harvest year, which replaces the stored year of the economic ending date.
 * Saving updates the matching row and inserts one when none matched, both through InitParameter,
 * which writes the ending date in year 1904. Rows can also be removed by third or by farm.
 */
#pragma warning disable SA1600

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    using System;
    using System.Collections.Generic;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Economic;
    using Lanlavik.PV.Common.Settings;

    /// <summary>
    /// DalServices for SoilAdvancesPrintingSettingsDalService linked to the SoilAdvancesPrintingSettings PrintingParameters SettingsBase.
    /// </summary>
    public class SoilAdvancesPrintingSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Filter captured by LoadSettings; LoadDataBaseSettings dereferences it for DocumentId and
        /// FarmId, so it must be set before loading reaches that method.
        /// </summary>
        private SoilAdvancesPrintingSettingsFilter _filter;

        /// <summary>
        /// Loads Settings.
        /// </summary>
        /// <param name="level">Context level.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="connect">Connection parameters.</param>
        /// <param name="businessResult">Business results.</param>
        /// <returns>Settings.</returns>
        public SettingsBase LoadSettings(PVContextLevel level, SoilAdvancesPrintingSettingsFilter filter, Connect connect, out BusinessResult businessResult)
        {
            this._filter = filter;

            return base.LoadSettings(level, connect, out businessResult);
        }

        /// <summary>
        /// Saves settings.
        /// </summary>
        /// <param name="settings">Settings to save.</param>
        /// <param name="level">Context level.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="businessResult">Business results.</param>
        public void SaveSettings(SettingsBase settings, PVContextLevel level, SoilAdvancesPrintingSettingsFilter filter, out BusinessResult businessResult)
        {
            // The filter argument is not stored; on save, the document and farm come from the
            // settings object itself through InitParameter.
            base.SaveSettings(settings, level, out businessResult);
        }

        /// <inheritdoc />
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Deletion by third is delegated to the base helper with the entity type, a generic
            // exception handler and the table name.
            this.DeleteSettings<SoilAdvancesPrintingSettings, SqlDataExceptionHandler<SoilAdvancesPrintingSettings>>(thirdIds, "PV.SoilAdvancesPrintingSettings", connect, businessResult);
        }

        /// <inheritdoc />
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            SoilAdvancesPrintingSettings result = null;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerSoilAdvancesPrintingSettings>(connect, businessResult))
            {
                // The CROSS JOIN to DefaultFilterSettings, narrowed by the WHERE clause to the
                // current third and domain, attaches that third's harvest year to every settings
                // row. If that third has no default filter row or no matching harvest year, the
                // query returns nothing and the result stays null.
                string query = @"
SELECT
    SAPS.Id AS Id,
    SAPS.AmountKindId AS AmountKindId,
    SAPS.ThirdId AS ThirdId,
    SAPS.EconomicEndingDate AS EconomicEndingDate,
    SAPS.FarmId AS FarmId,
    SAPS.SupplyCostKindId AS SupplyCostKindId,
    SAPS.DecimalFormatId AS DecimalFormatId,
    HY.YearId AS YearId
FROM
    PV.SoilAdvancesPrintingSettings SAPS
CROSS JOIN
    PV.DefaultFilterSettings DFS 
INNER JOIN
    PV.HarvestYear HY ON DFS.DomainId = HY.DomainId AND DFS.HarvestYearId = HY.Id
WHERE
    DFS.ThirdId = @CurrentThirdId
    AND DFS.DomainId = @CurrentDomainId
    AND SAPS.DomainId = @DomainId 
    AND SAPS.DocumentId = @DocumentId ";

                // Client level selects the row for the filter's farm and the given third; any
                // other level selects the shared row where both FarmId and ThirdId are NULL.
                if (level == PVContextLevel.Client)
                {
                    query += " AND SAPS.FarmId = @FarmId" +
                    @"
AND SAPS.ThirdId = @ThirdId;";
                }
                else
                {
                    query += " AND SAPS.FarmId IS NULL" +
                    @"
AND SAPS.ThirdId IS NULL;";
                }

                // The current third is needed for @CurrentThirdId; if looking it up fails, the
                // method returns null at once without completing the session.
                Guid currentThirdId = PVContextService.GetCurrentThird(session.Connection, businessResult);

                if (!businessResult.IsSuccess)
                {
                    return result;
                }

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", this._filter.DocumentId));
                    // Both nullable parameters are added at every level, even when the query text
                    // compares with IS NULL instead of using them.
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", this._filter.FarmId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CurrentThirdId", currentThirdId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@CurrentDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));

                    using (var reader = command.ExecuteReader())
                    {
                        // If several rows match, each replaces result, and the last one read is
                        // returned.
                        while (reader.Read())
                        {
                            result = new SoilAdvancesPrintingSettings();
                            (result as SettingsBase).SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                            result.DocumentId = this._filter.DocumentId;
                            result.FarmId = SqlQueryService.GetGuidFromDataReader(reader, "FarmId");
                            // The stored ending date is only meaningful for its day and month, and
                            // its year is replaced by YearId from the harvest year. When the
                            // column is NULL, EconomicEndingDate keeps its default value.
                            DateTime? endingDate = SqlQueryService.GetNullableDateFromDataReader(reader, "EconomicEndingDate", DateTimeKind.Unspecified);
                            if (endingDate.HasValue)
                            {
                                var yearId = SqlQueryService.GetInt32FromDataReader(reader, "YearId");
                                // 29 February cannot exist in a non-leap harvest year, so it
                                // becomes 28 February. For example, a stored 1904-02-29 loads as
                                // 2023-02-28 with YearId 2023 and as 2024-02-29 with YearId 2024,
                                // and a stored 1904-10-31 with YearId 2023 loads as 2023-10-31.
                                if (!DateTime.IsLeapYear(yearId) && endingDate.Value.Month == 2 && endingDate.Value.Day == 29)
                                {
                                    result.EconomicEndingDate = new DateTime(yearId, endingDate.Value.Month, endingDate.Value.Day - 1);
                                }
                                else
                                {
                                    result.EconomicEndingDate = new DateTime(yearId, endingDate.Value.Month, endingDate.Value.Day);
                                }
                            }

                            result.AmountKindId = SqlQueryService.GetInt32FromDataReader(reader, "AmountKindId");
                            result.SupplyCostKindId = SqlQueryService.GetInt32FromDataReader(reader, "SupplyCostKindId");
                            // The stored integer is cast straight to the enum; a value without a
                            // matching member is kept as that number.
                            result.DecimalFormatId = (DecimalFormatEconomicPrinting)SqlQueryService.GetInt32FromDataReader(reader, "DecimalFormatId");
                            result.ThirdId = SqlQueryService.GetGuidFromDataReader(reader, "ThirdId");
                        }
                    }
                }

                // Stops before loading user settings if reading the row reported a failure,
                // leaving the session uncompleted.
                if (!businessResult.IsSuccess)
                {
                    return result;
                }

                var economicUserSettingsDalService = new EconomicUserSettingsDalService();
                // Client-level economic user settings are loaded on this session's connection, and
                // their own result is merged so that any failure there also fails this load.
                EconomicUserSettings economicUserSettings = economicUserSettingsDalService.LoadSettings(PVContextLevel.Client, (Lanlavik.Progiciel.Data.Connect)session.Connection, out var businessResultEconomicUserSettings) as EconomicUserSettings;
                businessResult.Merge(businessResultEconomicUserSettings);
                if (!businessResult.IsSuccess)
                {
                    return result;
                }

                // Shared rows, those loaded without a third id (null or Guid.Empty), take
                // SupplyCostKindId from the economic user settings instead of the stored column.
                // Rows for a specific third keep their stored value.
                if (GuidHelper.IsNullOrEmpty(thirdId) && result != null && economicUserSettings != null)
                {
                    result.SupplyCostKindId = economicUserSettings.SupplyCostKindId;
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <inheritdoc />
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            SoilAdvancesPrintingSettings soilAdvancesPrintingSettings = (SoilAdvancesPrintingSettings)settings;
            // Holds the update's CommandResult so the insert decision can be made after the update
            // command is disposed.
            int recordCountUpdated = 0;

            using (var session = new DataAccessSession<SqlDataExceptionHandlerSoilAdvancesPrintingSettings>(connect, businessResult))
            {
                string query = @"UPDATE PV.SoilAdvancesPrintingSettings
SET   
    AmountKindId = @AmountKindId,
    EconomicEndingDate = @EconomicEndingDate,
    SupplyCostKindId = @SupplyCostKindId,
    DecimalFormatId = @DecimalFormatId
WHERE DomainId = @DomainId 
AND  DocumentId = @DocumentId
 ";

                // The farm condition is taken from the settings object: a null or empty FarmId
                // targets the row whose FarmId is NULL, which matches how InitParameter writes it.
                if (GuidHelper.IsNullOrEmpty(soilAdvancesPrintingSettings.FarmId))
                {
                    query += " AND FarmId IS NULL ";
                }
                else
                {
                    query += " AND FarmId = @FarmId ";
                }

                // Only a null third id selects the IS NULL branch; Guid.Empty is compared with =
                // @ThirdId.
                if (!thirdId.HasValue)
                {
                    query += " AND ThirdId IS NULL;";
                }
                else
                {
                    query += " AND ThirdId = @ThirdId;";
                }

                using (var command = session.CreateSqlCommand(query))
                {
                    // The update gets the full insert parameter set from InitParameter, including
                    // @Id and any parameter the WHERE clause left out; the statement text does not
                    // reference those extra parameters.
                    InitParameter(thirdId, domainId, soilAdvancesPrintingSettings, command);

                    recordCountUpdated = command.ExecuteNonQuery().CommandResult;
                }

                // No matching row was updated, so the row is created with the same values, keyed
                // by the settings object's SettingsId.
                if (recordCountUpdated == 0)
                {
                    query = @"INSERT INTO PV.SoilAdvancesPrintingSettings(
        Id, ThirdId, DomainId, DocumentId, AmountKindId, FarmId, EconomicEndingDate, SupplyCostKindId, DecimalFormatId)
VALUES(@Id, @ThirdId, @DomainId, @DocumentId, @AmountKindId, @FarmId, @EconomicEndingDate, @SupplyCostKindId, @DecimalFormatId);";
                    using (var commandInsert = session.CreateSqlCommand(query))
                    {
                        // A fresh command needs its own parameters, so InitParameter runs again on
                        // it.
                        InitParameter(thirdId, domainId, soilAdvancesPrintingSettings, commandInsert);
                        commandInsert.ExecuteNonQuery();
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Adds the nine parameters shared by the update and the insert. The document, farm and
        /// values come from the settings object, and the third and domain come from the arguments.
        /// </summary>
        private static void InitParameter(Guid? thirdId, int domainId, SoilAdvancesPrintingSettings setting, DataAccessCommand command)
        {
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", setting.SettingsId));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@DocumentId", ((PrintingSettingsBase)setting).DocumentId));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@AmountKindId", setting.AmountKindId));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCostKindId", setting.SupplyCostKindId));
            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DecimalFormatId", (int)setting.DecimalFormatId));

            // Only month and day are kept. Because 1904 is a leap year, a 29 February ending date
            // is still a valid date here. For example, an ending date of 2023-10-31 is stored as
            // 1904-10-31 and gets its year back from the harvest year on load.
            DateTime time = new DateTime(1904, setting.EconomicEndingDate.Month, setting.EconomicEndingDate.Day);
            command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EconomicEndingDate", time));
            // A null or empty FarmId is written as NULL, so the row matches the FarmId IS NULL
            // filter used for shared rows.
            if (GuidHelper.IsNullOrEmpty(setting.FarmId))
            {
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", null));
            }
            else
            {
                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", setting.FarmId));
            }
        }

        /// <summary>
        /// This method remove Printing settings linked with a Farm.
        /// </summary>
        /// <param name="farmIds">Farms ids.</param>
        /// <param name="connect">Connection parameters.</param>
        /// <returns>Business result.</returns>
        public static BusinessResult DeleteSettingsFromFarm(List<Guid> farmIds, ConnectBase connect = null)
        {
            // Removes every soil advances settings row attached to any of the given farms in the
            // current domain. It uses its own session and returns the result instead of taking one
            // as an out parameter.
            var businessResult = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandlerSoilAdvancesPrintingSettings>(connect, businessResult))
            {
                var query =
                    @"
                    DELETE PV.SoilAdvancesPrintingSettings 
                    WHERE FarmId IN (SELECT Id FROM @FarmIds) 
                    AND DomainId = @DomainId ;";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The farm ids go in as a table-valued parameter read by the IN subquery; an
                    // empty list matches no row and deletes nothing.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    command.ExecuteNonQuery();
                }

                // Completion here is decided by HasViolations, not by IsSuccess as in the other
                // methods.
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }
            }

            return businessResult;
        }
    }
}
