/*
 * Reads and writes the PV.ExchangeExportSettings rows, which hold four short flags (IsFarmstar,
 * IsAirinov, IsAbelio, IsWanaka) per domain, either for one third or for the whole domain where
 * ThirdId is NULL. LoadDataBaseSettings and SaveDataBaseSettings serve a single row, the save as
 * an update followed by an insert when nothing was updated. Delete, LoadAllClientLevelsSettings
 * and SaveAllClientLevelsSettings serve synchronisation and depend on the sync action and context
 * held by SyncSqlQueryService. Each method opens a DataAccessSession bound to a BusinessResult and
 * calls Complete only when that result reports success or no violations.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;

using System;
using System.Collections.Generic;

using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
namespace Lanlavik.PV.Core.Settings
{
  /// <summary>
  /// Overrides the settings data-access hooks of SettingsBaseDalService for exchange export
  /// settings; it holds no fields, so each call works only from its arguments, the given connection
  /// and ambient context.
  /// </summary>
  public class ExchangeSettingsDalService : SettingsBaseDalService
  {
    /// <summary>
    /// Returns the settings row for the domain, scoped to the given third only when level is
    /// ThirdLevel and thirdId has a value; every other combination, including ThirdLevel with a
    /// null thirdId, reads the domain-wide row whose ThirdId is NULL.
    /// </summary>
    public override BusinessResult<SettingsBase> LoadDataBaseSettings(PVContextLevel level, object param, Guid? thirdId, int domainId, Connect connect)
    {
      BusinessResult<SettingsBase> businessResult = new BusinessResult<SettingsBase>();

      string stringQuery;
      ExchangeExportSettings settings = null;

      using (var dac = new DataAccessSession<SqlDataExceptionHandler<ExchangeExportSettings>>(connect, businessResult))
      {


        stringQuery = @"  SELECT
                                                    PV.ExchangeExportSettings.Id,
                                                    PV.ExchangeExportSettings.ThirdId,
                                                    PV.ExchangeExportSettings.IsFarmstar,
                                                    PV.ExchangeExportSettings.IsAirinov,
                                                    PV.ExchangeExportSettings.IsAbelio,
                                                    PV.ExchangeExportSettings.IsWanaka
                                            FROM
                                                    PV.ExchangeExportSettings
                                            WHERE
                                                    PV.ExchangeExportSettings.DomainId = @DomainId ";
        // This condition must match the one guarding the @ThirdId parameter below, or the query
        // would name a parameter that was never set.
        if (level == PVContextLevel.ThirdLevel && thirdId != null)
        {
          stringQuery += " AND PV.ExchangeExportSettings.ThirdId = @ThirdId;";
        }
        else
        {
          stringQuery += " AND PV.ExchangeExportSettings.ThirdId IS NULL;";
        }

        using (var dataAccessCommand = dac.CreateSqlCommand(stringQuery))
        {
          dataAccessCommand.Parameters.Clear();
          dataAccessCommand.SetParam("@DomainId", domainId);
          if (level == PVContextLevel.ThirdLevel && thirdId != null)
          {
            dataAccessCommand.SetParam("@ThirdId", thirdId.Value);
          }

          using (var dataAccessReaderResult = dataAccessCommand.ExecuteReader())
          {
            // Each row read replaces settings, so if several rows share the domain and third the
            // last one read is returned; with no rows settings stays null.
            while (dataAccessReaderResult.Read())
            {
              settings = new ExchangeExportSettings();
              settings.SettingsId = dataAccessReaderResult.GetGuidValue("Id");
              // A NULL flag column is read as 0, so a row whose IsFarmstar is NULL yields
              // IsFarmstar = 0 instead of a failed read.
              settings.IsFarmstar = dataAccessReaderResult.GetNullableValue<short>("IsFarmstar") != null ? dataAccessReaderResult.GetValue<short>("IsFarmstar") : (short)0;
              settings.IsAirinov = dataAccessReaderResult.GetNullableValue<short>("IsAirinov") != null ? dataAccessReaderResult.GetValue<short>("IsAirinov") : (short)0;
              settings.IsAbelio = dataAccessReaderResult.GetNullableValue<short>("IsAbelio") != null ? dataAccessReaderResult.GetValue<short>("IsAbelio") : (short)0;
              settings.IsWanaka = dataAccessReaderResult.GetNullableValue<short>("IsWanaka") != null ? dataAccessReaderResult.GetValue<short>("IsWanaka") : (short)0;
            }
          }
        }
        // Completion depends on IsSuccess here, whereas the save methods test HasViolations.
        if (businessResult.IsSuccess)
        {
          dac.Complete();
        }
      }

      // Value is assigned after the session is disposed, whether or not it succeeded, so a failed
      // load returns null or the last row built alongside the result's violations.
      businessResult.Value = settings;

      return businessResult;
    }

    /// <summary>
    /// Updates the row matching domain and third, and inserts a new one only when the update
    /// affected no rows. Unlike the load, the ThirdId scope depends only on whether thirdId is
    /// null, not on level. settings must be an ExchangeExportSettings, or the cast throws
    /// InvalidCastException.
    /// </summary>
    public override BusinessResult SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, int domainId, SettingsBase settings, Connect connect)
    {
      BusinessResult businessResult = new BusinessResult();

      ExchangeExportSettings settingsCasted = (ExchangeExportSettings)settings;

      int commandResult = 0;

      string stringQuery;

      using (var dac = new DataAccessSession<SqlDataExceptionHandler<ExchangeExportSettings>>(connect, businessResult))
      {
        stringQuery = @"    UPDATE
                                                            PV.ExchangeExportSettings
                                                    SET
                                                            PV.ExchangeExportSettings.IsFarmstar = @IsFarmstar,
                                                            PV.ExchangeExportSettings.IsAirinov = @IsAirinov,
							PV.ExchangeExportSettings.IsAbelio = @IsAbelio,
                                                            PV.ExchangeExportSettings.IsWanaka = @IsWanaka
                                                    WHERE
                                                            PV.ExchangeExportSettings.DomainId = @DomainId ";
        if (thirdId == null)
        {
          stringQuery += " AND PV.ExchangeExportSettings.ThirdId IS NULL;";
        }
        else
        {
          stringQuery += " AND PV.ExchangeExportSettings.ThirdId = @ThirdId;";
        }

        using (var dataAccessCommand = dac.CreateSqlCommand(stringQuery))
        {
          dataAccessCommand.SetParam("@DomainId", domainId);
          dataAccessCommand.SetParam("@ThirdId", thirdId);

          // The short flags are widened to int for binding, so their values are unchanged.
          dataAccessCommand.SetParam("@IsFarmstar", (int)settingsCasted.IsFarmstar);
          dataAccessCommand.SetParam("@IsAirinov", (int)settingsCasted.IsAirinov);
          dataAccessCommand.SetParam("@IsAbelio", (int)settingsCasted.IsAbelio);
          dataAccessCommand.SetParam("@IsWanaka", (int)settingsCasted.IsWanaka);

          commandResult = dataAccessCommand.ExecuteNonQuery().CommandResult;
        }
        // Zero affected rows means no row exists yet for this domain and third, so the insert
        // creates it with SettingsId as its Id.
        if (commandResult == 0)
        {

          stringQuery = @"    INSERT INTO PV.ExchangeExportSettings(Id, ThirdId, DomainId, IsFarmstar, IsAirinov, IsAbelio, IsWanaka)
                                        			    VALUES(@Id, @ThirdId, @DomainId, @IsFarmstar, @IsAirinov, @IsAbelio, @IsWanaka);";

          using (var dataAccessCommand = dac.CreateSqlCommand(stringQuery))
          {
            dataAccessCommand.SetParam("@Id", settings.SettingsId);
            dataAccessCommand.SetParam("@DomainId", domainId);
            dataAccessCommand.SetParam("@ThirdId", thirdId);

            dataAccessCommand.SetParam("@IsFarmstar", (int)settingsCasted.IsFarmstar);
            dataAccessCommand.SetParam("@IsAirinov", (int)settingsCasted.IsAirinov);
            dataAccessCommand.SetParam("@IsAbelio", (int)settingsCasted.IsAbelio);
            dataAccessCommand.SetParam("@IsWanaka", (int)settingsCasted.IsWanaka);

            dataAccessCommand.ExecuteNonQuery();

          }
        }
        // Completion here depends on HasViolations, so it covers both the update and a possible
        // insert.
        if (!businessResult.HasViolations())
        {
          dac.Complete();
        }
      }
      return businessResult;
    }

    #region Synchronisation des paramètres

    /// <summary>
    /// Suppression des paramètres d'exports via la liste des clients donnée en paramètre
    /// </summary>
    public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
    {
      // A null businessResult is replaced by a local one, which then only decides whether the
      // session completes; the caller never sees it.
      if (businessResult == null)
      {
        businessResult = new BusinessResult();
      }

      String stringQuery;

      using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<ExchangeExportSettings>>(connect, businessResult))
      {
        // Deletes by third list within the domain; domain-wide rows with ThirdId NULL never match
        // IN, and an empty thirdIds list deletes nothing.
        stringQuery = @"DELETE
                                                        PV.ExchangeExportSettings
                                                WHERE
                                                        PV.ExchangeExportSettings.ThirdId IN (SELECT Id FROM @ThirdIds)
                                                    AND
                                                        PV.ExchangeExportSettings.DomainId = @DomainId ";
        using (var dataAccessCommand = dataAccessSession.CreateSqlCommand(stringQuery))
        {
          dataAccessCommand.Parameters.Clear();

          // The domain id comes from CreateDomainIdParameter, and the thirds travel as the
          // table-valued parameter @ThirdIds, which the subquery reads through its Id column.
          dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
          dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));

          dataAccessCommand.ExecuteNonQuery();
        }
        if (businessResult.IsSuccess)
        {
          dataAccessSession.Complete();
        }
      }
    }

    /// <summary>
    /// Récupère les paramètres de synchro du domaine
    /// </summary>
    public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Lanlavik.Progiciel.Data.Connect connect, out BusinessResult businessResult)
    {
      // filterBase must not be null; the sync check is then given whether the filter targets the
      // domain level.
      ParameterHelper.CheckNullParameter(filterBase, "filterBase");
      SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.LevelDomain);

      businessResult = new BusinessResult();

      SettingsBaseCollection collectionSettings = new SettingsBaseCollection();
      ExchangeExportSettings settings = null;
      Connect connectLocal = null;

      string stringQuery = string.Empty;

      // The domain comes from the ambient ServiceContext, not from a parameter.
      var domainId = ServiceContext.Current.DomainId;

      SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
      try
      {
        // connectLocal is obtained from connect here and passed together with connect to
        // DisposeConnectLocal in the finally block, also when an exception leaves early.
        connectLocal = DalHelper.GetConnectLocal(connect);

        using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerGroupPrintingSettings>(connectLocal, businessResult))
        {
          // Only domain-wide rows (ThirdId IS NULL) are selected; the text keeps @SELECT, @FROM
          // and @WHERE markers and goes through CompleteQuery with the table, the Id key column
          // and the filter before it is executed.
          stringQuery = @"@SELECT
                            PV.ExchangeExportSettings.Id,
                            PV.ExchangeExportSettings.ThirdId,
                            PV.ExchangeExportSettings.IsFarmstar,
                            PV.ExchangeExportSettings.IsAirinov,
                            PV.ExchangeExportSettings.IsAbelio,
                            PV.ExchangeExportSettings.IsWanaka
                        @FROM
                            PV.ExchangeExportSettings
                        @WHERE
                            PV.ExchangeExportSettings.DomainId = @DomainId
                            AND PV.ExchangeExportSettings.ThirdId IS NULL;";

          using (var dataAccessCommand = dataAccessSession.CreateSqlCommand(stringQuery))
          {
            dataAccessCommand.ClearParams();
            dataAccessCommand.SetParam("@DomainId", domainId);

            // At domain level the sync context's last added or last updated entity id, chosen by
            // the sync action, is reset to the string form of Guid.Empty before the query is
            // completed.
            if (filterBase.FilterInfoLevels == FilterInfoLevels.LevelDomain)
            {
              if (syncAction == SyncAction.Add)
              {
                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
              }
              if (syncAction == SyncAction.Update)
              {
                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
              }
            }

            // CompleteQuery receives the command after @DomainId is set and before ExecuteReader,
            // so the text that runs is the one left by that call.
            SqlQueryService.CompleteQuery(dataAccessCommand, "PV.ExchangeExportSettings", "Id", filterBase);
            using (var dataAccessReaderResult = dataAccessCommand.ExecuteReader())
            {
              while (dataAccessReaderResult.Read())
              {
                settings = new ExchangeExportSettings();
                // The id is read through GetEntityId, and the flags are read directly with
                // GetValue, without the NULL-to-0 fallback of LoadDataBaseSettings.
                settings.SettingsId = SyncSqlQueryService.GetEntityId<Guid>(dataAccessReaderResult, "Id");
                settings.IsAirinov = dataAccessReaderResult.GetValue<short>("IsAirinov");
                settings.IsAbelio = dataAccessReaderResult.GetValue<short>("IsAbelio");
                settings.IsFarmstar = dataAccessReaderResult.GetValue<short>("IsFarmstar");
                settings.IsWanaka = dataAccessReaderResult.GetValue<short>("IsWanaka");

                collectionSettings.Add(settings);
              }
            }
          }
        }
      }
      catch (SqlException se)
      {
        // A SqlException is turned into violations on businessResult and the method returns null
        // instead of a collection, so callers must check for null as well as the result.
        new SqlDataExceptionHandler<ExchangeExportSettings>().Analyze(se, businessResult);
        return null;
      }
      finally
      {
        DalHelper.DisposeConnectLocal(connectLocal, connect);
      }
      return collectionSettings;
    }

    /// <summary>
    /// Enregistre les paramètres
    /// </summary>
    public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
    {
      // Writes each domain-wide settings object according to the current sync action: Update
      // rewrites the row with ThirdId NULL for the current domain, Add inserts a new row, and any
      // other action writes nothing. settingsBases must not be null.
      ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

      SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

      businessResult = new BusinessResult();

      string query;
      using (var dac = new DataAccessSession<SqlDataExceptionHandler<ExchangeExportSettings>>(connect, businessResult))
      {
        // The foreach casts the collection to List<SettingsBase> and each element to
        // ExchangeExportSettings, so an element of another settings type throws
        // InvalidCastException; null elements are skipped below.
        foreach (ExchangeExportSettings settings in (List<SettingsBase>)settingsBases)
        {
          if (settings != null)
          {
            if (syncAction == SyncAction.Update)
            {
              // Every item in an Update pass targets the same domain-wide row, so with several
              // items the flags of the last one are what remain.
              query = @"UPDATE
                                                            PV.ExchangeExportSettings
                                                    SET
                                                            PV.ExchangeExportSettings.IsFarmstar = @IsFarmstar,
                                                            PV.ExchangeExportSettings.IsAirinov = @IsAirinov,
							PV.ExchangeExportSettings.IsAbelio = @IsAbelio,
                                                            PV.ExchangeExportSettings.IsWanaka = @IsWanaka
                                                    WHERE
                                                            PV.ExchangeExportSettings.DomainId = @DomainId 
                                                            AND PV.ExchangeExportSettings.ThirdId IS NULL; ";

              using (var dataAccessCommand = dac.CreateSqlCommand(query))
              {
                dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                dataAccessCommand.SetParam("@IsFarmstar", (int)settings.IsFarmstar);
                dataAccessCommand.SetParam("@IsAirinov", (int)settings.IsAirinov);
                dataAccessCommand.SetParam("@IsAbelio", (int)settings.IsAbelio);
                dataAccessCommand.SetParam("@IsWanaka", (int)settings.IsWanaka);

                // The command is handed to UseContextInQuery with the ExchangeExportSettings
                // concept before it runs, in both the update and the insert branch.
                SyncSqlQueryService.UseContextInQuery(SyncConcept.ExchangeExportSettings, dataAccessCommand);

                dataAccessCommand.ExecuteNonQuery();
                // continue leaves the using block, disposing the command, and skips the Add branch
                // for this item.
                continue;
              }

            }
            if (syncAction == SyncAction.Add)
            {
              // The insert omits ThirdId, so the new row takes that column's default; its Id comes
              // from the incoming SettingsId.
              query = @"INSERT INTO PV.ExchangeExportSettings(Id,  DomainId, IsFarmstar, IsAirinov, IsAbelio, IsWanaka)
                                        			    VALUES(@Id, @DomainId, @IsFarmstar, @IsAirinov, @IsAbelio, @IsWanaka);";

              using (var dataAccessCommand = dac.CreateSqlCommand(query))
              {
                dataAccessCommand.SetParam("@Id", settings.SettingsId);
                dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                dataAccessCommand.SetParam("@IsFarmstar", (int)settings.IsFarmstar);
                dataAccessCommand.SetParam("@IsAirinov", (int)settings.IsAirinov);
                dataAccessCommand.SetParam("@IsAbelio", (int)settings.IsAbelio);
                dataAccessCommand.SetParam("@IsWanaka", (int)settings.IsWanaka);


                SyncSqlQueryService.UseContextInQuery(SyncConcept.ExchangeExportSettings, dataAccessCommand);

                dataAccessCommand.ExecuteNonQuery();
              }
            }
          }
        }

        // Complete is called once after all items are written, and only when no violations were
        // recorded during the loop.
        if (!businessResult.HasViolations())
        {
          dac.Complete();
        }
      }
    }
  }
  #endregion
}
