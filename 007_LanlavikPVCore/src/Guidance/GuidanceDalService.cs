/*
 * Loads, inserts, updates, deletes and copies guidance rows in PV.Guidance, along with their
 * headland and track link tables and the map objects, reference lines and guidance points tied to
 * them. A load builds its SQL from a SELECT list, a shared FROM and a WHERE chosen by LoadingLevel
 * and filter, then binds parameters from a builder that follows the same branches, reads the rows
 * and attaches child data. The add, update and delete methods run inside a TransactionScope on a
 * local connection from DalHelper. They merge each step's result into one BusinessResult and
 * complete the scope only when it has no violations. The connection is disposed in a finally.
 */
using Microsoft.Data.SqlClient;
using Lanlavik.Data.Internal;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Transactions;

using Lanlavik;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Threshold;
using System.Linq;

namespace Lanlavik.PV.Core.Guidance
{
  using Guidance = Lanlavik.PV.Common.Guidance.Guidance;

  /// <summary>
  /// The class has no fields, so it keeps no state between calls. Each instance method creates the
  /// ReferenceLineDalService, GuidancePointDalService or MapObjectDalService it needs for that
  /// call, and static members can be used without an instance.
  /// </summary>
  public class GuidanceDalService
  {
    /// <summary>
    /// Every write command in this class is passed through SyncSqlQueryService.UseContextInQuery
    /// with this value just before it runs, while the read commands are not. Changing it would
    /// change how all guidance writes are tagged.
    /// </summary>
    public static SyncConcept SyncConcept
    {
      get { return SyncConcept.Guidance; }
    }

    /// <summary>
    /// Puts a SyncFilter onto a GuidanceQueryBuilder. It starts by resetting the builder's id, farm
    /// group, sheet and map object selections, so values left from an earlier use of the same
    /// builder can't carry over into this query.
    /// </summary>
    public static void SetFilter(GuidanceQueryBuilder qb, SyncFilter filter)
    {
      qb.Ids = null;
      qb.FarmGroupIds = null;
      qb.SheetId = null;
      qb.MapObjectIds = null;
      // FarmGroupNull is set to true on every call, whatever the filter holds, and nothing later
      // in this method changes it.
      qb.FarmGroupNull = true;

      // With no farm groups in the filter the builder gets an empty list, not null. Code reading
      // FarmGroupIds can therefore tell "filtered to no groups" apart from the null that was set
      // just above.
      if (filter.HaveFarmGroups)
      {
        qb.FarmGroupIds = filter.FarmGroupIds;
      }
      else
      {
        qb.FarmGroupIds = new List<Guid>();
      }
      // Ids are only set when the filter asks for specific ids; otherwise they stay null from the
      // reset, so the builder doesn't restrict by id.
      if (filter.HaveIdsToLoad)
      {
        qb.Ids = filter.IdsToLoad;
      }
    }

    #region LoadGuidance
    /// <summary>
    /// Convenience overload that passes a null connect. The five-argument overload then leaves the
    /// choice of connection to DalHelper.GetConnectLocal and disposes it through
    /// DalHelper.DisposeConnectLocal.
    /// </summary>
    public static BusinessResult<GuidanceCollection> LoadGuidances(LoadingLevel level, List<Guid> ids, GuidanceFilter filter)
    {
      return LoadGuidances(level, ids, filter, null);
    }

    /// <summary>
    /// Loads guidances in three steps: it builds one SELECT, FROM and WHERE text, reads each row
    /// into a Guidance, then fills the child lists through LoadLinkedData. filter must not be null,
    /// and for LoadingLevel.Many ids must not be null. For LoadingLevel.One ids is not checked
    /// here, but the parameter builder reads ids[0], so a null list or an empty list fails there.
    /// </summary>
    public static BusinessResult<GuidanceCollection> LoadGuidances(LoadingLevel level, List<Guid> ids, GuidanceFilter filter, Connect connect)
    {
      ParameterHelper.CheckNullParameter(filter, "filter");
      if (level == LoadingLevel.Many)
      {
        ParameterHelper.CheckNullParameter(ids, "ids");
      }
      SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.ForSynchronisation);

      BusinessResult<GuidanceCollection> businessResult = new BusinessResult<GuidanceCollection>();
      GuidanceCollection guidances = new GuidanceCollection();

      // The sync action is read once here. The same value later decides whether child data is
      // loaded, and ReadLoadingGuidanceData reads it again for each row.
      SyncAction action = SyncSqlQueryService.GetSyncAction();
      Connect connectLocal = null;
      connectLocal = DalHelper.GetConnectLocal(connect);
      // Each alias in this list is the column name ReadLoadingGuidanceData looks up. Adding a
      // column means adding it both here and in that method, and in the INSERT and UPDATE texts if
      // it is to be written. The text starts with an @SELECT token, and the FROM text from
      // GetFromQueryForLoadingGuidanceQuery likewise starts with @FROM.
      string queryText = @"@SELECT PV.Guidance.Id as GuidanceId,
                                                PV.Guidance.IdPlot as PlotId,
                                                PV.Guidance.Caption as Caption, 
                                                PV.Guidance.CreateDate as CreateDate, 
                                                PV.Guidance.Pause as Pause, 
                                                PV.Guidance.PauseX as PauseX, 
                                                PV.Guidance.PauseY as PauseY, 
                                                PV.Guidance.Temporary as Temporary, 
                                                PV.Guidance.AttachPoint as AttachPoint, 
                                                PV.Guidance.EquipmentName as EquipmentName,
                                                PV.Guidance.HelpSection as HelpSection, 
                                                PV.Guidance.OffsetSide as OffsetSide, 
                                                PV.Guidance.OffsetValue as OffsetValue, 
                                                PV.Guidance.PositionEquipment as PositionEquipment, 
                                                PV.Guidance.Section1 as Section1, 
                                                PV.Guidance.Section2 as Section2, 
                                                PV.Guidance.Section3 as Section3,
                                                PV.Guidance.Section4 as Section4, 
                                                PV.Guidance.Section5 as Section5, 
                                                PV.Guidance.Section6 as Section6,
                                                PV.Guidance.Section7 as Section7,
                                                PV.Guidance.Section8 as Section8,
                                                PV.Guidance.SectionCount as SectionCount,
                                                PV.Guidance.ToolWidth as ToolWidth,
                                                PV.Guidance.WidthCover as WidthCover,
                                                PV.Guidance.Mode as Mode,
                                                PV.Guidance.OutLineMapObjectId as OutlineMapObjectId,
                                                PV.Guidance.BeginDate as BeginDate,
                                                PV.Guidance.EndDate as EndDate,
                                                PV.Guidance.FromAcquisition as FromAcquisition,
                                                PV.Guidance.WithAutoHeadland as WithAutoHeadland,
                                                PV.Guidance.AutoHeadlandWidth as AutoHeadlandWidth,
                                                PV.Guidance.WithAutoSL as WithAutoSL,
                                                PV.Guidance.IdVehicule as IdVehicule,
                                                PV.Guidance.IdEquipment as IdEquipment,
                                                PV.Guidance.NudgeIncrement as NudgeIncrement,
                                                PV.Guidance.OutlineGuidanceCount as OutlineGuidanceCount,
                                                PV.Guidance.WorkTime as WorkTime,
                                                PV.Guidance.IdSurfaceUnit as IdSurfaceUnit,
                                                PV.Guidance.IdDistanceUnit as IdDistanceUnit,
                                                PV.Guidance.AllVisible as AllVisible,
                                                PV.Guidance.LastPosX as LastPosX,
                                                PV.Guidance.LastPosY as LastPosY,
                                                PV.Guidance.LastScale as LastScale,
                                                PV.Guidance.GridVisible as GridVisible,
                                                PV.Guidance.GridStep as GridStep,
                                                PV.Guidance.DateAjust as DateAjust ";

      // The order matters: the SELECT list, then the FROM with its outline join, then the WHERE.
      // The WHERE text begins with its own leading space, so the parts join without a separator.
      queryText += GetFromQueryForLoadingGuidanceQuery();
      queryText += GetWhereQueryForLoadingGuidanceQuery(level, filter);

      try
      {
        using (SqlCommand selectCommand = connectLocal.CreateSqlCommand(queryText))
        {
          selectCommand.Parameters.Clear();
          // The parameters come from GetParametersForLoadingGuidanceQuery, which makes the same
          // branch choices as the WHERE builder. Every @name the WHERE text mentions must be added
          // there under the same spelling, or the command fails when it runs.
          selectCommand.Parameters.AddRange(GetParametersForLoadingGuidanceQuery(filter, level, ids).ToArray());

          int thresholdValue = 0;
          BusinessResult businessResult2 = new BusinessResult();
          // The threshold for guidances is read on the same local connection. If reading it
          // records a violation, the method returns the result with no Value. The return is inside
          // the try, so the finally block still disposes the local connection.
          thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.Guidance, connectLocal, businessResult2);
          businessResult.Merge(businessResult2);
          if (businessResult.HasViolations()) { return businessResult; }

          // CompleteQuery gets the finished command, with its parameters attached, plus the table
          // name, key column and threshold. It runs before ExecuteReader, so whatever it changes
          // takes effect on this query.
          SqlQueryService.CompleteQuery(selectCommand, "PV.Guidance", "Id", thresholdValue);

          using (SqlDataReader dataReader = selectCommand.ExecuteReader())
          {
            while (dataReader.Read())
            {
              Guidance guidance = ReadLoadingGuidanceData(dataReader);
              guidances.Add(guidance);
            }

            // Only in synchronisation mode are the loaded guidance ids handed to SaveLastEntityId,
            // together with the same threshold given to CompleteQuery. A normal load records
            // nothing.
            if (filter.FilterInfoLevels == FilterInfoLevels.ForSynchronisation)
            {
              SyncSqlQueryService.SaveLastEntityId(guidances, (Guidance item) => { return item.Id; }, thresholdValue);
            }
          }

          // This runs after the reader's using block has ended, so the child queries in
          // LoadLinkedData don't start while this reader is still open on the same connection. It
          // is skipped when nothing was read and during SynchronizeDelete, when each guidance
          // carries only its id.
          if (guidances.IsNotNullOrEmpty() && action != SyncAction.SynchronizeDelete)
          {
            LoadLinkedData(businessResult, guidances, connectLocal, filter);
          }
        }
      }
      catch (SqlException exception)
      {
        SqlDataExceptionHandlerReferencePoint exceptionsHandler = new SqlDataExceptionHandlerReferencePoint();
        exceptionsHandler.Analyze(exception, businessResult);
        // On a SqlException the violations are recorded in businessResult, and the result is
        // returned without a Value.
        return businessResult;
      }
      finally
      {
        DalHelper.DisposeConnectLocal(connectLocal, connect);
      }

