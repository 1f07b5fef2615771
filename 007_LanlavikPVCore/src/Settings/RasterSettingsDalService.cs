/*
 * Loads and saves raster import settings (a directory path and a raster file format) in
 * PV.RasterSettings for a domain, either domain-wide where ThirdId is NULL or for one third party.
 * Per-third-party deletion goes through the base class. The taskId overloads record a task Guid on
 * the instance before deferring to the base LoadSettings and SaveSettings. That Guid is read only
 * by the INSERT in SaveDataBaseSettings, where it becomes ImportRasterId. Each database method
 * opens a TransactionScope, borrows a local connection from DalHelper and releases it in a finally
 * block, and it turns SQL errors into entries of the out BusinessResult.
 */
using System;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import.Raster;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient; 
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Réprésente une implémentation de SettingsBaseDalService 
    /// pour les Settings de la famille Raster. Permet de charger/enregistrer 
    /// les paramétres de Raster depuis la base
    /// </summary>    
    public class RasterSettingsDalService : SettingsBaseDalService
    {
        public SettingsBase LoadSettings(PVContextLevel level, Guid taskId, Connect connect, out BusinessResult businessResult)
        {
            // The task id has to be stored before delegating because the base call takes no
            // parameter for it, and it stays on the instance after the call returns.
            this._taskId = taskId;
            return base.LoadSettings(level, connect, out businessResult);
        }
       
        public void SaveSettings(SettingsBase settings, PVContextLevel level, Guid taskId, out BusinessResult businessResult)
        {
            // The field set here is what the INSERT in SaveDataBaseSettings writes to
            // ImportRasterId.
            this._taskId = taskId;
            base.SaveSettings(settings, level, out businessResult);
        }

        /// <summary>
        /// Starts as Guid.Empty, so an insert reached without going through a taskId overload
        /// stores Guid.Empty as ImportRasterId.
        /// </summary>
        private Guid _taskId = Guid.Empty;

        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            RasterSettings settings = null;

            Connect connectLocal = null;

            // The scope option is derived from the caller's connect by DalHelper, which decides
            // how this read relates to any surrounding transaction.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    string request = @"SELECT Id as Id,
                                          DirectoryPath as DirectoryPath,
                                          RasterExtension as RasterExtension                                          
                                      FROM PV.RasterSettings
                                    WHERE DomainId = @DomainId";
                    // Third-party rows are read only for the Exploitation level with a thirdId;
                    // every other case reads the domain-wide row with ThirdId IS NULL.
                    if (level == PVContextLevel.Exploitation && thirdId.HasValue)
                    {
                        request += @" AND ThirdId = @ThirdId";
                    }
                    else
                    {
                        request += " AND ThirdId IS NULL;";
                    }
                    using (SqlCommand cmd = connectLocal.CreateSqlCommand(request))
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));

                        if (level == PVContextLevel.Exploitation && thirdId.HasValue)
                        {
                            // This is added under the same condition as the SQL filter, so the
                            // parameter exists exactly when the query references it.
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                        }
                        
                        using (SqlDataReader dataReader = cmd.ExecuteReader())
                        {
                            // Each row replaces settings, so the last matching row wins; if
                            // nothing matches, the method returns null with no violations
                            // recorded.
                            while (dataReader.Read())
                            {
                                settings = new RasterSettings();
                                settings.SettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                settings.DirectoryPath = SqlQueryService.GetStringFromDataReader(dataReader, "DirectoryPath");
                                // RasterExtension is stored as the integer value of
                                // RasterFileFormat and cast back here, mirroring the int written
                                // on save.
                                settings.RasterExtension = (RasterFileFormat)SqlQueryService.GetIntFromDataReader(dataReader, "RasterExtension");
                            }
                        }
                    }
                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    // On a SQL error, the exception is analysed into businessResult and null is
                    // returned; leaving the using block without Complete rolls back the
                    // TransactionScope, and finally still releases the local connection.
                    new SqlDataExceptionHandlerMapSettings().Analyze(sqlException, businessResult);
                    return null;
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return settings;
        }

        public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            RasterSettings rasterSettings = (RasterSettings)settings;

            string directoryPath = rasterSettings.DirectoryPath;

            // Paths of 200 characters or more are cut to their first 200 characters and then back
            // to the last backslash, keeping whole directory names. For example, a 230-character
            // path whose last backslash within the first 200 sits at index 185 is stored as its
            // first 185 characters, without that backslash.
            if (directoryPath.Length >= 200)
            {
                directoryPath = directoryPath.Substring(0, 200);
                directoryPath = directoryPath.Remove(directoryPath.LastIndexOf('\\'));
            }

            Connect connectLocal = null;

            int countUpdate = 0;

            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                connectLocal = DalHelper.GetConnectLocal(connect);
                try
                {
                    string request = @"UPDATE PV.RasterSettings
                                                SET DirectoryPath = @DirectoryPath,
                                                    RasterExtension = @RasterExtension
                                                WHERE DomainId = @DomainId "; 

                    // The row to update is chosen from thirdId alone: null targets the domain-wide
                    // row (ThirdId IS NULL), and a value targets that third party's row.
                    if (!thirdId.HasValue)
                    {
                        request += " AND ThirdId IS NULL;";
                    }
                    else
                    {
                        request += " AND ThirdId = @ThirdId;";
                    }

                    using (SqlCommand cmd = connectLocal.CreateSqlCommand(request))
                    {
                        cmd.Parameters.Clear();
                        // @ThirdId is added in both branches, even though the IS NULL form of the
                        // query does not reference it.
                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId",thirdId));
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@DirectoryPath", directoryPath, false));
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@RasterExtension", (int)rasterSettings.RasterExtension));
                        
                        // A SQL error from the UPDATE is recorded but not rethrown, which leaves
                        // countUpdate at 0, so the INSERT below is still attempted.
                        try
                        {
                            countUpdate = cmd.ExecuteNonQuery();
                        }
                        catch (SqlException sqlException)
                        {
                            new SqlDataExceptionHandlerMapSettings().Analyze(sqlException, businessResult);                             
                        }
                    }

                    // No updated row is taken to mean none exists yet for this domain and third
                    // party, so one is inserted with the caller's SettingsId as Id and the stored
                    // task id as ImportRasterId.
                    if (countUpdate == 0)
                    {
                        request = @"INSERT INTO PV.RasterSettings(Id,ThirdId,DomainId,ImportRasterId,DirectoryPath,RasterExtension)
                                        VALUES(@Id,@ThirdId,@DomainId,@TaskId,@DirectoryPath,@RasterExtension);";
                        using (SqlCommand cmd = connectLocal.CreateSqlCommand(request))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", rasterSettings.SettingsId));
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@DirectoryPath", directoryPath, false));
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@RasterExtension",
                                                                                  (int)rasterSettings.RasterExtension));
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@TaskId",_taskId));

                            try
                            {
                                cmd.ExecuteNonQuery();
                            }
                            catch (SqlException sqlException)
                            {
                                new SqlDataExceptionHandlerMapSettings().Analyze(sqlException, businessResult);                                
                            }
                        }
                    }
                    // Both statements share the scope, so any violation recorded by either one
                    // skips Complete, and disposing the scope then rolls back the UPDATE or
                    // INSERT.
                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
                catch (SqlException sqlException)
                {
                    new SqlDataExceptionHandlerMapSettings().Analyze(sqlException, businessResult);
                }
                finally
                {
                    // This runs on success and failure alike, so the connection obtained from
                    // DalHelper is handed back in every case.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // Deletion for the given third parties is done by the base class against
            // PV.RasterSettings, with MapSettings and the map-settings exception handler as type
            // arguments.
            base.DeleteSettings<MapSettings, SqlDataExceptionHandlerMapSettings>(thirdIds, "PV.RasterSettings", connect, businessResult);
        }

    }
}
