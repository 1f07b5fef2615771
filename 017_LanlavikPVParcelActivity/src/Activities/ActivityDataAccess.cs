/*
 * Reads parcel activities (rows of PV.Action) of the domain given by
 * SqlQueryService.CreateDomainIdParameter and builds Activity objects with weather, worked fields,
 * drench volume and supply details. LoadActivities is the main path. It counts the matching
 * actions in a session of its own, then reads one page through the query that
 * GetLoadActivitiesQuery builds. It then reuses the page session's connection to fill worked
 * fields, divide drench volumes and attach seed, other, phyto and fertilizer lines, but only for
 * the supply categories the page uses. Worked fields must be loaded before any supply loader,
 * because those loaders take their plot ids from each activity's Fields. The other public methods
 * are single lookups: one activity by id, existence checks, a farm group id, a target id by code
 * and the ids of deleted actions read from change tracking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities
{
    internal class ActivityDataAccess : IActivityDataAccess
    {

        #region API use

        /// <summary>
        /// Reuses the list query with no field, farm, year or kind filter, with the
        /// drafts-and-finished status and with the activity id. It returns only the activity's main
        /// row. Unlike LoadActivities it loads no worked fields and no supplies, and it does not
        /// divide DrenchVolume, so the stored value is returned as read.
        /// </summary>
        public Activity GetById(Guid activityId)
        {
            // Each method builds a DataAccessSession that reports into its BusinessResult. That
            // result's IsSuccess then decides whether session.Complete is called at the end of the
            // using block.
            var businessResult = new BusinessResult<Activity>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // Passing activityId appends the A.Id = @Id condition, so the @Id parameter added
                // below is required. AddActivitiesFilterParameters never adds @Id.
                var query = GetLoadActivitiesQuery(null, null, null, null, (int)LoadStatus.draftsAndFinished, null, activityId);

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // Added directly instead of through AddActivitiesFilterParameters, because
                    // every other filter is null here. GetStatusIds turns drafts-and-finished into
                    // the Draft and Finished status kinds.
                    command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@StatusIds", GetStatusIds((int)LoadStatus.draftsAndFinished)));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", activityId));

                    using (var reader = command.ExecuteReader())
                    {
                        // The query groups by A.Id and filters on one id, so at most one row comes
                        // back. If no row matches, Value is never assigned by this loop.
                        while (reader.Read())
                        {
                            businessResult.Value = ReadActivity(reader);
                        }
                    }
                }

                // Complete is reached only when businessResult recorded no error during the read.
                // Every session in this class ends with the same check.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult.Value;
        }

        /// <summary>
        /// Loads one page of activities matching the filters (fields, farms, harvest year, operation kinds, status,
        /// modified since), each with its worked fields, drench volume per worked surface and the supplies of the
        /// categories its actions use, and the total count of matching activities.
        /// </summary>
        public Result<ActivityResult> LoadActivities(List<Guid>? fieldIds, List<Guid> farmIds, int? harvestYear, List<int>? operationKindIds, int status, DateTime? fromDate, Lanlavik.PV.Shared.PaginationManager<Activity> paginationManager)
        {
            // Starts with an empty list, so a page with no rows returns an empty list and a total,
            // not null.
            var businessResult = new BusinessResult<List<Activity>>(new List<Activity>());
            // The total is counted in its own session before the page query and without
            // pagination, so it is the number of all matching actions. For example, 45 matching
            // actions read with a page size of 20 give 20 activities and a total of 45.
            var totalCount = CountActivities(fieldIds, farmIds, harvestYear, operationKindIds, status, fromDate);

            // Opened after the count session has closed. The detail loaders below open their
            // sessions on this session's connection.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // Only the list query goes through the pagination manager. The count query built
                // with the same filters stays unpaged.
                var query = paginationManager.AddPaginationToQuery(GetLoadActivitiesQuery(fieldIds, farmIds, harvestYear, operationKindIds, status, fromDate));

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // Adds the same filter parameters that CountActivities adds, under the same
                    // conditions as the matching SQL clauses, so each appended clause finds its
                    // parameter.
                    AddActivitiesFilterParameters(command, fieldIds, farmIds, harvestYear, operationKindIds, status, fromDate);
                    // Adds whatever parameters the pagination text introduced into the query.
                    paginationManager.AddSqlParameters(command);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            businessResult.Value.Add(ReadActivity(reader));
                        }
                    }
                }

                var activities = businessResult.Value;
                // Detail loads run only when the page read succeeded and returned at least one
                // activity. An empty page skips every detail query, and so does a failed one.
                if (businessResult.IsSuccess && activities.Count > 0)
                {
                    // Passing this connection keeps every detail query on the page session's
                    // connection, before Complete is called below.
                    var connect = session.Connection;
                    // Must run first. It fills each activity's Fields, and the seed, other, phyto
                    // and fertilizer loaders build their plot id table from those Fields. It also
                    // applies the caller's field and farm filters to the worked fields, so the
                    // supply details are limited to the same plots.
                    businessResult.Merge(LoadFieldActivities(activities, fieldIds, farmIds, connect));
                    // Must run once per loaded list. It divides the DrenchVolume that ReadActivity
                    // stored in place, so a second call would divide the result again.
                    businessResult.Merge(ComputeDrenchVolume(activities, connect));

                    // The supplies of a category are read only when one of the page's actions uses it.
                    var supplyCategoriesResult = GetSupplyCategories(activities.Select(a => a.Id).ToList(), connect);
                    businessResult.Merge(supplyCategoriesResult);
                    // GetSupplyCategories ORs the category ids of all supplies on the page's
                    // actions into one flags value. Each HasFlag test below starts the matching
                    // loader only when at least one supply of that category is used.
                    var supplyCategories = supplyCategoriesResult.Value;
                    // The four loaders do not depend on one another, only on Fields, and each
                    // fills its own list (SeedPlants, OtherSupplies, Phytos, Fertilizers). Each
                    // result is merged into businessResult, whose IsSuccess is checked below.
                    if (supplyCategories.HasFlag(SupplyCategories.Seed))
                    {
                        businessResult.Merge(LoadSeedPlantActivities(activities, connect));
                    }

                    if (supplyCategories.HasFlag(SupplyCategories.Other))
                    {
                        businessResult.Merge(LoadOtherSupplies(activities, connect));
                    }

                    if (supplyCategories.HasFlag(SupplyCategories.Phyto))
                    {
                        businessResult.Merge(LoadPhytos(activities, connect));
                    }

                    if (supplyCategories.HasFlag(SupplyCategories.Fertilizer))
                    {
                        businessResult.Merge(LoadFertilizerActivities(activities, connect));
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // CountActivities records into its own BusinessResult, so this check covers the page
            // read and the merged detail loads. When any of them failed, the errors are returned
            // and the total count is dropped.
            if (!businessResult.IsSuccess)
            {
                return businessResult.ToResult().Errors;
            }

            // Pairs the loaded page with the total counted before the page session opened.
            return new ActivityResult(businessResult.Value, totalCount);
        }

        #endregion


        #region Activity read

        /// <summary>
        /// Get status ids to put in query based on user filter value (passed as an Integer)
        /// </summary>
        /// <param name="statusId">user status filter that represents a combination of draft/finished activities</param>
        /// <returns>status ids that should be added to run query</returns>
        static List<int> GetStatusIds(int statusId)
        {
            // Each LoadStatus value maps to the StatusKind ids the IN (@StatusIds) clause compares
            // with A.ActionStatusId. For example, deletedAndFinished gives Finished and Deleted,
            // and all gives the three kinds. A value matching no case returns an empty list. Order
            // inside the list does not matter, because it is only used as an IN filter.
            List<int> statusIds = new List<int>();
            switch (statusId)
            {
                case (int)LoadStatus.draftsOnly:// Load draft
                    statusIds.Add((int)StatusKind.Draft);
                    break;
                case (int)LoadStatus.finishedOnly:// Load Finished
                    statusIds.Add((int)StatusKind.Finished);
                    break;
                case (int)LoadStatus.draftsAndFinished:// Load Both
                    statusIds.Add((int)StatusKind.Draft);
                    statusIds.Add((int)StatusKind.Finished);
                    break;
                case (int)LoadStatus.deleted:// Load Deleted
                    statusIds.Add((int)StatusKind.Deleted);
                    break;
                case (int)LoadStatus.deletedAndDrafts:// Load Deleted and Draft
                    statusIds.Add((int)StatusKind.Draft);
                    statusIds.Add((int)StatusKind.Deleted);
                    break;
                case (int)LoadStatus.deletedAndFinished:// Load Deleted and Finished
                    statusIds.Add((int)StatusKind.Finished);
                    statusIds.Add((int)StatusKind.Deleted);
                    break;
                case (int)LoadStatus.all:// Load All
                    statusIds.Add((int)StatusKind.Draft);
                    statusIds.Add((int)StatusKind.Finished);
                    statusIds.Add((int)StatusKind.Deleted);
                    break;
            }

            return statusIds;
        }

        /// <summary>
        /// Reads the activity of the current row: its dates, status and weather (the columns of GetLoadActivitiesQuery).
        /// </summary>
        static Activity ReadActivity(DataAccessReaderResult reader)
        {
            // Column names must match the aliases in GetLoadActivitiesQuery's non-count SELECT.
            // StartingDate and EndingDate already include their time of day, added in SQL.
            // SourceCode is chosen from the IsBellatroPreco bit: true gives
            // ActivitySourceKind.Isapreco and false gives ParcelActivity. Weather is always
            // created, because PV.ActionWeather is inner joined; its values may still be null.
            // DrenchVolume is the raw stored value at this point.
            return new Activity()
            {
                // Common values for all activities
                Id = reader.GetGuidValue("Id"),
                FarmGroupId = reader.GetValue<Guid>("FarmGroupId"),
                OperationId = reader.GetNullableValue<Guid>("OperationId"),
                OperationKindId = reader.GetNullableValue<int>("OperationKindId"),
                OperationKindName = reader.GetStringValue("OperationKindName"),
                OperationReferenceName = reader.GetStringValue("OperationReferenceName"),
                MotivationId = reader.GetNullableValue<Guid>("MotivationId"),
                MotivationComment = reader.GetStringValue("MotivationComment"),

                // Date values
                StartingDate = reader.GetNullableValue<DateTime>("StartingDate"),
                EndingDate = reader.GetNullableValue<DateTime>("EndingDate"),
                Duration = reader.GetNullableValue<int>("Duration"),

                Status = reader.GetValue<int>("Status"),
                Comment = reader.GetStringValue("Comment"),
                DrenchVolume = reader.GetNullableValue<decimal>("DrenchVolume"),
                SourceCode = reader.GetValue<bool>("IsBellatroPreco") ? (int)ActivitySourceKind.Isapreco : (int)ActivitySourceKind.ParcelActivity,
                Weather = new ActivityWeather()
                {
                    Id = reader.GetGuidValue("WeatherId"),
                    Temperature = reader.GetNullableValue<decimal>("Temperature"),
                    Hygrometry = reader.GetNullableValue<decimal>("Hygrometry"),
                    ThreeDaysPrecipitation = reader.GetNullableValue<decimal>("ThreeDaysPrecipitation"),
                    WindSpeed = reader.GetNullableValue<decimal>("WindSpeed"),
                    WindDirection = reader.GetNullableValue<decimal>("WindDirection"),
                    Weather = reader.GetNullableValue<int>("WeatherKindId"),
                    WeatherName = reader.GetStringValue("WeatherKindName"),
                }
            };
        }

        /// <summary>
        /// Read worked field informations
        /// </summary>
        /// <param name="reader">current reader</param>
        static WorkedField ReadWorkedField(DataAccessReaderResult reader)
        {
            // Reads one row of LoadFieldActivities' query: one plot of an action, with the surface
            // worked on it.
            var workedField = new WorkedField()
            {
                Id = reader.GetGuidValue("PlotId"),
                Name = reader.GetStringValue("PlotName"),
                WorkedSurface = reader.GetNullableValue<decimal>("WorkedSurface"),
            };

            // The growth stage comes from a LEFT OUTER JOIN, so both of its columns are null when
            // the action support has no growth stage.
            var growthStage = new GrowthStage()
            {
                Id = reader.GetGuidValue("GrowthStageId"),
                Name = reader.GetStringValue("GrowthStageName"),
            };

            // GrowthStage is set only when the id is neither null nor empty. Otherwise the worked
            // field keeps the GrowthStage that WorkedField starts with.
            if (!GuidHelper.IsNullOrEmpty(growthStage.Id))
            {
                workedField.GrowthStage = growthStage;
            }

            return workedField;
        }

        /// <summary>
        /// Get sql query to get worked field activities one or many activities
        /// </summary>
        /// <param name="fieldIds">field ids</param>
        /// <param name="farmIds">farm ids</param>
        /// <param name="harvestYear">harvest year</param>
        /// <param name="operationKindIds">operation kind Ids</param>
        /// <param name="status">status</param>
        /// <param name="fromDate">from date</param>
        /// <param name="activityId">activityId</param>
        /// <param name="countQuery">get query for count</param>
        /// <returns>query</returns>
        static string GetLoadActivitiesQuery(List<Guid> fieldIds, List<Guid> farmIds, int? harvestYear, List<int> operationKindIds, int status, DateTime? fromDate, Guid? activityId = null, bool countQuery = false)
        {
            // Builds either the page SELECT or, with countQuery, a COUNT(DISTINCT A.Id). Both
            // share one FROM, join list and WHERE, so the count covers exactly the actions the
            // page query can return.
            string queryToRun;
            if (countQuery)
            {
                // DISTINCT is needed because the ActionSupport and Plot joins repeat an action
                // once for each plot it worked. An action on three plots counts as 1, not 3.
                queryToRun = "SELECT COUNT(DISTINCT A.Id) AS Total ";
            }
            else
            {
                // StartingDate and EndingDate add the stored StartTime and FinishTime as minutes,
                // and a null time counts as 0. For example, a StartTime of 510 gives 08:30 on the
                // starting date. The two localized names come from
                // SqlQueryService.GetResourceString over OK.NameResourceId and WK.ResourceId.
                queryToRun = @" SELECT
	                        A.Id
	                        , A.FarmGroupId
	                        , A.OperationId
	                        , O.OperationKindId
                            , " + SqlQueryService.GetResourceString("OK.NameResourceId", "OperationKindName") + @"
                            , O_Ref.Name AS OperationReferenceName
	                        , A.MotivationId
	                        , A.MotivationComment
	                        , DATEADD(MINUTE, ISNULL(A.StartTime, 0), A.StartingDate)   AS StartingDate
	                        , DATEADD(MINUTE, ISNULL(A.FinishTime, 0), A.EndingDate)    AS EndingDate
	                        , A.Duration
	                        , A.ActionStatusId AS Status
	                        , A.Comment
	                        , A.DrenchVolume
	                        , A.IsBellatroPreco
	                        , AW.WeatherId
	                        , AW.Temperature
	                        , AW.Hygrometry
	                        , AW.ThreeDaysPrecipitation
	                        , AW.WindSpeed
	                        , AW.WindDirection
	                        , AW.WeatherKindId
                            , " + SqlQueryService.GetResourceString("WK.ResourceId", "WeatherKindName") + @" ";
            }

            // ActionWeather, HarvestYear, ActionSupport and Plot are inner joins, so an action
            // with no weather row, no harvest year or no plot appears in neither the list nor the
            // count. The Plot join also lets the field and farm filters below test P.Id and
            // P.FarmId.
            queryToRun += @" FROM PV.Action A
	                        INNER JOIN PV.Operation O ON O.Id = A.OperationId AND O.DomainId = @DomainId
                            INNER JOIN PV_System.OperationKind OK ON OK.Id = O.OperationKindId AND OK.DomainId = @LanlavikDomainId
                            LEFT OUTER JOIN PV.Operation O_Ref ON O_Ref.Id = O.NationalId AND O_Ref.DomainId = @LanlavikDomainId
                            INNER JOIN PV.ActionWeather AW ON AW.ActionId = A.Id AND AW.DomainId = @DomainId
                            LEFT OUTER JOIN PV_System.WeatherKind WK ON WK.Id = AW.WeatherKindId AND WK.DomainId = @LanlavikDomainId
	                        INNER JOIN PV.HarvestYear HY ON HY.Id = A.HarvestYearId AND HY.DomainId = @DomainId
	                        INNER JOIN PV.ActionSupport ASu ON ASu.ActionId = A.Id AND ASu.DomainId = @DomainId
	                        INNER JOIN PV.Plot P ON P.SupportId = ASu.SupportId AND P.DomainId = @DomainId
                            --INNER JOIN PV.Unit U_Surf ON P.SurfaceUnitId = U_Surf.Id AND U_Surf.DomainId = @LanlavikDomainId
                        WHERE
                            A.DomainId = @DomainId ";

            // Each optional clause below is appended under the same condition under which
            // AddActivitiesFilterParameters adds its parameter. Changing one side alone leaves a
            // clause without its parameter, or a parameter that no clause uses.
            if (harvestYear != null)
            {
                queryToRun += "AND HY.YearId = @YearId ";
            }

            // IsNotNullOrEmpty means a null or empty list drops the filter, so every field
            // matches, rather than the filter matching nothing.
            if (EnumerableHelper.IsNotNullOrEmpty(fieldIds))
            {
                queryToRun += "AND P.Id IN (SELECT Id FROM @PlotIds) ";
            }

            if (EnumerableHelper.IsNotNullOrEmpty(farmIds))
            {
                queryToRun += "AND P.FarmId IN (SELECT Id FROM @FarmIds) ";
            }

            if (EnumerableHelper.IsNotNullOrEmpty(operationKindIds))
            {
                queryToRun += "AND O.OperationKindId IN (SELECT Id FROM @OperationKindIds) ";
            }

            // The status clause is applied only when status lies between draftsOnly and
            // deletedAndFinished in the LoadStatus numbering. Any other value adds no status
            // condition, so actions of every status match.
            if (status >= (int)LoadStatus.draftsOnly && status <= (int)LoadStatus.deletedAndFinished)
            {
                queryToRun += "AND A.ActionStatusId IN (SELECT Id FROM @StatusIds) ";
            }

            // Only GetById passes an id, and it adds the @Id parameter itself.
            if (activityId != null)
            {
                queryToRun += "AND A.Id = @Id ";
            }

            // Compares with the last user modification date, so fromDate selects actions changed
            // at or after that moment, whatever their working dates.
            if (fromDate != null)
            {
                queryToRun += "AND A.LastUserModificationUTCDate >= @Date ";
            }

            // The count query needs no GROUP BY, because COUNT(DISTINCT) already collapses the
            // plot rows. The list query groups by every selected column and by the inputs of its
            // computed columns (StartTime, FinishTime, the two resource ids). This turns the
            // one-row-per-plot join back into one row per action.
            if (!countQuery)
            {
                queryToRun += @"GROUP BY
                A.Id
	            , A.FarmGroupId
                , A.OperationId
                , O.OperationKindId
                , OK.NameResourceId
                , O_Ref.Name
                , A.MotivationId
                , A.MotivationComment
                , A.StartingDate
                , A.StartTime
                , A.EndingDate
                , A.FinishTime
                , A.Duration
                , A.ActionStatusId
                , A.Comment
                , A.DrenchVolume
                , A.IsBellatroPreco
                , AW.WeatherId
                , AW.Temperature
                , AW.Hygrometry
                , AW.ThreeDaysPrecipitation
                , AW.WindSpeed
                , AW.WindDirection
                , AW.WeatherKindId
                , WK.ResourceId";
            }

            return queryToRun;
        }

        /// <summary>
        /// Get count of a list of activities
        /// </summary>
        /// <param name="fieldIds">field ids</param>
        /// <param name="farmIds">farm ids</param>
        /// <param name="harvestYear">harvest year</param>
        /// <param name="operationKindIds">operation kind Ids</param>
        /// <param name="status">status</param>
        /// <param name="fromDate">from date</param>
        /// <returns>activities count</returns>
        static int CountActivities(List<Guid> fieldIds, List<Guid> farmIds, int? harvestYear, List<int> operationKindIds, int status, DateTime? fromDate)
        {
            // Runs in its own session and BusinessResult, separate from the page read that follows
            // in LoadActivities.
            var businessResult = new BusinessResult();
            // Starts at 0, and GetValueOrDefault below turns a null scalar result into 0 as well.
            int? resultCount = 0;
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // Same filters as the page query, with no activity id and countQuery set, so the
                // SQL is the COUNT(DISTINCT A.Id) form.
                var query = GetLoadActivitiesQuery(fieldIds, farmIds, harvestYear, operationKindIds, status, fromDate, null, true);

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    AddActivitiesFilterParameters(command, fieldIds, farmIds, harvestYear, operationKindIds, status, fromDate);

                    // The COUNT query returns one Total value, read here as a nullable int.
                    using (var reader = command.ExecuteScalar())
                    {
                        resultCount = reader.CommandResultAsInt;
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return resultCount.GetValueOrDefault();
        }

        /// <summary>
        /// Adds the filter parameters of GetLoadActivitiesQuery (list and count) to the command.
        /// </summary>
        static void AddActivitiesFilterParameters(DataAccessCommand command, List<Guid> fieldIds, List<Guid> farmIds, int? harvestYear, List<int> operationKindIds, int status, DateTime? fromDate)
        {
            // @YearId is compared with HY.YearId, the year of the action's harvest year row.
            if (harvestYear != null)
            {
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@YearId", harvestYear));
            }

            if (EnumerableHelper.IsNotNullOrEmpty(fieldIds))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", fieldIds));
            }

            if (EnumerableHelper.IsNotNullOrEmpty(farmIds))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
            }

            if (EnumerableHelper.IsNotNullOrEmpty(operationKindIds))
            {
                command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@OperationKindIds", operationKindIds));
            }

            // GetStatusIds expands the single filter value into the list of status kinds for the
            // @StatusIds table parameter.
            if (status >= (int)LoadStatus.draftsOnly && status <= (int)LoadStatus.deletedAndFinished)
            {
                command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@StatusIds", GetStatusIds(status)));
            }

            if (fromDate != null)
            {
                command.Parameters.Add(SqlQueryService.CreateDateParameter("@Date", fromDate));
            }
        }
        #endregion


        #region Inner methods
        #region GetSupplyCategories
        /// <summary>
        /// Get the all the supply categories related to a list of action ids.
        /// </summary>
        /// <param name="actionIds">the list of the action ids to get the supply caterogies for.</param>
        /// <param name="connect">connection</param>
        /// <returns>supply categories</returns>
        static BusinessResult<SupplyCategories> GetSupplyCategories(List<Guid> actionIds, ConnectBase connect)
        {
            // Runs on the connection of the caller's session rather than opening a new one.
            var businessResult = new BusinessResult<SupplyCategories>();
            var supplyCategories = default(SupplyCategories);

            // GROUP BY returns each category id once, however many supplies or actions use it.
            string query = @" SELECT
                            SK.SupplyCategoryId
                        FROM PV.ActionSupport_Supply ASS
	                        INNER JOIN PV.Supply S ON S.Id = ASS.SupplyId AND S.DomainId = @DomainId
	                        INNER JOIN PV_System.SupplyKind SK ON SK.Id = S.SupplyKindId AND SK.DomainId = @LanlavikDomainId
                        WHERE
	                        ASS.DomainId = @DomainId
                            AND ASS.ActionId IN (SELECT Id FROM @ActionIds)
                        GROUP BY SK.SupplyCategoryId ";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row's category id is cast to the flags enum and OR-ed into the
                            // total. For example, rows holding 2 and 4 give 6, on which HasFlag
                            // then tests each bit separately.
                            supplyCategories |= (SupplyCategories)SqlQueryService.GetInt32FromDataReader(reader, "SupplyCategoryId");
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Set after the session closes. With no rows the value stays zero, so no category flag
            // is set and LoadActivities starts no supply loader.
            businessResult.Value = supplyCategories;

            return businessResult;
        }

        #endregion GetSupplyCategories

        #region LoadDetailsMethods

        /// <summary>
        /// Read and compute the action drench volume property. Update the value of these properties on each Activity of the list received in parameter.
        /// </summary>
        /// <param name="activities">the list of the activities for which we want to compute the drench volume.</param>
        /// <returns>true if the computing sucess.</returns>
        static BusinessResult ComputeDrenchVolume(List<Activity> activities, ConnectBase connect)
        {
            // Divides the worked surface of each plot of an action by its surface unit's
            // conversion and sums the results, grouped by action. Plots with different surface
            // units therefore still give one row for one action.
            const string query = @" SELECT
                            ASu.ActionId                                                AS ActionId
                            , SUM(ISNUll(ASu.WorkedSurface, 0.0) / U_Surf.Conversion)   AS WorkedSurface
                        FROM PV.ActionSupport ASu
                            INNER JOIN PV.Plot P ON P.SupportId = ASu.SupportId AND P.DomainId = @DomainId
                            INNER JOIN PV.Unit U_Surf ON P.SurfaceUnitId = U_Surf.Id AND U_Surf.DomainId = @LanlavikDomainId
                        WHERE
                            ASu.DomainId = @DomainId
                            AND ASu.ActionId IN (SELECT Id FROM @ActionIds)
                        GROUP BY ASu.ActionId ";

            var businessResult = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", activities.Select(f => f.Id)));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var activityId = reader.GetGuidValue("ActionId");
                            // SUM over ISNULL(..., 0.0) gives a number for every returned action.
                            // An action whose plots have no matching unit row returns no row and
                            // keeps its stored, undivided DrenchVolume.
                            var workedSurface = reader.GetValue<decimal>("WorkedSurface");
                            // Find returns null for an id that is not in the list, and the check
                            // below skips such rows.
                            var activity = activities.Find(a => a.Id.Equals(activityId));

                            if (activity != null)
                            {
                                // Turns the stored total volume into a volume per converted
                                // surface unit. For example, a volume of 300 with a summed surface
                                // of 20000 and a conversion of 10000 gives 2 units and 150 per
                                // unit. A zero surface sets the value to null instead of dividing.
                                // Each action returns one row, even with mixed surface units, so
                                // the value is divided once.
                                activity.DrenchVolume = workedSurface != decimal.Zero ? activity.DrenchVolume / workedSurface : null;
                            }
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Load informations of worked field used by a list of activities.
        /// </summary>
        /// <param name="activities">actions</param>
        /// <param name="fieldIds">field ids</param>
        /// <param name="farmIds">farm ids</param>
        /// <returns>business result indicating if loading is a success</returns>
        static BusinessResult LoadFieldActivities(List<Activity> activities, List<Guid> fieldIds, List<Guid> farmIds, ConnectBase connect)
        {
            // Uses the caller's connection. Returns the new result without querying when the list
            // is null or empty.
            var businessResult = new BusinessResult();

            if (EnumerableHelper.IsNotNullOrEmpty(activities))
            {
                // Returns one row per plot of each listed action, without grouping. The growth
                // stage is a LEFT OUTER JOIN, so plots without one still come back.
                string query = @" SELECT
                                ASu.ActionId
                                ,P.Id as PlotId
	                            , P.Name as PlotName
	                            , ASu.WorkedSurface
                                , G.Id as GrowthStageId
	                            , G.Name as GrowthStageName
                            FROM PV.ActionSupport ASu
	                            INNER JOIN PV.Plot P ON P.SupportId = ASu.SupportId AND P.DomainId = @DomainId
                                LEFT OUTER JOIN PV.GrowthStage G ON G.Id = ASu.GrowthStageId AND G.DomainId = @DomainId
                            WHERE
                                ASu.DomainId = @DomainId
                                AND ASu.ActionId IN (SELECT Id FROM @ActionIds) ";

                // Same field and farm filters as the page query, so Fields lists only the plots
                // that matched the caller's filters, not every plot of the action.
                if (EnumerableHelper.IsNotNullOrEmpty(fieldIds))
                {
                    query += "AND P.Id IN (SELECT Id FROM @PlotIds) ";
                }

                if (EnumerableHelper.IsNotNullOrEmpty(farmIds))
                {
                    query += "AND P.FarmId IN (SELECT Id FROM @FarmIds) ";
                }

                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
                {
                    using (var command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // Only @LanlavikDomainId is absent, because this query touches no reference
                        // rows.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", activities.Select(f => f.Id)));

                        if (EnumerableHelper.IsNotNullOrEmpty(fieldIds))
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", fieldIds));
                        }

                        if (EnumerableHelper.IsNotNullOrEmpty(farmIds))
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                        }

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var activityId = reader.GetGuidValue("ActionId");
                                var activity = activities.Find(a => a.Id.Equals(activityId));
                                if (activity != null)
                                {
                                    // Fields is created on an action's first row. An activity that
                                    // gets no row here keeps the Fields it already had.
                                    activity.Fields ??= new List<WorkedField>();
                                    activity.Fields.Add(ReadWorkedField(reader));
                                }
                            }
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Load seed plant activities data for a list of activities.
        /// </summary>
        /// <param name="activities">activities</param>
        /// <param name="connect">connection</param>
        /// <returns>business result indicating if loading is a success</returns>
        static BusinessResult LoadSeedPlantActivities(List<Activity> activities, ConnectBase connect)
        {
            var businessResult = new BusinessResult();

            // Count is read directly, so this loader needs a non-null list, unlike
            // LoadFieldActivities and LoadFertilizerActivities, which also accept null.
            if (activities.Count > 0)
            {
                // Returns a row for each seed supply on each plot of each action. A supply with
                // several batch numbers repeats for each one, because the batch number join is
                // LEFT OUTER. Code falls back from the supply's code to its variety's code, and
                // SupplyUnit falls back from the resource text to the unit's own symbol. Only rows
                // of supply category id 2 are kept.
                string query = @" SELECT
                                A.Id
                                , SK.SupplyCategoryId
                                , ASS.SupplyId
                                , S.Name
                                , ISNULL(S.Code, V.Code)		AS Code
                                , U_Qty.Id                      AS UnitId
								, U_Qty.UnitKindCode
								, U_Qty.Conversion

                                -- details
                                , P.Id as FieldId
                                , ASS.Quantity
                                , ASt.WorkedSurface
                                , ISNULL(RS.Text, U_Qty.Symbol) AS SupplyUnit
                                , SBN.Code                      AS BatchNumber
                                , ASy.Pmg
                                , U_Surf.Conversion             AS SurfaceConversion
                                , V_Ref.VarietyId               AS ReferentialId
                                , H.Name                        AS ReferentialName
                                , RS_SK.Text                    AS FamilyName
                            FROM PV.Action A
                                INNER JOIN PV.ActionSupport_Supply ASS ON ASS.ActionId = A.Id AND ASS.DomainId = @DomainId
                                INNER JOIN PV.Supply S ON S.Id = ASS.SupplyId AND S.DomainId = @DomainId
                                INNER JOIN PV_System.SupplyKind SK ON SK.Id = S.SupplyKindId
                                INNER JOIN PV.Plot P ON P.SupportId = ASS.SupportId AND P.DomainId = @DomainId

                                INNER JOIN PV.ActionSupply ASy ON ASy.ActionId = A.Id AND ASy.SupplyId = S.Id AND ASy.DomainId = @DomainId
                                INNER JOIN PV.ActionSupport ASt ON ASt.ActionId = A.Id AND ASt.SupportId = ASS.SupportId AND ASt.DomainId = @DomainId
                                LEFT OUTER JOIN PV.ActionSupply_SupplyBatchNumber ASSBN ON ASSBN.ActionId = A.Id AND ASSBN.SupplyId = ASS.SupplyId AND ASSBN.DomainId = @DomainId
                                LEFT OUTER JOIN PV.SupplyBatchNumber SBN ON SBN.Id = ASSBN.SupplyBatchNumberId AND SBN.DomainId = @DomainId
                                INNER JOIN PV.Unit U_Qty ON U_Qty.Id = S.UnitId
                                LEFT OUTER JOIN IW.ResourceString RS ON RS.ResourceId = U_Qty.SymbolResourceId
                                INNER JOIN PV.Unit U_Surf ON P.SurfaceUnitId = U_Surf.Id AND U_Surf.DomainId = @LanlavikDomainId
                                LEFT OUTER JOIN IW.ResourceString RS_SK ON RS_SK.ResourceId = SK.NameResourceId

                                INNER JOIN PV.Seed Sd ON Sd.SeedId = S.Id AND Sd.DomainId = @DomainId
                                INNER JOIN PV.Variety V ON V.VarietyId = Sd.VarietyId AND V.DomainId = @DomainId
                                LEFT OUTER JOIN PV.Variety V_Ref ON V_Ref.VarietyId = V.NationalVarietyId AND V_Ref.DomainId = @LanlavikDomainId
                                LEFT OUTER JOIN PV.Harvest H ON H.Id = V_Ref.VarietyId AND H.DomainId = @LanlavikDomainId

                            WHERE
                                A.DomainId = @DomainId
                                AND A.Id IN (SELECT Id FROM @ActionIds)
                                AND P.Id IN (SELECT Id FROM @PlotIds)
                                AND SK.SupplyCategoryId = 2
                            ORDER BY
                                SupplyId ASC,
                                FieldId ASC";

                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
                {
                    using (var command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", activities.Select(f => f.Id)));
                        // Plot ids come from the Fields that LoadFieldActivities filled, so seed
                        // lines on plots outside the caller's field and farm filters are left out.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", activities.SelectMany(x => x.Fields).Select(x => x.Id).ToList()));
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var activityId = reader.GetValue<Guid>("Id");
                                // First throws when no activity has the id, but the @ActionIds
                                // filter keeps every row to the listed activities.
                                var activity = activities.First(a => a.Id.Equals(activityId));
                                var supplyId = reader.GetValue<Guid>("SupplyId");
                                activity.SeedPlants ??= new List<SeedPlantActivity>();

                                // Rows are matched to an entry by supply id, so a supply spread
                                // over several plots or batch numbers becomes one
                                // SeedPlantActivity per activity.
                                if (activity.SeedPlants.Exists(s => s.Id.Equals(supplyId)))
                                {
                                    CompleteSeedPlantActivity(reader, activity, supplyId);
                                }
                                else
                                {
                                    // The first row of a supply sets its name, code, category,
                                    // Pmg, referential, family and first worked field detail.
                                    // Later rows only add batch numbers and details through
                                    // CompleteSeedPlantActivity.
                                    var seedPlantActivity = new SeedPlantActivity()
                                    {
                                        Id = supplyId,
                                        Name = reader.GetStringValue("Name"),

                                        SupplyCode = reader.GetStringValue("Code"),
                                        SupplyCategory = reader.GetValue<int>("SupplyCategoryId"),
                                        Pmg = reader.GetNullableValue<decimal>("Pmg"),
                                        ReferentialId = reader.GetNullableValue<Guid>("ReferentialId"),
                                        ReferentialName = reader.GetStringValue("ReferentialName"),
                                        FamilyName = reader.GetStringValue("FamilyName"),
                                        WorkedFieldDetails = new List<WorkedFieldSeedPlantDetail>() { ReadWorkedFieldSeedPlantDetail(reader) }
                                    };

                                    // Batch numbers are trimmed, and null or empty ones are
                                    // skipped.
                                    var batchNumber = reader.GetStringValue("BatchNumber")?.Trim();
                                    if (!string.IsNullOrEmpty(batchNumber))
                                    {
                                        seedPlantActivity.BatchNumberCodes.Add(batchNumber);
                                    }
                                    // The unit is read from this first row of the supply only.
                                    AddUnit(reader, seedPlantActivity);

                                    activity.SeedPlants.Add(seedPlantActivity);
                                }
                            }
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Handles a later row of a supply already on the activity. Both checks absorb the repeats
        /// that the batch number join produces: a batch number already listed is not added again,
        /// and a field that already has a detail keeps its first one. For example, one supply on
        /// two plots with the same two batch numbers on each gives four rows, two batch numbers and
        /// two details.
        /// </summary>
        static void CompleteSeedPlantActivity(DataAccessReaderResult reader, Activity activity, Guid supplyId)
        {
            var seedPlantActivity = activity.SeedPlants.First(s => s.Id.Equals(supplyId));

            var batchNumber = reader.GetStringValue("BatchNumber")?.Trim();
            if (!string.IsNullOrEmpty(batchNumber) && !seedPlantActivity.BatchNumberCodes.Contains(batchNumber))
            {
                seedPlantActivity.BatchNumberCodes.Add(batchNumber);
            }

            var wfd = ReadWorkedFieldSeedPlantDetail(reader);
            if (!seedPlantActivity.WorkedFieldDetails.Exists(s => s.FieldId.Equals(wfd.FieldId)))
            {
                seedPlantActivity.WorkedFieldDetails.Add(wfd);
            }
        }

        /// <summary>
        /// Seed details carry only the common FieldId, Quantity and Dose read by
        /// ReadWorkedFieldDetailBase.
        /// </summary>
        static WorkedFieldSeedPlantDetail ReadWorkedFieldSeedPlantDetail(DataAccessReaderResult reader)
        {
            return ReadWorkedFieldDetailBase<WorkedFieldSeedPlantDetail>(reader);
        }

        /// <summary>
        /// Builds the detail directly, not through ReadWorkedFieldDetailBase. Quantity and
        /// WorkedSurface must be non-null, or .Value throws InvalidOperationException.
        /// </summary>
        static WorkedFieldPhytoDetail ReadWorkedFieldPhytoDetail(DataAccessReaderResult reader)
        {
            var surfaceConversion = reader.GetNullableValue<decimal>("SurfaceConversion");
            var workedFieldPhytoDetail = new WorkedFieldPhytoDetail()
            {
                FieldId = reader.GetValue<Guid>("FieldId"),
                Quantity = reader.GetNullableValue<decimal>("Quantity").Value
            };

            var workedSurface = reader.GetNullableValue<decimal>("WorkedSurface").Value;

            // Dose is the quantity per converted surface unit: Quantity / (WorkedSurface /
            // SurfaceConversion). For example, 50 on a worked surface of 20000 with a conversion
            // of 10000 gives 50 / 2 = 25. A zero surface, or a null or zero conversion, gives 0
            // instead of dividing.
            workedFieldPhytoDetail.Dose = workedSurface != decimal.Zero && surfaceConversion != null && surfaceConversion != decimal.Zero
                                        ? workedFieldPhytoDetail.Quantity / (workedSurface / surfaceConversion)
                                        : 0;

            return workedFieldPhytoDetail;
        }

        /// <summary>
        /// Load Other supplies informations for list of activities.
        /// </summary>
        /// <param name="activities">activities</param>
        /// <param name="connect">connection</param>
        /// <returns>business result indicating if loading is a success</returns>
        static BusinessResult LoadOtherSupplies(List<Activity> activities, ConnectBase connect)
        {
            var businessResult = new BusinessResult();

            // Count is read directly, so the list must not be null. The query runs on the caller's
            // connection.
            if (activities.Count > 0)
            {
                // Starts from PV.OtherSupply, so only supplies that have a row there come back,
                // each row being one such supply on one plot of one action. There is no batch
                // number join here, so rows do not repeat per batch number.
                string query = @"   SELECT  A.Id                        AS ActionId,
                                        OS.SupplyId                 AS SupplyId,
                                        S.Name                      AS Name,
                                        P.Id                        AS FieldId,
                                        ASu.WorkedSurface           AS WorkedSurface,
                                        ASS.Quantity                AS Quantity,
                                        Unit_Quantity.Id            AS UnitId,
                                        Unit_Quantity.Symbol        AS SupplyUnit,
                                        Unit_Quantity.UnitKindCode  AS UnitKindCode,
                                        Unit_Quantity.Conversion    AS Conversion,
                                        Unit_Surf.Conversion        AS SurfaceConversion,
                                        S_NationalRef.Id            AS ReferentialId,
                                        S_NationalRef.Name          AS ReferentialName,
                                        RS_SK.Text                  AS FamilyName,
                                        SK.SupplyCategoryId         AS SupplyCategoryId
                                FROM PV.OtherSupply OS
                                    INNER JOIN PV.Supply S ON OS.SupplyId = S.Id AND S.DomainId = @DomainId
                                    LEFT OUTER JOIN PV.Supply S_NationalRef ON S.NationalSupplyId = S_NationalRef.Id AND S_NationalRef.DomainId = @LanlavikDomainId
                                    INNER JOIN PV.ActionSupport_Supply ASS ON S.Id = ASS.SupplyId AND ASS.DomainId = @DomainId
                                    INNER JOIN PV.ActionSupport ASu ON ASS.ActionId = ASu.ActionId AND ASS.SupportId = ASu.SupportId AND ASu.DomainId = @DomainId
                                    INNER JOIN PV.Action A ON ASu.ActionId = A.Id AND A.DomainId = @DomainId
                                    INNER JOIN PV.Support Su ON ASu.SupportId = Su.Id AND Su.DomainId = @DomainId
                                    INNER JOIN PV.Plot P ON Su.Id = P.SupportId AND P.DomainId = @DomainId
                                    INNER JOIN PV.Unit Unit_Surf ON P.SurfaceUnitId = Unit_Surf.Id AND Unit_Surf.DomainId = @LanlavikDomainId
                                    INNER JOIN PV.Unit Unit_Quantity ON S.UnitId = Unit_Quantity.Id
                                    INNER JOIN PV_System.SupplyKind SK ON SK.Id = S.SupplyKindId
                                    LEFT OUTER JOIN IW.ResourceString RS_SK ON RS_SK.ResourceId = SK.NameResourceId

                                WHERE
                                    A.Id IN (SELECT Id FROM @ActivityIds) AND
                                    P.Id IN (SELECT Id FROM @FieldIds) AND
                                    OS.DomainId = @DomainId
                                ORDER BY
                                    SupplyId ASC,
                                    FieldId ASC";

                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
                {
                    using (var command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        // This query names its tables @ActivityIds and @FieldIds, not @ActionIds
                        // and @PlotIds. The field ids again come from the Fields that
                        // LoadFieldActivities filled.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActivityIds", activities.Select(f => f.Id)));
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FieldIds", activities.SelectMany(x => x.Fields).Select(x => x.Id).ToList()));

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var activityId = reader.GetValue<Guid>("ActionId");
                                var activity = activities.First(a => a.Id.Equals(activityId));
                                var supplyId = reader.GetValue<Guid>("SupplyId");
                                activity.OtherSupplies ??= new List<OtherSupplyActivity>();
                                // A supply already on the activity gains one worked field detail
                                // per later row, without a check for an existing field.
                                if (activity.OtherSupplies.Exists(s => s.Id.Equals(supplyId)))
                                {
                                    activity.OtherSupplies.First(s => s.Id.Equals(supplyId)).WorkedFieldDetails.Add(ReadWorkedFieldOtherSupplyDetail(reader));
                                }
                                else
                                {
                                    // The first row of a supply fixes its name, category,
                                    // referential, family, first detail and unit.
                                    var otherSupplyActivity = new OtherSupplyActivity()
                                    {
                                        Id = supplyId,
                                        Name = reader.GetStringValue("Name"),
                                        SupplyCategory = reader.GetValue<int>("SupplyCategoryId"),
                                        ReferentialId = reader.GetNullableValue<Guid>("ReferentialId"),
                                        ReferentialName = reader.GetStringValue("ReferentialName"),
                                        FamilyName = reader.GetStringValue("FamilyName"),
                                        WorkedFieldDetails = new List<WorkedFieldOtherSupplyDetail>() { ReadWorkedFieldOtherSupplyDetail(reader) }
                                    };

                                    AddUnit(reader, otherSupplyActivity);
                                    activity.OtherSupplies.Add(otherSupplyActivity);
                                }
                            }
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Other supply details carry only the common FieldId, Quantity and Dose.
        /// </summary>
        static WorkedFieldOtherSupplyDetail ReadWorkedFieldOtherSupplyDetail(DataAccessReaderResult reader)
        {
            return ReadWorkedFieldDetailBase<WorkedFieldOtherSupplyDetail>(reader);
        }

        /// <summary>
        /// Load phytos for list of activities.
        /// </summary>
        /// <param name="activities">activities</param>
        static BusinessResult LoadPhytos(List<Activity> activities, ConnectBase connect)
        {
            var businessResult = new BusinessResult();

            // Count is read directly, so the list must not be null. The query runs on the caller's
            // connection.
            if (activities.Count > 0)
            {
                // Phytos are the supplies that have a PV.Phyto row. The ActionSupply join adds the
                // target and treatment kind recorded for the supply on the action, both through
                // LEFT OUTER JOINs, so either can be absent. SingleIdCode comes from the national
                // reference supply and is null when there is none.
                string query = @"   SELECT  A.Id                        AS ActionId,
                                        S.Id                        AS SupplyId,
                                        S.Name                      AS Name,
                                        S.Code                      AS Code,
                                        S_NationalRef.CodeII        AS SingleIdCode,
                                        T.Id                        AS TargetId,
                                        T.EDICode                   AS TargetCode,
                                        T.Name                      AS TargetName,
                                        TK.Id                       AS TreatmentKindId,
                                        TK.Name                     AS TreatmentKindName,
                                        TK.Code                     AS TreatmentKindCode,
                                        Unit_Quantity.Id            AS UnitId,
                                        Unit_Quantity.UnitKindCode  AS UnitKindCode,
                                        Unit_Quantity.Conversion    AS Conversion,
                                        Unit_Quantity.Symbol        AS SupplyUnit,
                                        P.Id                        AS FieldId,
                                        ASu.WorkedSurface           AS WorkedSurface,
                                        ASS.Quantity                AS Quantity,
                                        Unit_Surf.Conversion        AS SurfaceConversion,
                                        S_NationalRef.Id            AS ReferentialId,
                                        S_NationalRef.Name          AS ReferentialName,
                                        RS_SK.Text                  AS FamilyName,
                                        SK.SupplyCategoryId         AS SupplyCategoryId
                                    FROM PV.Action A
                                        INNER JOIN PV.ActionSupport ASu ON A.Id = ASu.ActionId AND ASu.DomainId = @DomainId
                                        INNER JOIN PV.Support Su ON ASu.SupportId = Su.Id AND Su.DomainId = @DomainId
                                        INNER JOIN PV.Plot P ON Su.Id = P.SupportId AND P.DomainId = @DomainId

                                        INNER JOIN PV.ActionSupport_Supply ASS ON ASu.ActionId = ASS.ActionId AND Asu.SupportId = ASS.SupportId AND ASS.DomainId = @DomainId
                                        INNER JOIN PV.Supply S ON ASS.SupplyId = S.Id AND S.DomainId = @DomainId
                                        INNER JOIN PV.Phyto Phy ON S.Id = Phy.PhytoId AND Phy.DomainId = @DomainId
                                        INNER JOIN PV_System.SupplyKind SK ON SK.Id = S.SupplyKindId
                                        LEFT OUTER JOIN IW.ResourceString RS_SK ON RS_SK.ResourceId = SK.NameResourceId

                                        LEFT OUTER JOIN PV.Supply S_NationalRef ON S.NationalSupplyId = S_NationalRef.Id AND S_NationalRef.DomainId = @LanlavikDomainId

                                        INNER JOIN PV.ActionSupply AcSu ON S.Id = AcSu.SupplyId AND A.Id = AcSu.ActionId AND AcSu.DomainId = @DomainId
                                        LEFT OUTER JOIN PV.Target T ON AcSu.TargetId = T.Id AND T.DomainId = @DomainId
                                        LEFT OUTER JOIN PV.TreatmentKind TK ON AcSu.TreatmentKindId = TK.Id AND TK.DomainId = @DomainId

                                        INNER JOIN PV.Unit Unit_Surf ON P.SurfaceUnitId = Unit_Surf.Id AND Unit_Surf.DomainId = @LanlavikDomainId
                                        INNER JOIN PV.Unit Unit_Quantity ON S.UnitId = Unit_Quantity.Id

                                    WHERE
                                        A.Id IN(SELECT Id FROM @ActivityIds) AND
                                        P.Id IN(SELECT Id FROM @FieldIds) AND
                                        A.DomainId = @DomainId
                                    ORDER BY                                          
                                        SupplyId ASC,
                                        FieldId ASC";

                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
                {
                    using (var command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActivityIds", activities.Select(f => f.Id)));
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FieldIds", activities.SelectMany(x => x.Fields).Select(x => x.Id).ToList()));

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var activityId = reader.GetValue<Guid>("ActionId");
                                var activity = activities.First(a => a.Id.Equals(activityId));
                                var supplyId = reader.GetValue<Guid>("SupplyId");
                                activity.Phytos ??= new List<PhytoActivity>();
                                if (activity.Phytos.Exists(s => s.Id.Equals(supplyId)))
                                {
                                    // Later rows of a supply add one detail each, using the phyto
                                    // dose rule of ReadWorkedFieldPhytoDetail.
                                    activity.Phytos.First(s => s.Id.Equals(supplyId)).WorkedFieldDetails.Add(ReadWorkedFieldPhytoDetail(reader));
                                }
                                else
                                {
                                    var phytoActivity = new PhytoActivity()
                                    {
                                        Id = supplyId,
                                        Name = reader.GetStringValue("Name"),
                                        SupplyCode = reader.GetStringValue("Code"),
                                        SingleIdCode = reader.GetStringValue("SingleIdCode"),
                                        SupplyCategory = reader.GetValue<int>("SupplyCategoryId"),
                                        ReferentialId = reader.GetNullableValue<Guid>("ReferentialId"),
                                        ReferentialName = reader.GetStringValue("ReferentialName"),
                                        FamilyName = reader.GetStringValue("FamilyName"),
                                        WorkedFieldDetails = new List<WorkedFieldPhytoDetail>() { ReadWorkedFieldPhytoDetail(reader) }
                                    };

                                    // Treatment kind and target are read from the supply's first
                                    // row only. Each is attached only when its id is present, and
                                    // its name and code columns are then read from the same row.
                                    var treatmentKindId = reader.GetNullableValue<Guid>("TreatmentKindId");
                                    if (!GuidHelper.IsNullOrEmpty(treatmentKindId))
                                    {
                                        phytoActivity.TreatmentKind = new PhytoActivityTreatmentKind()
                                        {
                                            Id = (Guid)treatmentKindId,
                                            Name = reader.GetStringValue("TreatmentKindName"),
                                            Code = reader.GetStringValue("TreatmentKindCode")
                                        };
                                    }

                                    var targetId = reader.GetNullableValue<Guid>("TargetId");
                                    if (!GuidHelper.IsNullOrEmpty(targetId))
                                    {
                                        phytoActivity.Target = new PhytoActivityTarget()
                                        {
                                            Id = (Guid)targetId,
                                            EDICode = reader.GetStringValue("TargetCode"),
                                            Name = reader.GetStringValue("TargetName")
                                        };
                                    }

                                    AddUnit(reader, phytoActivity);
                                    activity.Phytos.Add(phytoActivity);
                                }
                            }
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Load fertilizer activities for a list of activities.
        /// </summary>
        /// <param name="activities">activities</param>
        /// <param name="connect">connect</param>
        /// <returns>business result indicating sucess of operation</returns>
        static BusinessResult LoadFertilizerActivities(List<Activity> activities, ConnectBase connect)
        {
            var businessResult = new BusinessResult();

            // Accepts a null or empty list, like LoadFieldActivities, and then returns without
            // querying.
            if (EnumerableHelper.IsNotNullOrEmpty(activities))
            {
                // Returns a row for each fertilizer supply on each plot of each action, limited to
                // supply category id 4. SupplyFertilizerKindId decides which dose columns
                // ReadWorkedFieldFertiDetail reads, organic or mineral.
                const string query = @"SELECT
                                        A.Id
                                        , SK.SupplyCategoryId
                                        , ASS.SupplyId
                                        , S.Name
                                        , SK.SupplyFertilizerKindId -- 1: MIN, 2:ORG
                                        , U_Qty.UnitKindCode
                                        , U_Qty.Conversion
                                        , U_Qty.Id            AS UnitId
                                        , ISNULL(RS.Text, U_Qty.Symbol) AS SupplyUnit
                                        -- details
                                        , P.Id as FieldId
                                        , ASS.Quantity
                                        , ASt.WorkedSurface
                                        , ASS.ActionOrganicIntakeDoseN
                                        , ASS.ActionMineralIntakeDoseN
                                        , ASS.FertilizerEquivalenceCoeffN
                                        , ASS.FertilizerNContent
                                        , ASS.ActionOrganicIntakeDoseP
                                        , ASS.ActionMineralIntakeDoseP
                                        , ASS.FertilizerEquivalenceCoeffP
                                        , ASS.FertilizerPContent
                                        , ASS.ActionOrganicIntakeDoseK
                                        , ASS.ActionMineralIntakeDoseK
                                        , ASS.FertilizerEquivalenceCoeffK
                                        , ASS.FertilizerKContent
                                        , ASS.ActionOrganicIntakeDoseMG
                                        , ASS.ActionMineralIntakeDoseMG
                                        , ASS.FertilizerEquivalenceCoeffMG
                                        , ASS.FertilizerMGContent
                                        , ASS.ActionOrganicIntakeDoseS
                                        , ASS.ActionMineralIntakeDoseS
                                        , ASS.FertilizerEquivalenceCoeffS
                                        , ASS.FertilizerSContent
                                        , ASS.ActionOrganicIntakeDoseCa
                                        , ASS.ActionMineralIntakeDoseCa
                                        , ASS.FertilizerEquivalenceCoeffCa
                                        , ASS.FertilizerCaContent
                                        , ASS.IntakeDoseBeforeWinterN
                                        , U_Surf.Conversion     AS SurfaceConversion
                                        , S_NationalRef.Id      AS ReferentialId
                                        , S_NationalRef.Name    AS ReferentialName
                                        , RS_SK.Text            AS FamilyName
                                    FROM PV.Action A
                                        INNER JOIN PV.ActionSupport_Supply ASS ON ASS.ActionId = A.Id AND ASS.DomainId = @DomainId
                                        INNER JOIN PV.Supply S ON S.Id = ASS.SupplyId AND S.DomainId = @DomainId
                                        LEFT OUTER JOIN PV.Supply S_NationalRef ON S.NationalSupplyId = S_NationalRef.Id AND S_NationalRef.DomainId = @LanlavikDomainId
                                        INNER JOIN PV_System.SupplyKind SK ON SK.Id = S.SupplyKindId AND SK.DomainId = @LanlavikDomainId
                                        LEFT OUTER JOIN IW.ResourceString RS_SK ON RS_SK.ResourceId = SK.NameResourceId
                                        INNER JOIN PV.Plot P ON P.SupportId = ASS.SupportId AND P.DomainId = @DomainId

                                        INNER JOIN PV.ActionSupport ASt ON ASt.ActionId = A.Id AND ASt.SupportId = ASS.SupportId AND ASt.DomainId = @DomainId
                                        INNER JOIN PV.Unit U_Qty ON U_Qty.Id = S.UnitId
                                        LEFT OUTER JOIN IW.ResourceString RS ON RS.ResourceId = U_Qty.SymbolResourceId
                                        INNER JOIN PV.Unit U_Surf ON P.SurfaceUnitId = U_Surf.Id AND U_Surf.DomainId = @LanlavikDomainId
                                    WHERE
                                        A.DomainId = @DomainId
                                        AND A.Id IN (SELECT Id FROM @ActionIds)
                                        AND P.Id IN (SELECT Id FROM @PlotIds)
                                        AND SK.SupplyCategoryId = 4
                                    ORDER BY
                                        SupplyId ASC,
                                        FieldId ASC";

                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
                {
                    using (var command = session.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        // Distinct drops repeated ids. The plot ids again come from the Fields
                        // that LoadFieldActivities filled.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", activities.Select(f => f.Id).Distinct()));
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", activities.SelectMany(x => x.Fields.Select(f => f.Id)).Distinct()));

                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // In this query the Id column is the action id.
                                var activity = activities.Find(a => a.Id.Equals(reader.GetValue<Guid>("Id")));

                                activity.Fertilizers ??= new List<FertiActivity>();

                                // .Value requires a kind id on every fertilizer row. The kind is
                                // read per row, so each detail uses its own row's kind, while the
                                // supply keeps the kind of its first row.
                                var supplyFertilizerKindId = reader.GetNullableValue<int>("SupplyFertilizerKindId").Value;
                                var supplyId = reader.GetValue<Guid>("SupplyId");
                                var fertiActivity = activity.Fertilizers.Find(s => s.Id.Equals(supplyId));
                                if (fertiActivity != null)
                                {
                                    fertiActivity.WorkedFieldDetails.Add(ReadWorkedFieldFertiDetail(reader, supplyFertilizerKindId));
                                }
                                else
                                {
                                    var fertilizer = new FertiActivity()
                                    {
                                        Id = supplyId,
                                        Name = reader.GetStringValue("Name"),
                                        SupplyCategory = reader.GetValue<int>("SupplyCategoryId"),
                                        ReferentialId = reader.GetNullableValue<Guid>("ReferentialId"),
                                        ReferentialName = reader.GetStringValue("ReferentialName"),
                                        FamilyName = reader.GetStringValue("FamilyName"),
                                        FertilizerKindId = supplyFertilizerKindId
                                    };
                                    AddUnit(reader, fertilizer);

                                    // The first detail uses the kind just stored on the new
                                    // supply, which is this row's kind.
                                    fertilizer.WorkedFieldDetails = new List<WorkedFieldFertilizerDetail>()
                                    {
                                        ReadWorkedFieldFertiDetail(reader, fertilizer.FertilizerKindId)
                                    };

                                    activity.Fertilizers.Add(fertilizer);
                                }
                            }
                        }
                    }

                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Read activity fertilizer worked field details
        /// </summary>
        /// <param name="reader">current reader</param>
        /// <returns>worked field fertilizer details of activity</returns>
        static WorkedFieldFertilizerDetail ReadWorkedFieldFertiDetail(DataAccessReaderResult reader, int supplyFertilizerKindId)
        {
            // Starts from the common quantity and dose, then fills the nutrient fields from the
            // column set of the fertilizer kind: 1 reads the mineral doses and 2 the organic
            // doses. Any other kind leaves the nutrient fields as WorkedFieldFertilizerDetail sets
            // them.
            var workedFieldFertiDetail = ReadWorkedFieldDetailBase<WorkedFieldFertilizerDetail>(reader);

            switch (supplyFertilizerKindId)
            {
                //1: MIN
                case 1:
                    ReadFertiMineralWorkedFieldDetail(reader, workedFieldFertiDetail);
                    break;
                //2:ORG
                case 2:
                    ReadFertiOrganicWorkedFieldDetail(reader, workedFieldFertiDetail);
                    break;
            }

            return workedFieldFertiDetail;
        }

        /// <summary>
        /// Read mineral worked field details for a fertilizer activity
        /// </summary>
        /// <param name="reader">current reader</param>
        /// <param name="workedFieldFertiDetail">worked fertilizer details</param>
        static void ReadFertiMineralWorkedFieldDetail(DataAccessReaderResult reader, WorkedFieldFertilizerDetail workedFieldFertiDetail)
        {
            // Each field takes the mineral intake dose of its element: N to N, P to P2O5, K to
            // K2O, Ca to CAO, MG to MGO and S to SO3.
            workedFieldFertiDetail.N = reader.GetNullableValue<decimal>("ActionMineralIntakeDoseN");
            workedFieldFertiDetail.P2O5 = reader.GetNullableValue<decimal>("ActionMineralIntakeDoseP");
            workedFieldFertiDetail.K2O = reader.GetNullableValue<decimal>("ActionMineralIntakeDoseK");
            workedFieldFertiDetail.CAO = reader.GetNullableValue<decimal>("ActionMineralIntakeDoseCa");
            workedFieldFertiDetail.MGO = reader.GetNullableValue<decimal>("ActionMineralIntakeDoseMG");
            workedFieldFertiDetail.SO3 = reader.GetNullableValue<decimal>("ActionMineralIntakeDoseS");

            // The equivalence coefficients and IntakeDoseBeforeWinterN are the same columns the
            // organic reader uses, so they do not depend on the kind.
            workedFieldFertiDetail.FertilizerEquivalenceCoeffN = reader.GetNullableValue<decimal>("FertilizerEquivalenceCoeffN");
            workedFieldFertiDetail.FertilizerEquivalenceCoeffP = reader.GetNullableValue<decimal>("FertilizerEquivalenceCoeffP");
            workedFieldFertiDetail.FertilizerEquivalenceCoeffK = reader.GetNullableValue<decimal>("FertilizerEquivalenceCoeffK");
            workedFieldFertiDetail.FertilizerEquivalenceCoeffMG = reader.GetNullableValue<decimal>("FertilizerEquivalenceCoeffMG");
            workedFieldFertiDetail.IntakeDoseBeforeWinterN = reader.GetNullableValue<decimal>("IntakeDoseBeforeWinterN");
        }

        /// <summary>
        /// Read organic worked field details for a fertilizer activity
        /// </summary>
        /// <param name="reader">current reader</param>
        /// <param name="workedFieldFertiDetail">worked fertilizer details</param>
        static void ReadFertiOrganicWorkedFieldDetail(DataAccessReaderResult reader, WorkedFieldFertilizerDetail workedFieldFertiDetail)
        {
            // Mirrors the mineral reader but takes the ActionOrganicIntakeDose columns. The
            // element-to-field mapping and the shared coefficient columns are the same.
            workedFieldFertiDetail.N = reader.GetNullableValue<decimal>("ActionOrganicIntakeDoseN");
            workedFieldFertiDetail.P2O5 = reader.GetNullableValue<decimal>("ActionOrganicIntakeDoseP");
            workedFieldFertiDetail.K2O = reader.GetNullableValue<decimal>("ActionOrganicIntakeDoseK");
            workedFieldFertiDetail.CAO = reader.GetNullableValue<decimal>("ActionOrganicIntakeDoseCa");
            workedFieldFertiDetail.MGO = reader.GetNullableValue<decimal>("ActionOrganicIntakeDoseMG");
            workedFieldFertiDetail.SO3 = reader.GetNullableValue<decimal>("ActionOrganicIntakeDoseS");

            workedFieldFertiDetail.FertilizerEquivalenceCoeffN = reader.GetNullableValue<decimal>("FertilizerEquivalenceCoeffN");
            workedFieldFertiDetail.FertilizerEquivalenceCoeffP = reader.GetNullableValue<decimal>("FertilizerEquivalenceCoeffP");
            workedFieldFertiDetail.FertilizerEquivalenceCoeffK = reader.GetNullableValue<decimal>("FertilizerEquivalenceCoeffK");
            workedFieldFertiDetail.FertilizerEquivalenceCoeffMG = reader.GetNullableValue<decimal>("FertilizerEquivalenceCoeffMG");
            workedFieldFertiDetail.IntakeDoseBeforeWinterN = reader.GetNullableValue<decimal>("IntakeDoseBeforeWinterN");
        }

        /// <summary>
        /// Read worked field details base information
        /// </summary>
        /// <param name="reader">current reader</param>
        /// <returns>worked field detail base</returns>
        static T ReadWorkedFieldDetailBase<T>(DataAccessReaderResult reader) where T : WorkedFieldSupplyDetail, new()
        {
            // Shared by seed, other and fertilizer details, so every query feeding it must alias
            // FieldId, Quantity, WorkedSurface and SurfaceConversion.
            var surfaceConversion = reader.GetNullableValue<decimal>("SurfaceConversion");
            var workedFieldDetail = new T();

            workedFieldDetail.FieldId = reader.GetValue<Guid>("FieldId");
            // Quantity and WorkedSurface must be non-null, or .Value throws
            // InvalidOperationException.
            workedFieldDetail.Quantity = reader.GetNullableValue<decimal>("Quantity").Value;

            var workedSurface = reader.GetNullableValue<decimal>("WorkedSurface").Value;

            // Same formula as the phyto dose, but only a positive conversion is used. For example,
            // a quantity of 120 on a worked surface of 5000 with a conversion of 10000 gives 120 /
            // 0.5 = 240. A zero surface, or a null, zero or negative conversion, gives 0.
            workedFieldDetail.Dose = workedSurface != decimal.Zero && surfaceConversion != null && surfaceConversion > decimal.Zero
                                        ? workedFieldDetail.Quantity / (workedSurface / surfaceConversion.Value)
                                        : 0;

            return workedFieldDetail;
        }

        /// <summary>
        /// Read the supply activity unit informations
        /// </summary>
        /// <param name="reader">current reader</param>
        /// <param name="supply">supply</param>
        static void AddUnit<T>(DataAccessReaderResult reader, SupplyActivity<T> supply) where T : IWorkedFieldSupplyDetail
        {
            // Enum.Parse with ignoreCase true maps the UnitKindCode text to a UnitKinds member. A
            // null or unknown code throws, so every supply row needs a code that names a member.
            var unitKind = Enum.Parse<UnitKinds>(reader.GetStringValue("UnitKindCode"), true);
            // Kind holds the same parsed value as an int beside UnitKind. Conversion must be
            // non-null for .Value.
            supply.Unit = new SupplyActivityUnit
            {
                Id = reader.GetGuidValue("UnitId"),
                Symbol = reader.GetStringValue("SupplyUnit"),
                Kind = (int)unitKind,
                Conversion = reader.GetNullableValue<decimal>("Conversion").Value,
                UnitKind = unitKind,
            };
        }

        #endregion
        #endregion

        #region API use
        /// <summary>
        /// Check whether an activity already exists for current user fram's domain (Id is unique by domain).
        /// </summary>
        /// <param name="activityId">activity id</param>
        /// <returns>true if exist, else false</returns>
        public bool Exist(Guid activityId)
        {
            var resultValue = false;
            var businessResult = new BusinessResult();

            // An empty id returns false without opening a session.
            if (GuidHelper.IsNullOrEmpty(activityId))
            {
                return false;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                var sqlQuery =
                    @"SELECT
	                            Id
                            FROM PV.Action
                            WHERE
                                DomainId = @DomainId
                                AND Id = @ActionId; ";

                using (var command = session.CreateSqlCommand(sqlQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", activityId));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A row is returned only for this id in the domain, so any row makes
                            // the result true. With no row, resultValue stays false.
                            resultValue = reader.GetGuidValue("Id").Equals(activityId);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return resultValue;
        }

        /// <summary>
        /// Static, unlike the other lookups, so it needs no instance. An empty id returns the
        /// result before any query, with Value never assigned. Otherwise Value takes the
        /// FarmGroupId of the matching action of the domain.
        /// </summary>
        public static Result<Guid> GetFarmGroupId(Guid activityId)
        {
            var businessResult = new BusinessResult<Guid>();
            if (GuidHelper.IsNullOrEmpty(activityId))
            {
                return businessResult.ToResult();
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                var sqlQuery =
                    @"SELECT
	                            FarmGroupId
                            FROM PV.Action
                            WHERE
                                DomainId = @DomainId
                                AND Id = @ActionId; ";

                using (var command = session.CreateSqlCommand(sqlQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", activityId));

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            businessResult.Value = reader.GetGuidValue("FarmGroupId");
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult.ToResult();
        }

        /// <summary>
        /// Load the deleted action ids.
        /// </summary>
        /// <param name="fromDateTime">from date</param>
        /// <returns>list of deleted action Ids</returns>
        public List<Guid> GetDeletedItemIds(DateTime? fromDateTime)
        {
            // Starts with an empty list, so a period without deletions returns an empty list.
            var businessResult = new BusinessResult<List<Guid>>() { Value = new List<Guid>() };
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // PV.GetCTFromDateTime turns @FromDateTime into the version from which
                // CHANGETABLE(CHANGES PV.Action, ...) lists changes, and only delete operations
                // ('D') are kept. Deleted rows no longer exist in PV.Action, so the domain is
                // taken from the change context: the text after its first 37 characters must equal
                // @DomainId.
                string sqlQuery =
                    @"DECLARE @Commit BIGINT = PV.GetCTFromDateTime(@FromDateTime);

                            DECLARE @CT_Result TABLE(Id uniqueIdentifier, ChangeContext nvarchar(200));
                            INSERT @CT_Result
	                        SELECT
		                        CT.Id
		                        ,CAST(CT.SYS_CHANGE_CONTEXT AS nvarchar(200))
	                        FROM CHANGETABLE(CHANGES PV.Action, @Commit) CT
	                        WHERE
		                        CT.SYS_CHANGE_OPERATION = 'D'

                            SELECT Id as ActionId
                            FROM @CT_Result
                            WHERE
                                SUBSTRING(ChangeContext, 38, LEN(ChangeContext) - 37) = @DomainId;";

                using (var command = session.CreateSqlCommand(sqlQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    if (fromDateTime != null)
                    {
                        // A given date is converted to UTC before it is passed, and a null one is
                        // passed as a null @FromDateTime.
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@FromDateTime", fromDateTime.Value.ToUniversalTime()));
                    }
                    else
                    {
                        command.Parameters.Add(SqlQueryService.CreateDateParameter("@FromDateTime", null));
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            businessResult.Value.Add(reader.GetGuidValue("ActionId"));
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult.Value;
        }

        /// <summary>
        /// Looks up a domain target by EDICode, the code that LoadPhytos returns as TargetCode.
        /// Only the first matching row is read.
        /// </summary>
        public Guid GetTargetIdFromTargetCode(string targetCode)
        {
            var businessResult = new BusinessResult<Guid>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                const string query = @"SELECT T.Id As TargetId
                            FROM PV.Target T
                            WHERE   T.DomainId = @DomainId
                                    AND T.EDICode = @TargetCode;";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateStringParameter("@TargetCode", targetCode, false));
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            businessResult.Value = reader.GetGuidValue("TargetId");
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult.Value;
        }

        /// <summary>
        /// Returns false for an empty id without a query. It returns true only when a TreatmentKind
        /// row of the domain has that id.
        /// </summary>
        public bool DoTreatmentKindIdExist(Guid treatmentKindId)
        {
            var businessResult = new BusinessResult<bool>() { Value = false };

            if (GuidHelper.IsNullOrEmpty(treatmentKindId))
            {
                return businessResult.Value;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                const string query = @"SELECT TK.Id
                            FROM PV.TreatmentKind TK
                            WHERE
	                            TK.DomainId = @DomainId
	                            AND TK.Id = @TreatmentKindId;";

                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@TreatmentKindId", treatmentKindId));

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            businessResult.Value = reader.GetGuidValue("Id").Equals(treatmentKindId);
                        }
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult.Value;
        }
        #endregion
    }
}