      // Value is assigned only on the path with no SqlException. Callers such as CopyGuidance
      // check HasViolations before reading it, but after a threshold violation Value is also left
      // unset.
      businessResult.Value = guidances;
      return businessResult;
    }

    /// <summary>
    /// Maps one row to a Guidance with a fresh GuidanceEquipment. The id is read through
    /// SyncSqlQueryService.GetEntityId. For SynchronizeDelete every other property is left at its
    /// default, because a delete needs only the id.
    /// </summary>
    private static Guidance ReadLoadingGuidanceData(SqlDataReader dataReader)
    {
      Guidance guidance = new Guidance();
      guidance.GuidanceEquipment = new GuidanceEquipment();
      guidance.Id = SyncSqlQueryService.GetEntityId<Guid>(dataReader, "GuidanceId");

      if (SyncSqlQueryService.GetSyncAction() != SyncAction.SynchronizeDelete)
      {
        guidance.Caption = dataReader.GetStringFromDataReader("Caption");
        guidance.CreateDate = dataReader.GetDateFromDataReader("CreateDate", DateTimeKind.Unspecified);
        // Mode is cast straight from the stored integer, so an int with no matching GuidanceMode
        // member still produces a value of that enum type and no error.
        guidance.Mode = (GuidanceMode)dataReader.GetIntFromDataReader("Mode");
        guidance.OutLineMapObjectId = dataReader.GetGuidFromDataReader("OutLineMapObjectId");
        guidance.Pause = dataReader.GetIntFromDataReader("Pause");
        guidance.PauseX = dataReader.GetDecimalFromDataReader("PauseX");
        guidance.PauseY = dataReader.GetDecimalFromDataReader("PauseY");
        guidance.Temporary = dataReader.GetIntFromDataReader("Temporary");

        guidance.GuidanceEquipment.AttachPoint = dataReader.GetIntFromDataReader("AttachPoint");
        guidance.GuidanceEquipment.EquipmentName = dataReader.GetStringFromDataReader("EquipmentName");
        guidance.GuidanceEquipment.HelpSection = dataReader.GetIntFromDataReader("HelpSection");
        guidance.GuidanceEquipment.OffsetSide = dataReader.GetIntFromDataReader("OffsetSide");
        guidance.GuidanceEquipment.OffsetValue = dataReader.GetIntFromDataReader("OffsetValue");
        guidance.GuidanceEquipment.PositionEquipment = dataReader.GetIntFromDataReader("PositionEquipment");
        guidance.GuidanceEquipment.Section1 = dataReader.GetIntFromDataReader("Section1");
        guidance.GuidanceEquipment.Section2 = dataReader.GetIntFromDataReader("Section2");
        guidance.GuidanceEquipment.Section3 = dataReader.GetIntFromDataReader("Section3");
        guidance.GuidanceEquipment.Section4 = dataReader.GetIntFromDataReader("Section4");
        guidance.GuidanceEquipment.Section5 = dataReader.GetIntFromDataReader("Section5");
        guidance.GuidanceEquipment.Section6 = dataReader.GetIntFromDataReader("Section6");
        guidance.GuidanceEquipment.Section7 = dataReader.GetIntFromDataReader("Section7");
        guidance.GuidanceEquipment.Section8 = dataReader.GetIntFromDataReader("Section8");
        guidance.GuidanceEquipment.SectionCount = dataReader.GetIntFromDataReader("SectionCount");
        guidance.GuidanceEquipment.ToolWidth = dataReader.GetIntFromDataReader("ToolWidth");
        guidance.GuidanceEquipment.WidthCover = dataReader.GetIntFromDataReader("WidthCover");
        // Columns read with the Nullable getters (dates, plot, vehicle, equipment, several ints
        // and decimals) keep NULL as null. The plain getters are used for columns the model holds
        // as non-nullable values.
        guidance.BeginDate = dataReader.GetNullableDateFromDataReader("BeginDate", DateTimeKind.Unspecified);
        guidance.EndDate = dataReader.GetNullableDateFromDataReader("EndDate", DateTimeKind.Unspecified);

        guidance.PlotId = dataReader.GetNullableGuidFromDataReader("PlotId");
        // FromAcquisition, WithAutoHeadland, WithAutoSL, AllVisible and GridVisible are read as
        // small ints. The INSERT and UPDATE bind them with CreateSmallIntParameter, so reads and
        // writes use the same type.
        guidance.FromAcquisition = dataReader.GetSmallIntFromDataReader("FromAcquisition");
        guidance.WithAutoHeadLand = dataReader.GetSmallIntFromDataReader("WithAutoHeadland");
        guidance.AutoHeadLandWidth = dataReader.GetNullableDecimalFromDataReader("AutoHeadlandWidth");
        guidance.WithAutoSL = dataReader.GetSmallIntFromDataReader("WithAutoSL");
        guidance.GuidanceEquipment.VehiculeId = dataReader.GetNullableGuidFromDataReader("IdVehicule");
        guidance.GuidanceEquipment.EquipmentId = dataReader.GetNullableGuidFromDataReader("IdEquipment");
        guidance.NudgeIncrement = dataReader.GetNullableIntFromDataReader("NudgeIncrement");
        guidance.OutlineGuidanceCount = dataReader.GetNullableIntFromDataReader("OutlineGuidanceCount");
        guidance.WorkTime = dataReader.GetNullableIntFromDataReader("WorkTime");
        guidance.SurfaceUnitId = dataReader.GetNullableIntFromDataReader("IdSurfaceUnit");
        guidance.DistanceUnitId = dataReader.GetNullableIntFromDataReader("IdDistanceUnit");
        guidance.AllVisible = dataReader.GetSmallIntFromDataReader("AllVisible");
        guidance.LastPosX = dataReader.GetNullableDecimalFromDataReader("LastPosX");
        guidance.LastPosY = dataReader.GetNullableDecimalFromDataReader("LastPosY");
        guidance.LastScale = dataReader.GetNullableIntFromDataReader("LastScale");
        guidance.GridVisible = dataReader.GetSmallIntFromDataReader("GridVisible");
        guidance.GridStep = dataReader.GetNullableIntFromDataReader("GridStep");
        guidance.DateAjust = dataReader.GetNullableDateFromDataReader("DateAjust", DateTimeKind.Unspecified);
      }
      return guidance;
    }

    /// <summary>
    /// Fills headland ids, reference lines and guidance points for guidances already read by
    /// LoadGuidances. It runs three batched loads keyed by the guidance ids, one per child kind,
    /// rather than a query per guidance, and then splits the results by GuidanceId.
    /// </summary>
    private static void LoadLinkedData(BusinessResult<GuidanceCollection> businessResult, GuidanceCollection guidances, Connect connect, GuidanceFilter filter)
    {
      GuidanceGeometriesIds guidanceGeometriesIds = null;

      if (SyncSqlQueryService.CurrentSyncContext != null)
      {
        // While the child services load, the sync context is switched to FromInternalSync, and
        // after all three loads succeed it is set to FromExternalSync. A caller that later reads
        // LoadingMode sees FromExternalSync after a complete load.
        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.FromInternalSync;
      }

      BusinessResult<Dictionary<Guid, GuidanceGeometriesIds>> guidanceGeometriesBusinessResult = LoadGuidanceGeometriesIds(connect, guidances.Select(g => g.Id).ToList());
      businessResult.Merge(guidanceGeometriesBusinessResult);
      // Each child load is merged into the caller's result. The first one with violations ends the
      // method, so later child lists stay unassigned on the guidances.
      if (businessResult.HasViolations()) { return; }

      ReferenceLineDalService referenceLineDalService = new ReferenceLineDalService();
      // The child filters copy FilterInfoLevels and SyncFilter from the guidance filter, so
      // children load in the same mode as their guidances. Only the reference line filter also
      // sets RespectThreshold to false.
      ReferenceLineFilter referenceLineFilter = new ReferenceLineFilter
      {
        GuidanceIds = guidances.Select(g => g.Id).ToList(),
        FilterInfoLevels = filter.FilterInfoLevels,
        SyncFilter = filter.SyncFilter,
        RespectThreshold = false
      };

      // LoadingLevel.Filter with an empty id list makes the selection come from the filter's
      // GuidanceIds rather than from explicit line ids.
      var refenrenceLineBusinessResult = referenceLineDalService.LoadReferenceLines(LoadingLevel.Filter, new List<Guid>(), referenceLineFilter, connect);
      businessResult.Merge(refenrenceLineBusinessResult);
      if (businessResult.HasViolations()) { return; }

      GuidancePointDalService guidancePointDalService = new GuidancePointDalService();
      GuidancePointFilter guidancePointFilter = new GuidancePointFilter()
      {
        GuidanceIds = guidances.Select(g => g.Id).ToList(),
        FilterInfoLevels = filter.FilterInfoLevels,
        SyncFilter = filter.SyncFilter
      };

      var guidancePointBusinessResult = guidancePointDalService.LoadGuidancePoints(LoadingLevel.Filter, new List<Guid>(), guidancePointFilter, connect);
      businessResult.Merge(guidancePointBusinessResult);
      if (businessResult.HasViolations()) { return; }

      if (SyncSqlQueryService.CurrentSyncContext != null)
      {
        SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.FromExternalSync;
      }

      foreach (Guidance guidance in guidances)
      {
        // The Any() check comes first, then TryGetValue. A guidance missing from the dictionary
        // gets two empty lists, but a guidance that has rows in only one headland table gets the
        // null list LoadGuidanceGeometriesIds left for the other kind.
        if (guidanceGeometriesBusinessResult.Value.Any() && guidanceGeometriesBusinessResult.Value.TryGetValue(guidance.Id, out guidanceGeometriesIds))
        {

          guidance.NotWorkedHeadLandPolygonMapObjectIds = guidanceGeometriesIds.NotWorkedHeadLandLineIds;
          guidance.WorkedHeadLandPolygonMapObjectIds = guidanceGeometriesIds.WorkedHeadLandLineIds;
        }
        else
        {
          guidance.NotWorkedHeadLandPolygonMapObjectIds = new List<Guid>();
          guidance.WorkedHeadLandPolygonMapObjectIds = new List<Guid>();
        }

        // Track polygon ids are not read by this load. Each loaded guidance gets an empty list, so
        // code that needs PV.Guidance_TrackPoly ids has to query that table itself, as
        // GetGuidanceMapObjectsIds does.
        guidance.TrackPolygonMapObjectIds = new List<Guid>();
        // Each guidance scans the full child result once per child kind. With 3 guidances and 10
        // reference lines that is 30 GuidanceId comparisons, and each line goes to the one
        // guidance whose id it carries.
        guidance.ReferenceLines = new ReferenceLineCollection(refenrenceLineBusinessResult.Value.Where(line => line.GuidanceId == guidance.Id));
        guidance.GuidancePoints = new GuidancePointCollection(guidancePointBusinessResult.Value.Where(point => point.GuidanceId == guidance.Id));
      }
    }

    /// <summary>
    /// Returns, for each guidance that has headland link rows in the current domain, the map object
    /// ids of its not-worked lines and of its worked lines. Both queries take the ids as one table
    /// parameter, so any number of guidances costs two round trips. An empty id list gives an empty
    /// dictionary.
    /// </summary>
    public static BusinessResult<Dictionary<Guid, GuidanceGeometriesIds>> LoadGuidanceGeometriesIds(Connect connect, List<Guid> guidanceIds)
    {
      BusinessResult<Dictionary<Guid, GuidanceGeometriesIds>> businessResult = new BusinessResult<Dictionary<Guid, GuidanceGeometriesIds>>();

      string queryText = @"SELECT 
                                                PV.Guidance_NotWorkedHeadlandLine.GuidanceId as GuidanceId,
                                                PV.Guidance_NotWorkedHeadlandLine.MapObjectId as NotWorkedHeadlandLineMapObjectId 
                                                FROM PV.Guidance_NotWorkedHeadlandLine WHERE PV.Guidance_NotWorkedHeadlandLine.DomainId = @DomainId AND PV.Guidance_NotWorkedHeadlandLine.GuidanceId IN (SELECT Id FROM @GuidanceIds) ";

      string query2Text = @"SELECT 
                                                PV.Guidance_WorkedHeadlandLine.GuidanceId as GuidanceId,
                                                PV.Guidance_WorkedHeadlandLine.MapObjectId as WorkedHeadlandLineMapObjectId 
                                                FROM PV.Guidance_WorkedHeadlandLine WHERE PV.Guidance_WorkedHeadlandLine.DomainId = @DomainId AND PV.Guidance_WorkedHeadlandLine.GuidanceId IN (SELECT Id FROM @GuidanceIds) ";

      // Entries are created when first seen, and each list is created only when its own query
      // returns a row. For ids A and B, not-worked rows (A,m1),(A,m2) and a worked row (B,m3) give
      // A: not-worked [m1,m2] with worked null, and B: not-worked null with worked [m3]. A
      // guidance with no rows has no entry.
      Dictionary<Guid, GuidanceGeometriesIds> guidanceGeometriesIds = new Dictionary<Guid, GuidanceGeometriesIds>();
      Connect connectLocal = DalHelper.GetConnectLocal(connect);
      try
      {
        using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(queryText))
        {
          sqlCommand.Parameters.Clear();
          sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidanceIds", guidanceIds));
          sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

          using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
          {
            while (dataReader.Read())
            {
              Guid guidanceId = dataReader.GetGuidFromDataReader("GuidanceId");

              if (!guidanceGeometriesIds.ContainsKey(guidanceId))
                guidanceGeometriesIds.Add(guidanceId, new GuidanceGeometriesIds());

              if (guidanceGeometriesIds[guidanceId].NotWorkedHeadLandLineIds == null)
                guidanceGeometriesIds[guidanceId].NotWorkedHeadLandLineIds = new List<Guid>();

              guidanceGeometriesIds[guidanceId].NotWorkedHeadLandLineIds.Add(dataReader.GetGuidFromDataReader("NotWorkedHeadlandLineMapObjectId"));
            }
          }
        }

        // The second command reuses the same local connection only after the first reader and
        // command have been disposed by their using blocks. A new table parameter is built for it,
        // because parameters are bound per command.
        using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(query2Text))
        {
          sqlCommand.Parameters.Clear();
          sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidanceIds", guidanceIds));
          sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

          using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
          {
            while (dataReader.Read())
            {
              Guid guidanceId = dataReader.GetGuidFromDataReader("GuidanceId");

              if (!guidanceGeometriesIds.ContainsKey(guidanceId))
                guidanceGeometriesIds.Add(guidanceId, new GuidanceGeometriesIds());

              if (guidanceGeometriesIds[guidanceId].WorkedHeadLandLineIds == null)
                guidanceGeometriesIds[guidanceId].WorkedHeadLandLineIds = new List<Guid>();

              guidanceGeometriesIds[guidanceId].WorkedHeadLandLineIds.Add(dataReader.GetGuidFromDataReader("WorkedHeadlandLineMapObjectId"));
            }
          }

        }
      }
      catch (SqlException exception)
      {
        SqlDataExceptionHandlerGuidance exceptionsHandler = new SqlDataExceptionHandlerGuidance();
        exceptionsHandler.Analyze(exception, businessResult);
        // As in LoadGuidances, a SQL failure returns the result that holds the analysed
        // violations, without a Value.
        return businessResult;
      }
      finally
      {
        DalHelper.DisposeConnectLocal(connectLocal, connect);
      }

      businessResult.Value = guidanceGeometriesIds;
      return businessResult;
    }

    private static string GetWhereQueryForLoadingGuidanceQuery(LoadingLevel level, GuidanceFilter filter)
    {
      string queryText = String.Empty;

      if (filter != null && filter.FilterInfoLevels == FilterInfoLevels.ForSynchronisation)
      {
        // In sync mode, guidances whose id appears in PV.FreeGuidance are always excluded. This
        // branch reads filter.SyncFilter without a null check, so a synchronisation filter must
        // carry a SyncFilter.
        queryText = " @WHERE PV.Guidance.DomainId = @DomainId AND NOT EXISTS (SELECT PV.FreeGuidance.FreeGuideId FROM PV.FreeGuidance WHERE PV.FreeGuidance.FreeGuideId = PV.Guidance.Id) ";

        // With farm groups set, only guidances reached through ActionSupport, then Plot, then Farm
        // in those groups are kept, with the domain checked on Plot and Farm. The parameter
        // builder always binds @FarmGroupIds in sync mode, even when this clause is left out.
        if (filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
        {
          queryText += @"   AND (
                                                        PV.Guidance.Id IN (
                                                                            SELECT PV.ActionSupport.GuidanceId 
                                                                            FROM PV.ActionSupport
                                                                            INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
                                                                            WHERE PV.Plot.DomainId = @DomainId
                                                                            AND PV.Plot.FarmId IN ( SELECT FarmId 
                                                                                                    FROM PV.Farm 
                                                                                                    WHERE PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) 
                                                                                                    AND PV.Farm.DomainId = @DomainId
                                                                                                    )
                                                                            )
                                                        )";
        }

        if (filter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
        {
          // The id restriction is added after the farm group one, so when both apply a guidance
          // must match both.
          queryText += " AND PV.Guidance.Id IN (SELECT Id FROM @IdsToLoad) ";
        }
      }
      else
      {
        // This branch removes guidances that are also free guidances, unless the filter asks for
        // both kinds. A null filter is sent to the else branch, which restricts by domain only.
        if (filter != null && !filter.LoadGuidanceAndFreeGuidanceMapObjects)
        {
          queryText = " WHERE PV.Guidance.DomainId = @DomainId" +
                                        " AND NOT EXISTS (SELECT PV.FreeGuidance.FreeGuideId FROM PV.FreeGuidance WHERE PV.FreeGuidance.FreeGuideId = PV.Guidance.Id) ";
          // This clause refers to @HarvestYearId and @FarmIds. The parameter builder adds both
          // whenever DefaultFilterSettings is given, with an empty value when one is not set.
          if (filter.DefaultFilterSettings != null)
          {
            queryText += @" AND PV.Guidance.Id IN (
                                                                    SELECT PV.ActionSupport.GuidanceId 
                                                                    FROM PV.ActionSupport
                                                                    INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
                                                                    WHERE PV.ActionSupport.DomainId = @DomainId
                                                                    AND PV.Plot.HarvestYearId = @HarvestYearId
                                                                    AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds)
                                                                    )";
          }
        }
        else
        {
          // Both plot-linked and free guidances are allowed here. With DefaultFilterSettings the
          // OR below keeps a guidance if it is linked through ActionSupport to a plot of the
          // harvest year and farms, or if its free guidance row has that harvest year and one of
          // those farms.
          queryText = " WHERE PV.Guidance.DomainId = @DomainId ";
          if (filter?.DefaultFilterSettings != null)
          {
            queryText += @" AND (  PV.Guidance.Id IN (
                                                                    SELECT PV.ActionSupport.GuidanceId 
                                                                    FROM PV.ActionSupport
                                                                    INNER JOIN PV.Plot ON (PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId)
                                                                    WHERE PV.ActionSupport.DomainId = @DomainId
                                                                    AND PV.Plot.HarvestYearId = @HarvestYearId
                                                                    AND PV.Plot.FarmId IN (SELECT Id FROM @FarmIds)
                                                                    ) 
                                                        OR ( 
                                                                PV.Guidance.Id IN (
                                                                                SELECT PV.Guidance.Id 
                                                                                FROM PV.Guidance
                                                                                INNER JOIN PV.FreeGuidance ON (PV.FreeGuidance.FreeGuideId = PV.Guidance.Id)
                                                                                WHERE PV.FreeGuidance.HarvestYearId = @HarvestYearId
                                                                                AND PV.FreeGuidance.FarmId IN (SELECT Id FROM @FarmIds)
                                                                                )
                                                            )
                                                        )
                                                        ";
          }
        }

        // The level clause is added after the domain and default-settings clauses. For example,
        // level One with a non-sync filter, LoadGuidanceAndFreeGuidanceMapObjects false and no
        // DefaultFilterSettings gives " WHERE PV.Guidance.DomainId = @DomainId AND NOT EXISTS
        // (...) AND PV.Guidance.Id = @GuidanceId ".
        if (level == LoadingLevel.One)
        {
          queryText += " AND PV.Guidance.Id = @GuidanceId ";
        }
        else if (level == LoadingLevel.Many)
        {
          queryText += " AND PV.Guidance.Id IN (SELECT Id FROM @GuidancesIds) ";
        }
        else if (filter != null)
        {
          if (filter.MapFilter.MapObjectIds.IsNotNullOrEmpty())
          {
            queryText += " AND PV.Guidance.OutlineMapObjectId IN (SELECT id FROM @mapObjectIds) ";
          }

          if (filter.ActionSupportIds.IsNotNullOrEmpty())
          {
            queryText += " AND PV.Guidance.ActionSupportId IN (SELECT id FROM @ActionSupportIds) ";
          }
        }
      }


      return queryText;
    }

    /// <summary>
    /// The shared FROM for guidance loads: each guidance joins its outline map object in the same
    /// domain. A LEFT OUTER JOIN keeps guidances with no outline row.
    /// GetQueryForLoadingMapObjectsQuery places a caller's select list in front of this same text.
    /// </summary>
    public static string GetFromQueryForLoadingGuidanceQuery()
    {
      string queryText = @" @FROM PV.Guidance
                                    LEFT OUTER JOIN PV.MapObject ON (PV.Guidance.OutlineMapObjectId = PV.MapObject.Id AND PV.MapObject.DomainId = PV.Guidance.DomainId ) ";

      return queryText;
    }

    public static List<SqlParameter> GetParametersForLoadingGuidanceQuery(GuidanceFilter filter, LoadingLevel level, List<Guid> ids)
    {
      List<SqlParameter> sqlParameters = new List<SqlParameter>();
      sqlParameters.Add(SqlQueryService.CreateDomainIdParameter());

      if (filter != null && filter.FilterInfoLevels == FilterInfoLevels.ForSynchronisation)
      {
        if (filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
        {
          sqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.SyncFilter.FarmGroupIds));
        }
        else
        {
          // An empty table parameter is still bound when no farm groups are set. Binding
          // @FarmGroupIds in every sync call means no combination of filter values leaves that
          // name unbound when the clause is present.
          sqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", new List<Guid>()));
        }

        if (filter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
        {
          sqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", filter.SyncFilter.IdsToLoad));
        }
      }
      else
      {

        // When DefaultFilterSettings is present, both @HarvestYearId and @FarmIds are always
        // bound, with Guid.Empty or an empty table for missing values. With an empty farm list,
        // every IN (SELECT Id FROM @FarmIds) test in the WHERE text is false, so that clause keeps
        // no guidance.
        if (filter?.DefaultFilterSettings != null)
        {
          if (!GuidHelper.IsNullOrEmpty(filter.DefaultFilterSettings.HarvestYearId))
          {
            sqlParameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.DefaultFilterSettings.HarvestYearId));
          }
          else
          {
            sqlParameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", Guid.Empty));
          }

          if (filter?.DefaultFilterSettings != null && filter.DefaultFilterSettings.FarmIds.IsNotNullOrEmpty())
          {
            sqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", filter.DefaultFilterSettings.FarmIds));
          }
          else
          {
            sqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", new List<Guid>()));
          }

        }


        // For LoadingLevel.One only ids[0] is bound, so extra ids in the list are ignored.
        // LoadGuidances does not check the list for this level, and a null or empty list fails
        // here.
        if (level == LoadingLevel.One)
        {
          sqlParameters.Add(SqlQueryService.CreateGuidParameter("@GuidanceId", ids[0]));
        }
        else if (level == LoadingLevel.Many)
        {
          // LoadingLevel.Many binds the whole list as one table parameter, under the name
          // @GuidancesIds that the WHERE text uses for this level.
          sqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidancesIds", ids));
        }
        else if (filter != null)
        {
          if (filter.MapFilter.MapObjectIds.IsNotNullOrEmpty())
          {
            sqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@mapObjectIds", filter.MapFilter.MapObjectIds));
          }

          if (filter.ActionSupportIds.IsNotNullOrEmpty())
          {
            sqlParameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionSupportIds", filter.ActionSupportIds));
          }
        }
      }

      return sqlParameters;
    }
    #endregion LoadGuidance

    #region DeleteGuidance
    /// <summary>
    /// Removes a guidance's geometry without removing the guidance row itself. It deletes the
    /// headland and track link rows, clears the outline id, deletes reference lines and guidance
    /// points, and then deletes the collected map objects. The ActionSupport link and any
    /// PV.FreeGuidance row are left unchanged. An empty id list returns an empty result without
    /// opening a scope.
    /// </summary>
    public BusinessResult DeleteGuidancesGeometries(FilterBase guidanceFilter, List<Guid> guidanceIds, Connect connect)
    {
      BusinessResult businessResult = new BusinessResult();
      if (guidanceIds.Count > 0)
      {
        using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
        {
          Connect connectLocal = DalHelper.GetConnectLocal(connect);
          try
          {
            // The map object ids must be collected before DeleteGuidanceGeometries runs, because
            // that step deletes the link rows and clears the outline id these lookups read.
            List<Guid> mapObjectIds = GetGuidanceMapObjectsIds(guidanceIds, connectLocal);

            ReferenceLineDalService referenceLineDalService = new ReferenceLineDalService();
            GuidancePointDalService guidancePointDalService = new GuidancePointDalService();

            // Each helper is given connectLocal and opens its own TransactionScope from the option
            // DalHelper derives for that connection. Their results are merged without early
            // returns, so every step runs even after an earlier one reported a violation.
            BusinessResult subResult = DeleteGuidanceGeometries(guidanceIds, connectLocal);
            businessResult.Merge(subResult);

            subResult = referenceLineDalService.DeleteReferenceLines(new ReferenceLineFilter() { SyncFilter = guidanceFilter.SyncFilter, FilterInfoLevels = guidanceFilter.FilterInfoLevels }, guidanceIds, new List<Guid>(), DeleteReferenceLinesMode.GuidanceId, connectLocal);
            businessResult.Merge(subResult);

            subResult = guidancePointDalService.DeleteGuidancePoints(new GuidancePointFilter() { SyncFilter = guidanceFilter.SyncFilter, FilterInfoLevels = guidanceFilter.FilterInfoLevels }, guidanceIds, connectLocal);
            businessResult.Merge(subResult);

            if (mapObjectIds != null)
            {
              // Unlike DeleteGuidances, this step runs in synchronisation mode too. Violations
              // from the map object delete are written straight into businessResult.
              new MapObjectDalService().DeleteMapObjects(mapObjectIds, connectLocal, businessResult, MapObjectTables.All);
            }

            if (!businessResult.HasViolations())
            {
              // If any step recorded a violation, the scope is disposed without Complete and the
              // transaction is rolled back. A SqlException also skips this line, because the catch
              // below does not complete the scope.
              transactionScope.Complete();
            }
          }
          catch (SqlException exception)
          {
            SqlDataExceptionHandlerGuidance exceptionsHandler = new SqlDataExceptionHandlerGuidance();
            exceptionsHandler.Analyze(exception, businessResult);
          }
          finally
          {
            DalHelper.DisposeConnectLocal(connectLocal, connect);
          }
        }
      }
      return businessResult;
    }

    /// <summary>
    /// Fully deletes guidances. It first collects their map object ids, then clears ActionSupport
    /// links, deletes geometry links, reference lines and guidance points, then the PV.FreeGuidance
    /// rows and then the PV.Guidance rows. Outside synchronisation it also deletes the collected
    /// map objects. guidanceIds and guidanceFilter must not be null, and an empty id list returns
    /// at once.
    /// </summary>
    public BusinessResult DeleteGuidances(FilterBase guidanceFilter, List<Guid> guidanceIds, ConnectBase connect = null)
    {        
      BusinessResult businessResult = new BusinessResult();

      if (guidanceIds.Count == 0)
      {
        return businessResult;
      }

      using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        ConnectBase connectLocal = DalHelper.GetConnectLocal(connect);
        try
        {
          List<Guid> mapObjectIds = GetGuidanceMapObjectsIds(guidanceIds, connectLocal);

          ReferenceLineDalService referenceLineDalService = new ReferenceLineDalService();
          GuidancePointDalService guidancePointDalService = new GuidancePointDalService();

          // ActionSupport rows that point at these guidances have their GuidanceId set to NULL
          // before the guidance rows are deleted. Afterwards no ActionSupport row in the domain
          // still holds a deleted guidance id.
          businessResult.Merge(DeleteGuidanceActionSupportLink(guidanceIds, connectLocal));

          businessResult.Merge(DeleteGuidanceGeometries(guidanceIds, connectLocal));
          businessResult.Merge(referenceLineDalService.DeleteReferenceLines(new ReferenceLineFilter() { FilterInfoLevels = guidanceFilter.FilterInfoLevels, SyncFilter = guidanceFilter.SyncFilter }, guidanceIds, new List<Guid>(), DeleteReferenceLinesMode.GuidanceId, connectLocal));
          businessResult.Merge(guidancePointDalService.DeleteGuidancePoints(new GuidancePointFilter() { FilterInfoLevels = guidanceFilter.FilterInfoLevels, SyncFilter = guidanceFilter.SyncFilter }, guidanceIds, connectLocal));

          // Free guidance rows are keyed by the guidance id, so they are deleted before the
          // PV.Guidance rows they refer to, inside the same scope.
          string queryText = @"DELETE PV.FreeGuidance 
                                                        FROM PV.FreeGuidance
						WHERE PV.FreeGuidance.FreeGuideId IN (SELECT Id FROM @GuidanceIds) 
						AND DomainId = @DomainId;";

          using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(queryText))
          {
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidanceIds", guidanceIds));

            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
            sqlCommand.ExecuteNonQuery();
          }

          queryText = @"DELETE PV.Guidance 
                                                        FROM PV.Guidance
						WHERE PV.Guidance.Id IN (SELECT Id FROM @GuidanceIds) 
						AND DomainId = @DomainId;";

          using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(queryText))
          {
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidanceIds", guidanceIds));

            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
            sqlCommand.ExecuteNonQuery();
          }

          // In synchronisation mode the map objects are left alone and only the guidance side is
          // removed. A normal delete also removes the outline, headland and track map objects
          // gathered at the start.
          if (mapObjectIds != null && guidanceFilter.FilterInfoLevels != FilterInfoLevels.ForSynchronisation)
          {
            new MapObjectDalService().DeleteMapObjects(mapObjectIds, connectLocal, businessResult, MapObjectTables.All);
          }

          if (!businessResult.HasViolations())
          {
            transactionScope.Complete();
          }
        }
        catch (SqlException exception)
        {
          SqlDataExceptionHandlerGuidance exceptionsHandler = new SqlDataExceptionHandlerGuidance();
          exceptionsHandler.Analyze(exception, businessResult);
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }

      return businessResult;
    }

    /// <summary>
    /// Clears PV.ActionSupport.GuidanceId for the given guidances in the current domain, inside its
    /// own scope. No step in the try adds a violation, so the scope completes whenever the update
    /// does not throw. A SqlException goes to the Action exception handler instead.
    /// </summary>
    private BusinessResult DeleteGuidanceActionSupportLink(List<Guid> guidanceIds, ConnectBase connect)
    {
      BusinessResult businessResult = new BusinessResult();

      string queryText = @"   UPDATE PV.ActionSupport
                                SET PV.ActionSupport.GuidanceId = NULL
                                WHERE PV.ActionSupport.DomainId = @DomainId
                                AND PV.ActionSupport.GuidanceId IN (SELECT Id FROM @GuidanceIds)";

      using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        ConnectBase connectLocal = DalHelper.GetConnectLocal(connect);
        try
        {
          using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(queryText))
          {
            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidanceIds", guidanceIds));

            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
            sqlCommand.ExecuteNonQuery();
          }

          if (!businessResult.HasViolations())
          {
            transactionScope.Complete();
          }
        }
        catch (SqlException exception)
        {
          SqlDataExceptionHandlerAction exceptionsHandler = new SqlDataExceptionHandlerAction();
          exceptionsHandler.Analyze(exception, businessResult);
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }

      return businessResult;
    }

    /// <summary>
    /// Deletes the not-worked headland, worked headland and track polygon link rows for the
    /// guidances and then sets their OutLineMapObjectId to NULL. The map object rows are not
    /// deleted here; callers delete them from ids they gathered beforehand.
    /// </summary>
    private BusinessResult DeleteGuidanceGeometries(List<Guid> guidanceIds, ConnectBase connect)
    {
      string queryText1 = @"   DELETE FROM PV.Guidance_NotWorkedHeadlandLine
						WHERE PV.Guidance_NotWorkedHeadlandLine.GuidanceId IN (SELECT Id FROM @GuidanceIds) 
						AND DomainId = @DomainId;";
      string queryText2 = @"  DELETE FROM PV.Guidance_WorkedHeadlandLine
						WHERE PV.Guidance_WorkedHeadlandLine.GuidanceId IN (SELECT Id FROM @GuidanceIds) 
						AND DomainId = @DomainId;";
      string queryText5 = @"   DELETE FROM PV.Guidance_TrackPoly
						WHERE PV.Guidance_TrackPoly.GuidanceId IN (SELECT Id FROM @GuidanceIds) 
						AND DomainId = @DomainId;";

      BusinessResult businessResult = new BusinessResult();
      string queryText = @" UPDATE PV.Guidance
                                            SET PV.Guidance.OutLineMapObjectId = NULL
                                            WHERE PV.Guidance.Id IN (SELECT Id FROM @GuidanceIds)
                                                AND PV.Guidance.DomainId = @DomainId";
      using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        ConnectBase connectLocal = DalHelper.GetConnectLocal(connect);
        try
        {
          // All four statements bind the same two parameters and run one after another on the same
          // local connection. The first SqlException skips the remaining statements and Complete.
          using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(queryText1))
          {
            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidanceIds", guidanceIds));
            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
            sqlCommand.ExecuteNonQuery();
          }

          using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(queryText2))
          {
            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidanceIds", guidanceIds));
            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
            sqlCommand.ExecuteNonQuery();
          }

          using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(queryText5))
          {
            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidanceIds", guidanceIds));
            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
            sqlCommand.ExecuteNonQuery();
          }

          using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(queryText))
          {
            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidanceIds", guidanceIds));
            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
            sqlCommand.ExecuteNonQuery();
          }

          if (!businessResult.HasViolations())
          {
            transactionScope.Complete();
          }
        }
        catch (SqlException exception)
        {
          SqlDataExceptionHandlerGuidance exceptionsHandler = new SqlDataExceptionHandlerGuidance();
          exceptionsHandler.Analyze(exception, businessResult);
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }
      }
      return businessResult;
    }

    /// <summary>
    /// Collects every map object id a guidance refers to: its outline, then its not-worked headland
    /// lines, worked headland lines and track polygons, in that order. A guidance with outline O,
    /// lines n1 and n2 and track t1 gives [O, n1, n2, t1]. There is no catch here, so a
    /// SqlException goes to the caller's handler.
    /// </summary>
    private List<Guid> GetGuidanceMapObjectsIds(List<Guid> guidanceIds, ConnectBase connect)
    {
      List<Guid> mapObjectIds = new List<Guid>();

      string queryMapObject0 = @"SELECT PV.Guidance.OutlineMapObjectId as MapObjectId FROM PV.Guidance
                                    WHERE PV.Guidance.Id IN (SELECT Id FROM @guidanceIds) 
                                                    AND DomainId = @DomainId;";

      string queryMapObject1 = @"SELECT PV.Guidance_NotWorkedHeadlandLine.MapObjectId as MapObjectId FROM PV.Guidance_NotWorkedHeadlandLine
                                    WHERE PV.Guidance_NotWorkedHeadlandLine.GuidanceId IN (SELECT Id FROM @guidanceIds) 
                                                    AND DomainId = @DomainId;";

      string queryMapObject2 = @"SELECT PV.Guidance_WorkedHeadlandLine.MapObjectId as MapObjectId FROM PV.Guidance_WorkedHeadlandLine
                                    WHERE PV.Guidance_WorkedHeadlandLine.GuidanceId IN (SELECT Id FROM @guidanceIds) 
                                                    AND DomainId = @DomainId;";

      string queryMapObject5 = @"SELECT PV.Guidance_TrackPoly.MapObjectId as MapObjectId FROM PV.Guidance_TrackPoly
                                    WHERE PV.Guidance_TrackPoly.GuidanceId IN (SELECT Id FROM @guidanceIds) 
                                                    AND DomainId = @DomainId;";

      // Each of the four commands runs on the connection it is given, and the reader is disposed
      // before the next command starts. The same guidance id list is bound again for each command.
      using (SqlCommand sqlCommand = connect.CreateSqlCommand(queryMapObject0))
      {
        sqlCommand.Parameters.Clear();
        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@guidanceIds", guidanceIds));

        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
        {
          while (dataReader.Read())
          {
            mapObjectIds.Add(dataReader.GetGuidFromDataReader("MapObjectId"));
          }
        }
      }

      using (SqlCommand sqlCommand = connect.CreateSqlCommand(queryMapObject1))
      {
        sqlCommand.Parameters.Clear();
        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@guidanceIds", guidanceIds));

        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
        {
          while (dataReader.Read())
          {
            mapObjectIds.Add(dataReader.GetGuidFromDataReader("MapObjectId"));
          }
        }
      }

      using (SqlCommand sqlCommand = connect.CreateSqlCommand(queryMapObject2))
      {
        sqlCommand.Parameters.Clear();
        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@guidanceIds", guidanceIds));

        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
        {
          while (dataReader.Read())
          {
            mapObjectIds.Add(dataReader.GetGuidFromDataReader("MapObjectId"));
          }
        }
      }

      using (SqlCommand sqlCommand = connect.CreateSqlCommand(queryMapObject5))
      {
        sqlCommand.Parameters.Clear();
        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@guidanceIds", guidanceIds));

        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
        {
          while (dataReader.Read())
          {
            mapObjectIds.Add(dataReader.GetGuidFromDataReader("MapObjectId"));
          }
        }
      }

      // Ids that GuidHelper.IsNullOrEmpty flags are dropped, so a guidance whose outline column is
      // NULL adds nothing for it. The method always returns a list, possibly empty, never null.
      return mapObjectIds.Where(guid => !GuidHelper.IsNullOrEmpty(guid)).ToList();
    }
    #endregion DeleteGuidance

    #region AddGuidance
    /// <summary>
    /// Inserts guidances and their linked data in one scope. When addMapObjects is set the map
    /// objects are written first, then one PV.Guidance row per guidance, then headland links,
    /// reference lines and guidance points through AddLinkedData. guidances and guidanceFilter must
    /// not be null.
    /// </summary>
    public BusinessResult AddGuidances(GuidanceFilter guidanceFilter, GuidanceCollection guidances, Dictionary<Guid, GuidanceGeometries> guidanceGeometries,
                                                Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries, Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries,
                                                Guid sheetId, Boolean addMapObjects, Connect connect)
    {
      ParameterHelper.CheckNullParameter(guidances, "guidances");
      ParameterHelper.CheckNullParameter(guidanceFilter, "guidanceFilter");
      SyncSqlQueryService.CheckSyncNullParameter(guidanceFilter.FilterInfoLevels == FilterInfoLevels.ForSynchronisation);
      BusinessResult businessResult = new BusinessResult();


      BusinessResult result;

      using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        Connect connectLocal = DalHelper.GetConnectLocal(connect);

        string queryText = @"INSERT INTO PV.Guidance (Id, DomainId, IdPlot, Caption, CreateDate, Pause, PauseX, PauseY, Temporary, AttachPoint, EquipmentName,
                                                        HelpSection, OffsetSide, OffsetValue, PositionEquipment, Section1, Section2, Section3,
                                                        Section4, Section5, Section6,Section7,Section8,SectionCount,ToolWidth,WidthCover,Mode,OutLineMapObjectId,
                                                        BeginDate, EndDate, FromAcquisition, WithAutoHeadland, AutoHeadlandWidth, WithAutoSL, IdVehicule, IdEquipment,
                                                        NudgeIncrement, OutlineGuidanceCount, WorkTime, IdSurfaceUnit, IdDistanceUnit, AllVisible, LastPosX, LastPosY,
                                                        LastScale, GridVisible, GridStep, DateAjust) 
                                            VALUES (@Id, @DomainId, @PlotId, @Caption, @CreateDate, @Pause, @PauseX, @PauseY, @Temporary, @AttachPoint, @EquipmentName,
                                                        @HelpSection, @OffsetSide, @OffsetValue, @PositionEquipment, @Section1, @Section2, @Section3,
                                                        @Section4, @Section5, @Section6, @Section7,@Section8,@SectionCount,@ToolWidth,@WidthCover,@Mode,@OutLineMapObjectId,
                                                        @BeginDate, @EndDate, @FromAcquisition, @WithAutoHeadland, @AutoHeadlandWidth, @WithAutoSL, @IdVehicule, @IdEquipment,
                                                        @NudgeIncrement, @OutlineGuidanceCount, @WorkTime, @IdSurfaceUnit, @IdDistanceUnit, @AllVisible, @LastPosX, @LastPosY,
                                                        @LastScale, @GridVisible, @GridStep, @DateAjust);";

        try
        {
          // Map objects are added before any guidance row, so the outline and headland objects
          // exist when the guidance rows and link rows that name them are inserted. A violation
          // here returns at once; the finally disposes the connection and the scope is not
          // completed.
          if (addMapObjects)
          {
            businessResult.Merge(AddMapObjects(guidanceGeometries, sheetId, connectLocal));
            if (businessResult.HasViolations()) return businessResult;
          }

          foreach (Guidance guidance in guidances)
          {

            try
            {
              // The same INSERT text is used for every guidance, with a new command and a full set
              // of parameters per row. The INSERT column list and the VALUES list must stay in the
              // same order, with one parameter per placeholder.
              using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(queryText))
              {
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", guidance.Id));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PlotId", guidance.PlotId));
                sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Caption", guidance.Caption, false));
                sqlCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@CreateDate", guidance.CreateDate));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Pause", guidance.Pause));
                sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PauseX", guidance.PauseX));
                sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PauseY", guidance.PauseY));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Temporary", guidance.Temporary));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@AttachPoint", guidance.GuidanceEquipment.AttachPoint));
                sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@EquipmentName", guidance.GuidanceEquipment.EquipmentName, false));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@HelpSection", guidance.GuidanceEquipment.HelpSection));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@OffsetSide", guidance.GuidanceEquipment.OffsetSide));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@OffsetValue", guidance.GuidanceEquipment.OffsetValue));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PositionEquipment", guidance.GuidanceEquipment.PositionEquipment));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section1", guidance.GuidanceEquipment.Section1));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section2", guidance.GuidanceEquipment.Section2));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section3", guidance.GuidanceEquipment.Section3));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section4", guidance.GuidanceEquipment.Section4));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section5", guidance.GuidanceEquipment.Section5));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section6", guidance.GuidanceEquipment.Section6));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section7", guidance.GuidanceEquipment.Section7));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section8", guidance.GuidanceEquipment.Section8));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SectionCount", guidance.GuidanceEquipment.SectionCount));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ToolWidth", guidance.GuidanceEquipment.ToolWidth));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@WidthCover", guidance.GuidanceEquipment.WidthCover));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Mode", (int)guidance.Mode));
                // The outline id is bound with the non-nullable Guid helper, unlike PlotId,
                // vehicle and equipment. Every inserted guidance is therefore given a value for
                // OutLineMapObjectId.
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OutLineMapObjectId", guidance.OutLineMapObjectId));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@BeginDate", guidance.BeginDate));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndDate", guidance.EndDate));
                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@FromAcquisition", guidance.FromAcquisition));
                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@WithAutoHeadland", guidance.WithAutoHeadLand));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@AutoHeadlandWidth", guidance.AutoHeadLandWidth));
                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@WithAutoSL", guidance.WithAutoSL));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@IdVehicule", guidance.GuidanceEquipment.VehiculeId));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@IdEquipment", guidance.GuidanceEquipment.EquipmentId));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@NudgeIncrement", guidance.NudgeIncrement));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@OutlineGuidanceCount", guidance.OutlineGuidanceCount));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@WorkTime", guidance.WorkTime));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@IdSurfaceUnit", guidance.SurfaceUnitId));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@IdDistanceUnit", guidance.DistanceUnitId));
                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@AllVisible", guidance.AllVisible));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@LastPosX", guidance.LastPosX));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@LastPosY", guidance.LastPosY));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@LastScale", guidance.LastScale));
                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@GridVisible", guidance.GridVisible));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@GridStep", guidance.GridStep));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@DateAjust", guidance.DateAjust));

                SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                sqlCommand.ExecuteNonQuery();
              }
            }
            catch (SqlException exception)
            {
              // The first failing insert is analysed against that guidance and the loop stops, so
              // later guidances are not attempted. Only a SqlException is caught here; other
              // exceptions leave through the outer finally without Complete.
              SqlDataExceptionHandlerGuidance exceptionsHandler = new SqlDataExceptionHandlerGuidance();
              exceptionsHandler.Analyze(exception, guidance, businessResult);
              break;
            }
          }

          // Linked data is written only when the guidance rows produced no violations. Exceptions
          // thrown in AddLinkedData, including SqlException, are not caught in this method; they
          // pass through the finally and the scope is disposed without Complete.
          if (businessResult.IsSuccess)
          {
            result = AddLinkedData(guidanceGeometries, referenceLineGeometries, guidancePointsGeometries, sheetId, connectLocal, guidances, guidanceFilter);
            businessResult.Merge(result);
          }
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }

        if (!businessResult.HasViolations())
        {
          transactionScope.Complete();
        }

      }



      return businessResult;
    }

    /// <summary>
    /// Writes the children of guidances whose rows already exist. It inserts the headland link rows
    /// from guidanceGeometries, then, for each guidance, its reference lines and its guidance
    /// points. Each geometry dictionary is indexed by guidance id, and children are skipped when
    /// their list is null or empty or their geometry dictionary is null.
    /// </summary>
    private BusinessResult AddLinkedData(Dictionary<Guid, GuidanceGeometries> guidanceGeometries, Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries,
                                              Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries, Guid sheetId, Connect connectLocal, GuidanceCollection guidances,
                                              GuidanceFilter guidanceFilter)
    {
      BusinessResult businessResult = new BusinessResult();
      ReferenceLineDalService referenceLineDalService = new ReferenceLineDalService();
      GuidancePointDalService guidancePointDalService = new GuidancePointDalService();
      BusinessResult subResult;

      if (guidanceGeometries != null)
      {
        // A null geometry dictionary skips the headland links entirely. Track polygons in the
        // dictionary are not written by AddGuidanceGeometries.
        AddGuidanceGeometries(guidanceGeometries, connectLocal);
      }

      foreach (Guidance guidance in guidances)
      {
        if (guidance.ReferenceLines != null && guidance.ReferenceLines.Count > 0 && referenceLineGeometries != null)
        {
          // referenceLineGeometries must contain the guidance's id whenever the guidance has
          // reference lines, or the indexer throws KeyNotFoundException. The last boolean is true
          // exactly when a sheet id was supplied.
          referenceLineDalService.AddReferenceLines(new ReferenceLineFilter() { FilterInfoLevels = guidanceFilter.FilterInfoLevels, SyncFilter = guidanceFilter.SyncFilter }, guidance.ReferenceLines, referenceLineGeometries[guidance.Id], sheetId, !(sheetId == Guid.Empty), connectLocal);
        }

        if (guidance.GuidancePoints != null && guidance.GuidancePoints.Count > 0 && guidancePointsGeometries != null)
        {
          // As with reference lines, guidancePointsGeometries must hold an entry for every
          // guidance that has points. Only the guidance point result is merged into the returned
          // result here.
          subResult = guidancePointDalService.AddGuidancePoints(new GuidancePointFilter() { FilterInfoLevels = guidanceFilter.FilterInfoLevels, SyncFilter = guidanceFilter.SyncFilter }, guidance.GuidancePoints, guidancePointsGeometries[guidance.Id], sheetId, connectLocal);
          businessResult.Merge(subResult);
        }
      }

      return businessResult;
    }

    /// <summary>
    /// Prepares and writes the map objects for new guidances. It looks up the sheet's business
    /// kind, gets one business kind id per ObjectKind for that kind, stamps those ids on the
    /// outline and headland objects, and adds the objects to the sheet when a sheet id is given.
    /// </summary>
    private BusinessResult AddMapObjects(Dictionary<Guid, GuidanceGeometries> guidanceGeometries, Guid sheetId, Connect connectLocal)
    {
      BusinessResult businessResult = new BusinessResult();
      BusinessResult subResult = new BusinessResult();

      MapObjectDalService mapObjectDalService = new MapObjectDalService();

      SheetBusinessKindKind sheetBusinessKindKind = SheetDalService.GetSheetBusinessKindKind(sheetId, connectLocal, subResult);
      businessResult.Merge(subResult);

      if (businessResult.HasViolations()) return businessResult;


      // Four kinds are requested, but only Outline, WorkedHeadLandPolygone and
      // NotWorkedHeadLandPolygone are used below. The Value indexer throws KeyNotFoundException if
      // one of those three is missing from the returned dictionary.
      BusinessResult<Dictionary<ObjectKind, Guid>> objectApparenceBusinessResult = MapObjectDalService.GetObjectBusinessKindIds(new List<ObjectKind>() { ObjectKind.Outline, ObjectKind.TrackPolygone, ObjectKind.WorkedHeadLandPolygone, ObjectKind.NotWorkedHeadLandPolygone }, sheetBusinessKindKind, connectLocal);
      businessResult.Merge(objectApparenceBusinessResult);

      if (businessResult.HasViolations()) return businessResult;

      // Every GuidanceGeometries value must have a non-null OutlineMapObject and non-null worked
      // and not-worked collections, or this loop throws. Track polygon objects keep whatever
      // business kind they already had.
      foreach (GuidanceGeometries geometry in guidanceGeometries.Values)
      {
        geometry.OutlineMapObject.ObjectBusinessKindId = objectApparenceBusinessResult.Value[ObjectKind.Outline];

        foreach (PVMapObject mapObject in geometry.WorkedHeadLandPolygonMapObjects)
        {
          mapObject.ObjectBusinessKindId = objectApparenceBusinessResult.Value[ObjectKind.WorkedHeadLandPolygone];
        }

        foreach (PVMapObject mapObject in geometry.NotWorkedHeadLandPolygonMapObjects)
        {
          mapObject.ObjectBusinessKindId = objectApparenceBusinessResult.Value[ObjectKind.NotWorkedHeadLandPolygone];
        }
      }

      // Insérer le lien MapObject-Sheet
      if (guidanceGeometries.Any() && sheetId != Guid.Empty)
      {
        IEnumerable<PVMapObject> mapObjects = guidanceGeometries.Values.Select(mo => mo.OutlineMapObject);
        foreach (PVMapObjectCollection moc in guidanceGeometries.Values.Select(mo => mo.WorkedHeadLandPolygonMapObjects))
        {
          mapObjects = mapObjects.Concat(moc);
        }

        foreach (PVMapObjectCollection moc in guidanceGeometries.Values.Select(mo => mo.NotWorkedHeadLandPolygonMapObjects))
        {
          mapObjects = mapObjects.Concat(moc);
        }

        mapObjectDalService.AddMapObjects(sheetId, mapObjects.ToList(), connectLocal, businessResult, MapObjectTables.All);
      }

      return businessResult;
    }

    /// <summary>
    /// Same lookup and stamping as AddMapObjects, but the collected objects go to
    /// MapObjectDalService.UpdateMapObjects with this sheet, so existing map object rows are
    /// changed instead of added.
    /// </summary>
    private BusinessResult UpdateMapObjects(Dictionary<Guid, GuidanceGeometries> guidanceGeometries, Guid sheetId, Connect connectLocal)
    {
      BusinessResult businessResult = new BusinessResult();
      BusinessResult subResult = new BusinessResult();

      MapObjectDalService mapObjectDalService = new MapObjectDalService();

      SheetBusinessKindKind sheetBusinessKindKind = SheetDalService.GetSheetBusinessKindKind(sheetId, connectLocal, subResult);
      businessResult.Merge(subResult);

      if (businessResult.HasViolations()) return businessResult;

      BusinessResult<Dictionary<ObjectKind, Guid>> objectApparenceBusinessResult = MapObjectDalService.GetObjectBusinessKindIds(new List<ObjectKind>() { ObjectKind.Outline, ObjectKind.TrackPolygone, ObjectKind.WorkedHeadLandPolygone, ObjectKind.NotWorkedHeadLandPolygone }, sheetBusinessKindKind, connectLocal);
      businessResult.Merge(objectApparenceBusinessResult);

      if (businessResult.HasViolations()) return businessResult;

      foreach (GuidanceGeometries geometry in guidanceGeometries.Values)
      {
        geometry.OutlineMapObject.ObjectBusinessKindId = objectApparenceBusinessResult.Value[ObjectKind.Outline];

        foreach (PVMapObject mapObject in geometry.WorkedHeadLandPolygonMapObjects)
        {
          mapObject.ObjectBusinessKindId = objectApparenceBusinessResult.Value[ObjectKind.WorkedHeadLandPolygone];
        }

        foreach (PVMapObject mapObject in geometry.NotWorkedHeadLandPolygonMapObjects)
        {
          mapObject.ObjectBusinessKindId = objectApparenceBusinessResult.Value[ObjectKind.NotWorkedHeadLandPolygone];
        }
      }

      if (guidanceGeometries.Any() && sheetId != Guid.Empty)
      {
        IEnumerable<PVMapObject> mapObjects = guidanceGeometries.Values.Select(mo => mo.OutlineMapObject);
        foreach (PVMapObjectCollection moc in guidanceGeometries.Values.Select(mo => mo.WorkedHeadLandPolygonMapObjects))
        {
          mapObjects = mapObjects.Concat(moc);
        }

        foreach (PVMapObjectCollection moc in guidanceGeometries.Values.Select(mo => mo.NotWorkedHeadLandPolygonMapObjects))
        {
          mapObjects = mapObjects.Concat(moc);
        }

        mapObjectDalService.UpdateMapObjects(mapObjects.ToList(), sheetId, true, connectLocal, businessResult, MapObjectTables.All, true);
      }

      return businessResult;
    }

    /// <summary>
    /// Inserts one PV.Guidance_NotWorkedHeadlandLine or PV.Guidance_WorkedHeadlandLine row per map
    /// object id, keyed by the dictionary's guidance id. Track polygons get no rows here. There is
    /// no catch, so a failed insert throws to the caller and ends the remaining inserts.
    /// </summary>
    private void AddGuidanceGeometries(Dictionary<Guid, GuidanceGeometries> guidanceGeometries, Connect connect)
    {
      string queryText1 = @"INSERT INTO PV.Guidance_NotWorkedHeadlandLine (MapObjectId, GuidanceId, DomainId) 
                                            VALUES (@MapObjecId, @GuidanceId, @DomainId) ;";

      string queryText2 = @"INSERT INTO PV.Guidance_WorkedHeadlandLine (MapObjectId, GuidanceId, DomainId) 
                                            VALUES (@MapObjecId, @GuidanceId, @DomainId) ;";

      foreach (Guid guidanceId in guidanceGeometries.Keys)
      {
        // The parameter name @MapObjecId matches the spelling in both INSERT texts; renaming it on
        // one side only would leave the placeholder unbound.
        foreach (Guid mapObjectId in guidanceGeometries[guidanceId].NotWorkedHeadLandPolygonMapObjects.Select(mo => mo.Id))
        {
          using (SqlCommand sqlCommand = connect.CreateSqlCommand(queryText1))
          {
            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@GuidanceId", guidanceId));
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjecId", mapObjectId));

            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
            sqlCommand.ExecuteNonQuery();
          }
        }

        foreach (Guid mapObjectId in guidanceGeometries[guidanceId].WorkedHeadLandPolygonMapObjects.Select(mo => mo.Id))
        {
          using (SqlCommand sqlCommand = connect.CreateSqlCommand(queryText2))
          {
            sqlCommand.Parameters.Clear();
            sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@GuidanceId", guidanceId));
            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@MapObjecId", mapObjectId));

            SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
            sqlCommand.ExecuteNonQuery();
          }
        }
      }
    }
    #endregion AddGuidance

    #region UpdateGuidance
    /// <summary>
    /// Rewrites existing guidance rows and their linked data. Outside synchronisation it first
    /// updates the map objects, then updates each PV.Guidance row by id and domain, then runs
    /// AddLinkedData as the add path does. guidances must not be null, and guidanceFilter and
    /// guidanceGeometries are dereferenced without a null check.
    /// </summary>
    public BusinessResult UpdateGuidances(GuidanceFilter guidanceFilter, GuidanceCollection guidances, Dictionary<Guid, GuidanceGeometries> guidanceGeometries,
                                                Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries, Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries,
                                                Guid sheetId, Connect connect)
    {
      ParameterHelper.CheckNullParameter(guidances, "guidances");
      SyncSqlQueryService.CheckSyncNullParameter(guidanceFilter.FilterInfoLevels == FilterInfoLevels.ForSynchronisation);
      BusinessResult businessResult = new BusinessResult();

      BusinessResult result;

      // As in add and delete, the scope option comes from DalHelper for the connect argument, so
      // the update takes part in the caller's transaction when a connection is given.
      using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
      {
        Connect connectLocal = DalHelper.GetConnectLocal(connect);

        string queryText = @"  UPDATE PV.Guidance SET
                                                        PV.Guidance.IdPlot = @PlotId,
                                                        PV.Guidance.Caption = @Caption, 
                                                        PV.Guidance.CreateDate = @CreateDate, 
                                                        PV.Guidance.Pause = @Pause, 
                                                        PV.Guidance.PauseX = @PauseX, 
                                                        PV.Guidance.PauseY = @PauseY, 
                                                        PV.Guidance.Temporary = @Temporary, 
                                                        PV.Guidance.AttachPoint = @AttachPoint, 
                                                        PV.Guidance.EquipmentName = @EquipmentName,
                                                        PV.Guidance.HelpSection = @HelpSection, 
                                                        PV.Guidance.OffsetSide = @OffsetSide, 
                                                        PV.Guidance.OffsetValue = @OffsetValue, 
                                                        PV.Guidance.PositionEquipment = @PositionEquipment, 
                                                        PV.Guidance.Section1 = @Section1, 
                                                        PV.Guidance.Section2 = @Section2, 
                                                        PV.Guidance.Section3 = @Section3,
                                                        PV.Guidance.Section4 = @Section4, 
                                                        PV.Guidance.Section5 = @Section5, 
                                                        PV.Guidance.Section6 = @Section6,
                                                        PV.Guidance.Section7 = @Section7,
                                                        PV.Guidance.Section8 = @Section8,
                                                        PV.Guidance.SectionCount = @SectionCount,
                                                        PV.Guidance.ToolWidth = @ToolWidth,
                                                        PV.Guidance.WidthCover = @WidthCover,
                                                        PV.Guidance.Mode = @Mode,
                                                        PV.Guidance.BeginDate = @BeginDate,
                                                        PV.Guidance.EndDate = @EndDate,
                                                        PV.Guidance.FromAcquisition = @FromAcquisition,
                                                        PV.Guidance.WithAutoHeadland = @WithAutoHeadland,
                                                        PV.Guidance.AutoHeadlandWidth = @AutoHeadlandWidth,
                                                        PV.Guidance.WithAutoSL = @WithAutoSL,
                                                        PV.Guidance.IdVehicule = @IdVehicule,
                                                        PV.Guidance.IdEquipment = @IdEquipment,
                                                        PV.Guidance.NudgeIncrement = @NudgeIncrement,
                                                        PV.Guidance.OutLineMapObjectId = @OutLineMapObjectId,
                                                        PV.Guidance.OutlineGuidanceCount = @OutlineGuidanceCount,
                                                        PV.Guidance.WorkTime = @WorkTime,
                                                        PV.Guidance.IdSurfaceUnit = @IdSurfaceUnit,
                                                        PV.Guidance.IdDistanceUnit = @IdDistanceUnit,
                                                        PV.Guidance.AllVisible = @AllVisible,
                                                        PV.Guidance.LastPosX = @LastPosX,
                                                        PV.Guidance.LastPosY = @LastPosY,
                                                        PV.Guidance.LastScale = @LastScale,
                                                        PV.Guidance.GridVisible = @GridVisible,
                                                        PV.Guidance.GridStep = @GridStep,
                                                        PV.Guidance.DateAjust = @DateAjust
                                                    WHERE PV.Guidance.Id = @GuidanceId
                                                    AND PV.Guidance.DomainId = @DomainId;";

        try
        {
          // In synchronisation mode, or when no geometries are given, map objects are not touched
          // and only guidance rows and linked data are written.
          if (guidanceGeometries.Any() && guidanceFilter.FilterInfoLevels != FilterInfoLevels.ForSynchronisation)
          {
            businessResult.Merge(UpdateMapObjects(guidanceGeometries, sheetId, connectLocal));
            if (businessResult.HasViolations()) return businessResult;
          }

          foreach (Guidance guidance in guidances)
          {
            try
            {
              using (SqlCommand sqlCommand = connectLocal.CreateSqlCommand(queryText))
              {
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // The key is bound as @GuidanceId, not @Id as in the INSERT, because the UPDATE's
                // WHERE clause uses that name. The SET list does not include DomainId or Id, so
                // neither changes.
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@GuidanceId", guidance.Id));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PlotId", guidance.PlotId));
                sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Caption", guidance.Caption, false));
                sqlCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@CreateDate", guidance.CreateDate));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Pause", guidance.Pause));
                sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PauseX", guidance.PauseX));
                sqlCommand.Parameters.Add(SqlQueryService.CreateDecimalParameter("@PauseY", guidance.PauseY));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Temporary", guidance.Temporary));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@AttachPoint", guidance.GuidanceEquipment.AttachPoint));
                sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@EquipmentName", guidance.GuidanceEquipment.EquipmentName, false));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@HelpSection", guidance.GuidanceEquipment.HelpSection));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@OffsetSide", guidance.GuidanceEquipment.OffsetSide));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@OffsetValue", guidance.GuidanceEquipment.OffsetValue));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@PositionEquipment", guidance.GuidanceEquipment.PositionEquipment));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section1", guidance.GuidanceEquipment.Section1));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section2", guidance.GuidanceEquipment.Section2));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section3", guidance.GuidanceEquipment.Section3));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section4", guidance.GuidanceEquipment.Section4));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section5", guidance.GuidanceEquipment.Section5));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section6", guidance.GuidanceEquipment.Section6));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section7", guidance.GuidanceEquipment.Section7));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Section8", guidance.GuidanceEquipment.Section8));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SectionCount", guidance.GuidanceEquipment.SectionCount));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ToolWidth", guidance.GuidanceEquipment.ToolWidth));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@WidthCover", guidance.GuidanceEquipment.WidthCover));
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Mode", (int)guidance.Mode));
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@OutLineMapObjectId", guidance.OutLineMapObjectId));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@BeginDate", guidance.BeginDate));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndDate", guidance.EndDate));
                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@FromAcquisition", guidance.FromAcquisition));
                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@WithAutoHeadland", guidance.WithAutoHeadLand));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@AutoHeadlandWidth", guidance.AutoHeadLandWidth));
                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@WithAutoSL", guidance.WithAutoSL));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@IdVehicule", guidance.GuidanceEquipment.VehiculeId));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@IdEquipment", guidance.GuidanceEquipment.EquipmentId));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@NudgeIncrement", guidance.NudgeIncrement));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@OutlineGuidanceCount", guidance.OutlineGuidanceCount));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@WorkTime", guidance.WorkTime));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@IdSurfaceUnit", guidance.SurfaceUnitId));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@IdDistanceUnit", guidance.DistanceUnitId));
                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@AllVisible", guidance.AllVisible));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@LastPosX", guidance.LastPosX));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDecimalParameter("@LastPosY", guidance.LastPosY));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@LastScale", guidance.LastScale));
                sqlCommand.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@GridVisible", guidance.GridVisible));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableIntParameter("@GridStep", guidance.GridStep));
                sqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@DateAjust", guidance.DateAjust));

                SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                // Zero affected rows means no guidance with that id exists in the domain. A
                // NotExist violation is recorded for that guidance and the loop carries on, so
                // every missing id is reported. A SqlException, by contrast, stops the loop.
                if (sqlCommand.ExecuteNonQuery() == 0)
                {
                  businessResult.EntitiesRef[guidance].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Error, "Common.Message.ErrorEntityNotExist");
                }
              }
            }
            catch (SqlException exception)
            {
              SqlDataExceptionHandlerGuidance exceptionsHandler = new SqlDataExceptionHandlerGuidance();
              exceptionsHandler.Analyze(exception, guidance, businessResult);
              break;
            }
          }

          if (businessResult.IsSuccess)
          {
            // After the rows update, AddLinkedData runs the same inserts for headland links,
            // reference lines and guidance points as in AddGuidances, and only when every update
            // succeeded.
            result = AddLinkedData(guidanceGeometries, referenceLineGeometries, guidancePointsGeometries, sheetId, connectLocal, guidances, guidanceFilter);
            businessResult.Merge(result);
          }
        }
        finally
        {
          DalHelper.DisposeConnectLocal(connectLocal, connect);
        }

        if (!businessResult.HasViolations())
        {
          transactionScope.Complete();
        }
      }

      return businessResult;
    }
    #endregion UpdateGuidance

    #region Actions disponibles avec la Prescription executée
    /// <summary>
    /// Builds an in-memory copy of a stored guidance with new ids, copying its outline, headland
    /// map objects, guidance points and reference lines through their services. It runs no INSERT
    /// into PV.Guidance and opens no TransactionScope. If the source is not found, the result has
    /// neither Value nor violation.
    /// </summary>
    public static BusinessResult<Common.Guidance.Guidance> CopyGuidance(Guid guidanceIdToCopy, Guid? newGuidanceId, Guid? plotId, Connect connect)
    {
      ParameterHelper.CheckNullParameter(guidanceIdToCopy, "guidanceIdToCopy");
      BusinessResult<Common.Guidance.Guidance> businessResult = new BusinessResult<Common.Guidance.Guidance>();
      BusinessResult subResult;

      GuidanceFilter guidanceFilter = new GuidanceFilter();
      guidanceFilter.RespectThreshold = false;

      // LoadingLevel.Many is used with a one-element list, and RespectThreshold is false on the
      // filter. The load runs with a non-sync GuidanceFilter, so it also brings back the reference
      // lines and guidance points the copy needs.
      BusinessResult<GuidanceCollection> loadResult = LoadGuidances(LoadingLevel.Many, new List<Guid> { guidanceIdToCopy }, guidanceFilter, connect);
      businessResult.Merge(loadResult);
      if (businessResult.HasViolations()) return businessResult;

      if (loadResult.Value.IsNullOrEmpty())
      {
        return businessResult;
      }
      MapObjectDalService mapObjectDalService = new MapObjectDalService();

      Guidance guidanceToCopy = loadResult.Value.First();
      // The deep copy keeps every scalar setting of the source. Only the id, optionally the plot,
      // the outline id and the child collections are replaced below.
      Guidance copiedGuidance = CloneableManager.DeepCopy(guidanceToCopy);

      // Générer un nouvel Id si aucun n'est donné
      if (!GuidHelper.IsNullOrEmpty(newGuidanceId))
      {
        copiedGuidance.Id = newGuidanceId.Value;
      }
      else
      {
        copiedGuidance.Id = Guid.NewGuid();
      }

      if (!GuidHelper.IsNullOrEmpty(plotId))
      {
        copiedGuidance.PlotId = plotId.Value;
      }

      // The outline always gets a new map object id, and CopyMapObject duplicates the source
      // outline under it. The copy never shares its outline row with the source.
      copiedGuidance.OutLineMapObjectId = Guid.NewGuid();

      subResult = new BusinessResult();
      mapObjectDalService.CopyMapObject(copiedGuidance.OutLineMapObjectId, guidanceToCopy.OutLineMapObjectId, connect, subResult);
      businessResult.Merge(subResult);
      if (businessResult.HasViolations()) return businessResult;

      // Copier GuidancePoints
      copiedGuidance.GuidancePoints = new GuidancePointCollection();
      // GuidancePoints is read without a null check. This holds for a guidance from LoadGuidances,
      // because LoadLinkedData assigns the collection after a successful load.
      List<Guid> guidancePointIdsToCopy = guidanceToCopy.GuidancePoints.Select(guidancePoint => guidancePoint.Id).ToList();
      if (guidancePointIdsToCopy.IsNotNullOrEmpty())
      {
        GuidancePointDalService guidancePointDalService = new GuidancePointDalService();
        BusinessResult<GuidancePointCollection> guidancePointResult = guidancePointDalService.CopyGuidancePoints(guidancePointIdsToCopy, copiedGuidance.Id, connect);

        businessResult.Merge(guidancePointResult);
        if (businessResult.HasViolations()) return businessResult;

        if (guidancePointResult.Value != null)
          copiedGuidance.GuidancePoints = guidancePointResult.Value;
      }

      // Copier ReferenceLines
      copiedGuidance.ReferenceLines = new ReferenceLineCollection();
      List<Guid> referenceLineIdsToCopy = guidanceToCopy.ReferenceLines.Select(referenceLine => referenceLine.Id).ToList();
      if (referenceLineIdsToCopy.IsNotNullOrEmpty())
      {
        ReferenceLineDalService referenceLineDalService = new ReferenceLineDalService();
        // Reference lines are copied using the copy's PlotId, which is the new plot when one was
        // given. They are attached to the copy's new guidance id.
        BusinessResult<ReferenceLineCollection> referenceLineResult = referenceLineDalService.CopyReferenceLines(referenceLineIdsToCopy, copiedGuidance.PlotId, copiedGuidance.Id, connect);

        businessResult.Merge(referenceLineResult);
        if (businessResult.HasViolations()) return businessResult;

        if (referenceLineResult.Value != null)
          copiedGuidance.ReferenceLines = referenceLineResult.Value;
      }

      // Copier les MapObjects
      copiedGuidance.TrackPolygonMapObjectIds = new List<Guid>();
      // Each map object is copied under its own new id, and ids are added in source order, so
      // position i of the new list matches position i of the source list. Sources [a, b] become
      // [a', b'].
      Guid mapObjectCopiedId;
      if (guidanceToCopy.TrackPolygonMapObjectIds != null)
      {
        foreach (Guid mapObjectId in guidanceToCopy.TrackPolygonMapObjectIds)
        {
          mapObjectCopiedId = Guid.NewGuid();

          subResult = new BusinessResult();
          mapObjectDalService.CopyMapObject(mapObjectCopiedId, mapObjectId, connect, subResult);
          businessResult.Merge(subResult);
          // The first failed map object copy returns at once, and objects already copied stay as
          // they are, since this method opens no scope of its own.
          if (businessResult.HasViolations()) return businessResult;

          copiedGuidance.TrackPolygonMapObjectIds.Add(mapObjectCopiedId);
        }
      }

      copiedGuidance.WorkedHeadLandPolygonMapObjectIds = new List<Guid>();
      if (guidanceToCopy.WorkedHeadLandPolygonMapObjectIds != null)
      {
        foreach (Guid mapObjectId in guidanceToCopy.WorkedHeadLandPolygonMapObjectIds)
        {
          mapObjectCopiedId = Guid.NewGuid();

          subResult = new BusinessResult();
          mapObjectDalService.CopyMapObject(mapObjectCopiedId, mapObjectId, connect, subResult);
          businessResult.Merge(subResult);
          if (businessResult.HasViolations()) return businessResult;

          copiedGuidance.WorkedHeadLandPolygonMapObjectIds.Add(mapObjectCopiedId);
        }
      }

      copiedGuidance.NotWorkedHeadLandPolygonMapObjectIds = new List<Guid>();
      if (guidanceToCopy.NotWorkedHeadLandPolygonMapObjectIds != null)
      {
        foreach (Guid mapObjectId in guidanceToCopy.NotWorkedHeadLandPolygonMapObjectIds)
        {
          mapObjectCopiedId = Guid.NewGuid();

          subResult = new BusinessResult();
          mapObjectDalService.CopyMapObject(mapObjectCopiedId, mapObjectId, connect, subResult);
          businessResult.Merge(subResult);
          if (businessResult.HasViolations()) return businessResult;

          copiedGuidance.NotWorkedHeadLandPolygonMapObjectIds.Add(mapObjectCopiedId);
        }
      }

      businessResult.Value = copiedGuidance;
      return businessResult;
    }


    /// <summary>
    /// Turns a stored guidance into a free guidance attached to a farm and harvest year. It copies
    /// the guidance with CopyGuidance, builds a FreeGuidance from the copy, derives the geometry
    /// dictionaries, and hands everything to FreeGuidanceDalService.AddFreeGuidances. The source
    /// guidance row is not deleted here.
    /// </summary>
    public BusinessResult ConvertGuidanceToFreeGuidance(Guid guidanceIdToConvert, Guid farmId, Guid harvestYearId, Connect connect)
    {
      ParameterHelper.CheckNullParameter(guidanceIdToConvert, "guidanceIdToConvert");
      ParameterHelper.CheckNullParameter(farmId, "farmId");
      ParameterHelper.CheckNullParameter(harvestYearId, "harvestYearId");
      BusinessResult businessResult = new BusinessResult();

      BusinessResult<Common.Guidance.Guidance> copyResult = CopyGuidance(guidanceIdToConvert, null, null, connect);
      // A null Value covers both a failed copy and a source that does not exist. In the second
      // case the result has no violations, and nothing is written.
      if (copyResult.Value == null)
      {
        businessResult.Merge(copyResult);
        return businessResult;
      }
      // Only the listed properties move to the free guidance. Plot, begin and end dates,
      // acquisition and headland settings, units and display settings from the guidance are not
      // set.
      Common.Guidance.FreeGuidance freeGuidance = new Common.Guidance.FreeGuidance
      {
        Caption = copyResult.Value.Caption,
        CreateDate = copyResult.Value.CreateDate,
        FarmId = farmId,
        GuidanceEquipment = copyResult.Value.GuidanceEquipment,
        GuidancePoints = copyResult.Value.GuidancePoints,
        HarvestYearId = harvestYearId,
        Id = copyResult.Value.Id,
        Mode = copyResult.Value.Mode,
        NotWorkedHeadLandPolygonMapObjectIds = copyResult.Value.NotWorkedHeadLandPolygonMapObjectIds,
        OutLineMapObjectId = copyResult.Value.OutLineMapObjectId,
        Pause = copyResult.Value.Pause,
        PauseX = copyResult.Value.PauseX,
        PauseY = copyResult.Value.PauseY,
        ReferenceLines = copyResult.Value.ReferenceLines,
        Temporary = copyResult.Value.Temporary,
        TrackPolygonMapObjectIds = copyResult.Value.TrackPolygonMapObjectIds,
        WorkedHeadLandPolygonMapObjectIds = copyResult.Value.WorkedHeadLandPolygonMapObjectIds
      };

      businessResult.Merge(copyResult);
      if (businessResult.HasViolations()) return businessResult;

      GuidanceCollection guidanceCollection = new GuidanceCollection();
      guidanceCollection.Add(copyResult.Value);
      // The copy is wrapped in a one-item collection so GetGuidanceParameters can build the three
      // geometry dictionaries keyed by the copy's id.
      GuidanceParameters guidanceParameters = GetGuidanceParameters(guidanceCollection);

      FreeGuidanceDalService freeGuidanceDalService = new FreeGuidanceDalService();
      // A fresh GuidanceFilter is used, with Guid.Empty as the sheet and false as the boolean
      // argument. Its result is merged as the last step.
      businessResult.Merge(freeGuidanceDalService.AddFreeGuidances(new GuidanceFilter(), new FreeGuidanceCollection() { freeGuidance }, guidanceParameters.GuidanceGeometries, guidanceParameters.ReferenceLineGeometries, guidanceParameters.GuidancePointGeometries, Guid.Empty, false, connect));

      return businessResult;
    }

    /// <summary>
    /// Converts each guidance's id lists into the dictionaries the add methods expect. Each map
    /// object carries only its Id. All five lists on every guidance must be non-null, and guidance
    /// ids must be unique, because Dictionary.Add throws ArgumentException on a duplicate.
    /// </summary>
    internal GuidanceParameters GetGuidanceParameters(GuidanceCollection guidances)
    {
      GuidanceParameters result = new GuidanceParameters();

      // GuidanceGeometries
      GuidanceGeometries geometries;
      Dictionary<Guid, GuidanceGeometries> geometriesDictionary = new Dictionary<Guid, GuidanceGeometries>();

      // ReferenceLineGeometries
      PVMapObjectCollection referenceLineGeometries;
      Dictionary<Guid, PVMapObjectCollection> referenceLineGeometriesDictionary = new Dictionary<Guid, PVMapObjectCollection>();

      // GuidancePointGeometries
      PVMapObjectCollection guidancePointGeometries;
      Dictionary<Guid, PVMapObjectCollection> guidancePointGeometriesDictionary = new Dictionary<Guid, PVMapObjectCollection>();

      foreach (Guidance guidance in guidances)
      {
        geometries = new GuidanceGeometries();

        // The PVMapObject instances made here are placeholders holding an id and nothing else.
        // Code that reads geometry or business kind from them finds default values.
        geometries.OutlineMapObject = new PVMapObject { Id = guidance.OutLineMapObjectId };

        geometries.TrackPolygonMapObjects = new PVMapObjectCollection();
        foreach (Guid mapObjectId in guidance.TrackPolygonMapObjectIds)
        {
          geometries.TrackPolygonMapObjects.Add(new PVMapObject { Id = mapObjectId });
        }

        geometries.NotWorkedHeadLandPolygonMapObjects = new PVMapObjectCollection();
        foreach (Guid mapObjectId in guidance.NotWorkedHeadLandPolygonMapObjectIds)
        {
          geometries.NotWorkedHeadLandPolygonMapObjects.Add(new PVMapObject { Id = mapObjectId });
        }

        geometries.WorkedHeadLandPolygonMapObjects = new PVMapObjectCollection();
        foreach (Guid mapObjectId in guidance.WorkedHeadLandPolygonMapObjectIds)
        {
          geometries.WorkedHeadLandPolygonMapObjects.Add(new PVMapObject { Id = mapObjectId });
        }

        geometriesDictionary.Add(guidance.Id, geometries);


        referenceLineGeometries = new PVMapObjectCollection();
        // Reference lines and guidance points contribute their MapObjectId, in collection order,
        // under the same guidance id key as the guidance geometries.
        foreach (ReferenceLine referenceLine in guidance.ReferenceLines)
        {
          referenceLineGeometries.Add(new PVMapObject { Id = referenceLine.MapObjectId });
        }

        referenceLineGeometriesDictionary.Add(guidance.Id, referenceLineGeometries);


        guidancePointGeometries = new PVMapObjectCollection();
        foreach (GuidancePoint guidancePoint in guidance.GuidancePoints)
        {
          guidancePointGeometries.Add(new PVMapObject { Id = guidancePoint.MapObjectId });
        }

        guidancePointGeometriesDictionary.Add(guidance.Id, guidancePointGeometries);
      }

      result.GuidanceGeometries = geometriesDictionary;
      result.ReferenceLineGeometries = referenceLineGeometriesDictionary;
      result.GuidancePointGeometries = guidancePointGeometriesDictionary;

      return result;
    }
    #endregion Actions disponibles avec la Prescription executée


    /// <summary>
    /// Selectionne juste les ids des MapObject appartenant à un champs (guidance, guidancepoint, referenceline) 
    /// </summary>
    public static string GetQueryForLoadingMapObjectsQuery(string selectQuery, string fromQuery, GuidanceFilter filter, LoadingLevel loadingLevel)
    {
      // Builds six SELECT blocks joined by UNION, each using the caller's selectQuery, its own
      // FROM with the related table, then the caller's fromQuery and the shared WHERE text. The
      // blocks are outline, not-worked headland, worked headland, track polygon, guidance point
      // and reference line. fromQuery follows the join text directly, so it must be further JOIN
      // text, not a new clause.
      System.Text.StringBuilder queryText = new System.Text.StringBuilder();


      queryText.Append("(" + selectQuery);
      queryText.Append(GetFromQueryForLoadingGuidanceQuery());
      queryText.Append(fromQuery);

      // The WHERE text is built once and repeated in all six blocks. The caller binds its
      // parameters once, for example from GetParametersForLoadingGuidanceQuery with the same
      // filter and level, and each block reads the same names.
      string whereText = GetWhereQueryForLoadingGuidanceQuery(loadingLevel, filter);
      queryText.Append(whereText);
      queryText.Append(")");

      // Each later block uses an INNER JOIN to its link table, so only guidances that have rows
      // there contribute. UNION then removes rows that are identical across blocks.
      queryText.Append(" UNION (" + selectQuery);
      queryText.Append(@" @FROM PV.Guidance
                        INNER JOIN PV.Guidance_NotWorkedHeadlandLine ON (PV.Guidance_NotWorkedHeadlandLine.GuidanceId = PV.Guidance.Id AND PV.Guidance_NotWorkedHeadlandLine.DomainId=PV.Guidance.DomainId)
                        LEFT OUTER JOIN PV.MapObject ON (PV.Guidance_NotWorkedHeadlandLine.MapObjectId = PV.MapObject.Id AND PV.MapObject.DomainId = PV.Guidance.DomainId ) ");
      queryText.Append(fromQuery);
      queryText.Append(whereText);
      queryText.Append(")");

      queryText.Append(" UNION (" + selectQuery);
      queryText.Append(@" @FROM PV.Guidance
                        INNER JOIN PV.Guidance_WorkedHeadlandLine ON (PV.Guidance_WorkedHeadlandLine.GuidanceId = PV.Guidance.Id AND PV.Guidance_WorkedHeadlandLine.DomainId=PV.Guidance.DomainId)
                        LEFT OUTER JOIN PV.MapObject ON (PV.Guidance_WorkedHeadlandLine.MapObjectId = PV.MapObject.Id AND PV.MapObject.DomainId = PV.Guidance.DomainId ) ");
      queryText.Append(fromQuery);
      queryText.Append(whereText);
      queryText.Append(")");

      queryText.Append(" UNION (" + selectQuery);
      queryText.Append(@" @FROM PV.Guidance
                        INNER JOIN PV.Guidance_TrackPoly ON (PV.Guidance_TrackPoly.GuidanceId = PV.Guidance.Id AND PV.Guidance_TrackPoly.DomainId=PV.Guidance.DomainId)
                        LEFT OUTER JOIN PV.MapObject ON (PV.Guidance_TrackPoly.MapObjectId = PV.MapObject.Id AND PV.MapObject.DomainId = PV.Guidance.DomainId ) ");
      queryText.Append(fromQuery);
      queryText.Append(whereText);
      queryText.Append(")");

      queryText.Append(" UNION (" + selectQuery);
      // Guidance points and reference lines are reached through their own GuidanceId and DomainId
      // columns. Their map objects are left-joined on MapObjectId, as in the link table blocks.
      queryText.Append(@" @FROM PV.Guidance
                        INNER JOIN PV.GuidancePoint ON (PV.GuidancePoint.GuidanceId = PV.Guidance.Id AND PV.GuidancePoint.DomainId=PV.Guidance.DomainId)
                        LEFT OUTER JOIN PV.MapObject ON (PV.GuidancePoint.MapObjectId = PV.MapObject.Id AND PV.MapObject.DomainId = PV.Guidance.DomainId ) ");
      queryText.Append(fromQuery);
      queryText.Append(whereText);
      queryText.Append(")");

      queryText.Append(" UNION (" + selectQuery);
      queryText.Append(@" @FROM PV.Guidance
                        INNER JOIN PV.ReferenceLine ON (PV.ReferenceLine.GuidanceId = PV.Guidance.Id AND PV.ReferenceLine.DomainId=PV.Guidance.DomainId)
                        LEFT OUTER JOIN PV.MapObject ON (PV.ReferenceLine.MapObjectId = PV.MapObject.Id AND PV.MapObject.DomainId = PV.Guidance.DomainId ) ");
      queryText.Append(fromQuery);
      queryText.Append(whereText);
      queryText.Append(")");

      return queryText.ToString();
    }
  }
}
