/*
 * Reads and writes the map settings of a domain, a spatial reference system id kept in
 * PV.MapDomainSettings on the row whose ThirdId is NULL. Each method opens a TransactionScope
 * whose option DalHelper derives from connect and obtains a connection with GetConnectLocal. The
 * finally block releases that connection with DisposeConnectLocal. SqlException is handed to
 * SqlDataExceptionHandlerMapSettings, which records it in businessResult, and the scope completes
 * only when businessResult shows no violation. Saving loads the current row, then updates it or
 * inserts it, and finally pushes the new id to every map object table. The sync methods read or
 * write the same row in bulk, and two methods fill the row from the managed country's default.
 */
using System;
using System.Collections.Generic;
using System.Transactions;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map;
using Lanlavik.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Data;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Accès aux Settings carte
    /// </summary>
    public class MapDomainSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Passed to SyncSqlQueryService.UseContextInQuery so synchronised writes are tagged as map
        /// settings.
        /// </summary>
        public static SyncConcept SyncConcept { get { return SyncConcept.MapSettings; } }

        #region Partie extraction et sauvegarde des paramètres Base

        /// <summary>
        /// Load Settings base
        /// </summary>
        /// <param name="level"></param>
        /// <param name="thirdId"></param>
        /// <param name="domainId"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            MapDomainSettings mapSettings = null;
            Connect connectLocal = null;

            // All reads and writes happen inside this scope, so leaving it without Complete rolls
            // them back.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    string query = " SELECT Id as Id,\r\n" +
                                   "                SpatialReferenceSystemId as SpatialReferenceSystemId\r\n" +
                                   "            FROM PV.MapDomainSettings\r\n" +
                                   "            WHERE PV.MapDomainSettings.DomainId = @DomainId\r\n" +
                                   "            AND PV.MapDomainSettings.ThirdId IS NULL";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // When several rows match, the loop keeps the last one. When no row
                            // matches, mapSettings stays null and null is returned.
                            while (reader.Read())
                            {
                                mapSettings = new MapDomainSettings();

                                mapSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(reader, "Id");
                                mapSettings.SpatialRefSystemId = SqlQueryService.GetIntFromDataReader(reader, "SpatialReferenceSystemId"); 
                            }
                        }
                    }

                    // Nothing in this try adds a violation, so the scope completes whenever the
                    // read succeeds.
                    if (!businessResult.HasViolations())
                        transaction.Complete();
                }
                catch (SqlException ex)
                {
                    // The error is recorded and null returned, the same value as "no row". The
                    // scope is disposed without Complete, and finally still releases the
                    // connection.
                    SqlDataExceptionHandlerMapSettings handler = new SqlDataExceptionHandlerMapSettings();
                    handler.Analyze(ex, businessResult);
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return mapSettings;
        }

        /// <summary>
        /// Save Settings base
        /// </summary>
        /// <param name="level"></param>
        /// <param name="thirdId"></param>
        /// <param name="domainId"></param>
        /// <param name="settings"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // A direct cast, so passing any other SettingsBase type throws InvalidCastException.
            MapDomainSettings mapSettings = (MapDomainSettings)settings;
            Connect connectLocal = null;
            int count = 0;

            // Reassigns businessResult, so any load error recorded here stays in the result the
            // save goes on with.
            MapDomainSettings loadSettings = LoadDataBaseSettings(level, thirdId, domainId, connect, out businessResult) as MapDomainSettings;

            // Returns before writing anything when the stored id equals the new one; for example,
            // stored 2154 and new 2154 leaves both the row and the map object tables untouched. A
            // null load, from no row or a failed read, always goes on to write.
            if (loadSettings != null && 
                loadSettings.SpatialRefSystemId == mapSettings.SpatialRefSystemId)            
                return;
            
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    // Tries an update first; count receives the number of rows changed and decides
                    // whether an insert follows.
                    string query = "UPDATE PV.MapDomainSettings\r\n" +
                                   "                            SET PV.MapDomainSettings.SpatialReferenceSystemId = @SpatialReferenceSystemId\r\n" +
                                   "                            WHERE PV.MapDomainSettings.DomainId = @DomainId \r\n" +
                                   "                            AND PV.MapDomainSettings.ThirdId IS NULL";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        // Here @DomainId comes from SqlQueryService.CreateDomainIdParameter,
                        // whereas the load and the insert below use the domainId argument.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@SpatialReferenceSystemId", mapSettings.SpatialRefSystemId));

                        // The error is recorded and the method goes on. Count stays 0, so a failed
                        // update falls through to the insert.
                        try
                        {
                            count = command.ExecuteNonQuery();
                        }
                        catch (SqlException ex)
                        {
                            SqlDataExceptionHandlerMapSettings handler = new SqlDataExceptionHandlerMapSettings();
                            handler.Analyze(ex, businessResult);
                        }
                    }
                    // A count of 0 means no domain-wide row was changed. A new one is inserted
                    // with the caller's SettingsId, a NULL ThirdId and the domainId argument.
                    if (count == 0)
                    {
                        query = "INSERT INTO PV.MapDomainSettings(Id,ThirdId,DomainId,SpatialReferenceSystemId)\r\n" +
                                "                VALUES(@Id,@ThirdId,@DomainId,@SpatialReferenceId);";

                        using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", mapSettings.SettingsId));
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@SpatialReferenceId", mapSettings.SpatialRefSystemId));

                            try
                            {
                                command.ExecuteNonQuery();
                            }
                            catch (SqlException ex)
                            {
                                SqlDataExceptionHandlerMapSettings handler = new SqlDataExceptionHandlerMapSettings();
                                handler.Analyze(ex, businessResult);
                            }
                        }
                    }

                    // Once the settings row is written, each map object table is switched to the
                    // same id. These calls share connectLocal and businessResult, so a failure in
                    // any of them blocks Complete.
                    MapObjectDalService mapObjectDalService = new MapObjectDalService();

                    // Enum.GetValues walks every MapObjectTables value, so adding a value to that
                    // enum extends this loop without other changes.
                    foreach (MapObjectTables tableItem in Enum.GetValues(typeof(MapObjectTables)))
                    {
                        mapObjectDalService.UpdateSrs(tableItem, mapSettings.SpatialRefSystemId, connectLocal, businessResult);
                    }

                    // A violation from the load, update, insert or any UpdateSrs call leaves the
                    // scope uncompleted, so all these writes roll back together.
                    if (!businessResult.HasViolations())
                        transaction.Complete();
                }
                catch (SqlException ex)
                {
                    SqlDataExceptionHandlerMapSettings handler = new SqlDataExceptionHandlerMapSettings();
                    handler.Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Mettre à jour le référentiel spatial d'un client
        /// </summary>
        #region UpdateSpatialReferenceSystem

        public void UpdateSpatialReferenceSystem(Connect connect, BusinessResult businessResult)
        {
            // Sets the id on every row whose DomainId equals @LanlavikDomainId, whatever its
            // ThirdId. The new value is the default that PV_System.ManagedCountry_SRS gives the
            // solution's managed country. The subquery has TOP 1 without ORDER BY, so with several
            // defaults any one may be taken. With none, it yields NULL.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    string query = " UPDATE PV.MapDomainSettings\r\n" +
                                   "                                 SET PV.MapDomainSettings.SpatialReferenceSystemId = \r\n" +
                                   "(SELECT TOP 1 PV_System.ManagedCountry_SRS.SpatialReferenceSystemId \r\n" +
                                   "FROM PV_System.ManagedCountry_SRS\r\n" +
                                   "WHERE PV_System.ManagedCountry_SRS.ManagedCountryId = @ManagedCountryId\r\n" +
                                   "AND PV_System.ManagedCountry_SRS.IsDefaultValue = 1\r\n" +
                                   "AND PV_System.ManagedCountry_SRS.DomainId = @LanlavikDomainId )\r\n" +
                                   "WHERE PV.MapDomainSettings.DomainId = @LanlavikDomainId";


                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        // The query refers to @LanlavikDomainId twice; one parameter serves both
                        // places.
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        // businessResult goes to the country lookup, and the IsSuccess check below
                        // is what decides whether the update is kept.
                        int ManagedCountryId = FunctionManagerServerHelper.GetSolutionManagedCountryId(new FunctionManager(), businessResult);
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@ManagedCountryId", ManagedCountryId));

                        command.ExecuteNonQuery();
                    }

                    // Uses IsSuccess rather than the HasViolations check of the other methods.
                    if (businessResult.IsSuccess)
                        transaction.Complete();
                }
                catch (SqlException ex)
                {
                    SqlDataExceptionHandlerMapSettings handler = new SqlDataExceptionHandlerMapSettings();
                    handler.Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        #endregion UpdateSpatialReferenceSystem

        #endregion Partie extraction et sauvegarde des paramètres Client User Concept

        #region Partie synchronisation des paramètres Dal

        /// <summary>
        /// Load All Client Level Settings Helper
        /// </summary>
        /// <param name="filterBase"></param>
        /// <param name="thirdId"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
        {
            // Both checks run before businessResult is assigned, so a failing check propagates as
            // an exception rather than as a business result.
            ParameterHelper.CheckNullParameter(filterBase, "filterBase");
            SyncSqlQueryService.CheckSyncNullParameter((filterBase.FilterInfoLevels == FilterInfoLevels.DomainLevel));

            businessResult = new BusinessResult();
            MapDomainSettings mapSettings = null;
            Connect connectLocal = null;
            SettingsBaseCollection settingsBases = null;
            // Always reads the domain from ServiceContext.Current, not from filterBase.
            int domainId = ServiceContext.Current.DomainId;
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // The text keeps @SELECT, @FROM and @WHERE markers. It is passed to
                    // SqlQueryService.CompleteQuery with the table name and the Id key column
                    // before ExecuteReader runs.
                    string query = @"@SELECT
                                                    PV.MapDomainSettings.Id,
                                                    PV.MapDomainSettings.SpatialReferenceSystemId
                                               @FROM
                                                    PV.MapDomainSettings
                                               @WHERE
                                                    PV.MapDomainSettings.DomainId = @DomainId
                                                    AND
                                                    PV.MapDomainSettings.ThirdId IS NULL ; ";

                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                         
                        // Only for a domain-level filter, resets the sync context's last added or
                        // last updated entity id to the empty Guid string, according to
                        // syncAction. Other actions leave both ids as they were.
                        if (filterBase.FilterInfoLevels == FilterInfoLevels.DomainLevel)
                        {
                            if(syncAction == SyncAction.Add)
                                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();

                            if (syncAction == SyncAction.Update)
                                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
                        }

                        SqlQueryService.CompleteQuery(command, "PV.MapDomainSettings", "Id");

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Created only once the reader opens, so no matching row gives an
                            // empty collection, while an SqlException gives null.
                            settingsBases = new SettingsBaseCollection();

                            while (reader.Read())
                            {
                                mapSettings = new MapDomainSettings();

                                // The id is read through SyncSqlQueryService.GetEntityId, unlike
                                // the plain Guid read in LoadDataBaseSettings.
                                mapSettings.SettingsId = SyncSqlQueryService.GetEntityId<Guid>(reader, "Id");
                                mapSettings.SpatialRefSystemId = SqlQueryService.GetIntFromDataReader(reader, "SpatialReferenceSystemId");

                                settingsBases.Add(mapSettings);
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                        transaction.Complete();
                }
                catch (SqlException ex)
                {
                    SqlDataExceptionHandlerMapSettings handler = new SqlDataExceptionHandlerMapSettings();
                    handler.Analyze(ex, businessResult);
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return settingsBases;
        }

        /// <summary>
        /// Save all clients levels Settings Helper
        /// </summary>
        /// <param name="settingsBases"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
        {
            // A null collection throws before any transaction or connection is opened.
            ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");
            businessResult = new BusinessResult();
            Connect connectLocal = null;
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {

                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // The Update and Add branches are exclusive. Any other SyncAction runs no
                    // statement, and the scope completes with nothing written.
                    if (syncAction == SyncAction.Update)
                    {
                        string query = "UPDATE PV.MapDomainSettings\r\n" +
                                    "                             SET PV.MapDomainSettings.SpatialReferenceSystemId = @SpatialReferenceSystemId\r\n" +
                                    "                             WHERE\r\n" +
                                    "                                PV.MapDomainSettings.DomainId = @DomainId \r\n" +
                                    "                                AND\r\n" +
                                    "                                PV.MapDomainSettings.ThirdId IS NULL ; ";

                        // foreach casts each element to MapDomainSettings and skips null ones.
                        // Every update targets the same domain-wide row, so the last item wins;
                        // items with 2154 then 4326 leave 4326.
                        foreach (MapDomainSettings item in settingsBases)
                        {
                            if (item != null)
                            {
                                try
                                {
                                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@SpatialReferenceSystemId", item.SpatialRefSystemId));

                                        // Attaches the current sync context for SyncConcept to the
                                        // command before it runs.
                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                        command.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException ex)
                                {
                                    // A failing item is recorded and the loop moves on. The
                                    // recorded violation still stops Complete, so the earlier
                                    // items roll back too.
                                    SqlDataExceptionHandlerMapSettings handler = new SqlDataExceptionHandlerMapSettings();
                                    handler.Analyze(ex, businessResult);
                                }
                            }
                        }
                    }
                    
                    if ( syncAction == SyncAction.Add)
                    {
                        // Inserts one row per item, each with the item's SettingsId, a NULL
                        // ThirdId and the @DomainId from CreateDomainIdParameter.
                        string query = "INSERT INTO PV.MapDomainSettings(\r\n" +
                                        "                                Id,\r\n" +
                                        "                                ThirdId,\r\n" +
                                        "                                DomainId,\r\n" +
                                        "                                SpatialReferenceSystemId)\r\n" +
                                        "                        VALUES(\r\n" +
                                        "                                @Id,\r\n" +
                                        "                                @ThirdId,\r\n" +
                                        "                                @DomainId,\r\n" +
                                        "                                @SpatialReferenceId);";

                        foreach (MapDomainSettings item in settingsBases)
                        {
                            if (item != null)
                            {
                                try
                                {
                                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                                    {
                                        command.Parameters.Clear();
                                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", item.SettingsId));
                                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@SpatialReferenceId", item.SpatialRefSystemId));

                                        SyncSqlQueryService.UseContextInQuery(SyncConcept, command);

                                        command.ExecuteNonQuery();
                                    }
                                }
                                catch (SqlException ex)
                                {
                                    SqlDataExceptionHandlerMapSettings handler = new SqlDataExceptionHandlerMapSettings();
                                    handler.Analyze(ex, businessResult);
                                }
                            }
                        }
                    }                    

                    // Any violation recorded by an item leaves the scope uncompleted.
                    if (!businessResult.HasViolations())
                        transaction.Complete();
                }
                catch (SqlException ex)
                {
                    SqlDataExceptionHandlerMapSettings handler = new SqlDataExceptionHandlerMapSettings();
                    handler.Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        #endregion Partie synchronisation des paramètres Dal

        /// <summary>
        /// Supprimer les settings 
        /// </summary>
        /// <param name="thirdIds"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Delegates to the base DeleteSettings, giving it the table name and the handler type
            // and forwarding the third ids and connection unchanged.
            DeleteSettings<MapSettings, SqlDataExceptionHandlerMapSettings>(
                                                                    thirdIds,
                                                                    "PV.MapDomainSettings",
                                                                    connect,
                                                                    businessResult);
        }

        /// <summary>
        /// Init le SRS du domaine
        /// </summary>
        #region InitDomainSpatialReferenceSystem

        public static void InitDomainSpatialReferenceSystem(Connect connect, BusinessResult businessResult)
        {
            // Inserts a domain-wide row with a server-made NEWID() and the managed country's
            // default id, looked up among the rows of @LanlavikDomainId. It does not look for an
            // existing row, so a second call adds another domain-wide row. LoadDataBaseSettings
            // would then keep whichever row it reads last.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect connectLocal = DalHelper.GetConnectLocal(connect);

                try
                {
                    string query = @"INSERT INTO PV.MapDomainSettings
				                                       (Id
				                                       ,ThirdId
				                                       ,DomainId
				                                       ,SpatialReferenceSystemId)
			                                     VALUES
				                                       (NEWID()
				                                       ,NULL
				                                       ,@DomainId
				                                       , (SELECT TOP 1 PV_System.ManagedCountry_SRS.SpatialReferenceSystemId 
	                                                             FROM PV_System.ManagedCountry_SRS
	                                                             WHERE PV_System.ManagedCountry_SRS.ManagedCountryId = @ManagedCountryId
	                                                             AND PV_System.ManagedCountry_SRS.IsDefaultValue = 1
	                                                             AND PV_System.ManagedCountry_SRS.DomainId = @LanlavikDomainId ))";


                    using (SqlCommand command = connectLocal.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        // The managed country lookup receives businessResult, and the IsSuccess
                        // check below decides whether the insert is kept.
                        int ManagedCountryId = FunctionManagerServerHelper.GetSolutionManagedCountryId(new FunctionManager(), businessResult);
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@ManagedCountryId", ManagedCountryId));
                        // The new row's @DomainId comes from CreateDomainIdParameter, while
                        // @LanlavikDomainId only filters the reference table.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        command.ExecuteNonQuery();
                    }

                    // The insert has already run inside the scope; without Complete it is rolled
                    // back when the scope is disposed.
                    if (businessResult.IsSuccess)
                        transaction.Complete();
                }
                catch (SqlException ex)
                {
                    // The error is recorded rather than thrown, so callers must check
                    // businessResult to learn the domain has no settings row.
                    SqlDataExceptionHandlerMapSettings handler = new SqlDataExceptionHandlerMapSettings();
                    handler.Analyze(ex, businessResult);
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        #endregion InitDomainSpatialReferenceSystem
    }
}
