/*
 * Reads and writes the IsHighlightedDatas flag stored in PV.FertiDomainSettings, either the
 * domain-wide row (ThirdId IS NULL) or a row tied to one third. The out-parameter overloads only
 * forward to the overloads that return a BusinessResult. Load and save each run inside a
 * DataAccessSession that shares the method's BusinessResult, and they call Complete only when that
 * result is still successful. Saving is an upsert: it runs an UPDATE first and falls back to an
 * INSERT when no row matched. Deletion by third ids is handed to the base class helper.
 */
using System;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// service fertidomainsettings dal implementation
    /// </summary>
    public class FertiDomainSettingsDalService : SettingsBaseDalService
    {
        #region overrides
        /// <summary>
        /// Load a settings base
        /// </summary>
        /// <param name="level">The level : store or use</param>
        /// <param name="thirdId">The id of the third</param> 
        /// <param name="domainId">The id of the domain</param> 
        /// <param name="connect">The connection to the database</param> 
        /// <param name="businessResult">The traces that will identify error during the recuperation of the setting id</param> 
        /// <returns>SettingsBase</returns> 
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // Passes null for the param argument and merges the returned traces into a new result,
            // so the caller gets the errors here and the settings as the return value.
            businessResult = new BusinessResult();
            BusinessResult<SettingsBase> settings = LoadDataBaseSettings(level, null, thirdId, domainId, connect);
            businessResult.Merge(settings);
            // Null when no row matched the domain and third scope.
            return settings.Value;
        }

        /// <summary>
        /// Load a settings base for pv mobility
        /// </summary>
        /// <param name="level">The level : store or use</param>
        /// <param name="param">boolean parameter</param>
        /// <param name="thirdId">The id of the third</param> 
        /// <param name="domainId">The id of the domain</param> 
        /// <param name="connect">The connection to the database</param> 
        /// <returns>BusinessResult</returns> 
        public override BusinessResult<SettingsBase> LoadDataBaseSettings(PVContextLevel level, object param, Guid? thirdId, int domainId, Connect connect)
        {
            // The session is given this result, so errors caught by SqlDataExceptionHandler during
            // the query are recorded here and later decide whether the session is completed.
            BusinessResult<SettingsBase> businessResult = new BusinessResult<SettingsBase>();
            FertiDomainSettings settings = null;
            using (DataAccessSession<SqlDataExceptionHandler<FertiDomainSettings>> session = new DataAccessSession<SqlDataExceptionHandler<FertiDomainSettings>>(connect, businessResult))
            {
                string query = @"
SELECT
    Id,
    IsHighlightedDatas
FROM PV.FertiDomainSettings
WHERE DomainId = @DomainId";

                // Only a Third-level context that carries an id narrows the query to that third.
                // Every other case reads the domain-wide row, including level Third with a null
                // thirdId.
                if (level == PVContextLevel.Third && thirdId.HasValue)
                {
                    query += " AND ThirdId = @ThirdId";
                }
                else
                {
                    query += " AND ThirdId IS NULL;";
                }

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", domainId);

                    // Repeats the condition used to build the query, so @ThirdId is set only when
                    // the WHERE clause refers to it.
                    if (level == PVContextLevel.Third && thirdId.HasValue)
                    {
                        command.SetParam("@ThirdId", thirdId);
                    }

                    using (DataAccessReaderResult result = command.ExecuteReader())
                    {
                        // Only the first matching row is read. If nothing matches, settings stays
                        // null.
                        if (result.Read())
                        {
                            settings = new FertiDomainSettings();

                            if (level == PVContextLevel.Third && thirdId.HasValue)
                            {
                                // Only third-scoped results get a ThirdId. Domain-wide results
                                // keep the default value.
                                settings.ThirdId = thirdId.Value;
                            }

                            settings.SettingsId = result.GetGuidValue("Id");
                            // false is passed as the second argument of GetValue when reading the
                            // flag column.
                            settings.IsHighlightedDatas = result.GetValue<Boolean>("IsHighlightedDatas", false);
                        }
                    }
                }

                // Complete is called only when no error was recorded, so a failed read leaves the
                // session uncompleted when it is disposed.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            businessResult.Value = settings;
            return businessResult;
        }

        /// <summary>
        /// Save a settings base
        /// </summary>
        /// <param name="level">The level : store or use</param>
        /// <param name="thirdId">The id of the third</param>
        /// <param name="domainId">The id of the domain</param>
        /// <param name="settings">The settingsbase to save</param>
        /// <param name="connect">The connection to the database</param>
        /// <param name="businessResult">The traces that save</param>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            // Forwards to the overload that returns a result and passes that result out unchanged.
            businessResult = SaveDataBaseSettings(level, thirdId, domainId, settings, connect);
        }

        /// <summary>
        /// Save a settings base
        /// </summary>
        /// <param name="level">The level : store or use</param>
        /// <param name="thirdId">The id of the third</param>
        /// <param name="domainId">The id of the domain</param>
        /// <param name="settings">The settingsbase to save</param>
        /// <param name="connect">The connection to the database</param>
        /// <returns>BusinessResult</returns>
        public override BusinessResult SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();
            // settings must be a FertiDomainSettings; any other SettingsBase type throws
            // InvalidCastException here.
            FertiDomainSettings fertiDomainSettings = (FertiDomainSettings)settings;
            int rowsAffected = 0;

            using (DataAccessSession<SqlDataExceptionHandler<FertiDomainSettings>> session = new DataAccessSession<SqlDataExceptionHandler<FertiDomainSettings>>(connect, businessResult))
            {
                // The row is matched on DomainId plus the third scope added below. The UPDATE
                // changes only the flag and leaves Id untouched.
                string query = @"
UPDATE PV.FertiDomainSettings
SET IsHighlightedDatas = @IsHighlightedDatas
WHERE DomainId = @DomainId ";

                // Unlike loading, saving chooses the scope from thirdId alone, and level is not
                // used. For example, level Third with a null thirdId updates the domain-wide row.
                if (!thirdId.HasValue)
                {
                    query += " AND ThirdId IS NULL;";
                }
                else
                {
                    query += " AND ThirdId = @ThirdId;";
                }

                using (DataAccessCommand command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DomainId", domainId);
                    // @ThirdId is set in both branches, even though the IS NULL form of the query
                    // does not refer to it.
                    command.SetParam("@ThirdId", thirdId);
                    command.SetParam("@IsHighlightedDatas", fertiDomainSettings.IsHighlightedDatas);
                    rowsAffected = command.ExecuteNonQuery().CommandResult;
                }

                // Zero affected rows means no row exists yet for this domain and third, so one is
                // inserted with SettingsId as its Id. For example, the first save for domain 12
                // and third T updates 0 rows and then inserts.
                if (rowsAffected == 0)
                {
                    query = @"INSERT INTO PV.FertiDomainSettings(Id, ThirdId, DomainId, IsHighlightedDatas)
                                        		    VALUES(@Id, @ThirdId, @DomainId, @IsHighlightedDatas);";
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.SetParam("@DomainId", domainId);
                        command.SetParam("@ThirdId", thirdId);
                        command.SetParam("@Id", fertiDomainSettings.SettingsId);
                        command.SetParam("@IsHighlightedDatas", fertiDomainSettings.IsHighlightedDatas);
                        command.ExecuteNonQuery();
                    }
                }

                // Both statements share one session, so Complete is called only when neither the
                // UPDATE nor the INSERT recorded an error.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Deletes the settingsBases
        /// </summary>
        /// <param name="thirdIds">The ids of the thirds to delete</param> 
        /// <param name="connect">The connection to the database</param>
        /// <param name="businessResult">The traces that will identify error during the action</param> 
        public override void Delete(System.Collections.Generic.List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Uses the base class DeleteSettings helper with this table name and handler type.
            // Errors are added to the businessResult the caller passed in.
            this.DeleteSettings<FertiDomainSettings, SqlDataExceptionHandler<FertiDomainSettings>>(thirdIds, "PV.FertiDomainSettings", connect, businessResult);
        }

        #endregion overrides
    }
}
