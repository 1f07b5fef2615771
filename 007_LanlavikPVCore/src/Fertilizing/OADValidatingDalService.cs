/*
 * Reads and writes rows of the PV.OADValidating table for the current domain. Every statement
 * filters or stamps DomainId with SqlQueryService.GetCurrentDomainId(). Each method opens its own
 * DataAccessSession bound to a fresh BusinessResult and runs its SQL commands through it. It calls
 * Complete only when that result holds no violations, so callers read failures from the returned
 * result. Loading first gets the sync action and a load threshold, then builds its SQL from the
 * filter and maps rows into an OADValidatingCollection. Writes tag each command with the
 * OADValidating sync context, and a save updates by farm, harvest year and fertilizing kind before
 * falling back to an insert.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Sync;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Fertilizing
{
    public static class OADValidatingDalService
    {
        /// <summary>
        /// Loads the OAD Validatings.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="connect">The connect.</param>
        /// <returns></returns>
        public static BusinessResult<OADValidatingCollection> LoadOADValidatings(FilterBase filter, ConnectBase connect)
        {
            BusinessResult<OADValidatingCollection> businessResult = new BusinessResult<OADValidatingCollection>();
            OADValidatingCollection result = null;

            // The sync action is read once, before any query, and decides for every row whether
            // only Id is mapped (Delete) or all columns are.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();

            BusinessResult loadBusinessResult = new BusinessResult();
            // The threshold for the OADValidating_Load concept is later handed to CompleteQuery
            // and SaveLastEntityId. The cast to the concrete Connect type throws
            // InvalidCastException if connect is another ConnectBase type.
            int thresholdValue = Lanlavik.PV.Common.Threshold.ThresholdService.GetThresholdValue(Common.Threshold.ThresholdConcept.OADValidating_Load, (Progiciel.Data.Connect)connect, loadBusinessResult);
            // Merging makes violations raised by the threshold lookup part of this method's
            // result.
            businessResult.Merge(loadBusinessResult);

            // Only Error-level violations stop the load, and they return null instead of a result,
            // so callers must handle a null return. Warnings let the query run.
            if (businessResult.HasViolations(BusinessViolationLevel.Error))
            {
                return null;
            }

            // The session is given businessResult, so its handler and the IsSuccess and
            // HasViolations checks below share the same violation list.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<PV.Common.Fertilizing.OADValidating>>(connect, businessResult))
            {
                #region Sql command

                string sql = @"    @SELECT PV.OADValidating.Id, 
                                                        PV.OADValidating.FarmId, 
                                                        PV.OADValidating.HarvestYearId, 
                                                        PV.OADValidating.ThirdId, 
                                                        PV.OADValidating.OADFertilizingId, 
                                                        PV.OADValidating.ValidationDate 
                                                @FROM   PV.OADValidating ";
                                
                // The join on PV.Farm must be added under exactly the same condition that adds the
                // FarmGroupId clause below. Otherwise the WHERE clause would reference PV.Farm
                // without it being joined.
                if (filter.FilterInfoLevels == FilterInfoLevels.CurrentCampaignHarvestAndDomainData
                    && filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
                {
                    sql += " INNER JOIN PV.Farm ON PV.Farm.FarmId = PV.OADValidating.FarmId ";
                }
                // The domain filter is always present, so rows of other domains are never returned
                // whatever the filter level.
                sql += @"   @WHERE  PV.OADValidating.DomainId = @DomainId ";
                // Farm group and harvest year restrictions apply only at the
                // CurrentCampaignHarvestAndDomainData level. At other levels only the domain
                // filter and CompleteQuery shape the query.
                if (filter.FilterInfoLevels == FilterInfoLevels.CurrentCampaignHarvestAndDomainData)
                {
                    if (filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
                    {
                        sql += " AND PV.Farm.FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";
                    }
                    if (filter.SyncFilter.HarvestYearIds.IsNotNullOrEmpty())
                    {
                        sql += " AND PV.OADValidating.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)";
                    }
                }
                using (var command = session.CreateSqlCommand(sql))
                {
                    // DomainId is set before CompleteQuery so the command already carries it when
                    // handed over.
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    // CompleteQuery receives the table name, its key column "Id", the threshold
                    // read earlier and the filter.
                    SqlQueryService.CompleteQuery(command, "PV.OADValidating", "Id", thresholdValue, filter);

                    // Each table-valued parameter is added under the same condition that put its
                    // @FarmGroupIds or @HarvestYearIds reference into the SQL text. This keeps
                    // every referenced parameter defined and no extra one added.
                    if (filter.FilterInfoLevels == FilterInfoLevels.CurrentCampaignHarvestAndDomainData)
                    {
                        if (filter.SyncFilter.FarmGroupIds.IsNotNullOrEmpty())
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", filter.SyncFilter.FarmGroupIds));
                        }
                        if (filter.SyncFilter.HarvestYearIds.IsNotNullOrEmpty())
                        {
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", filter.SyncFilter.HarvestYearIds));
                        }
                    }

                    using (var dr = command.ExecuteReader())
                    {
                        // If businessResult reports failure by this point, no rows are read and
                        // result stays null, so Value is returned as null.
                        if (businessResult.IsSuccess)
                        {
                            result = new OADValidatingCollection();
                            while (dr.Read())
                            {
                                PV.Common.Fertilizing.OADValidating item = new PV.Common.Fertilizing.OADValidating();
                                // Id is read for every row through GetEntityId, including Delete
                                // actions, because it is the only column a delete needs.
                                item.Id = SyncSqlQueryService.GetEntityId<Guid>(dr, "Id");
                                // For a Delete sync action the item keeps only its Id. FarmId,
                                // HarvestYearId, ThirdId, the fertilizing kind and the date stay
                                // at their defaults.
                                if (syncAction != SyncAction.Delete)
                                {
                                    item.FarmId = dr.GetValue<Guid>("FarmId");
                                    item.HarvestYearId = dr.GetValue<Guid>("HarvestYearId");
                                    item.ThirdId = dr.GetValue<Guid>("ThirdId");
                                    // OADFertilizingId is read as a Guid and its string form is
                                    // mapped to the enum. Saves write the column through
                                    // StringValueOf, so the two mappings must stay inverse of each
                                    // other.
                                    item.OADValidateFertilizingKind = EnumHelperPV.EnumValueOf<OADValidateFertilizingKind>(dr.GetValue<Guid>("OADFertilizingId").ToString());
                                    item.ValidatingDateFull = dr.GetValue<DateTime>("ValidationDate");
                                }

                                result.Add(item);
                            }

                            if (filter.FilterInfoLevels == FilterInfoLevels.CurrentCampaignHarvestAndDomainData)
                            {
                                // The Id of the loaded items is recorded with the threshold only
                                // for current-campaign loads. Other filter levels record nothing.
                                SyncSqlQueryService.SaveLastEntityId(result, item => item.Id, thresholdValue);
                            }
                        }
                    }
                }
                #endregion Sql command

                // Any violation, not only errors, keeps the session from being completed.
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }
            }
            // Value is null when the reader step failed; otherwise it is the collection, possibly
            // empty.
            businessResult.Value = result;

            return businessResult;
        }


        /// <summary>
        /// Saves the OAD Validating.
        /// </summary>
        /// <param name="oADValidating">The OAD Validating.</param>
        /// <param name="connect">The connect.</param>
        /// <returns></returns>
        public static BusinessResult SaveOADValidating(PV.Common.Fertilizing.OADValidating oADValidating, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();
            string sql;
            int rowsAffected = 0;

            using (var session = new DataAccessSession<SqlDataExceptionHandler<PV.Common.Fertilizing.OADValidating>>(connect, businessResult))
            {
                #region update if exists

                // The update matches on fertilizing kind, farm, harvest year and domain rather
                // than on Id, and changes only ThirdId and ValidationDate. If a row with the same
                // key but another Id exists, that row is updated and its Id kept.
                sql = @" UPDATE
                                                        PV.OADValidating
                                                SET
                                                        PV.OADValidating.ThirdId = @ThirdId,
                                                        PV.OADValidating.ValidationDate = @ValidationDate
                                                WHERE
                                                        PV.OADValidating.OADFertilizingId = @OADFertilizingId
                                                    AND PV.OADValidating.FarmId = @FarmId
                                                    AND PV.OADValidating.HarvestYearId = @HarvestYearId
                                                    AND PV.OADValidating.DomainId = @DomainId ";

                //Sql command
                using (var command = session.CreateSqlCommand(sql))
                {
                    // Sql parameters
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@ThirdId", oADValidating.ThirdId);
                    command.SetParam("@FarmId", oADValidating.FarmId);
                    command.SetParam("@HarvestYearId", oADValidating.HarvestYearId);
                    command.SetParam("@OADFertilizingId", EnumHelperPV.StringValueOf(oADValidating.OADValidateFertilizingKind));
                    command.SetParam("@ValidationDate", oADValidating.ValidatingDateFull);

                    // Every write command in this class is tagged with the OADValidating sync
                    // context before it runs.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept.OADValidating, command);

                    // CommandResult gives the number of rows the update touched and decides
                    // whether an insert follows.
                    rowsAffected = command.ExecuteNonQuery().CommandResult;
                }
                #endregion

                #region if there is no row affected, do insert
                // Example: a new item with an empty Id and no row for its kind, farm and harvest
                // year gives 0 rows affected. It is then inserted under a freshly generated Guid.
                // With one matching row, no insert happens.
                if (rowsAffected == 0)
                {
                    sql = @" INSERT INTO PV.OADValidating(Id, ThirdId, DomainId, OADFertilizingId, FarmId, HarvestYearId, ValidationDate)
                                        			    VALUES(@Id, @ThirdId, @DomainId, @OADFertilizingId, @FarmId, @HarvestYearId, @ValidationDate);";
                    //Sql command
                    using (var command = session.CreateSqlCommand(sql))
                    {
                        // Sql parameters
                        command.SetParam("@Id", GuidHelper.IsNullOrEmpty(oADValidating.Id) ? Guid.NewGuid() : oADValidating.Id);
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@ThirdId", oADValidating.ThirdId);
                        command.SetParam("@OADFertilizingId", EnumHelperPV.StringValueOf(oADValidating.OADValidateFertilizingKind));
                        command.SetParam("@FarmId", oADValidating.FarmId);
                        command.SetParam("@HarvestYearId", oADValidating.HarvestYearId);
                        command.SetParam("@ValidationDate", oADValidating.ValidatingDateFull);

                        SyncSqlQueryService.UseContextInQuery(SyncConcept.OADValidating, command);

                        command.ExecuteNonQuery();
                    }
                }
                #endregion

                // Update and insert share one session, so Complete covers both only when neither
                // raised a violation.
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }

            }

            return businessResult;
        }

        /// <summary>
        /// Adds the OADValidatings.
        /// </summary>
        /// <param name="oADValidatings">The oADValidatings.</param>
        /// <param name="connect">The connect.</param>
        /// <returns></returns>
        public static BusinessResult AddOADValidatings(OADValidatingCollection oADValidatings, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();
            string sql;

            using (var session = new DataAccessSession<SqlDataExceptionHandler<PV.Common.Fertilizing.OADValidating>>(connect, businessResult))
            {
                // Each item is inserted with no existence check, and all inserts run in one
                // session. An empty collection runs no command and still completes, and a null
                // collection throws on the foreach.
                foreach (PV.Common.Fertilizing.OADValidating oADValidating in oADValidatings)
                {
                    #region insert

                    sql = @" INSERT INTO PV.OADValidating(Id, ThirdId, DomainId, OADFertilizingId, FarmId, HarvestYearId, ValidationDate)
                                        			    VALUES(@Id, @ThirdId, @DomainId, @OADFertilizingId, @FarmId, @HarvestYearId, @ValidationDate);";
                    //Sql command
                    using (var command = session.CreateSqlCommand(sql))
                    {
                        // Sql parameters
                        command.SetParam("@Id", GuidHelper.IsNullOrEmpty(oADValidating.Id) ? Guid.NewGuid() : oADValidating.Id);
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@ThirdId", oADValidating.ThirdId);
                        command.SetParam("@OADFertilizingId", EnumHelperPV.StringValueOf(oADValidating.OADValidateFertilizingKind));
                        command.SetParam("@FarmId", oADValidating.FarmId);
                        command.SetParam("@HarvestYearId", oADValidating.HarvestYearId);
                        command.SetParam("@ValidationDate", oADValidating.ValidatingDateFull);

                        SyncSqlQueryService.UseContextInQuery(SyncConcept.OADValidating, command);

                        command.ExecuteNonQuery();
                    }
                    #endregion
                }
                // Complete is called once after the loop, so a violation from any single insert
                // prevents completion for the whole batch.
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Updates the OAD Validatings.
        /// </summary>
        /// <param name="oADValidatings">The OAD Validatings.</param>
        /// <param name="connect">The connect.</param>
        /// <returns></returns>
        public static BusinessResult UpdateOADValidatings(OADValidatingCollection oADValidatings, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();
            string sql;

            using (var session = new DataAccessSession<SqlDataExceptionHandler<PV.Common.Fertilizing.OADValidating>>(connect, businessResult))
            {
                // Unlike SaveOADValidating, rows affected are not checked and nothing is inserted.
                // An item whose key matches no row changes nothing.
                foreach (PV.Common.Fertilizing.OADValidating oADValidating in oADValidatings)
                {
                    #region update if exists

                    // Rows are located by fertilizing kind, farm, harvest year and domain; the
                    // items' Id values are not used.
                    sql = @" UPDATE
                                                        PV.OADValidating
                                                SET
                                                        PV.OADValidating.ThirdId = @ThirdId,
                                                        PV.OADValidating.ValidationDate = @ValidationDate
                                                WHERE
                                                        PV.OADValidating.OADFertilizingId = @OADFertilizingId
                                                    AND PV.OADValidating.FarmId = @FarmId
                                                    AND PV.OADValidating.HarvestYearId = @HarvestYearId
                                                    AND PV.OADValidating.DomainId = @DomainId ";

                    //Sql command
                    using (var command = session.CreateSqlCommand(sql))
                    {
                        // Sql parameters
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@ThirdId", oADValidating.ThirdId);
                        command.SetParam("@OADFertilizingId", EnumHelperPV.StringValueOf(oADValidating.OADValidateFertilizingKind));
                        command.SetParam("@FarmId", oADValidating.FarmId);
                        command.SetParam("@HarvestYearId", oADValidating.HarvestYearId);
                        command.SetParam("@ValidationDate", oADValidating.ValidatingDateFull);

                        SyncSqlQueryService.UseContextInQuery(SyncConcept.OADValidating, command);

                        command.ExecuteNonQuery();
                    }
                    #endregion
                }
                // Complete is called once after the loop, so a violation from any single update
                // prevents completion for the whole batch.
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Deletes the OAD Validatings.
        /// </summary>
        /// <param name="oADValidatingIds">The OAD Validatings Ids.</param>
        /// <param name="connect">The connect.</param>
        /// <returns></returns>
        public static BusinessResult DeleteOADValidatings(List<Guid> oADValidatingIds, ConnectBase connect = null)
        {
            // connect defaults to null and is passed to the session as is.
            BusinessResult businessResult = new BusinessResult();
            string sql;

            using (var session = new DataAccessSession<SqlDataExceptionHandler<PV.Common.Fertilizing.OADValidating>>(connect, businessResult))
            {
                #region delete if exists

                // Ids are matched only within the current domain, so an Id that belongs to another
                // domain is left untouched.
                sql = @" DELETE
                                                        PV.OADValidating
                                                WHERE
                                                        PV.OADValidating.Id IN (SELECT Id FROM @OADValidatingIds) 
                                                    AND PV.OADValidating.DomainId = @DomainId ";

                //Sql command
                using (var command = session.CreateSqlCommand(sql))
                {
                    // Sql parameters
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // All Ids go in one table-valued parameter, so the whole list is removed by a
                    // single DELETE statement.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OADValidatingIds", oADValidatingIds));

                    SyncSqlQueryService.UseContextInQuery(SyncConcept.OADValidating, command);

                    command.ExecuteNonQuery();
                }
                #endregion

                // The delete is completed only when businessResult holds no violations.
                if (!businessResult.HasViolations())
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

    }
}
