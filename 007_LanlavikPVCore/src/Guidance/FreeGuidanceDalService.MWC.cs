using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Guidance;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Map;
using System;
using System.Data.Common;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Linq;
using System.Transactions;
using System.Text;

namespace Lanlavik.PV.Core.Guidance
{
	/// <summary>
	/// Dal service for FreeGuidance entity.
	/// </summary>
	public class FreeGuidanceDalService
	{
        /// <summary>
        /// Gets the sync concept
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // The insert and update commands below pass this value to
            // SyncSqlQueryService.UseContextInQuery, so every write made by this service is tagged
            // with the free-guidance sync concept.
            get
            {
                return SyncConcept.FreeGuidances;
            }
        }

        /// <summary>
        /// Sets the SyncFilter parameters on the FreeGuidance QueryBuilder
        /// </summary>
        public static void SetFilter(FreeGuidanceQueryBuilder qb, SyncFilter filter)
        {
            // Every builder field this method sets is reset first, so values left on a reused
            // query builder by an earlier filter cannot carry over into this one.
            qb.Ids = null;
            qb.FarmGroupIds = null;
            qb.SheetId = null;
            qb.MapObjectIds = null;
            // FarmGroupNull is set to true unconditionally, whatever the filter contains.
            qb.FarmGroupNull = true;
            
            // When the filter has no farm groups, an empty list is assigned instead of leaving
            // null, so FarmGroupIds always ends up holding a list.
            if (filter.HaveFarmGroups)
            {
                qb.FarmGroupIds = filter.FarmGroupIds;
            }
            else
            {
                qb.FarmGroupIds = new List<Guid>();
            }

            // Ids stays null unless the filter has ids to load; in that case the filter's own list
            // is assigned.
            if ( filter.HaveIdsToLoad )
            {
                qb.Ids = filter.IdsToLoad;
            }
        }

        #region public methods

        /// <summary>
        /// Load guidances linked by identifiers
        /// </summary>
        /// <param name="level">Loading level</param>
        /// <param name="ids">Identifiers of the freeGuidances to load</param>
        /// <param name="filter">Freeguidance filter</param>
        /// <param name="connect">Database connection</param>
        /// <returns>Business result with the list of freeGuidances located</returns>
        public BusinessResult<FreeGuidanceCollection> LoadFreeGuidances(LoadingLevel level, List<Guid> ids, GuidanceFilter filter,
                                                                                                                      Connect connect)
        {
            // filter is required on every path, including List and Single loads that ignore most
            // of it, because its FilterInfoLevels decides which where clause is built.
            ParameterHelper.CheckNullParameter(filter, "filter");
            // Only List level checks ids for null. Single level reads ids[0] in the parameter
            // builder, so a Single caller must pass a list with at least one element.
            if (level == LoadingLevel.List)
            {
                ParameterHelper.CheckNullParameter(ids, "ids");
            }
            // The check is told whether this is a sync load; AddFreeGuidances and
            // UpdateFreeGuidances open with the same call.
            SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.Sync);

            BusinessResult<FreeGuidanceCollection> businessResult = new BusinessResult<FreeGuidanceCollection>();
            string selectQuery;
            SqlCommand command;
            SqlDataReader dataReader;
            // The collection starts empty and is returned empty when no rows match; LoadLinkedData
            // is not called in that case.
            FreeGuidanceCollection freeGuidances = new FreeGuidanceCollection();
            FreeGuidance freeGuidance;
            // The sync action is read once, before the query runs, and is used after the reader
            // loop. For Delete, linked data is skipped, and ReadLoadingFreeGuidanceData fills only
            // the Id of each row.
            SyncAction currentSyncAction = SyncSqlQueryService.GetSyncAction();
            // connectLocal comes from DalHelper for the caller's connect. Both are handed to
            // DisposeConnectLocal in the finally block, which also runs on the threshold return
            // and the SqlException return.
            Connect connectLocal = DalHelper.GetConnectLocal(connect);

            // The @SELECT, @FROM and @WHERE tokens are kept as written in the text that
            // SqlQueryService.CompleteQuery later receives with the threshold.
            // ReadLoadingFreeGuidanceData looks columns up by these aliases, so renaming an alias
            // means changing that lookup as well.
            selectQuery = @"@SELECT  PV.Guidance.Id as GuidanceId,
                                                    PV.Guidance.Caption as Caption, 
                                                    PV.Guidance.IdPlot as PlotId,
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
                                                    PV.FreeGuidance.HarvestYearId as HarvestYearId,
                                                    PV.FreeGuidance.FarmId as FarmId,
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
                                                    PV.Guidance.DateAjust as DateAjust";

            // Each FreeGuidance row is joined to its base Guidance row on id and domain. The
            // outline map object join is LEFT, so guidances without an outline are still returned.
            selectQuery += GetFromQueryForLoadingFreeGuidanceQuery();
            // The where text depends on level and filter; the parameters bound further down must
            // follow the same branches, or the command references a parameter it does not carry.
            selectQuery += GetWhereQueryForLoadingFreeGuidanceQuery(level, filter);

            try
            {
                using (command = connectLocal.CreateSqlCommand(selectQuery))
                {
                    // Clearing before AddRange leaves the command with exactly the parameter list
                    // built for this level and filter.
                    command.Parameters.Clear();
                    command.Parameters.AddRange(GetParametersForLoadingFreeGuidanceQuery(filter, level, ids).ToArray());

                    int thresholdValue = 0;
                    BusinessResult thresholdResult = new BusinessResult();
                    // The threshold for the Guidance concept is read on the same connection. Its
                    // violations are merged, and they end the load before the query runs, leaving
                    // Value unset.
                    thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.Guidance, connectLocal, thresholdResult);
                    businessResult.Merge(thresholdResult);
                    if (businessResult.HasViolations())
                    {
                        return businessResult;
                    }

                    // CompleteQuery receives the table, its key column and the threshold. The same
                    // threshold value is later given to SaveLastEntityId, so both use the number
                    // read above.
                    SqlQueryService.CompleteQuery(command, "PV.FreeGuidance", "FreeGuideId", thresholdValue);

                    // The reader is disposed before LoadLinkedData runs, so the child queries
                    // issued on the same connection do not overlap an open reader.
                    using (dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // Each row becomes one FreeGuidance, in reader order.
                            freeGuidance = ReadLoadingFreeGuidanceData(dataReader);
                            freeGuidances.Add(freeGuidance);
                        }

                        // Only sync loads record the last entity id; other loads leave that sync
                        // state untouched.
                        if (filter.FilterInfoLevels == FilterInfoLevels.Sync)
                        {
                            // The ids are recorded with the threshold only after the whole result
                            // set has been read, while still inside the reader block.
                            SyncSqlQueryService.SaveLastEntityId<FreeGuidance, Guid>(freeGuidances, item => item.Id, thresholdValue);
                        }
                    }

