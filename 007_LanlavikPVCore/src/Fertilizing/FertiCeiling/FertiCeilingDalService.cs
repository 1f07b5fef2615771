/*
 * Stores and removes fertilizing ceilings and their crop groups in the PV schema, with every
 * statement filtered or stamped by the current domain id. Inserts and updates go from parent to
 * child: the ceiling row, then its crop-group rows, then one crop link row per crop of each group.
 * Deletes go the other way: crop-group ids are resolved by ceiling id or specification id, then
 * link rows, group rows and finally ceiling rows are removed. Nested calls reuse the caller's
 * session connection and merge their BusinessResult into the caller's, and callers check that
 * result between steps before completing their sessions. Loading full ceilings is delegated to
 * FertiAccessDalService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Core.Fertilizing.FertiCeiling
{
    using Lanlavik.PV.Common.Fertilizing.FertiCeiling;

    /// <summary>
    /// Functionalities about FertiCeiling access.
    /// </summary>
    public static class FertiCeilingDalService
    {
        #region FertiCeiling methods

        #region Create

        /// <summary>
        /// Adds the specified fertilizing maximum amounts.
        /// </summary>
        /// <param name="fertiCeilings">Fertilizing ceilings collection.</param>
        /// <param name="connect">Connection to the DB</param>
        /// <returns>Result of the method.</returns>
        public static BusinessResult AddFertiCeilings(FertiCeilingCollection fertiCeilings, ConnectBase connect)
        {
            
            ParameterHelper.CheckNullParameter(fertiCeilings, nameof(fertiCeilings));

            const string insertStatement =
                @"
                    INSERT INTO PV.FertiCeiling (Id, Name, FertiCeilingCalculModeId, IsPastureReturnIncluded, DomainId, SpecificationId)
                    VALUES (@Id, @Name, @FertiCeilingCalculModeId, @IsPastureReturnIncluded, @DomainId, @SpecificationId) ;";

            // This one result instance is given to the session and also merged with the results of
            // AddCropGroups, so it collects failures from every step of the insert.
            BusinessResult result = new BusinessResult();

            // An empty collection returns at once, before any session is opened or any domain id
            // is read.
            if (fertiCeilings.Count == 0)
            {
                return result;
            }

            // Every row is stamped with the current domain id rather than with anything carried by
            // the ceiling objects.
            int domainId = SqlQueryService.GetCurrentDomainId();

            // The session is handed result, so a failing command shows up as result.IsSuccess
            // turning false instead of escaping here; that is why each ExecuteNonQuery is followed
            // by a check.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(connect, result))
            {
                foreach (FertiCeiling fertiCeiling in fertiCeilings)
                {
                    // One command is issued per ceiling. For example, three ceilings give three
                    // inserts, and each one is followed by its own crop-group inserts before the
                    // next ceiling is written.
                    using (DataAccessCommand command = session.CreateSqlCommand(insertStatement))
                    {
                        command.SetParam("@Id", fertiCeiling.Id);
                        command.SetParam("@Name", fertiCeiling.Name);
                        command.SetParam("@FertiCeilingCalculModeId", fertiCeiling.FertiCeilingCalculModeId);
                        command.SetParam("@IsPastureReturnIncluded", fertiCeiling.IsPastureReturnIncluded);
                        command.SetParam("@DomainId", domainId);
                        command.SetParam("@SpecificationId", fertiCeiling.SpecificationId);

                        command.ExecuteNonQuery();

                        // Returning here disposes the session without calling Complete, even
                        // though earlier ceilings and groups of this call were already sent.
                        if (!result.IsSuccess)
                        {
                            return result;
                        }
                    }

                    // Null or empty crop-group lists are skipped here; AddCropGroups enumerates
                    // the list without a null test, so this guard is needed before calling it.
                    if (fertiCeiling.FertiCeilingCropGroups != null && fertiCeiling.FertiCeilingCropGroups.Count > 0)
                    {
                        // Passing session.Connection keeps the crop-group inserts on this
                        // session's connection; the merged outcome ends the loop if any group or
                        // link insert fails.
                        result.Merge(AddCropGroups(fertiCeiling, session.Connection));

                        if (!result.IsSuccess)
                        {
                            return result;
                        }
                    }
                }

                // Complete is reached only when every ceiling and every crop group has been
                // written without a reported failure.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the crop groups of the specified fertilizing ceiling.
        /// </summary>
        /// <param name="fertiCeiling">Fertilizing ceiling.</param>
        /// <param name="connect">Connection to the DB</param>
        /// <returns>Result of the method.</returns>
        public static BusinessResult AddCropGroups(FertiCeiling fertiCeiling, ConnectBase connect)
        {
            // The ceiling's FertiCeilingCropGroups list must be non-null, because both loops below
            // enumerate it directly; null entries inside the list are skipped.
            ParameterHelper.CheckNullParameter(fertiCeiling, nameof(fertiCeiling));

            BusinessResult result = new BusinessResult();

            // Group rows and crop link rows both take the current domain id, which the loads and
            // DeleteCropGroups later filter on.
            int domainId = SqlQueryService.GetCurrentDomainId();

            const string insertStatement =
                @"
                INSERT INTO PV.FertiCeilingCropGroup (Id, Name, MineralN, MineralP, MineralK, OrganicN, OrganicP, OrganicK, TotalN, TotalP, TotalK, FertiCeilingId, DomainId)
                VALUES (@Id, @Name, @MineralN, @MineralP, @MineralK, @OrganicN, @OrganicP, @OrganicK, @TotalN, @TotalP, @TotalK, @FertiCeilingId, @DomainId) ;";

            const string insertCropStatement =
                @"
                INSERT INTO PV.FertiCeilingCropGroup_Crop (CropId, FertiCeilingCropGroupId, DomainId)
                VALUES (@CropId, @FertiCeilingCropGroupId, @DomainId) ;";
            
            // The session wraps whatever connection the caller passes; AddFertiCeilings and
            // UpdateFertiCeilings pass their own session connection.
            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeilingCropGroup>(connect, result))
            {

                // The first pass writes every group row. The link rows refer to
                // FertiCeilingCropGroupId, so all groups are inserted before any link.
                // FertiCeilingId is taken from the parent ceiling, not from the group.
                foreach (FertiCeilingCropGroup fertiCeilingCropGroup in fertiCeiling.FertiCeilingCropGroups)
                {
                    if (fertiCeilingCropGroup != null)
                    {
                        using (DataAccessCommand command = session.CreateSqlCommand(insertStatement))
                        {
                            command.SetParam("@Id", fertiCeilingCropGroup.Id);
                            command.SetParam("@Name", fertiCeilingCropGroup.Name);
                            command.SetParam("@MineralN", fertiCeilingCropGroup.MineralN);
                            command.SetParam("@MineralP", fertiCeilingCropGroup.MineralP);
                            command.SetParam("@MineralK", fertiCeilingCropGroup.MineralK);
                            command.SetParam("@OrganicN", fertiCeilingCropGroup.OrganicN);
                            command.SetParam("@OrganicP", fertiCeilingCropGroup.OrganicP);
                            command.SetParam("@OrganicK", fertiCeilingCropGroup.OrganicK);
                            command.SetParam("@TotalN", fertiCeilingCropGroup.TotalN);
                            command.SetParam("@TotalP", fertiCeilingCropGroup.TotalP);
                            command.SetParam("@TotalK", fertiCeilingCropGroup.TotalK);
                            command.SetParam("@FertiCeilingId", fertiCeiling.Id);
                            command.SetParam("@DomainId", domainId);

                            command.ExecuteNonQuery();

                            if (!result.IsSuccess)
                            {
                                return result;
                            }
                        }
                    }
                }

                // The second pass writes one link row per crop id. Example: group G1 with CropIds
                // {A, B} and group G2 with null CropIds give two group inserts, then the links
                // A-G1 and B-G1, and none for G2.
                foreach (FertiCeilingCropGroup fertiCeilingCropGroup in fertiCeiling.FertiCeilingCropGroups)
                {
                    if (fertiCeilingCropGroup != null && fertiCeilingCropGroup.CropIds != null)
                    {
                        foreach (var id in fertiCeilingCropGroup.CropIds)
                        {
                            using (DataAccessCommand command = session.CreateSqlCommand(insertCropStatement))
                            {
                                command.SetParam("@CropId", id);
                                command.SetParam("@FertiCeilingCropGroupId", fertiCeilingCropGroup.Id);
                                command.SetParam("@DomainId", domainId);

                                command.ExecuteNonQuery();

                                if (!result.IsSuccess)
                                {
                                    return result;
                                }
                            }
                        }
                    }
                }

                // Complete is reached only after both passes succeed; any earlier return leaves
                // this session without it.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }
        #endregion

        #region Read

        /// <summary>
        /// Loads FertiCeiling from the database.
        /// </summary>
        /// <param name="loadingLevel">Wanted loading level.</param>
        /// <param name="filter">Filter about FertiCeiling to be loaded.</param>
        /// <param name="infoLevel">Wanted infor level about FertiCeiling (it'll determine which part of the specification is to be load).</param>
        /// <param name="connect">Connection to the DB</param>
        /// <returns>A business result embeding the query results.</returns>
        public static BusinessResult<FertiCeilingCollection> LoadFertiCeilings(LoadingLevel loadingLevel, FertiCeilingFilter filter, FertiCeilingInfoLevel infoLevel, ConnectBase connect)
        {
            // Reading is delegated entirely to FertiAccessDalService, and this method adds no
            // filtering of its own.
            return FertiAccessDalService.LoadFertiCeilings(loadingLevel, filter, infoLevel, connect);
        }

        /// <summary>
        /// Load ferticeiling crop group ids related to ferticeiling ids.
        /// </summary>
        /// <param name="fertiCeilingIds">The ferticeiling ids.</param>
        /// <param name="connect">Connection to the DB.</param>
        /// <returns>A business result embeding the query results.</returns>
        private static BusinessResult<List<Guid>> LoadFertiCeilingCropGroupIds(List<Guid> fertiCeilingIds, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(fertiCeilingIds, nameof(fertiCeilingIds));

            // The ceiling ids are sent as a table-valued parameter, and its Id column feeds the IN
            // subquery, so one round trip covers any number of ceilings. Groups from other domains
            // are excluded.
            const string selectStatement =
                @"
                    SELECT PV.FertiCeilingCropGroup.Id
                    FROM PV.FertiCeilingCropGroup
                    WHERE PV.FertiCeilingCropGroup.FertiCeilingId IN (SELECT Id FROM @FertiCeilingIds)
                    AND PV.FertiCeilingCropGroup.DomainId = @DomainId ;";

            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();

            List<Guid> ids = new List<Guid>();

            // An empty list returns without assigning Value, which is why UpdateFertiCeilings
            // tests Value for null before deleting anything.
            if (fertiCeilingIds.Count == 0)
            {
                return result;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeilingCropGroup>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(selectStatement))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiCeilingIds", fertiCeilingIds));
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        // Reading stops as soon as the session reports a failure into result, and
                        // the partial list is then left unused.
                        while (result.IsSuccess && reader.Read())
                        {
                            ids.Add(reader.GetGuidValue("Id"));
                        }
                    }
                }

                // Value is assigned only on success, so a failed load gives callers a result with
                // no ids.
                if (result.IsSuccess)
                {
                    session.Complete();
                    result.Value = ids;
                }
            }

            return result;
        }

        /// <summary>
        /// Load ferticeiling crop group ids related to specification ids.
        /// </summary>
        /// <param name="specificationIds">The specification ids.</param>
        /// <param name="connect">Connection to the DB.</param>
        /// <returns>A business result embeding the query results.</returns>
        public static BusinessResult<List<Guid>> LoadFertiCeilingCropGroupIdsFromSpecificationIds(HashSet<Guid> specificationIds, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(specificationIds, nameof(specificationIds));

            // Crop groups are found through their parent ceiling. The join matches both the
            // ceiling id and the domain id, and the specification filter applies to the ceiling.
            // Example: specification S owning ceilings C1 with one group and C2 with two groups
            // yields three group ids.
            const string selectStatement =
                @"
                    SELECT PV.FertiCeilingCropGroup.Id
                    FROM PV.FertiCeilingCropGroup
                    INNER JOIN PV.FertiCeiling ON (PV.FertiCeilingCropGroup.DomainId = PV.FertiCeiling.DomainId AND PV.FertiCeilingCropGroup.FertiCeilingId = PV.FertiCeiling.Id)
                    WHERE PV.FertiCeiling.SpecificationId IN (SELECT Id FROM @SpecificationIds)
                    AND PV.FertiCeiling.DomainId = @DomainId ;";

            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();

            List<Guid> ids = new List<Guid>();

            // An empty set returns before any query, and Value is not assigned. Because the input
            // is a HashSet, each specification id appears only once in the table parameter.
            if (specificationIds.Count == 0)
            {
                return result;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeilingCropGroup>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(selectStatement))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SpecificationIds", specificationIds));
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    
                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (result.IsSuccess && reader.Read())
                        {
                            ids.Add(reader.GetGuidValue("Id"));
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                    result.Value = ids;
                }
            }

            return result;
        }
        #endregion

        #region Update 

        /// <summary>
        /// Updates fertilizing ceilings in the database.
        /// </summary>
        /// <param name="fertiCeilings">Fertilizing ceilings collection.</param>
        /// <param name="infoLevel">Wanted information level about the fertilizing ceilings to be modified.</param>
        /// <param name="connect">Connection to the DB</param>
        /// <returns>Business result.</returns>
        public static BusinessResult UpdateFertiCeilings(FertiCeilingCollection fertiCeilings, FertiCeilingInfoLevel infoLevel, ConnectBase connect)
        {
            // Only the name, the calculation mode and the pasture flag are rewritten;
            // SpecificationId and DomainId keep the values they had when inserted.
            const string updateStatement =
                @"
                        UPDATE PV.FertiCeiling
                        SET PV.FertiCeiling.Name = @Name,
                            PV.FertiCeiling.FertiCeilingCalculModeId = @FertiCeilingCalculModeId,
                            PV.FertiCeiling.IsPastureReturnIncluded = @IsPastureReturnIncluded
                        WHERE PV.FertiCeiling.Id = @Id
                        AND PV.FertiCeiling.DomainId = @DomainId ;";

            ParameterHelper.CheckNullParameter(fertiCeilings, nameof(fertiCeilings));
            ParameterHelper.CheckNullParameter(infoLevel, nameof(infoLevel));

            BusinessResult result = new BusinessResult();

            int domainId = SqlQueryService.GetCurrentDomainId();

            // The outer session wraps both parts on one connection. Each part opens its own
            // session on mainSession.Connection with a handler for the rows it touches, and the
            // outer session is completed only when both parts succeed.
            using (var mainSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, result))
            {
                // GENERAL PART

                if ((infoLevel & FertiCeilingInfoLevel.General) == FertiCeilingInfoLevel.General)
                {
                    // infoLevel is a flag set. General | CropGroup runs both parts in this order,
                    // while CropGroup alone skips the row update and only replaces the groups.
                    using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(mainSession.Connection, result))
                    {
                        foreach (FertiCeiling fertiCeiling in fertiCeilings)
                        {
                            using (DataAccessCommand command = session.CreateSqlCommand(updateStatement))
                            {
                                command.SetParam("@Id", fertiCeiling.Id);
                                command.SetParam("@Name", fertiCeiling.Name);
                                command.SetParam("@FertiCeilingCalculModeId", fertiCeiling.FertiCeilingCalculModeId);
                                command.SetParam("@IsPastureReturnIncluded", fertiCeiling.IsPastureReturnIncluded);
                                command.SetParam("@DomainId", domainId);
                                command.ExecuteNonQuery();

                                if (!result.IsSuccess)
                                {
                                    // Returning from inside the nested using disposes both the
                                    // inner and the outer session without calling Complete.
                                    return result;
                                }
                            }
                        }

                        if (result.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }

                // CROP GROUP PART
                if ((infoLevel & FertiCeilingInfoLevel.CropGroup) == FertiCeilingInfoLevel.CropGroup)
                {
                    // Crop groups are replaced, not merged. Every existing group of these ceilings
                    // is looked up and deleted together with its crop links, then the groups now
                    // held in memory are inserted again with their own ids.
                    using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeilingCropGroup>(mainSession.Connection, result))
                    {
                        // Existing ids are read from the database rather than from the objects, so
                        // groups removed in memory are deleted too. An empty ceilings collection
                        // yields no Value, and no delete is done.
                        var loadCropGroupsResult = LoadFertiCeilingCropGroupIds(fertiCeilings.Select(fertiCeiling => fertiCeiling.Id).ToList(), session.Connection);

                        result.Merge(loadCropGroupsResult);

                        if (!result.IsSuccess)
                        {
                            return result;
                        }

                        if (loadCropGroupsResult.Value != null)
                        {
                            result.Merge(DeleteCropGroups(loadCropGroupsResult.Value, session.Connection));
                        }

                        if (!result.IsSuccess)
                        {
                            return result;
                        }

                        // A ceiling with a null or empty group list ends up with no groups at all,
                        // because its old groups were already deleted above.
                        foreach (FertiCeiling fertiCeiling in fertiCeilings)
                        {
                            if (fertiCeiling != null && fertiCeiling.FertiCeilingCropGroups != null && fertiCeiling.FertiCeilingCropGroups.Count != 0)
                            {
                                result.Merge(AddCropGroups(fertiCeiling, session.Connection));

                                if (!result.IsSuccess)
                                {
                                    return result;
                                }
                            }
                        }

                        if (result.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    mainSession.Complete();
                }
            }

            return result;
        }

        #endregion

        #region Delete

        /// <summary>
        /// Deletes fertilizing ceilings.
        /// </summary>
        /// <param name="ids">Ids of the fertilizing ceilings to be deleted.</param>
        /// <param name="connect">Connection to the DB</param>
        /// <returns>Business result.</returns>
        public static BusinessResult DeleteFertiCeilings(List<Guid> ids, ConnectBase connect)
        {
            // Ceiling rows are removed by id within the current domain. Their crop groups and crop
            // links are removed first, through DeleteCropGroups.
            const string deleteStatement =
                @" DELETE PV.FertiCeiling
                                                    FROM PV.FertiCeiling
                                                    WHERE PV.FertiCeiling.Id IN (SELECT Id FROM @FertiCeilingIds)
                                                    AND PV.FertiCeiling.DomainId = @DomainId ;";

            ParameterHelper.CheckNullParameter(ids, nameof(ids));

            BusinessResult result = new BusinessResult();

            if (ids.Count == 0)
            {
                return result;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(connect, result))
            {
                // Crop groups and their links are removed before the ceiling rows, so no group row
                // is left referring to a deleted ceiling id.
                var loadCropGroupsResult = LoadFertiCeilingCropGroupIds(ids, session.Connection);

                result.Merge(loadCropGroupsResult);
                result.Merge(DeleteCropGroups(loadCropGroupsResult.Value, session.Connection));

                using (DataAccessCommand command = session.CreateSqlCommand(deleteStatement))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiCeilingIds", ids));
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    command.ExecuteNonQuery();
                }

                // Complete depends on the merged outcome of the lookup, the crop-group delete and
                // the ceiling delete together.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes fertilizing ceilings from specification ids.
        /// </summary>
        /// <param name="ids">Specification ids.</param>
        /// <param name="connect">Connection to the DB</param>
        /// <returns>Business result.</returns>
        public static BusinessResult DeleteFertiCeilingsFromSpecificationIds(HashSet<Guid> ids, ConnectBase connect)
        {
            // Ceilings are chosen by their owning specification rather than by their own id,
            // within the current domain.
            const string deleteStatement =
                                    @"
                                                    DELETE PV.FertiCeiling
                                                    FROM PV.FertiCeiling
                                                    WHERE PV.FertiCeiling.SpecificationId IN (SELECT Id FROM @SpecificationIds)
                                                    AND PV.FertiCeiling.DomainId = @DomainId ;";

            ParameterHelper.CheckNullParameter(ids, nameof(ids));

            BusinessResult result = new BusinessResult();

            if (ids.Count == 0)
            {
                return result;
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeiling>(connect, result))
            {
                // The group lookup joins through PV.FertiCeiling, so it must run before the
                // ceiling rows are deleted. Run afterwards, the join would find nothing and the
                // groups would remain.
                var loadCropGroupsResult = LoadFertiCeilingCropGroupIdsFromSpecificationIds(ids, session.Connection);

                result.Merge(loadCropGroupsResult);

                if (!result.IsSuccess)
                {
                    return result;
                }

                // When the specification's ceilings have no groups, the crop-group delete is
                // skipped and the method goes straight to the ceiling delete.
                if (loadCropGroupsResult.Value != null && loadCropGroupsResult.Value.Count > 0)
                {
                    result.Merge(DeleteCropGroups(loadCropGroupsResult.Value, session.Connection));
                }

                if (!result.IsSuccess)
                {
                    return result;
                }

                using (DataAccessCommand command = session.CreateSqlCommand(deleteStatement))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SpecificationIds", ids));
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    command.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes fertilizing ceilings crop groups.
        /// </summary>
        /// <param name="cropGroupIds">Ids of the crop groups to delete.</param>
        /// <param name="connect">Connection to the DB</param>
        /// <returns>Business result.</returns>
        public static BusinessResult DeleteCropGroups(List<Guid> cropGroupIds, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(cropGroupIds, nameof(cropGroupIds));

            BusinessResult result = new BusinessResult();

            int domainId = SqlQueryService.GetCurrentDomainId();

            // An empty list returns before any session is opened or any statement is run.
            if (cropGroupIds.Count == 0)
            {
                return result;
            }

            // Link rows are deleted first and group rows second, and both statements use the same
            // id list sent as a table-valued parameter. With ids {G1, G2}, the links of G1 and G2
            // are removed, then G1 and G2 themselves.
            const string deleteCropsStatement =
                @"
                DELETE PV.FertiCeilingCropGroup_Crop
                FROM PV.FertiCeilingCropGroup_Crop
                WHERE PV.FertiCeilingCropGroup_Crop.FertiCeilingCropGroupId IN (SELECT Id FROM @FertiCeilingCropGroupIds)
                AND PV.FertiCeilingCropGroup_Crop.DomainId = @DomainId ;";

            const string deleteCropGroupsStatement =
                @"
                DELETE PV.FertiCeilingCropGroup
                FROM PV.FertiCeilingCropGroup
                WHERE PV.FertiCeilingCropGroup.Id IN (SELECT Id FROM @FertiCeilingCropGroupIds)
                AND PV.FertiCeilingCropGroup.DomainId = @DomainId ;";


            using (var session = new DataAccessSession<SqlDataExceptionHandlerFertiCeilingCropGroup>(connect, result))
            {
                using (DataAccessCommand command = session.CreateSqlCommand(deleteCropsStatement))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiCeilingCropGroupIds", cropGroupIds));
                    command.SetParam("@DomainId", domainId);

                    command.ExecuteNonQuery();
                }

                // A failed link delete stops the method here, so group rows are never deleted
                // while their links remain.
                if (!result.IsSuccess)
                {
                    return result;
                }


                using (DataAccessCommand command = session.CreateSqlCommand(deleteCropGroupsStatement))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertiCeilingCropGroupIds", cropGroupIds));
                    command.SetParam("@DomainId", domainId);

                    command.ExecuteNonQuery();
                }

                // Complete is reached only after both the link delete and the group delete have
                // succeeded.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        #endregion

        #endregion
    }
}
