/*
 * Reads and writes the grassland yield calculator settings row for a domain and an optional third
 * party in PV.GrasslandYieldCalculatorSettings. Loading selects the row by DomainId and ThirdId
 * and turns the stored UpdateAverageYield short into a bool. Saving runs an UPDATE and falls back
 * to an INSERT when no row was affected. Each operation runs in a DataAccessSession that is
 * completed only if its BusinessResult reports success. The out-parameter overloads delegate to
 * the overloads that return a BusinessResult, and Delete passes the table name to the base class.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Settings
{
    public class GrasslandYieldCalculatorSettingsDalService : SettingsBaseDalService
    {
        public static SyncConcept SyncConcept => SyncConcept.GrasslandYieldCalculatorSettings;

        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Passes null for the unused param argument. The returned Value is null when no
            // matching row exists.
            var loadDataBaseSettingsResult = this.LoadDataBaseSettings(level, null, thirdId, domainId, connect);
            businessResult.Merge(loadDataBaseSettingsResult);
            return loadDataBaseSettingsResult.Value;
        }

        public override BusinessResult<SettingsBase> LoadDataBaseSettings(PVContextLevel level, object param, Guid? thirdId, int domainId, Connect connect)
        {
            BusinessResult<SettingsBase> businessResult = new BusinessResult<SettingsBase>();
            GrasslandYieldCalculatorSettings grasslandYieldCalculatorSettings = null;

            using (DataAccessSession<SqlDataExceptionHandler<GrasslandYieldCalculatorSettings>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<GrasslandYieldCalculatorSettings>>(connect, businessResult))
            {
                string query = @"SELECT Id as Id,
                                        UpdateAverageYield
                                 FROM PV.GrasslandYieldCalculatorSettings
                                 WHERE DomainId = @DomainId";
                // Only a Farm-level call with a third id filters on that id. Any other level, or
                // Farm with a null thirdId, reads the domain-wide row where ThirdId IS NULL.
                if (level == PVContextLevel.Farm && thirdId.HasValue)
                {
                    query += " AND ThirdId = @ThirdId;";
                }
                else
                {
                    query += " AND ThirdId IS NULL;";
                }

                using (DataAccessCommand dc = dataAccessSession.CreateSqlCommand(query))
                {
                    dc.ClearParams();
                    dc.SetParam("@DomainId", domainId);
                    // Uses the same condition as the query text, so @ThirdId is bound exactly when
                    // the query refers to it.
                    if (level == PVContextLevel.Farm && thirdId.HasValue)
                    {
                        dc.SetParam("@ThirdId", thirdId.Value);
                    }

                    using (DataAccessReaderResult dataAccessReaderResult = dc.ExecuteReader())
                    {
                        // With no matching row the settings stay null. If several rows match, each
                        // replaces the previous one and the last row read is returned.
                        while (dataAccessReaderResult.Read())
                        {
                            grasslandYieldCalculatorSettings = new GrasslandYieldCalculatorSettings();
                            grasslandYieldCalculatorSettings.SettingsId = dataAccessReaderResult.GetGuidValue("Id");
                            short? updateAverageYield = dataAccessReaderResult.GetNullableValue<short>("UpdateAverageYield");
                            // Only a stored 1 gives true. NULL, 0 or 2 all give false.
                            grasslandYieldCalculatorSettings.UpdateAverageYield = updateAverageYield.HasValue && updateAverageYield.Value == 1;
                        }
                    }
                }

                // Complete is called only when no error was recorded in businessResult during the
                // read.
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            businessResult.Value = grasslandYieldCalculatorSettings;
            return businessResult;
        }

        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = this.SaveDataBaseSettings(level, thirdId, domainId, settings, connect);
        }

        public override BusinessResult SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();
            // A null settings passes this cast but fails at the first member access below. A
            // SettingsBase of another type throws InvalidCastException here.
            var grasslandYieldCalculatorSettings = (GrasslandYieldCalculatorSettings)settings;
            int commandResultValue = 0;

            using (DataAccessSession<SqlDataExceptionHandler<GrasslandYieldCalculatorSettings>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<GrasslandYieldCalculatorSettings>>(connect, businessResult))
            {
                string query = @"UPDATE PV.GrasslandYieldCalculatorSettings
                                SET UpdateAverageYield = @UpdateAverageYield
                                WHERE DomainId = @DomainId ";

                // Unlike loading, the filter depends only on whether thirdId has a value, not on
                // level. A non-Farm call with a third id therefore writes that third party's row.
                if (!thirdId.HasValue)
                {
                    query += " AND ThirdId IS NULL;";
                }
                else
                {
                    query += " AND ThirdId = @ThirdId;";
                }

                using (DataAccessCommand dc = dataAccessSession.CreateSqlCommand(query))
                {
                    dc.SetParam("@DomainId", domainId);
                    // Bound even when the query uses ThirdId IS NULL, in which case the null value
                    // goes unused.
                    dc.SetParam("@ThirdId", thirdId);
                    dc.SetParam("@UpdateAverageYield", grasslandYieldCalculatorSettings.UpdateAverageYield);
                    commandResultValue = dc.ExecuteNonQuery().CommandResult;
                }

                // A count of 0 means no row matched the filter. For example, the first save for
                // domain 5 with no third id inserts a new row using SettingsId as its Id.
                if (commandResultValue == 0)
                {
                    query = @"INSERT INTO PV.GrasslandYieldCalculatorSettings(Id, ThirdId, DomainId, UpdateAverageYield)
                              VALUES(@Id, @ThirdId, @DomainId, @UpdateAverageYield);";
                    using (DataAccessCommand dc = dataAccessSession.CreateSqlCommand(query))
                    {
                        dc.SetParam("@DomainId", domainId);
                        dc.SetParam("@ThirdId", thirdId);
                        dc.SetParam("@Id", grasslandYieldCalculatorSettings.SettingsId);
                        dc.SetParam("@UpdateAverageYield", grasslandYieldCalculatorSettings.UpdateAverageYield);
                        dc.ExecuteNonQuery();
                    }
                }

                // Covers both the update and any insert, so both are completed together only on
                // success.
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return businessResult;
        }

        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // The base helper receives the table name and the list of third ids whose settings
            // rows it deletes.
            base.DeleteSettings<GrasslandYieldCalculatorSettings, SqlDataExceptionHandler<GrasslandYieldCalculatorSettings>>(thirdIds, "PV.GrasslandYieldCalculatorSettings", connect, businessResult);
        }
    }
}
