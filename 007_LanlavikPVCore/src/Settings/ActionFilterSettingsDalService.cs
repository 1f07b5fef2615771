/*
 * Reads and writes action filter settings rows in PV.ActionFilterSettings, where each row belongs
 * to a domain and either to one third (ThirdId set) or to the domain-wide default (ThirdId null).
 * LoadDataBaseSettings and SaveDataBaseSettings handle one row for a given level, and
 * SaveDataBaseSettings does an update and falls back to an insert when no row matched.
 * LoadAllClientLevelsSettings and SaveAllClientLevelsSettings work on whole collections and take
 * part in synchronization through SyncSqlQueryService, while Delete removes rows for a list of
 * thirds. Every method wraps its work in a TransactionScope that is completed only when the
 * BusinessResult reports no violations, and routes SqlException into SqlDataExceptionHandler
 * instead of letting it escape.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Transactions;
using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;

#endregion

namespace Lanlavik.PV.Core.Settings
{
  /// <summary>
  /// Data access for ActionFilterSettings, overriding the SettingsBaseDalService members; the class
  /// holds no instance state, so each call builds its own commands and results.
  /// </summary>
  public class ActionFilterSettingsDalService : SettingsBaseDalService
  {
    #region Properties

    /// <summary>
    /// Static sync concept handed to SyncSqlQueryService.UseContextInQuery in
    /// SaveAllClientLevelsSettings so the sync context knows which kind of entity the command
    /// writes.
    /// </summary>
    public static SyncConcept SyncConcept
    {
      get { return SyncConcept.ActionFilterSettings; }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Loads the settings row of one level: the third's row when level is ThirdLevel and thirdId
    /// has a value, otherwise the default row with a null ThirdId. Returns null when no row matches
    /// or a SqlException occurs, and the SQL errors are then reported through businessResult.
    /// </summary>
    public override SettingsBase LoadDataBaseSettings(PVContextLevel level, Guid? thirdId, Int32 domainId, Connect connect, out BusinessResult businessResult)
    {
      #region Initialization

      // businessResult is an out parameter, so it is always assigned here before any database
      // work, even if that work later fails.
      businessResult = new BusinessResult();
      // Stays null unless the reader yields at least one row; that null is what the caller gets
      // for "no settings stored".
      ActionFilterSettings actionFilterSettings = null;
      Connect connectLocal = null;

      #endregion

      // The scope option is derived from the caller's connect, so this read can join an ambient
      // transaction of the caller or run on its own.
      using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        try
        {
          // Paired with DisposeConnectLocal in the finally block, which receives both the local
          // and the caller's connect, so the connection obtained here is released even when the
          // query throws.
          connectLocal = DalHelper.GetConnectLocal(connect);

          // The WHERE clause is completed just below with either a ThirdId equality or ThirdId IS
          // NULL, so the text must end without a terminator here.
          String textCmd =
                         @"SELECT    PV.ActionFilterSettings.Id,
                                                                  PV.ActionFilterSettings.StartingDate,
                                                                  PV.ActionFilterSettings.EndingDate,
                                                                  PV.ActionFilterSettings.Status,
                                                                  PV.ActionFilterSettings.ForNumberDays,
                                                                  PV.ActionFilterSettings.ActionPeriodKindId,
                                                                  PV.ActionFilterSettings.HarvestYearsDifference,
                                                                  PV.ActionFilterSettings.LastActions
                                                      FROM        PV.ActionFilterSettings
                                                      WHERE       DomainId = @DomainId";

          // Selon le niveau on filtre
          if (level == PVContextLevel.ThirdLevel && thirdId.HasValue)
          {
            // Filtre sur le Tiers
            textCmd = textCmd + " AND ThirdId = @ThirdId";
          }
          else
          {
            // Filtre PGI
            textCmd = textCmd + " AND ThirdId IS NULL;";
          }

          // Création et exécution de la commande
          using (var cmd = connectLocal.CreateSqlCommand(textCmd))
          {
            // The @ThirdId parameter is added under exactly the same test that appended "AND
            // ThirdId = @ThirdId" above; both tests must stay identical or the command will have a
            // missing or unused parameter.
            cmd.Parameters.Clear();
            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
            if (level == PVContextLevel.ThirdLevel && thirdId.HasValue)
            {
              cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
            }

            // Each row builds a fresh object and overwrites the previous one, so if several rows
            // matched, only the last one read is returned.
            using (var sqlReader = cmd.ExecuteReader())
            {
              while (sqlReader.Read())
              {
                // On récupère l'ActionFilter
                actionFilterSettings = new ActionFilterSettings();
                actionFilterSettings.SettingsId = SqlQueryService.GetGuidFromDataReader(sqlReader, "Id");
                actionFilterSettings.StartingFilterDate = SqlQueryService.GetNullableDateFromDataReader(sqlReader, "StartingDate", DateTimeKind.Unspecified);
                actionFilterSettings.EndingFilterDate = SqlQueryService.GetNullableDateFromDataReader(sqlReader, "EndingDate", DateTimeKind.Unspecified);
                // Status and ActionPeriodKindId are stored as integers and cast straight to the
                // flag enums; values with no named member are kept as they are by the cast.
                actionFilterSettings.ActionStatuses = (ActionStatuses)SqlQueryService.GetIntFromDataReader(sqlReader, "Status");
                actionFilterSettings.ForNumberDays = SqlQueryService.GetNullableIntFromDataReader(sqlReader, "ForNumberDays");
                actionFilterSettings.ActionPeriodKinds = (ActionPeriodKinds)SqlQueryService.GetIntFromDataReader(sqlReader, "ActionPeriodKindId");
                actionFilterSettings.HarvestYearsDiffence = SqlQueryService.GetNullableIntFromDataReader(sqlReader, "HarvestYearsDifference");
                actionFilterSettings.LastActions = SqlQueryService.GetNullableIntFromDataReader(sqlReader, "LastActions");
              }
            }

            // The transaction is completed only when no business violation was recorded; leaving
            // the scope without Complete rolls it back.
            if (!businessResult.HasViolations())
            {
              scope.Complete();
            }
          }
        }
        catch (SqlException sqlEx)
        {
          // The SQL error is turned into entries of businessResult, and the partly built object is
          // dropped so the caller never receives a half-read row.
          new SqlDataExceptionHandler<ActionFilterSettings>().Analyze(sqlEx, businessResult);
          actionFilterSettings = null;
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }

      // Null here means either "no row" or "SQL failure"; callers tell the two apart through
      // businessResult.
      return actionFilterSettings;
    }

    /// <summary>
    /// Saves one settings row as an upsert: an UPDATE on the row of the level, then an INSERT if
    /// the update touched no row. Unlike the load, the choice of row depends only on whether
    /// thirdId is null, not on level. Errors are reported through businessResult, not thrown.
    /// </summary>
    public override void SaveDataBaseSettings(PVContextLevel level, Guid? thirdId, Int32 domainId, SettingsBase settings, Connect connect, out BusinessResult businessResult)
    {
      #region Initialization

      businessResult = new BusinessResult();
      // The cast throws InvalidCastException if settings is another SettingsBase type; a null
      // settings passes the cast and then fails with NullReferenceException when the parameters
      // are built, which none of the SqlException handlers below catch.
      ActionFilterSettings actionFilterSettings = (ActionFilterSettings)settings;
      Connect connectLocal = null;
      // Holds the number of rows the UPDATE changed; it stays 0 if the update throws, and 0 is
      // what triggers the INSERT below.
      Int32 rowsCounter = 0;
      string textCmd;
      SqlCommand cmd;
      #endregion
      using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        try
        {
          connectLocal = DalHelper.GetConnectLocal(connect);

          // This inner try catches SqlException from creating commands or the connection, while
          // the statement executions each have their own narrower try.
          try
          {
            // Requete d'update
            textCmd = @"UPDATE PV.ActionFilterSettings
                                                SET ThirdId = @ThirdId,
                                                    StartingDate = @StartingDate,
                                                    EndingDate = @EndingDate, 
                                                    Status = @Status, 
                                                    ForNumberDays = @ForNumberDays, 
                                                    ActionPeriodKindId = @ActionPeriodKindId,
                                                    HarvestYearsDifference = @HarvestYearsDifference,
                                                    LastActions = @LastActions
                                                WHERE DomainId = @DomainId ";


            // Selon le niveau on met le filtre adapté
            if (thirdId == null)
            {
              // Filtre PGI
              textCmd = textCmd + " AND ThirdId IS NULL;";
            }
            else
            {
              // Filtre sur le Tiers
              textCmd = textCmd + " AND ThirdId = @ThirdId;";
            }

            // Création et exécution de la commande
            using (cmd = connectLocal.CreateSqlCommand(textCmd))
            {
              cmd.Parameters.Clear();
              // @ThirdId is always added, even when thirdId is null, because the SET clause uses
              // it in both cases; with a null thirdId the row's ThirdId is written as NULL.
              cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
              cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
              cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", actionFilterSettings.StartingFilterDate));
              cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", actionFilterSettings.EndingFilterDate));
              cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@Status", (Int32)actionFilterSettings.ActionStatuses));
              cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ForNumberDays", actionFilterSettings.ForNumberDays));
              cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionPeriodKindId", (Int32)actionFilterSettings.ActionPeriodKinds));
              cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@HarvestYearsDifference", actionFilterSettings.HarvestYearsDiffence));
              cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@LastActions", actionFilterSettings.LastActions));
              try
              {
                // ExecuteNonQuery returns the affected row count that decides whether an insert is
                // needed.
                rowsCounter = cmd.ExecuteNonQuery();
              }
              catch (SqlException sqlEx)
              {
                new SqlDataExceptionHandler<ActionFilterSettings>().Analyze(sqlEx, businessResult);
              }
            }

            // Example: the first save for third T in domain 5 updates 0 rows, so a row is inserted
            // with the settings' SettingsId as Id; a second save for T updates 1 row and skips
            // this block.
            if (rowsCounter == 0)
            {
              // Pas d'update, il faut faire un insert
              textCmd = "INSERT INTO PV.ActionFilterSettings" +
                                                @"(Id,ThirdId,DomainId,StartingDate,EndingDate, Status, ForNumberDays, ActionPeriodKindId, HarvestYearsDifference, LastActions)
                                                VALUES(@Id,@ThirdId,@DomainId,@StartingDate,@EndingDate, @Status, @ForNumberDays, @ActionPeriodKindId, @HarvestYearsDifference, @LastActions);";

              using (cmd = connectLocal.CreateSqlCommand(textCmd))
              {
                cmd.Parameters.Clear();
                // The INSERT takes its key from the settings object, so SettingsId must be set and
                // unique before the first save of a level.
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", actionFilterSettings.SettingsId));
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", actionFilterSettings.StartingFilterDate));
                cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", actionFilterSettings.EndingFilterDate));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@Status", (Int32)actionFilterSettings.ActionStatuses));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ForNumberDays", actionFilterSettings.ForNumberDays));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionPeriodKindId", (Int32)actionFilterSettings.ActionPeriodKinds));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@HarvestYearsDifference", actionFilterSettings.HarvestYearsDiffence));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@LastActions", actionFilterSettings.LastActions));
                try
                {
                  cmd.ExecuteNonQuery();
                }
                catch (SqlException sqlEx)
                {
                  new SqlDataExceptionHandler<ActionFilterSettings>().Analyze(sqlEx, businessResult);
                }
              }
            }

            // Both the update and insert errors land in the same businessResult, so either one
            // prevents the commit.
            if (!businessResult.HasViolations())
            {
              scope.Complete();
            }
          }
          catch (SqlException sqlEx)
          {
            // Errors raised outside the two statement executions end up here; the scope is then
            // not completed and the work rolls back.
            new SqlDataExceptionHandler<ActionFilterSettings>().Analyze(sqlEx, businessResult);
          }
        }
        finally
        {
          // No catch sits at this level, so only this release runs for non-SQL exceptions before
          // they propagate.
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }
    }

    /// <summary>
    /// Deletes the settings rows of the given thirds in the current domain. The domain is not an
    /// argument here but comes from CreateDomainIdParameter. The default row with a null ThirdId is
    /// never deleted, because NULL never matches the IN list.
    /// </summary>
    public override void Delete(List<Guid> thirdIds, Connect connect, BusinessResult businessResult)
    {
      #region Inititialization

      // These checks run before any transaction is opened, so a null argument fails before
      // touching the database.
      ParameterHelper.CheckNullParameter(thirdIds, "thirdIds");
      ParameterHelper.CheckNullParameter(businessResult, "businessResult");
      ParameterHelper.CheckNullParameter(connect, "connect");

      #endregion

      // This method always asks for Required and uses the caller's connect directly, with no local
      // connection to release, so the caller owns the connection's lifetime.
      using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.Required))
      {
        try
        {
          // @thirdIds is a table-valued parameter whose id column lists the thirds; an empty list
          // makes the IN match nothing and deletes no row.
          String deleteCmd = @"DELETE PV.ActionFilterSettings 
                                                              WHERE PV.ActionFilterSettings.DomainId = @DomainId
                                                              AND PV.ActionFilterSettings.ThirdId IN (Select id FROM @thirdIds);";

          using (var cmdDelete = connect.CreateSqlCommand(deleteCmd))
          {
            cmdDelete.Parameters.Clear();
            // The domain filter comes from the helper's domain parameter, so rows of other domains
            // are never affected whatever thirds are passed.
            cmdDelete.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            cmdDelete.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@thirdIds", thirdIds));

            // The affected count is not checked, so deleting thirds that have no settings is not
            // reported as an error.
            cmdDelete.ExecuteNonQuery();
          }

          // Si pas d'anomalies métier on peut valider la transaction
          if (!businessResult.HasViolations())
          {
            scope.Complete();
          }
        }
        catch (SqlException sqlEx)
        {
          // businessResult is supplied by the caller and not reset, so violations already present
          // before the call also prevent the commit above.
          new SqlDataExceptionHandler<ActionFilterSettings>().Analyze(sqlEx, businessResult);
        }
      }
    }

    /// <summary>
    /// Loads every settings row visible to a client: for a device sync, one level chosen by the SQL
    /// batch; otherwise both the third's row and the default row. Returns null on a SqlException,
    /// with the errors reported through businessResult.
    /// </summary>
    public override SettingsBaseCollection LoadAllClientLevelsSettings(FilterBase filterBase, Guid? thirdId, Connect connect, out BusinessResult businessResult)
    {
      #region Initialization

      // filterBase is dereferenced right after this check, so it has to be validated before the
      // sync check reads FilterInfoLevels.
      ParameterHelper.CheckNullParameter(filterBase, "filterBase");

      SyncSqlQueryService.CheckSyncNullParameter(filterBase.FilterInfoLevels == FilterInfoLevels.DeviceSyncFilter);

      businessResult = new BusinessResult();
      SettingsBaseCollection collection = new SettingsBaseCollection();
      ActionFilterSettings actionFilterSettings = null;
      Connect connectLocal = null;
      // The domain comes from the service context, not from an argument, and it feeds @DomainId
      // for both query shapes.
      Int32 lanlavikDomainId = ServiceContext.Current.DomainId;
      String query = String.Empty;
      // The sync action is read once here and used later to reset the sync context's last entity
      // ids.
      SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

      #endregion

      using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        try
        {
          connectLocal = DalHelper.GetConnectLocal(connect);

          // Both conditions are required for the device batch; a DeviceSyncFilter level whose
          // SyncFilter is not a DeviceSyncFilter falls to the plain query.
          if (filterBase.FilterInfoLevels == FilterInfoLevels.DeviceSyncFilter && filterBase.SyncFilter is DeviceSyncFilter)
          {
            // For a device sync, one batch picks exactly one level in order: the client's row if
            // it exists, else the default row with no ThirdId, else every row of the domain given
            // by @LanlavikDomainId. Each IF EXISTS repeats the WHERE of the SELECT it guards, so
            // both must be changed together.
            query +=
                 @" IF EXISTS(
                                                                    SELECT 
                                                                        PV.ActionFilterSettings.Id,
                                                                        PV.ActionFilterSettings.StartingDate,
                                                                        PV.ActionFilterSettings.EndingDate,
                                                                        PV.ActionFilterSettings.Status,
                                                                        PV.ActionFilterSettings.ForNumberDays,
                                                                        PV.ActionFilterSettings.ActionPeriodKindId,
                                                                        PV.ActionFilterSettings.HarvestYearsDifference,
                                                                        PV.ActionFilterSettings.LastActions,
                                                                        PV.ActionFilterSettings.ThirdId
                                                                    FROM
                                                                        PV.ActionFilterSettings
                                                                    WHERE
                                                                        PV.ActionFilterSettings.DomainId = @DomainId
                                                                        AND
                                                                        PV.ActionFilterSettings.ThirdId = @ThirdId
                                                        )
                                                        BEGIN
                                                                SELECT 
                                                                    PV.ActionFilterSettings.Id,
                                                                    PV.ActionFilterSettings.StartingDate,
                                                                    PV.ActionFilterSettings.EndingDate,
                                                                    PV.ActionFilterSettings.Status,
                                                                    PV.ActionFilterSettings.ForNumberDays,
                                                                    PV.ActionFilterSettings.ActionPeriodKindId,
                                                                    PV.ActionFilterSettings.HarvestYearsDifference,
                                                                    PV.ActionFilterSettings.LastActions,
                                                                    PV.ActionFilterSettings.ThirdId
                                                                FROM
                                                                    PV.ActionFilterSettings
                                                                WHERE
                                                                    PV.ActionFilterSettings.DomainId = @DomainId
                                                                    AND
                                                                    PV.ActionFilterSettings.ThirdId = @ThirdId
                                                        END

                                                        ELSE

                                                        BEGIN

	                                                        IF EXISTS(
			                                                        SELECT 
                                                                            PV.ActionFilterSettings.Id,
                                                                            PV.ActionFilterSettings.StartingDate,
                                                                            PV.ActionFilterSettings.EndingDate,
                                                                            PV.ActionFilterSettings.Status,
                                                                            PV.ActionFilterSettings.ForNumberDays,
                                                                            PV.ActionFilterSettings.ActionPeriodKindId,
                                                                            PV.ActionFilterSettings.HarvestYearsDifference,
                                                                            PV.ActionFilterSettings.LastActions,
                                                                            PV.ActionFilterSettings.ThirdId
			                                                        FROM
					                                                        PV.ActionFilterSettings
			                                                        WHERE
			                                                            PV.ActionFilterSettings.DomainId = @DomainId
					                                                    AND
					                                                    PV.ActionFilterSettings.ThirdId IS NULL
                                                                    )
		                                                        BEGIN
					                                                        SELECT 
                                                                                PV.ActionFilterSettings.Id,
                                                                                PV.ActionFilterSettings.StartingDate,
                                                                                PV.ActionFilterSettings.EndingDate,
                                                                                PV.ActionFilterSettings.Status,
                                                                                PV.ActionFilterSettings.ForNumberDays,
                                                                                PV.ActionFilterSettings.ActionPeriodKindId,
                                                                                PV.ActionFilterSettings.HarvestYearsDifference,
                                                                                PV.ActionFilterSettings.LastActions,
                                                                                PV.ActionFilterSettings.ThirdId
					                                                        FROM
						                                                        PV.ActionFilterSettings
					                                                        WHERE
						                                                        PV.ActionFilterSettings.DomainId = @DomainId
						                                                        AND
						                                                        PV.ActionFilterSettings.ThirdId IS NULL
		                                                        END
	                                                        ELSE
		                                                        BEGIN
		                                                               SELECT 
                                                                                PV.ActionFilterSettings.Id,
                                                                                PV.ActionFilterSettings.StartingDate,
                                                                                PV.ActionFilterSettings.EndingDate,
                                                                                PV.ActionFilterSettings.Status,
                                                                                PV.ActionFilterSettings.ForNumberDays,
                                                                                PV.ActionFilterSettings.ActionPeriodKindId,
                                                                                PV.ActionFilterSettings.HarvestYearsDifference,
                                                                                PV.ActionFilterSettings.LastActions,
                                                                                PV.ActionFilterSettings.ThirdId
					                                                        FROM
						                                                        PV.ActionFilterSettings
					                                                        WHERE
						                                                        PV.ActionFilterSettings.DomainId = @LanlavikDomainId 
		                                                        END
                                                        END ";
          }
          else
          {
            // SELECT, FROM and WHERE carry an @ prefix in this text, and only this shape goes
            // through CompleteQuery below, so the prefixed words must stay as they are. The OR
            // returns up to two kinds of row: the third's row and the default row.
            query += @"  @SELECT 
                                                                PV.ActionFilterSettings.Id,
                                                                PV.ActionFilterSettings.StartingDate,
                                                                PV.ActionFilterSettings.EndingDate,
                                                                PV.ActionFilterSettings.Status,
                                                                PV.ActionFilterSettings.ForNumberDays,
                                                                PV.ActionFilterSettings.ActionPeriodKindId,
                                                                PV.ActionFilterSettings.HarvestYearsDifference,
                                                                PV.ActionFilterSettings.LastActions,
                                                                PV.ActionFilterSettings.ThirdId
                                                        @FROM
                                                            PV.ActionFilterSettings
                                                        @WHERE
                                                            PV.ActionFilterSettings.DomainId = @DomainId
                                                            AND
                                                            (PV.ActionFilterSettings.ThirdId = @ThirdId
                                                            OR
                                                            PV.ActionFilterSettings.ThirdId IS NULL) ";
          }
          // The terminator is appended after whichever shape was built, so neither string ends
          // with one.
          query += " ; ";

          using (var cmdSelect = connectLocal.CreateSqlCommand(query))
          {
            cmdSelect.Parameters.Clear();
            // @DomainId is added for both shapes, since every SELECT in either text filters on it.
            cmdSelect.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", lanlavikDomainId));

            // @LanlavikDomainId appears only in the device sync batch, so it is added only when
            // that batch was built.
            if (filterBase.FilterInfoLevels == FilterInfoLevels.DeviceSyncFilter && filterBase.SyncFilter is DeviceSyncFilter)
            {
              cmdSelect.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            }

            // A null or empty thirdId, as tested by GuidHelper.IsNullOrEmpty, sends a NULL
            // @ThirdId. Under SQL's default NULL handling, ThirdId = NULL matches no row, so the
            // plain query then returns only default rows and the device batch skips to its default
            // branch.
            if (!GuidHelper.IsNullOrEmpty(thirdId))
              cmdSelect.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId));
            else
              cmdSelect.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));

            // Unlike the test around it, this one checks only the level, so the sync context ids
            // are reset for any DeviceSyncFilter level, whatever the SyncFilter type.
            if (filterBase.FilterInfoLevels == FilterInfoLevels.DeviceSyncFilter)
            {
              // Sets the sync context's last added entity id to the empty Guid's string form for
              // an insert sync; an update sync resets the last updated id instead.
              if (syncAction == SyncAction.Insert)
                SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
              if (syncAction == SyncAction.Update)
                SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
            }

            // This test must stay the same as the one that built the query and the one that added
            // @LanlavikDomainId; otherwise the batch text and its handling do not match.
            if (filterBase.FilterInfoLevels == FilterInfoLevels.DeviceSyncFilter && filterBase.SyncFilter is DeviceSyncFilter)
            {
              // The device batch is passed through UnmarkMainSqlWord, while the plain query is
              // given the table name and key column by CompleteQuery.
              SqlQueryService.UnmarkMainSqlWord(cmdSelect);
            }
            else
            {
              SqlQueryService.CompleteQuery(cmdSelect, "PV.ActionFilterSettings", "Id");
            }

            // Rows are read in the order returned; the device batch runs only one of its SELECTs,
            // so it produces a single result set.
            using (var sqlReader = cmdSelect.ExecuteReader())
            {
              while (sqlReader.Read())
              {
                // On récupère le ActionFilterSettings
                actionFilterSettings = new ActionFilterSettings();
                // The key is read through the sync service's GetEntityId, not through the plain
                // Guid reader used in LoadDataBaseSettings.
                actionFilterSettings.SettingsId = SyncSqlQueryService.GetEntityId<Guid>(sqlReader, "Id");

                actionFilterSettings.StartingFilterDate = SqlQueryService.GetNullableDateFromDataReader(sqlReader, "StartingDate", DateTimeKind.Unspecified);
                actionFilterSettings.EndingFilterDate = SqlQueryService.GetNullableDateFromDataReader(sqlReader, "EndingDate", DateTimeKind.Unspecified);
                actionFilterSettings.ActionStatuses = (ActionStatuses)SqlQueryService.GetIntFromDataReader(sqlReader, "Status");
                actionFilterSettings.ForNumberDays = SqlQueryService.GetNullableIntFromDataReader(sqlReader, "ForNumberDays");
                actionFilterSettings.ActionPeriodKinds = (ActionPeriodKinds)SqlQueryService.GetIntFromDataReader(sqlReader, "ActionPeriodKindId");
                actionFilterSettings.HarvestYearsDiffence = SqlQueryService.GetNullableIntFromDataReader(sqlReader, "HarvestYearsDifference");
                actionFilterSettings.LastActions = SqlQueryService.GetNullableIntFromDataReader(sqlReader, "LastActions");

                // The thirdId parameter is reused to hold each row's ThirdId; the command was
                // already built, so this no longer affects the query.
                thirdId = SqlQueryService.GetNullableGuidFromDataReader(sqlReader, "ThirdId");
                // ThirdId is set only for rows tied to a third; default rows keep the value a new
                // ActionFilterSettings starts with.
                if (!GuidHelper.IsNullOrEmpty(thirdId))
                {
                  actionFilterSettings.ThirdId = thirdId.Value;
                }

                // An empty collection, not null, is returned when no row matches.
                collection.Add(actionFilterSettings);
              }
            }
          }

          // Si pas d'anomalies métier on peut valider la transaction
          if (!businessResult.HasViolations())
          {
            scope.Complete();
          }
        }
        catch (SqlException sqlEx)
        {
          new SqlDataExceptionHandler<ActionFilterSettings>().Analyze(sqlEx, businessResult);
          // Null is returned on SQL failure so callers do not take a partial collection for a full
          // one.
          collection = null;
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }

      // The collection may mix a third's row and a default row in the plain case; callers tell
      // them apart through ThirdId.
      return collection;
    }

    /// <summary>
    /// Writes a collection of settings during a sync, updating every row when the sync action is
    /// Update and inserting every row when it is Insert. For any other action nothing is written
    /// and the scope still completes.
    /// </summary>
    public override void SaveAllClientLevelsSettings(SettingsBaseCollection settingsBases, Connect connect, out BusinessResult businessResult)
    {
      #region Initialization

      // Only the collection itself is checked; null elements are skipped in the loops below.
      ParameterHelper.CheckNullParameter(settingsBases, "settingsBases");

      businessResult = new BusinessResult();
      Connect connectLocal = null;
      string textCmd = string.Empty;
      SqlCommand cmd;
      // The sync action decides whether the collection is treated as updates or inserts; a single
      // call never mixes the two.
      SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
      #endregion

      using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        try
        {
          connectLocal = DalHelper.GetConnectLocal(connect);

          // The domain of each row comes from CreateDomainIdParameter, so every item is written
          // into the current domain whatever domain it came from.
          if (syncAction == SyncAction.Update)
          {
            // Boucle sur la collection
            foreach (ActionFilterSettings gardeningSettings in settingsBases)
            {
              // Null elements pass the cast and are skipped here without a violation being
              // recorded.
              if (gardeningSettings != null)
              {
                // Each item has its own try, so a SQL error on one item is recorded and the loop
                // continues with the next; the commit below is still blocked if that error added a
                // violation.
                try
                {
                  // Requete d'update
                  textCmd = @"UPDATE PV.ActionFilterSettings
                                                                SET ThirdId = @ThirdId,
                                                                    StartingDate = @StartingDate,
                                                                    EndingDate = @EndingDate, 
                                                                    Status = @Status, 
                                                                    ForNumberDays = @ForNumberDays, 
                                                                    ActionPeriodKindId = @ActionPeriodKindId,
                                                                    HarvestYearsDifference = @HarvestYearsDifference,
                                                                    LastActions = @LastActions
                                                                WHERE DomainId = @DomainId ";

                  // Selon le niveau on met le filtre adapté
                  if (!GuidHelper.IsNullOrEmpty(gardeningSettings.ThirdId))
                  {
                    // On filtre par rapport au tiers
                    textCmd = textCmd + " AND ThirdId = @ThirdId ; ";
                  }
                  else
                  {
                    // On filtre par rapport à l'lanlavik domain
                    textCmd = textCmd + " AND ThirdId IS NULL ; ";
                  }

                  // Création et exécution de la commande
                  using (cmd = connectLocal.CreateSqlCommand(textCmd))
                  {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // Must use the same test as the WHERE text above, so the parameter value
                    // matches the filter that was appended.
                    if (!GuidHelper.IsNullOrEmpty(gardeningSettings.ThirdId))
                    {
                      cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", gardeningSettings.ThirdId));
                    }
                    else
                    {
                      cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                    }

                    cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", gardeningSettings.StartingFilterDate));
                    cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", gardeningSettings.EndingFilterDate));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@Status", (Int32)gardeningSettings.ActionStatuses));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ForNumberDays", gardeningSettings.ForNumberDays));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionPeriodKindId", (Int32)gardeningSettings.ActionPeriodKinds));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@HarvestYearsDifference", gardeningSettings.HarvestYearsDiffence));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@LastActions", gardeningSettings.LastActions));

                    // Called after all parameters are added and before execution, and passes this
                    // class's SyncConcept so the sync context is tied to this command.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                    // The affected count is ignored, so an item with no matching row is neither
                    // inserted nor reported.
                    cmd.ExecuteNonQuery();
                  }
                }
                catch (SqlException sqlEx)
                {
                  new SqlDataExceptionHandler<ActionFilterSettings>().Analyze(sqlEx, businessResult);
                }
              }
            }
          }
          else if (syncAction == SyncAction.Insert)
          {
            // Boucle sur la collection
            foreach (ActionFilterSettings GardeningSettings in settingsBases)
            {
              // Same null skip as the update loop; an insert of an existing Id raises a
              // SqlException that is recorded and does not stop the loop.
              if (GardeningSettings != null)
              {
                try
                {
                  // Requete d'insert
                  textCmd = @"INSERT INTO PV.ActionFilterSettings
                                                                        (Id,
                                                                        ThirdId,
                                                                        DomainId,
                                                                        StartingDate,
                                                                        EndingDate,
                                                                        Status,
                                                                        ForNumberDays,
                                                                        ActionPeriodKindId,
                                                                        HarvestYearsDifference,
                                                                        LastActions)
                                                                     VALUES(
                                                                        @Id,
                                                                        @ThirdId,
                                                                        @DomainId,
                                                                        @StartingDate,
                                                                        @EndingDate,
                                                                        @Status,
                                                                        @ForNumberDays,
                                                                        @ActionPeriodKindId,
                                                                        @HarvestYearsDifference,
                                                                        @LastActions);";

                  // Création et exécution de la commande
                  using (cmd = connectLocal.CreateSqlCommand(textCmd))
                  {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    // The row key comes from SettingsId, so ids sent by the sync source are kept
                    // as they are.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", GardeningSettings.SettingsId));

                    if (!GuidHelper.IsNullOrEmpty(GardeningSettings.ThirdId))
                    {
                      cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", GardeningSettings.ThirdId));
                    }
                    else
                    {
                      cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                    }

                    cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@StartingDate", GardeningSettings.StartingFilterDate));
                    cmd.Parameters.Add(SqlQueryService.CreateDateParameter("@EndingDate", GardeningSettings.EndingFilterDate));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@Status", (Int32)GardeningSettings.ActionStatuses));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ForNumberDays", GardeningSettings.ForNumberDays));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionPeriodKindId", (Int32)GardeningSettings.ActionPeriodKinds));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@HarvestYearsDifference", GardeningSettings.HarvestYearsDiffence));
                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@LastActions", GardeningSettings.LastActions));

                    // Same sync context call as in the update loop, again placed after the
                    // parameters and before execution.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, cmd);

                    cmd.ExecuteNonQuery();

                  }
                }
                catch (SqlException sqlEx)
                {
                  new SqlDataExceptionHandler<ActionFilterSettings>().Analyze(sqlEx, businessResult);
                }
              }
            }
          }

          // One commit covers the whole collection, so a single recorded violation rolls back
          // every item written in this call.
          if (!businessResult.HasViolations())
          {
            scope.Complete();
          }
        }
        catch (SqlException sqlEx)
        {
          // Reached by SQL errors outside the per-item blocks, such as getting the connection; the
          // scope is then left without Complete.
          new SqlDataExceptionHandler<ActionFilterSettings>().Analyze(sqlEx, businessResult);
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }
    }

    #endregion
  }
}