                    // Linked data is loaded only for a non-empty result outside a Delete sync
                    // action. Violations raised there stay in businessResult, but the collection
                    // is still returned as Value.
                    if( freeGuidances.IsNotNullOrEmpty() && currentSyncAction != SyncAction.Delete )
                    {
                        LoadLinkedData(businessResult, freeGuidances, filter, connectLocal);
                    }
                }
            }
            catch (SqlException sqlExc)
            {
                // On récupere les exception sql
                new SqlDataExceptionHandlerReferencePoint().Analyze(sqlExc, businessResult);
                // On a SQL error the handler records violations in businessResult and the method
                // returns without setting Value; finally still releases the local connection.
                return businessResult;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }

            // Value is set on the normal path, even when LoadLinkedData recorded violations.
            businessResult.Value = freeGuidances;
            return businessResult;
        }


        /// <summary>
        /// The entity load and the first branch of GetQueryForLoadingMapObjectsQuery both use this
        /// FROM text, so changing a join here changes both.
        /// </summary>
        private string GetFromQueryForLoadingFreeGuidanceQuery()
        {
            return @" @FROM PV.FreeGuidance 
                        INNER JOIN PV.Guidance ON (PV.Guidance.Id = PV.FreeGuidance.FreeGuideId AND PV.Guidance.DomainId = PV.FreeGuidance.DomainId) 
                        LEFT OUTER JOIN PV.MapObject ON (PV.Guidance.OutlineMapObjectId = PV.MapObject.Id AND PV.MapObject.DomainId = PV.Guidance.DomainId ) ";
        }

        private string GetWhereQueryForLoadingFreeGuidanceQuery(LoadingLevel level, GuidanceFilter filter)
        {
            string whereClause = string.Empty;

            // Sync filters take this branch whatever the level, so level only matters outside
            // sync.
            if (filter != null && filter.FilterInfoLevels == FilterInfoLevels.Sync)
            {
                whereClause = " @WHERE PV.FreeGuidance.DomainId = @DomainId ";

                // Non-empty IdsToLoad takes precedence over every other sync condition. With
                // IdsToLoad {a} and HarvestYearIds {h}, only the IdsToLoad condition is added.
                if (filter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
                {
                    whereClause += " AND PV.FreeGuidance.FreeGuideId IN (SELECT Id FROM @IdsToLoad) ";
                }
                else // Attention ! Il ne faut pas appliquer ces filtres si IdsToLoad est rempli
                {
                    if (filter.SyncFilter.HarvestYearIds.IsNotNullOrEmpty())
                    {
                        whereClause += " AND PV.FreeGuidance.HarvestYearId IN (SELECT Id FROM @HarvestYearIds) ";
                    }

                    // The harvest-year and farm-group conditions are combined with AND. Farms are
                    // matched through PV.Farm rows of the same domain whose group is in the list.
                    if (filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
                    {
                        whereClause += @"   AND PV.FreeGuidance.FarmId IN ( SELECT FarmId 
                                                                                FROM PV.Farm 
                                                                                WHERE PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) 
                                                                                AND PV.Farm.DomainId = @DomainId) ";
                    }
                }
            }
            else
            {
                // Outside sync, the Single and List levels filter by guidance id only and ignore
                // DefaultFilterSettings.
                whereClause = " WHERE PV.FreeGuidance.DomainId = @DomainId ";
                // Only levels other than Single and List reach the DefaultFilterSettings branch
                // below.
                if (level == LoadingLevel.Single)
                {
                    whereClause += " AND PV.FreeGuidance.FreeGuideId = @GuidanceId ";
                }
                else if (level == LoadingLevel.List)
                {
                    whereClause += " AND PV.FreeGuidance.FreeGuideId IN (SELECT Id FROM @GuidancesIds) ";
                }
                else if (filter != null)
                {
                    // A non-null FarmIds wins over FarmGroupIds. A non-empty list keeps those
                    // farms, while an empty list keeps only guidances with no farm.
                    if (filter.DefaultFilterSettings.FarmIds != null)
                    {
                        if (filter.DefaultFilterSettings.FarmIds.Count > 0)
                        {
                            whereClause += @" AND PV.FreeGuidance.FarmId IN (SELECT id FROM @farmIdList) ";
                        }
                        else
                        {
                            whereClause += @" AND PV.FreeGuidance.FarmId IS NULL ";
                        }
                    }

                    else if (filter.DefaultFilterSettings.FarmIds == null && filter.DefaultFilterSettings.FarmGroupIds.IsNotNullOrEmpty())
                    {
                        // Farm groups apply only when FarmIds is null, and their farms are looked
                        // up in the same domain.
                        whereClause += @" AND PV.FreeGuidance.FarmId IN (SELECT FarmId 
                                                                    From PV.Farm 
                                                                    Where PV.Farm.FarmGroupId IN (SELECT id FROM @farmGroupIdList) and 
                                                                          PV.Farm.DomainId = @DomainId) ";
                    }
                    else
                    {
                        // When neither farm ids nor farm groups are given, only guidances without
                        // a farm are returned, not all of them.
                        whereClause += @" AND PV.FreeGuidance.FarmId IS NULL ";
                    }


                    // Guid.Empty means no harvest-year restriction; any other value adds an
                    // equality test.
                    if (filter.DefaultFilterSettings.HarvestYearId != Guid.Empty)
                    {
                        whereClause += " AND PV.FreeGuidance.HarvestYearId = @HarvestYearId ";
                    }
                }

            }

            // Every fragment begins with a space and carries no terminator, so callers can append
            // the result directly after the FROM text.
            return whereClause;

        }


        /// <summary>
        /// Gets parameters for load available freeGuidance query.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="level">Loading level</param>
        /// <param name="ids">Identifiers of the freeGuidances to load</param>
        /// <returns>
        /// List of parameters
        /// </returns>
        /// 
        public List<SqlParameter> GetParametersForLoadingFreeGuidanceQuery(GuidanceFilter filter, LoadingLevel level, List<Guid> ids)
        {
            // Creation d'un liste de SqlParametre pour les fonctions abstraites
            List<SqlParameter> parameters = new List<SqlParameter>();
            // @DomainId is added first and on every path, because every where clause built above
            // references it.
            parameters.Add(SqlQueryService.CreateDomainIdParameter());

            // The branches mirror GetWhereQueryForLoadingFreeGuidanceQuery. A condition added
            // there needs its matching parameter, with the same name, added here.
            if (filter != null && filter.FilterInfoLevels == FilterInfoLevels.Sync)
            {
                if (filter.SyncFilter.IdsToLoad.IsNotNullOrEmpty())
                {
                    // Table parameters are created only for lists that have entries, which matches
                    // the IsNotNullOrEmpty tests in the where builder.
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", filter.SyncFilter.IdsToLoad));
                }

                // HarvestYearIds and FarmGroupIds are bound whenever they have entries, even when
                // IdsToLoad also has entries and the where text leaves them out. The command can
                // therefore carry table parameters its text never references.
                if (filter.SyncFilter.HarvestYearIds.IsNotNullOrEmpty())   // Chargement des harvestYearIds, si il en existe
                {
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", filter.SyncFilter.HarvestYearIds));
                }

                if (filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())     // Chargement des farmGroupIds, si il en existe
                {
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.SyncFilter.FarmGroupIds));
                }
            }
            else
            {
                // Single binds only the first id, so any further ids are ignored, and an empty
                // list throws on ids[0].
                if (level == LoadingLevel.Single)
                {
                    parameters.Add(SqlQueryService.CreateGuidParameter("@GuidanceId", ids[0]));
                }
                else if (level == LoadingLevel.List)
                {
                    // List passes the whole list as a Guid table parameter, which the where text
                    // reads as SELECT Id FROM @GuidancesIds.
                    parameters.Add(SqlQueryService.CreateGuidTableParameter("@GuidancesIds", ids));
                }

                else if (filter != null)
                {
                    if (filter.MapFilter.MapObjectIds.IsNotNullOrEmpty())
                    {
                        parameters.Add(SqlQueryService.CreateGuidTableParameter("@mapObjectIds", filter.MapFilter.MapObjectIds));
                    }

                    // This parameter is bound only for a non-empty FarmIds. For an empty list the
                    // where text uses FarmId IS NULL and needs no parameter.
                    if (filter.DefaultFilterSettings.FarmIds.IsNotNullOrEmpty())
                    {
                        parameters.Add(SqlQueryService.CreateGuidTableParameter("@farmIdList", filter.DefaultFilterSettings.FarmIds));
                    }
                    else if (filter.DefaultFilterSettings.FarmIds == null && filter.DefaultFilterSettings.FarmGroupIds.IsNotNullOrEmpty())
                    {
                        // Farm groups are bound only when FarmIds is null, so an empty FarmIds
                        // combined with farm groups binds nothing, just as the where text adds no
                        // group condition.
                        parameters.Add(SqlQueryService.CreateGuidTableParameter("@farmGroupIdList", filter.DefaultFilterSettings.FarmGroupIds));
                    }

                    if (filter.DefaultFilterSettings.HarvestYearId != Guid.Empty)
                    {
                        parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", filter.DefaultFilterSettings.HarvestYearId));
                    }
                }
            }

            // Parameters are matched by name, so the order of this list does not have to follow
            // the SQL text.
            return parameters;
        }

        /// <summary>
        /// Load freeguidances
        /// </summary>
        /// <param name="dataReader">Reader reading freeGuidances</param>
        /// <returns>Freeguidance</returns>
        private FreeGuidance ReadLoadingFreeGuidanceData(SqlDataReader dataReader)
        {
            // GuidanceEquipment is created before any field is read so the equipment columns have
            // a target. It exists even for Delete rows, which skip those reads.
            FreeGuidance freeGuidance = new FreeGuidance();
            freeGuidance.GuidanceEquipment = new GuidanceEquipment();
            // The Id is read through SyncSqlQueryService rather than straight from the reader, for
            // every sync action including Delete.
            freeGuidance.Id = SyncSqlQueryService.GetEntityId<Guid>(dataReader,"GuidanceId");

            // The sync action is read again for each row, apart from the value LoadFreeGuidances
            // captured before running the query.
            if (SyncSqlQueryService.GetSyncAction() != SyncAction.Delete)
            {
                // Each property is filled from an alias selected in LoadFreeGuidances. Equipment
                // columns go to GuidanceEquipment rather than to the guidance itself.
                freeGuidance.Caption = dataReader.GetStringFromDataReader("Caption");
                freeGuidance.CreateDate = dataReader.GetDateFromDataReader("CreateDate");
                freeGuidance.Mode = (GuidanceMode)dataReader.GetIntFromDataReader("Mode");
                freeGuidance.OutLineMapObjectId = dataReader.GetGuidFromDataReader("OutLineMapObjectId");
                freeGuidance.Pause = dataReader.GetIntFromDataReader("Pause");
                freeGuidance.PauseX = dataReader.GetDecimalFromDataReader("PauseX");
                freeGuidance.PauseY = dataReader.GetDecimalFromDataReader("PauseY");
                freeGuidance.Temporary = dataReader.GetIntFromDataReader("Temporary");
                freeGuidance.GuidanceEquipment.AttachPoint = dataReader.GetIntFromDataReader("AttachPoint");
                freeGuidance.GuidanceEquipment.EquipmentName = dataReader.GetStringFromDataReader("EquipmentName");
                freeGuidance.GuidanceEquipment.HelpSection = dataReader.GetIntFromDataReader("HelpSection");
                freeGuidance.GuidanceEquipment.OffsetSide = dataReader.GetIntFromDataReader("OffsetSide");
                freeGuidance.GuidanceEquipment.OffsetValue = dataReader.GetIntFromDataReader("OffsetValue");
                freeGuidance.GuidanceEquipment.PositionEquipment = dataReader.GetIntFromDataReader("PositionEquipment");
                freeGuidance.GuidanceEquipment.Section1 = dataReader.GetIntFromDataReader("Section1");
                freeGuidance.GuidanceEquipment.Section2 = dataReader.GetIntFromDataReader("Section2");
                freeGuidance.GuidanceEquipment.Section3 = dataReader.GetIntFromDataReader("Section3");
                freeGuidance.GuidanceEquipment.Section4 = dataReader.GetIntFromDataReader("Section4");
                freeGuidance.GuidanceEquipment.Section5 = dataReader.GetIntFromDataReader("Section5");
                freeGuidance.GuidanceEquipment.Section6 = dataReader.GetIntFromDataReader("Section6");
                freeGuidance.GuidanceEquipment.Section7 = dataReader.GetIntFromDataReader("Section7");
                freeGuidance.GuidanceEquipment.Section8 = dataReader.GetIntFromDataReader("Section8");
                freeGuidance.GuidanceEquipment.SectionCount = dataReader.GetIntFromDataReader("SectionCount");
                freeGuidance.GuidanceEquipment.ToolWidth = dataReader.GetIntFromDataReader("ToolWidth");
                freeGuidance.GuidanceEquipment.WidthCover = dataReader.GetIntFromDataReader("WidthCover");
                // HarvestYearId and FarmId come from PV.FreeGuidance; every other column comes
                // from PV.Guidance.
                freeGuidance.HarvestYearId = dataReader.GetGuidFromDataReader("HarvestYearId");
                freeGuidance.FarmId = dataReader.GetGuidFromDataReader("FarmId");
                // Nullable helpers feed the nullable properties such as PlotId, BeginDate and
                // LastPosX; the other columns use the non-nullable helpers.
                freeGuidance.PlotId = dataReader.GetNullableGuidFromDataReader("PlotId");
                freeGuidance.BeginDate = dataReader.GetNullableDateFromDataReader("BeginDate");
                freeGuidance.EndDate = dataReader.GetNullableDateFromDataReader("EndDate");
                freeGuidance.FromAcquisition = dataReader.GetSmallIntFromDataReader("FromAcquisition");
                freeGuidance.WithAutoHeadLand = dataReader.GetSmallIntFromDataReader("WithAutoHeadland");
                freeGuidance.AutoHeadLandWidth = dataReader.GetNullableDecimalFromDataReader("AutoHeadlandWidth");
                freeGuidance.WithAutoSL = dataReader.GetSmallIntFromDataReader("WithAutoSL");
                freeGuidance.GuidanceEquipment.VehiculeId = dataReader.GetNullableGuidFromDataReader("IdVehicule");
                freeGuidance.GuidanceEquipment.EquipmentId = dataReader.GetNullableGuidFromDataReader("IdEquipment");
                freeGuidance.NudgeIncrement = dataReader.GetNullableIntFromDataReader("NudgeIncrement");
                freeGuidance.OutlineGuidanceCount = dataReader.GetNullableIntFromDataReader("OutlineGuidanceCount");
                freeGuidance.WorkTime = dataReader.GetNullableIntFromDataReader("WorkTime");
                freeGuidance.SurfaceUnitId = dataReader.GetNullableIntFromDataReader("IdSurfaceUnit");
                freeGuidance.DistanceUnitId = dataReader.GetNullableIntFromDataReader("IdDistanceUnit");
                freeGuidance.AllVisible = dataReader.GetSmallIntFromDataReader("AllVisible");
                freeGuidance.LastPosX = dataReader.GetNullableDecimalFromDataReader("LastPosX");
                freeGuidance.LastPosY = dataReader.GetNullableDecimalFromDataReader("LastPosY");
                freeGuidance.LastScale = dataReader.GetNullableIntFromDataReader("LastScale");
                freeGuidance.GridVisible = dataReader.GetSmallIntFromDataReader("GridVisible");
                freeGuidance.GridStep = dataReader.GetNullableIntFromDataReader("GridStep");
                freeGuidance.DateAjust = dataReader.GetNullableDateFromDataReader("DateAjust");
            }

            // For a Delete sync action the returned object carries only its Id and an empty
            // GuidanceEquipment.
            return freeGuidance;
        }

        /// <summary>
        /// Loaded the informations linked to a FreeGuidance, if no free guidances loaded in parameters, the business result will be empty
        /// </summary>
        /// <param name="businessResult">Business result</param>
        /// <param name="freeGuidances">List of free guidances to fill</param>
        /// <param name="guidanceFilter">Guidance filter</param>
        /// <param name="connect">Database connection</param>
        private void LoadLinkedData(BusinessResult<FreeGuidanceCollection> businessResult,
                                    FreeGuidanceCollection freeGuidances,
                                    GuidanceFilter guidanceFilter,
                                    Connect connect)
        {
            // For each guidance in turn, this receives its entry from the geometry dictionary
            // through TryGetValue.
            GuidanceGeometriesIds geometriesIds = null;

            // The current sync loading mode is saved, then forced to AllEntities for the three
            // child loads. Children are then read for every loaded guidance, whatever mode the
            // sync context was in.
            var currentLoadingMode = LoadingMode.AllEntities;

            // Outside sync CurrentSyncContext is null; the mode is then neither read from it nor
            // written to it.
            if (SyncSqlQueryService.CurrentSyncContext != null)
            {
                currentLoadingMode = SyncSqlQueryService.CurrentSyncContext.LoadingMode;
            }
            if ( SyncSqlQueryService.CurrentSyncContext != null )
            {
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = LoadingMode.AllEntities;
            }

            // Chargement des outilscollections
            var guidanceGeometryResult = GuidanceDalService.LoadGuidanceGeometriesIds(
                connect,
                guidanceIds: freeGuidances.Select(g => g.Id).ToList() );
            // Geometry ids for all loaded guidances come from GuidanceDalService in one call. A
            // violation stops the method before reference lines and points are queried.
            businessResult.Merge( guidanceGeometryResult );
            if ( businessResult.HasViolations() )
            {
                return;
            }

            // Chargement des lignes de guidage
            var referenceLines = new ReferenceLineDalService().LoadReferenceLines(LoadingLevel.All,
                                                                                  new List<Guid>(),
                                                                                  new ReferenceLineFilter
                                                                                  {
                                                                                      GuidanceIds = freeGuidances.Select(g => g.Id).ToList(),
                                                                                      FilterInfoLevels = guidanceFilter.FilterInfoLevels,
                                                                                      SyncFilter = guidanceFilter.SyncFilter,
                                                                                      RespectThreshold = false
                                                                                  },
                                                                                  connect);

            // Reference lines are loaded at LoadingLevel.All with an empty id list, filtered on
            // the guidance ids. The filter carries the caller's sync level and sync filter, with
            // RespectThreshold set to false.
            businessResult.Merge( referenceLines );
            if ( businessResult.HasViolations() )
            {
                return;
            }


            // Attention : on charge les GuidancePoints pour toutes les guidances, y compris si il n'y a pas de points de guidage
            var guidancePoints = new GuidancePointDalService().LoadGuidancePoints(LoadingLevel.All,
                                                                                  new List<Guid>(),
                                                                                  new GuidancePointFilter()
                                                                                  {
                                                                                      GuidanceIds = freeGuidances.Select(g => g.Id).ToList(),
                                                                                      FilterInfoLevels = guidanceFilter.FilterInfoLevels,
                                                                                      SyncFilter = guidanceFilter.SyncFilter
                                                                                  },
                                                                                  connect);
            // Guidance points use the same filter shape as reference lines, but RespectThreshold
            // is not set on their filter.
            businessResult.Merge( guidancePoints );
            if ( businessResult.HasViolations() )
            {
                return;
            }


            // The mode saved at the start is written back once the three child loads are done.
            if ( SyncSqlQueryService.CurrentSyncContext != null )
            {
                SyncSqlQueryService.CurrentSyncContext.LoadingMode = currentLoadingMode;
            }

            // Children are matched to their guidance by GuidanceId in memory, so for N guidances
            // the reference-line and point lists are each scanned N times.
            foreach ( var guidance in freeGuidances )
            {
                // Ajout des informations à partir des id de mapobject
                if ( guidanceGeometryResult.Value.Any() &&
                    guidanceGeometryResult.Value.TryGetValue( guidance.Id, out geometriesIds ) )
                {
                    // Guidances missing from the geometry dictionary get empty lists instead of
                    // null, so every loaded guidance ends with non-null headland lists.
                    guidance.NotWorkedHeadLandPolygonMapObjectIds = geometriesIds.NotWorkedHeadLandLineIds;
                    guidance.WorkedHeadLandPolygonMapObjectIds = geometriesIds.WorkedHeadLandLineIds;
                }
                else
                {
                    guidance.NotWorkedHeadLandPolygonMapObjectIds = new List<Guid>();
                    guidance.WorkedHeadLandPolygonMapObjectIds = new List<Guid>();
                }
                // Track polygon ids are not loaded from the database: the list is always replaced
                // by an empty one.
                guidance.TrackPolygonMapObjectIds = new List<Guid>();

                // Ajout des guidage associés
                guidance.ReferenceLines = new ReferenceLineCollection(
                    referenceLines.Value.Where(line => line.GuidanceId == guidance.Id ) );

                // Ajout des poitns de guidage
                guidance.GuidancePoints = new GuidancePointCollection(
                    guidancePoints.Value.Where( point => point.GuidanceId == guidance.Id )
                    );

            }
        }
        #endregion
    
        #region AddFreeGuidances

        /// <summary>
        /// Adds the specified freeguidances to the database without respecting thresholds.
        /// </summary>
        /// <param name="guidanceFilter">The filter.</param>
        /// <param name="freeGuidances">The guidances to add.</param>
        /// <param name="freeGuidanceGeometries"> Geometries attached to the free guidance</param>
        /// <param name="referenceLineGeometries"> Reference Line geometries attached to the free guidance</param>
        /// <param name="guidancePointsGeometries"> GuidancePoints geometries attached to the free guidance</param>
        /// <param name="sheetId">the id of the sheet where we will put the free guidances geometries</param>
        /// <returns>
        /// Used to check for validation errors
        /// </returns>
        public BusinessResult AddFreeGuidances(GuidanceFilter guidanceFilter, FreeGuidanceCollection freeGuidances,
                                            Dictionary<Guid, GuidanceGeometries> freeGuidanceGeometries, Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries, Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries,
                                             Guid sheetId)
        {
            // This overload adds map objects and passes no caller connection, so both the scope
            // option and the local connection are derived by DalHelper from a null connect.
            return AddFreeGuidances(guidanceFilter, freeGuidances, freeGuidanceGeometries, referenceLineGeometries, guidancePointsGeometries, sheetId, true, null);
        }


        /// <summary>
        /// Adds the specified freeguidances to the database without respecting thresholds.
        /// </summary>
        /// <param name="guidanceFilter">The filter.</param>
        /// <param name="freeGuidances">The freeguidances to add.</param>
        /// <param name="freeGuidanceGeometries"> Geometries attached to the free guidance</param>
        /// <param name="referenceLineGeometries"> Reference Line geometries attached to the free guidance</param>
        /// <param name="guidancePointsGeometries"> GuidancesPoints geometries attached to the free guidance</param>
        /// <param name="sheetId"> the id of the sheet where we will put the free guidances geometries</param>
        /// <param name="addMapObjects"><c>true</c>to add map objects.</param>
        /// <param name="connect">Data connection object.</param>
        /// <returns>
        /// Used to check for validation errors
        /// </returns>
        public BusinessResult AddFreeGuidances(GuidanceFilter guidanceFilter, FreeGuidanceCollection freeGuidances,
                                            Dictionary<Guid, GuidanceGeometries> freeGuidanceGeometries, Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries, Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries, 
                                            Guid sheetId, bool addMapObjects, Connect connect)
        {
            ParameterHelper.CheckNullParameter(freeGuidances, "freeGuidances");
            ParameterHelper.CheckNullParameter(guidanceFilter, "guidanceFilter");
            SyncSqlQueryService.CheckSyncNullParameter(guidanceFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            // Collects violations from this method's own inserts; whether the scope completes
            // depends on this result.
            BusinessResult businessResult = new BusinessResult();


            // As in GuidanceDalService, the scope option comes from DalHelper for the connect argument,
            // so the insert takes part in the caller's transaction when a connection is given. If
            // Complete is not called, disposing the scope rolls everything back, including the base
            // Guidance rows.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                // The local connection is obtained inside the scope and released in the finally
                // block, before the scope itself is disposed.
                Connect connectLocal = DalHelper.GetConnectLocal(connect);
                // One parameterized INSERT text is reused for every guidance, with a new
                // SqlCommand created each time.
                string addGuidanceCommandText = "INSERT INTO PV.FreeGuidance (FreeGuideId, DomainId, HarvestYearId, FarmId) \r\n                                            VALUES (@FreeGuidanceId, @DomainId, @HarvestYearId, @FarmId) ;";

                try
                {
                    // Add info on base class guidance
                    GuidanceCollection guidances = new GuidanceCollection(); 
                    // Each FreeGuidance is added as its base type so GuidanceDalService writes the
                    // PV.Guidance rows first, on the same connection. The load query's INNER JOIN
                    // on Guidance.Id = FreeGuidance.FreeGuideId returns a guidance only when both
                    // rows exist.
                    foreach (FreeGuidance freeGuidance in freeGuidances)
                    {
                        guidances.Add(freeGuidance);
                    }
                    // Add element base class Guidance
                    new GuidanceDalService().AddGuidances(guidanceFilter, guidances, freeGuidanceGeometries, referenceLineGeometries, guidancePointsGeometries, sheetId, addMapObjects, connectLocal);

                    // Add info on FreeGuidance class
                    foreach (FreeGuidance freeGuidance in freeGuidances)
                    {
                        // Null entries are skipped for the PV.FreeGuidance insert.
                        if(freeGuidance!=null)
                        {
                            try
                            {
                                using (SqlCommand addGuidanceCommand = connectLocal.CreateSqlCommand(addGuidanceCommandText))
                                {
                                    // The command is new, so clearing leaves only the four
                                    // parameters the INSERT text names: domain, id, harvest year
                                    // and farm.
                                    addGuidanceCommand.Parameters.Clear();
                                    addGuidanceCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    addGuidanceCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FreeGuidanceId", freeGuidance.Id));
                                    addGuidanceCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", freeGuidance.HarvestYearId));
                                    addGuidanceCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", freeGuidance.FarmId));

                                    
                                    // The free-guidance sync context is applied after the
                                    // parameters are set and before the command runs.
                                    SyncSqlQueryService.UseContextInQuery(SyncConcept, addGuidanceCommand);

                                    // The row count of the insert is not checked; a failure shows
                                    // up only as a SqlException.
                                    addGuidanceCommand.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException sqlExc)
                            {
                                // The first SQL error is recorded against that guidance and the
                                // loop stops, so later guidances are not inserted and the recorded
                                // violation prevents Complete.
                                new SqlDataExceptionHandlerGuidance().Analyze(sqlExc, freeGuidance, businessResult);
                                break; // Pour arreter la boucle
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
                finally
                {
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            // The result holds only violations; no entities are returned.
            return businessResult;
        }
        #endregion AddFreeGuidances

        #region UpdateFreeGuidances

        /// <summary>
        /// Updates the specified freeGuidances to the database.
        /// </summary>
        /// <param name="guidanceFilter">The filter.</param>
        /// <param name="freeGuidances">The guidances to update.</param>
        /// <param name="guidanceGeometries"> Geometries attached to the free guidance</param>
        /// <param name="referenceLineGeometries"> Reference Line geometries attached to the free guidance</param>
        /// <param name="guidancePointsGeometries"> GuidancePoints geometries attached to the free guidance</param>
        /// <param name="sheetId">the id of the sheet where we will put the free guidances geometries</param>
        /// <returns>
        /// Used to check for validation errors
        /// </returns>
        public BusinessResult UpdateFreeGuidances(GuidanceFilter guidanceFilter, FreeGuidanceCollection freeGuidances,
                                            Dictionary<Guid, GuidanceGeometries> guidanceGeometries, Dictionary<Guid, PVMapObjectCollection> referenceLineGeometries, Dictionary<Guid, PVMapObjectCollection> guidancePointsGeometries,
                                             Guid sheetId)
        {
            ParameterHelper.CheckNullParameter(freeGuidances, "freeGuidances");
            SyncSqlQueryService.CheckSyncNullParameter(guidanceFilter.FilterInfoLevels == FilterInfoLevels.Sync);

            BusinessResult businessResult = new BusinessResult();


            // Updates always run in a new transaction with a connection created and opened here,
            // apart from any caller transaction or connection. The base Guidance update shares
            // that same connection.
            using (TransactionScope transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // This statement changes only HarvestYearId and FarmId; the shared Guidance
                    // columns are updated through GuidanceDalService.UpdateGuidances before it.
                    string updateFreeGuidancesText = @"  UPDATE PV.FreeGuidance SET
                                                        PV.FreeGuidance.HarvestYearId = @HarvestYearId,
                                                        PV.FreeGuidance.FarmId = @FarmId
                                                    WHERE PV.FreeGuidance.FreeGuideId = @FreeGuidanceId
                                                    AND PV.FreeGuidance.DomainId = @DomainId;";

                    // Update info on base class guidance
                    GuidanceCollection guidances = new GuidanceCollection();
                    // Each FreeGuidance is added as its base type so the base-class service can
                    // update the shared columns first.
                    foreach (FreeGuidance freeGuidance in freeGuidances)
                    {
                        guidances.Add(freeGuidance);
                    }
                    // Update element base class Guidance
                    new GuidanceDalService().UpdateGuidances(guidanceFilter, guidances, guidanceGeometries, referenceLineGeometries, guidancePointsGeometries, sheetId, connect);


                    // Update info on FreeGuidance class

                    foreach (FreeGuidance freeGuidance in freeGuidances)
                    {
                        // Each entity has its own try, so a SQL error is attributed to the
                        // guidance whose update failed.
                        try
                        {
                            using (SqlCommand updateFreeGuidancesCommand = connect.CreateSqlCommand(updateFreeGuidancesText))
                            {
                                // Parameters are rebuilt on each new command by
                                // SetUpdatingSqlParameters.
                                SetUpdatingSqlParameters(updateFreeGuidancesCommand, freeGuidance);

                                SyncSqlQueryService.UseContextInQuery(SyncConcept, updateFreeGuidancesCommand);

                                // verification si aucun enregistrement mis à jour  (enregistrement inexistant) 
                                if (updateFreeGuidancesCommand.ExecuteNonQuery() == 0)
                                {
                                    // A row count of zero means no row matched that id in the
                                    // domain. A Stop violation is recorded on the entity and the
                                    // loop goes on, so every missing guidance is reported and
                                    // Complete is skipped.
                                    businessResult.EntitiesRef[freeGuidance].Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Stop, "Common.Message.ErrorEntityNotExist");
                                }
                            }
                        }
                        catch (SqlException sqlExc)
                        {
                            // A SQL error ends the loop at the failing entity, unlike a missing
                            // row, which lets the loop continue.
                            new SqlDataExceptionHandlerGuidance().Analyze(sqlExc, freeGuidance, businessResult);
                            break; // Pour arreter la boucle
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Binds the four parameters the update text names; the domain id comes from
        /// SqlQueryService, not from the entity.
        /// </summary>
        private void SetUpdatingSqlParameters(SqlCommand updateFreeGuidancesCommand, FreeGuidance freeGuidance)
        {
            updateFreeGuidancesCommand.Parameters.Clear();
            updateFreeGuidancesCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            updateFreeGuidancesCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FreeGuidanceId", freeGuidance.Id));
            updateFreeGuidancesCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", freeGuidance.HarvestYearId));
            updateFreeGuidancesCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", freeGuidance.FarmId));
        }
        #endregion

        #region LoadMapObjectsQuery
        /// <summary>
        /// Permet de retourner la requete à la bonne structure
        /// pour permettre les jointures dynamiques lors du chargement de mapobject
        /// </summary>
        /// <param name="selectQuery"></param>
        /// <param name="fromQuery"></param>
        /// <param name="filter"></param>
        /// <param name="loadingLevel"></param>
        /// <returns></returns>
        public string GetQueryForLoadingMapObjectsQuery(string selectQuery, string fromQuery, GuidanceFilter filter, LoadingLevel loadingLevel)
        {
            // Builds six SELECTs in parentheses joined by UNION. Each reuses the caller's
            // selectQuery and fromQuery and reaches PV.MapObject through a different link:
            // outline, not-worked headland lines, worked headland lines, track polygons, guidance
            // points and reference lines. Each repeats the same free-guidance where clause, so one
            // parameter set from GetParametersForLoadingFreeGuidanceQuery serves all six.
            StringBuilder queryBuilder = new StringBuilder();
            // The first branch uses the same FROM text as the entity load and reaches MapObject
            // through the outline id.
            queryBuilder.Append("(" + selectQuery);
            queryBuilder.Append(GetFromQueryForLoadingFreeGuidanceQuery());
            queryBuilder.Append(fromQuery);
            queryBuilder.Append(GetWhereQueryForLoadingFreeGuidanceQuery(loadingLevel, filter));
            queryBuilder.Append(")");
            // UNION without ALL removes identical rows across branches, so a map object reached
            // through two links appears once when the selected columns are equal.
            queryBuilder.Append(" UNION (" + selectQuery);
            queryBuilder.Append(@" @FROM PV.FreeGuidance
                        INNER JOIN PV.Guidance_NotWorkedHeadlandLine ON (PV.Guidance_NotWorkedHeadlandLine.GuidanceId = PV.FreeGuidance.FreeGuideId AND PV.Guidance_NotWorkedHeadlandLine.DomainId=PV.FreeGuidance.DomainId)
                        LEFT OUTER JOIN PV.MapObject ON (PV.Guidance_NotWorkedHeadlandLine.MapObjectId = PV.MapObject.Id AND PV.MapObject.DomainId = PV.FreeGuidance.DomainId ) ");
            queryBuilder.Append(fromQuery);
            queryBuilder.Append(GetWhereQueryForLoadingFreeGuidanceQuery(loadingLevel, filter));
            queryBuilder.Append(")");
            queryBuilder.Append(" UNION (" + selectQuery);
            queryBuilder.Append(@" @FROM PV.FreeGuidance
                        INNER JOIN PV.Guidance_WorkedHeadlandLine ON (PV.Guidance_WorkedHeadlandLine.GuidanceId = PV.FreeGuidance.FreeGuideId AND PV.Guidance_WorkedHeadlandLine.DomainId=PV.FreeGuidance.DomainId)
                        LEFT OUTER JOIN PV.MapObject ON (PV.Guidance_WorkedHeadlandLine.MapObjectId = PV.MapObject.Id AND PV.MapObject.DomainId = PV.FreeGuidance.DomainId ) ");
            queryBuilder.Append(fromQuery);
            queryBuilder.Append(GetWhereQueryForLoadingFreeGuidanceQuery(loadingLevel, filter));
            queryBuilder.Append(")");
            queryBuilder.Append(" UNION (" + selectQuery);
            queryBuilder.Append(@" @FROM PV.FreeGuidance
                        INNER JOIN PV.Guidance_TrackPoly ON (PV.Guidance_TrackPoly.GuidanceId = PV.FreeGuidance.FreeGuideId AND PV.Guidance_TrackPoly.DomainId=PV.FreeGuidance.DomainId)
                        LEFT OUTER JOIN PV.MapObject ON (PV.Guidance_TrackPoly.MapObjectId = PV.MapObject.Id AND PV.MapObject.DomainId = PV.FreeGuidance.DomainId ) ");
            queryBuilder.Append(fromQuery);
            queryBuilder.Append(GetWhereQueryForLoadingFreeGuidanceQuery(loadingLevel, filter));
            queryBuilder.Append(")");
            queryBuilder.Append(" UNION (" + selectQuery);
            queryBuilder.Append(@" @FROM PV.FreeGuidance
                        INNER JOIN PV.GuidancePoint ON (PV.GuidancePoint.GuidanceId = PV.FreeGuidance.FreeGuideId AND PV.GuidancePoint.DomainId=PV.FreeGuidance.DomainId)
                        LEFT OUTER JOIN PV.MapObject ON (PV.GuidancePoint.MapObjectId = PV.MapObject.Id AND PV.MapObject.DomainId = PV.FreeGuidance.DomainId ) ");
            queryBuilder.Append(fromQuery);
            queryBuilder.Append(GetWhereQueryForLoadingFreeGuidanceQuery(loadingLevel, filter));
            queryBuilder.Append(")");
            queryBuilder.Append(" UNION (" + selectQuery);
            queryBuilder.Append(@" @FROM PV.FreeGuidance
                        INNER JOIN PV.ReferenceLine ON (PV.ReferenceLine.GuidanceId = PV.FreeGuidance.FreeGuideId AND PV.ReferenceLine.DomainId=PV.FreeGuidance.DomainId)
                        LEFT OUTER JOIN PV.MapObject ON (PV.ReferenceLine.MapObjectId = PV.MapObject.Id AND PV.MapObject.DomainId = PV.FreeGuidance.DomainId ) ");
            queryBuilder.Append(fromQuery);
            queryBuilder.Append(GetWhereQueryForLoadingFreeGuidanceQuery(loadingLevel, filter));
            queryBuilder.Append(")");
            // Example: for a Single-level filter the text contains six copies of AND FreeGuideId =
            // @GuidanceId, all bound to the one @GuidanceId parameter.
            return queryBuilder.ToString();
        }
        #endregion

        /// <summary>
        /// Turns loaded guidances back into the geometry dictionaries taken by the add and update
        /// methods, keyed by guidance id. Each PVMapObject carries only an Id, so the result points
        /// to existing map objects without holding any geometry. Dictionary.Add throws if two
        /// guidances share an Id.
        /// </summary>
        internal GuidanceParameters GetFreeGuidanceParameters( FreeGuidanceCollection freeGuidances )
        {
            var result = new GuidanceParameters();

            GuidanceGeometries guidanceGeometries;
            var guidanceGeometriesDico = new Dictionary<Guid, GuidanceGeometries>();

            PVMapObjectCollection referenceLinesGeometries;
            var referenceLinesGeometriesDico = new Dictionary<Guid, PVMapObjectCollection>();

            PVMapObjectCollection guidancePointsGeometries;
            var guidancePointsGeometriesDico = new Dictionary<Guid, PVMapObjectCollection>();

            // Each map-object stub list keeps the order of the id list it was built from.
            foreach ( var freeGuidance in freeGuidances )
            {
                guidanceGeometries = new GuidanceGeometries();
                // An outline stub is created for every guidance, even when OutLineMapObjectId is
                // Guid.Empty.
                guidanceGeometries.OutlineMapObject = new PVMapObject { Id = freeGuidance.OutLineMapObjectId };

                // A null id list yields an empty collection, so every guidance gets all three
                // headland and track collections.
                guidanceGeometries.TrackPolygonMapObjects = new PVMapObjectCollection();
                if ( freeGuidance.TrackPolygonMapObjectIds != null )
                {
                    foreach ( var trackPolygonMapObjectId in freeGuidance.TrackPolygonMapObjectIds )
                    {
                        guidanceGeometries.TrackPolygonMapObjects.Add( new PVMapObject { Id = trackPolygonMapObjectId } );
                    }
                }

                guidanceGeometries.NotWorkedHeadLandPolygonMapObjects = new PVMapObjectCollection();
                if ( freeGuidance.NotWorkedHeadLandPolygonMapObjectIds != null )
                {
                    foreach ( var notWorkedHeadLandPolygonMapObjectId in freeGuidance.NotWorkedHeadLandPolygonMapObjectIds )
                    {
                        guidanceGeometries.NotWorkedHeadLandPolygonMapObjects.Add(
                            new PVMapObject { Id = notWorkedHeadLandPolygonMapObjectId } );
                    }
                }

                guidanceGeometries.WorkedHeadLandPolygonMapObjects = new PVMapObjectCollection();
                if ( freeGuidance.WorkedHeadLandPolygonMapObjectIds != null )
                {
                    foreach ( var workedHeadLandPolygonMapObjectId in freeGuidance.WorkedHeadLandPolygonMapObjectIds )
                    {
                        guidanceGeometries.WorkedHeadLandPolygonMapObjects.Add(
                            new PVMapObject { Id = workedHeadLandPolygonMapObjectId } );
                    }
                }

                guidanceGeometriesDico.Add( freeGuidance.Id, guidanceGeometries );

                // Reference Lines Geometries
                referenceLinesGeometries = new PVMapObjectCollection();
                if ( freeGuidance.ReferenceLines != null )
                {
                    foreach ( var referenceLine in freeGuidance.ReferenceLines )
                    {
                        referenceLinesGeometries.Add(
                            new PVMapObject { Id = referenceLine.MapObjectId } );
                    }
                }

                // Every guidance gets an entry in all three dictionaries, even when its
                // collections are empty.
                referenceLinesGeometriesDico.Add( freeGuidance.Id, referenceLinesGeometries );

                // Guidance Points Geometries
                guidancePointsGeometries = new PVMapObjectCollection();
                if ( freeGuidance.GuidancePoints != null )
                {
                    foreach ( var guidancepoint in freeGuidance.GuidancePoints )
                    {
                        guidancePointsGeometries.Add(
                            new PVMapObject { Id = guidancepoint.MapObjectId } );
                    }
                }

                guidancePointsGeometriesDico.Add( freeGuidance.Id, guidancePointsGeometries );

            }

            result.GuidanceGeometries = guidanceGeometriesDico;
            result.ReferenceLineGeometries = referenceLinesGeometriesDico;
            result.GuidancePointGeometries = guidancePointsGeometriesDico;

            return result;
        }

        /// <summary>
        /// Permet de récupérer les identifiants des freeguidance associé à une parcelle de type guidance libre
        /// </summary>
        /// <param name="fieldId">Id parcelle concernée</param>
        /// <param name="connect">connection à la base de données</param>
        /// <returns></returns>
        public BusinessResult<List<System.Guid>> GetFreeGuidanceIds(Guid fieldId, Connect connect)
        {
            // Value starts as an empty list, so a plot with no free guidances yields an empty
            // list, not null.
            BusinessResult<List<Guid>> freeGuidanceIdsResult = new BusinessResult<List<Guid>>
            {
                Value = new List<Guid>()
            };

            // The plot is stored on PV.Guidance.IdPlot; the join to PV.FreeGuidance keeps only
            // free guidances of the current domain.
            string selectQuery = @"  SELECT PV.Guidance.Id
                        FROM PV.FreeGuidance
                        INNER JOIN PV.Guidance ON (PV.Guidance.Id = PV.FreeGuidance.FreeGuideId AND PV.Guidance.DomainId = PV.FreeGuidance.DomainId)
                        WHERE PV.FreeGuidance.DomainId = @DomainId
                        AND PV.Guidance.IdPlot = @PlotId ";

            // A local connection is obtained for the caller's connect and released in the finally
            // block on both exit paths.
            Connect localConnect = DalHelper.GetConnectLocal(connect);

            try
            {                
                using (var command = localConnect.CreateSqlCommand(selectQuery))
                {
                    command.Parameters.Clear();                    
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PlotId", fieldId));

                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        while(dataReader.Read())
                        {
                            // Id is PV.Guidance.Id, which the join makes equal to FreeGuideId.
                            freeGuidanceIdsResult.Value.Add(dataReader.GetGuidFromDataReader("Id"));     
                        }
                    }
                }
            }
            catch (SqlException sqlExc)
            {
                // On a SQL error the violations are recorded, and any ids read before the failure
                // stay in Value.
                new SqlDataExceptionHandlerGuidance().Analyze(sqlExc, freeGuidanceIdsResult);
                return freeGuidanceIdsResult;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(localConnect, connect);
            }

            return freeGuidanceIdsResult;
        }


        /// <summary>
        /// Méthode de copie de Guidance libre.
        /// </summary>
        /// <param name="guidanceIdToCopy">id de la Guidance libre à copier</param>
        /// <param name="newGuidanceId">id de la nouvelle Guidance libre copiée</param>
        /// <param name="plotId">id de la parcelle associée, newGuidance est rattaché à cette parcelle</param>
        /// <param name="connect">Data connection object.</param>
        /// <returns></returns>
        public BusinessResult<FreeGuidance> CopyFreeGuidance(Guid guidanceIdToCopy, Guid? newGuidanceId, Guid? plotId, Connect connect)
        {
            ParameterHelper.CheckNullParameter(guidanceIdToCopy, "guidanceIdToCopy");


            // Every sub-result is merged into result, and the first violation returns it at once.
            BusinessResult<FreeGuidance> result = new BusinessResult<FreeGuidance>();


            // Chargement de la guidance libre source à copier
            GuidanceFilter filter = new GuidanceFilter();
            filter.RespectThreshold = false; // On charge tout

            BusinessResult businessResult;

            // Loading through LoadFreeGuidances at List level also runs LoadLinkedData, which
            // fills the reference lines, guidance points and headland ids read by the copy steps
            // below.
            BusinessResult<FreeGuidanceCollection> loadResult = this.LoadFreeGuidances(LoadingLevel.List, new List<Guid>() { guidanceIdToCopy }, filter, connect);

            result.Merge(loadResult);
            if (result.HasViolations())
            {
                return result;
            }
            // When the source id is not found, the method returns without setting Value and
            // without a violation.
            if (loadResult.Value != null && loadResult.Value.Any())
            {
                var service = new MapObjectDalService();

                // First() is taken because the load asked for a single id.
                var sourceFreeGuidance = loadResult.Value.First();

                // The deep copy keeps the source's scalar fields. The id is then replaced, and the
                // plot too when one is given, and every child list is rebuilt below with new ids.
                var copyGuidance = sourceFreeGuidance.DeepCopy();

                // A supplied newGuidanceId becomes the copy's id; otherwise a new Guid is
                // generated.
                if (!newGuidanceId.IsNullOrEmpty())
                {
                    copyGuidance.Id = newGuidanceId.Value;
                }
                else
                {
                    copyGuidance.Id = Guid.NewGuid();
                }

                // Without a plotId the copy keeps the source's plot. The plot in effect here is
                // the one passed to CopyReferenceLines.
                if (!plotId.IsNullOrEmpty())
                {
                    copyGuidance.PlotId = new Guid?(plotId.Value);
                }


                // The outline is copied only when the source has one. CopyMapObject receives the
                // new id first and the source id second. Without an outline, the copy keeps
                // Guid.Empty from the deep copy.
                if (sourceFreeGuidance.OutLineMapObjectId != Guid.Empty)
                {
                    //parcelle
                    copyGuidance.OutLineMapObjectId = Guid.NewGuid();

                    // Each map-object copy gets a fresh BusinessResult, which is merged into
                    // result. The first violation returns at once, so later parts are not copied.
                    businessResult = new BusinessResult();
                    service.CopyMapObject(copyGuidance.OutLineMapObjectId, sourceFreeGuidance.OutLineMapObjectId, connect, businessResult);
                    result.Merge(businessResult);
                    if (result.HasViolations())
                    {
                        return result;
                    }
                }

                //points
                copyGuidance.GuidancePoints = new GuidancePointCollection();
                // Points and reference lines are copied by their ids through their own DAL
                // services, which receive the new guidance id.
                List<Guid> sourceGUidancePointIds = sourceFreeGuidance.GuidancePoints.Select(guidancePoint => guidancePoint.Id).ToList();

                if (sourceGUidancePointIds != null && sourceGUidancePointIds.Any())
                {
                    var copyGuidancePoints = new GuidancePointDalService().CopyGuidancePoints(sourceGUidancePointIds, copyGuidance.Id, connect);
                    result.Merge(copyGuidancePoints);
                    if (result.HasViolations())
                    {
                        return result;
                    }
                    // If the service returns no collection, the copy keeps the empty collection
                    // assigned above.
                    if (copyGuidancePoints.Value != null)
                    {
                        copyGuidance.GuidancePoints = copyGuidancePoints.Value;
                    }
                }

                //lignes
                copyGuidance.ReferenceLines = new ReferenceLineCollection();
                List<Guid> sourceGuidanceReferenceLineIds = sourceFreeGuidance.ReferenceLines.Select(referenceLine => referenceLine.Id).ToList();
                if (sourceGuidanceReferenceLineIds != null && sourceGuidanceReferenceLineIds.Any())
                {
                    // Reference lines receive both the copy's plot, which may have been replaced
                    // above, and the new guidance id.
                    var copyReferenceLines = new ReferenceLineDalService().CopyReferenceLines(sourceGuidanceReferenceLineIds, copyGuidance.PlotId, new Guid?(copyGuidance.Id), connect);
                    result.Merge(copyReferenceLines);
                    if (result.HasViolations())
                    {
                        return result;
                    }
                    if (copyReferenceLines.Value != null)
                    {
                        copyGuidance.ReferenceLines = copyReferenceLines.Value;                        
                    }
                }

                //trackpoly
                copyGuidance.TrackPolygonMapObjectIds = new List<Guid>();
                if (sourceFreeGuidance.TrackPolygonMapObjectIds != null)
                {
                    foreach (Guid sourceMapObjectId in sourceFreeGuidance.TrackPolygonMapObjectIds)
                    {
                        // Each source map object gets its own new id, and new ids are appended in
                        // source order, so position i in the copy matches position i in the
                        // source. The worked and not-worked headland loops below follow the same
                        // pattern.
                        Guid copyMapObjectId = Guid.NewGuid();

                        businessResult = new BusinessResult();
                        service.CopyMapObject(copyMapObjectId, sourceMapObjectId, connect, businessResult);

                        result.Merge(businessResult);
                        if (result.HasViolations())
                        {
                            return result;
                        }

                        copyGuidance.TrackPolygonMapObjectIds.Add(copyMapObjectId);              
                    }
                }


                //outil trav CO
                copyGuidance.WorkedHeadLandPolygonMapObjectIds = new List<Guid>();
                if (sourceFreeGuidance.WorkedHeadLandPolygonMapObjectIds != null)
                {
                    foreach (Guid sourceMapObjectId in sourceFreeGuidance.WorkedHeadLandPolygonMapObjectIds)
                    {
                        Guid copyMapObjectId = Guid.NewGuid();

                        businessResult = new BusinessResult();
                        service.CopyMapObject(copyMapObjectId, sourceMapObjectId, connect, businessResult);

                        result.Merge(businessResult);
                        if (result.HasViolations())
                        {
                            return result;
                        }

                        copyGuidance.WorkedHeadLandPolygonMapObjectIds.Add(copyMapObjectId);                        
                    }
                }

                //outil trav 100%
                copyGuidance.NotWorkedHeadLandPolygonMapObjectIds = new List<Guid>();
                if (sourceFreeGuidance.NotWorkedHeadLandPolygonMapObjectIds != null)
                {
                    foreach (Guid sourceMapObjectId in sourceFreeGuidance.NotWorkedHeadLandPolygonMapObjectIds)
                    {
                        Guid copyMapObjectId = Guid.NewGuid();

                        businessResult = new BusinessResult();
                        service.CopyMapObject(copyMapObjectId, sourceMapObjectId, connect, businessResult);

                        result.Merge(businessResult);
                        if (result.HasViolations())
                        {
                            return result;
                        }

                        copyGuidance.NotWorkedHeadLandPolygonMapObjectIds.Add(copyMapObjectId);                        
                    }
                }


                // Value is the in-memory copy; this method itself writes no PV.Guidance or
                // PV.FreeGuidance row for it.
                result.Value = copyGuidance;
            }

            return result;
        }
    }
}
