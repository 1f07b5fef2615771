/*
 * Reads, writes and removes video settings for a domain, stored as a PV.VideoSettings row per
 * domain and optional third, plus PV.VideoData rows linked to it through VideoSettingsId.
 * LoadDataBaseSettings finds the settings row and has LoadVideoData fill the video list. When it
 * loads at a non-third level and no third-level settings exist yet, it hands the result to
 * CheckRight, which may mark the videos as already played and saves a third-level copy through
 * SaveDataBaseSettings. SaveDataBaseSettings either inserts a new settings row or clears the video
 * rows of the existing one, then AddVideoDatas inserts the list again, while Delete removes video
 * rows before their settings rows. Each method that runs SQL works inside its own TransactionScope
 * on a connection from DalHelper, turns a SqlException into errors on its BusinessResult, and
 * completes the scope only when that result is successful.
 */
namespace Lanlavik.PV.Core.Settings
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Progiciel.ServiceModel;
    using Microsoft.Data.SqlClient;
    using System;
    using System.Collections.Generic;
    using System.Transactions;

    /// <summary>
    /// DalService gérant les paramètres de saisie liées aux vidéos.
    /// </summary>
    internal class VideoSettingsDalService : SettingsBaseDalService
    {
        /// <summary>
        /// Charge les paramètres de la base de données.
        /// </summary>
        /// <param name="level">Niveau pour lequel on charge les paramètres. Eventuellement avec le ThirdId correspondant si c'est le niveau Tiers.</param>
        /// <param name="thirdId">Id du tiers si on souhaite charger des paramètres pour ce tiers.</param>
        /// <param name="domainId">Id du domaine.</param>
        /// <param name="connect">La connexion.</param>
        /// <param name="businessResult">Le résultat de l'opération.</param>
        /// <returns>Les paramètres souhaités.</returns>
        public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, Connect connect, out BusinessResult businessResult)
        {
            // thirdId is not checked because null is meaningful here: it selects the domain-level
            // row whose ThirdId is NULL.
            ParameterHelper.CheckNullParameter(level, "level");
            ParameterHelper.CheckNullParameter(domainId, "domainId");

            // businessResult gathers errors from every step, settingsBusinessResult carries the
            // VideoSettings whose Value is returned, and fallbackBusinessResult receives the
            // outcome of the third-level existence check.
            businessResult = new BusinessResult();

            BusinessResult fallbackBusinessResult = new BusinessResult();
            BusinessResult<VideoSettings> settingsBusinessResult = new BusinessResult<VideoSettings>();

            Connect connectionLocal = null;
            SqlCommand command;
            Guid videoSettingsId = Guid.Empty;
            string sqlCommand;

            // The scope option is derived from the caller's connect; the scope is completed
            // further down only when businessResult is successful, and disposing it without
            // completion rolls the work back.
            using (TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    // Every command in this method uses this connection, and DisposeConnectLocal
                    // in the finally block is given both it and the caller's connect.
                    connectionLocal = DalHelper.GetConnectLocal(connect);

                    try
                    {
                        sqlCommand = @"SELECT PV.VideoSettings.Id    
                                      		FROM PV.VideoSettings
				                            WHERE PV.VideoSettings.DomainId = @DomainId";
                        // The third filter applies only when level is Third and a thirdId is
                        // given; a Third level with a null thirdId falls back to the domain-level
                        // row, as do all other levels.
                        if (level == PVContextLevel.Third && thirdId != null)
                        {
                            sqlCommand += " AND PV.VideoSettings.ThirdId = @ThirdId";
                        }
                        else
                        {
                            sqlCommand += " AND PV.VideoSettings.ThirdId IS NULL;";
                        }

                        using (command = connectionLocal.CreateSqlCommand(sqlCommand))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            // @ThirdId is added in both cases, though the IS NULL form of the
                            // query does not reference it.
                            command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));

                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                // If several rows match, the loop keeps the Id of the last one
                                // read; with no row, videoSettingsId stays Guid.Empty and no video
                                // data is loaded.
                                while (dataReader.Read())
                                {
                                    videoSettingsId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                }
                            }
                        }

                        // With no row found, settingsBusinessResult keeps the fresh result created
                        // at the top, and its Value, which this method never sets, is what gets
                        // returned.
                        if (videoSettingsId != Guid.Empty)
                        {
                            settingsBusinessResult = this.LoadVideoData(domainId, videoSettingsId, connectionLocal);
                            businessResult.Merge(settingsBusinessResult);
                            if (!businessResult.IsSuccess)
                            {
                                return null;
                            }

                            // The Id is set after LoadVideoData because that method builds a fresh
                            // VideoSettings without it. If LoadVideoData reported an error, the
                            // method has already returned null above.
                            settingsBusinessResult.Value.Id = videoSettingsId;
                        }

                        // Condition order matters: ContextLevelAlreadyHasSettings runs only for a
                        // non-third level whose settings were found, so otherwise
                        // fallbackBusinessResult stays the empty result created above. Example:
                        // domain settings exist and the current third has none, so a third-level
                        // copy is stored for that third.
                        if (level != PVContextLevel.Third && videoSettingsId != Guid.Empty && !this.ContextLevelAlreadyHasSettings(PVContextLevel.Third, "PV.VideoSettings", out fallbackBusinessResult))
                        {
                            businessResult.Merge(fallbackBusinessResult);
                            // CheckRight gets the loaded VideoSettings, may change its videos in
                            // place and saves it at Third level for the current third, using
                            // ServiceContext.Current.DomainId rather than the domainId argument;
                            // its result replaces settingsBusinessResult, so the returned Value is
                            // that same object.
                            settingsBusinessResult = this.CheckRight(PVContextLevel.Third, PVContextService.GetCurrentThird(connectionLocal, fallbackBusinessResult), ServiceContext.Current.DomainId, settingsBusinessResult.Value, connectionLocal);
                            businessResult.Merge(settingsBusinessResult);
                        }

                        businessResult.Merge(fallbackBusinessResult);
                    }
                    catch (SqlException sqlException)
                    {
                        // A SqlException is analysed into businessResult and the method returns
                        // null; the finally block still releases the connection, and the scope is
                        // left uncompleted.
                        var oSqlDataExceptionHandler = new Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<VideoSettings>();
                        oSqlDataExceptionHandler.Analyze(sqlException, businessResult);
                        return null;
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectionLocal, connect);
                    }

                    // Reached only when no SqlException occurred; an error merged from any earlier
                    // step still leaves the scope uncompleted.
                    if (businessResult.IsSuccess)
                    {
                        scope.Complete();
                    }
                }
                finally
                {
                    scope?.Dispose();
                }
            }

            return settingsBusinessResult.Value;
        }

        /// <summary>
        /// Sauvegarde les paramètres dans la base.
        /// </summary>
        /// <param name="level">Niveau auquel on sauvegarde les paramètres.</param>
        /// <param name="thirdId">Id du tiers.</param>
        /// <param name="domainId">Id du domaine.</param>
        /// <param name="settings">Paramètres à sauvegarder.</param>
        /// <param name="connect">Connexion.</param>
        /// <param name="businessResult">Résultat du traitement.</param>
        public override void SaveDataBaseSettings(Lanlavik.PV.Common.Settings.PVContextLevel level, Guid? thirdId, int domainId, Lanlavik.PV.Common.Settings.SettingsBase settings, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // The cast throws InvalidCastException when settings is not a VideoSettings, so
            // callers must pass the video settings type.
            VideoSettings videoSettings = (VideoSettings)settings;
            Connect connectionLocal = null;
            string sqlCommand = string.Empty;
            SqlCommand command;

            using (TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectionLocal = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        // The insert sets only Id, ThirdId and DomainId; the videos themselves go
                        // to PV.VideoData through AddVideoDatas afterwards.
                        sqlCommand = @"  -- Insertion de la préférence en elle-même.
                                            INSERT INTO PV.VideoSettings 
                                            (PV.VideoSettings.Id
                                            , PV.VideoSettings.ThirdId
                                            , PV.VideoSettings.DomainId)
                                            VALUES 
                                            (@Id
                                            , @ThirdId
                                            , @DomainId);";

                        BusinessResult containContextSettingsBusinessResult;
                        // The answer chooses between creating the settings row and replacing the
                        // video rows of an existing one; its result is merged, but a failure there
                        // does not stop the save.
                        bool alreadyHasSettings = this.ContextLevelAlreadyHasSettings(level, "PV.VideoSettings", out containContextSettingsBusinessResult);
                        businessResult.Merge(containContextSettingsBusinessResult);

                        if (!alreadyHasSettings)
                        {
                            // A new row takes its Id from SettingsId, and that Id then becomes the
                            // VideoSettingsId of every inserted video.
                            videoSettings.Id = videoSettings.SettingsId;

                            using (command = connectionLocal.CreateSqlCommand(sqlCommand))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", videoSettings.Id));
                                // A null thirdId stores a NULL ThirdId, which is the domain-level
                                // row that LoadDataBaseSettings reads for non-third levels.
                                command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                                command.ExecuteNonQuery();
                            }
                        }
                        else
                        {                            
                            // When settings already exist, the old VideoData rows of that third
                            // are removed before the new list is inserted, which turns the save
                            // into a replace. With a null thirdId the rows of the domain-level
                            // settings are removed instead.
                            if(thirdId != null)
                            {
                                businessResult.Merge(DeleteVideoData(thirdId.Value, connectionLocal));                                
                            }
                            else
                            {
                                using (command = connectionLocal.CreateSqlCommand(@" DELETE PV.VideoData
                                  WHERE PV.VideoData.DomainId = @DomainId
                                  AND PV.VideoData.VideoSettingsId IN 
                                        (SELECT PV.VideoSettings.Id
                                         FROM PV.VideoSettings 
                                         WHERE PV.VideoSettings.DomainId = @DomainId
                                         AND PV.VideoSettings.ThirdId IS NULL);"))
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                                    command.ExecuteNonQuery();
                                }
                            }
                        }

                        // In the existing-settings branch videoSettings.Id is not reassigned, so
                        // the caller must pass the Id of the stored row for the new video rows to
                        // link to it.
                        businessResult.Merge(AddVideoDatas(domainId, videoSettings.VideoDatas, videoSettings.Id, connectionLocal));
                    }
                    catch (SqlException sqlException)
                    {
                        // Unlike LoadDataBaseSettings, a SqlException here does not return early;
                        // the error recorded in businessResult keeps the scope from completing.
                        var oSqlDataExceptionHandler = new Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<VideoSettings>();
                        oSqlDataExceptionHandler.Analyze(sqlException, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectionLocal, connect);
                    }

                    if (businessResult.IsSuccess)
                    {
                        scope.Complete();
                    }
                }
                finally
                {
                    scope?.Dispose();
                }
            }
        }

        /// <summary>
        /// Supprime les paramètres de vidéos lorsque l'on souhaite revenir sur les paramètres de type Companie.
        /// </summary>
        /// <param name="thirdIds">Liste des ids de thirds pour lesquels on souhaite supprimer les paramètres. Cela correspond aux tiers du même domaine de la companie.</param>
        /// <param name="connect">Classe permettant de gérer l'ensemble des transactions avec la BDD.</param>
        /// <param name="businessResult">Objet métier standard retourné par toutes les méthodes de la couche DALT.</param>
        public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
        {
            // All three arguments are checked for null; an empty thirdIds list runs no per-third
            // video delete, and the settings delete then matches nothing.
            ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");
            ParameterHelper.CheckNullParameter(connect, "connect");

            Connect connectionLocal = null;
            string sqlCommand;
            SqlCommand command;
            BusinessResult deleteResult = null;

            using (TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectionLocal = DalHelper.GetConnectLocal(connect);

                    try
                    {
                        // Video rows go first because they are found through their VideoSettings
                        // rows by a subquery; deleting the settings rows first would leave those
                        // video rows unmatched.
                        deleteResult = this.DeleteVideoDatas(thirdIds, connectionLocal);
                        // A failed video delete is merged, but the settings delete still runs; the
                        // failed result only keeps the scope from completing.
                        businessResult.Merge(deleteResult);

                        sqlCommand = @" DELETE PV.VideoSettings 
                                  WHERE PV.VideoSettings.DomainId = @DomainId
                                  AND PV.VideoSettings.ThirdId IN (Select id FROM @thirdIds);";

                        using (command = connectionLocal.CreateSqlCommand(sqlCommand))
                        {
                            command.Parameters.Clear();
                            // The domain comes from CreateDomainIdParameter rather than an
                            // argument, and the third ids go in as one table parameter, so a
                            // single statement removes all the settings rows.
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

                            command.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        var oSqlDataExceptionHandler = new Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<VideoSettings>();
                        oSqlDataExceptionHandler.Analyze(sqlException, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectionLocal, connect);
                    }

                    if (businessResult.IsSuccess)
                    {
                        scope.Complete();
                    }
                }
                finally
                {
                    scope?.Dispose();
                }
            }
        }

        /// <summary>
        /// Charge les paramètres des vidéos de la base de donnée.
        /// </summary>
        /// <param name="domainId">Id du domaine.</param>
        /// <param name="videoSettingsId">Id des paramètres VideoSettings.</param>
        /// <param name="connect">La connexion.</param> 
        private BusinessResult<VideoSettings> LoadVideoData(int domainId, Guid videoSettingsId, Connect connect)
        {
            // The result always holds a new VideoSettings whose Id is left unset;
            // LoadDataBaseSettings assigns it afterwards.
            BusinessResult<VideoSettings> oBusinessResult = new BusinessResult<VideoSettings>();
            oBusinessResult.Value = new VideoSettings();

            Connect connectionLocal = null;
            SqlCommand command;
            string sqlCommand;

            using (TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectionLocal = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        sqlCommand = @"SELECT PV.VideoData.Id
                                                 , PV.VideoData.FileName
                                                 , PV.VideoData.IsAlreadyPlayed
                                                 , PV.VideoData.Code   
                                      		FROM PV.VideoData  
				                            WHERE PV.VideoData.DomainId = @DomainId 
                                            AND PV.VideoData.VideoSettingsId = @VideoSettingsId;";

                        using (command = connectionLocal.CreateSqlCommand(sqlCommand))
                        {
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VideoSettingsId", videoSettingsId));

                            // The list is created before reading, so settings without video rows
                            // give an empty list rather than a null one.
                            oBusinessResult.Value.VideoDatas = new List<VideoData>();
                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    VideoData videoData = new VideoData();
                                    videoData.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                    videoData.FileName = SqlQueryService.GetStringFromDataReader(dataReader, "FileName");
                                    // IsAlreadyPlayed is stored as a short and read back as bool;
                                    // Code is stored as text, which AddVideoDatas writes with
                                    // StringValueOf, and is turned back into VideoCode by
                                    // EnumHelperPV.EnumValueOf.
                                    videoData.IsAlreadyPlayed = SqlQueryService.GetShortAsBoolFromDataReader(dataReader, "IsAlreadyPlayed");
                                    videoData.Code = EnumHelperPV.EnumValueOf<VideoCode>(SqlQueryService.GetStringFromDataReader(dataReader, "Code"));
                                    oBusinessResult.Value.VideoDatas.Add(videoData);
                                }
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        var oSqlDataExceptionHandler = new Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<VideoSettings>();
                        oSqlDataExceptionHandler.Analyze(sqlException, oBusinessResult);
                        // On a SqlException the caller receives the failed result.
                        return oBusinessResult;
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectionLocal, connect);
                    }

                    if (oBusinessResult.IsSuccess)
                    {
                        scope.Complete();
                    }
                }
                finally
                {
                    scope?.Dispose();
                }
            }

            return oBusinessResult;
        }

        /// <summary>
        /// Ajoute les videoDatas.
        /// </summary>
        /// <param name="dommainId">Id du domaine.</param>
        /// <param name="videoDatas">Liste de vidéoDatas.</param>
        /// <param name="videoSettingsId">Id du VideoSettings auquels sont liées les videoDatas.</param>
        /// <param name="connect">La connexion.</param>
        private BusinessResult AddVideoDatas(int dommainId, List<VideoData> videoDatas, Guid videoSettingsId, Connect connect)
        {
            // An empty videoDatas list runs no insert, so the result carries no SQL error.
            BusinessResult businessResult = new BusinessResult();
            Connect connectionLocal = null;
            string sqlCommand;
            SqlCommand command;

            using (TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectionLocal = DalHelper.GetConnectLocal(connect);
                    try
                    {
                        sqlCommand = @" INSERT INTO PV.VideoData 
                                            ( PV.VideoData.Id
                                            , PV.VideoData.DomainId
                                            , PV.VideoData.VideoSettingsId
                                            , PV.VideoData.FileName
                                            , PV.VideoData.IsAlreadyPlayed
                                            , PV.VideoData.Code)
                                            VALUES
                                            ( @Id
                                            , @DomainId
                                            , @VideoSettingsId
                                            , @FileName
                                            , @IsAlreadyPlayed
                                            , @Code);";

                        // Each video gets its own command; a SqlException ends the loop midway,
                        // and the failed result keeps the scope from completing, so this scope
                        // commits none of the partial inserts.
                        foreach (VideoData videoData in videoDatas)
                        {
                            using (command = connectionLocal.CreateSqlCommand(sqlCommand))
                            {
                                command.Parameters.Clear();
                                // Each row gets a new Guid and videoData.Id is not written, so
                                // stored video ids change on every save.
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", Guid.NewGuid()));
                                command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", dommainId));
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VideoSettingsId", videoSettingsId));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@FileName", videoData.FileName));
                                command.Parameters.Add(SqlQueryService.CreateShortWithBoolParameter("@IsAlreadyPlayed", videoData.IsAlreadyPlayed));
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", videoData.Code.StringValueOf()));
                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        var oSqlDataExceptionHandler = new Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<VideoSettings>();
                        oSqlDataExceptionHandler.Analyze(sqlException, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectionLocal, connect);
                    }

                    if (businessResult.IsSuccess)
                    {
                        scope.Complete();
                    }
                }
                finally
                {
                    scope?.Dispose();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Supprime les paramètres de vidéos pour un tiers.
        /// </summary>
        /// <param name="thirdId">Id du tiers.</param>
        /// <param name="connect">La connexion.</param>
        private BusinessResult DeleteVideoData(Guid thirdId, Connect connect)
        {
            // Wraps a single third in a list so the delete goes through DeleteVideoDatas and its
            // transaction handling.
            List<Guid> thirdIds = new List<Guid>();
            thirdIds.Add(thirdId);
            return this.DeleteVideoDatas(thirdIds, connect);
        }

        /// <summary>
        /// Supprime les paramètres de vidéos d'une liste de tiers.
        /// </summary>
        /// <param name="thirdIds">Tiers ciblés par la suppression.</param>
        /// <param name="connect">La connexion.</param>
        private BusinessResult DeleteVideoDatas(List<Guid> thirdIds, Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();
            Connect connectionLocal = null;
            string sqlCommand;
            SqlCommand command;

            using (TransactionScope scope = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    try
                    {
                        // Here the connection is obtained inside the inner try, so a SqlException
                        // while getting it is also recorded in businessResult.
                        connectionLocal = DalHelper.GetConnectLocal(connect);

                        // Only video rows are removed and the VideoSettings rows of the thirds
                        // remain, which SaveDataBaseSettings relies on when it replaces the list
                        // of an existing row.
                        sqlCommand = @" DELETE PV.VideoData
                                  WHERE PV.VideoData.DomainId = @DomainId
                                  AND PV.VideoData.VideoSettingsId IN 
                                        (SELECT PV.VideoSettings.Id
                                         FROM PV.VideoSettings 
                                         WHERE PV.VideoSettings.DomainId = @DomainId
                                         AND PV.VideoSettings.ThirdId = @thirdId);";

                        // One DELETE runs per third; an empty list issues none.
                        foreach (Guid thirdId in thirdIds)
                        {
                            using (command = connectionLocal.CreateSqlCommand(sqlCommand))
                            {
                                command.Parameters.Clear();
                                // The domain from CreateDomainIdParameter filters both the video
                                // rows and the settings subquery.
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@thirdId", thirdId));

                                command.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        var oSqlDataExceptionHandler = new Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<VideoSettings>();
                        oSqlDataExceptionHandler.Analyze(sqlException, businessResult);
                    }
                    finally
                    {
                        DalHelper.DisposeConnectLocal(connectionLocal, connect);
                    }

                    if (businessResult.IsSuccess)
                    {
                        scope.Complete();
                    }
                }
                finally
                {
                    scope?.Dispose();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Contrôle si l'utilisateur à les droits admnistrateurs ou non.
        /// S'il n'a pas les droits on force les videoDatas à "IsAlreadyPlayed" = true dans tous les cas et on sauvegarde les modifications faites.
        /// </summary>
        /// <param name="level">Niveau auquel on sauvegarde les IsAlreadyPlayed. => tout le temps Third.</param>
        /// <param name="thirdId">Id du tiers.</param>
        /// <param name="domainId">Id du domaine.</param>
        /// <param name="videoSettings">Paramètres à sauvegarder.</param>
        /// <param name="connect">Connexion.</param>
        private BusinessResult<VideoSettings> CheckRight(PVContextLevel level, Guid? thirdId, int domainId, VideoSettings videoSettings, Connect connect)
        {
            BusinessResult<VideoSettings> settingsBusinessResult = new BusinessResult<VideoSettings>();
            BusinessResult rightBusinessResult = new BusinessResult();
            // The current user's third user kind, read through FunctionManager on the given
            // connection, decides whether the videos are changed.
            ThirdUserKind right = new Lanlavik.Rights.FunctionManager().GetUserThirdUserKind(connect, rightBusinessResult);

            // Every kind other than Administrator gets all videos marked as played, on the object
            // passed in. Example: with two videos, one played and one not, a non-administrator
            // ends with both true, and they are saved that way.
            if (right != ThirdUserKind.Administrator)
            {
                foreach (VideoData videoData in videoSettings.VideoDatas)
                {
                    videoData.IsAlreadyPlayed = true;
                }
            }

            // The settings are saved at the requested level whatever the user kind, so for an
            // administrator the copy is stored with the videos unchanged.
            this.SaveDataBaseSettings(level, thirdId, domainId, videoSettings, connect, out rightBusinessResult);
            settingsBusinessResult.Merge(rightBusinessResult);
            // Value is the same object that was passed in, so the caller of LoadDataBaseSettings
            // returns the modified settings.
            settingsBusinessResult.Value = videoSettings;

            return settingsBusinessResult;
        }
    }
}
