/*
 * Reads and writes PV.FarmGroupCollabPlatform, which links a specification to farm groups and
 * stores a consent date for each link. Every method follows one pattern: it creates a
 * BusinessResult, opens a DataAccessSession bound to that result, runs parameterised commands, and
 * calls session.Complete only if the result still reports success, then returns it. Add is the
 * only method that also registers the new link with the sync layer. The read methods build their
 * value row by row from a data reader, and GetAMPSubscribers turns its rows into newline-separated
 * text plus a count. The class is static and has no fields, so calls do not depend on each other's
 * order.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Sync;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lanlavik.PV.Core.Parcels
{
    /// <summary>
    /// Service qui gère la table FarmGroupCollabPlatform
    /// </summary>
    public static class CollabPlatformDalService
    {
        /// <summary>
        /// Sauvegarde un CollabPlatform dans la base de données, avec sa date de consentement
        /// </summary>
        public static BusinessResult Add(CollabPlatform collabPlatform, DateTime consentementUTCDate, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();
            // The session is given businessResult, so every later success check reads the same
            // result the session works with.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {

                String queryString = @"INSERT INTO PV.FarmGroupCollabPlatform 
									(DomainId, SpecificationId, FarmGroupId, ConsentementUTCDate)
									VALUES(@DomainId, @SpecificationId, @FarmGroupId, @ConsentementUTCDate)";

                using (var sqlCommand = session.CreateSqlCommand(queryString))
                {
                    // @DomainId is built by a helper that takes no argument, so the inserted row
                    // is tied to whatever domain that helper supplies and not to anything in
                    // collabPlatform.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SpecificationId", collabPlatform.SpecificationId));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", collabPlatform.FarmGroupId));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@ConsentementUTCDate", consentementUTCDate));
                    sqlCommand.ExecuteNonQuery();
                }

                // gestion de la synchro portale
                businessResult.Merge(SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept.Specification_X_FarmGroup, "PV.FarmGroupCollabPlatform",
                                                                                    new System.Collections.Generic.List<TableKeyColumn>(){
                                                                                          new TableKeyColumn() { Name = "SpecificationId", Value = collabPlatform.SpecificationId.ToString() },
                                                                                          new TableKeyColumn() { Name = "FarmGroupId", Value = collabPlatform.FarmGroupId.ToString() }
                                                                                                }, session.Connection));

                // Before this check, the sync lock for the new row is taken on the same
                // session.Connection and its result is merged into businessResult. If either the
                // insert or the lock reports a failure, Complete is skipped for both.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            // Callers get the merged result, so a sync failure shows up here even when the insert
            // itself ran.
            return businessResult;
        }

        /// <summary>
        /// Sauvegarde plusieurs CollabPlatform à partir d'un même SpecificationId dans la base de données en même temps
        /// </summary>
        public static BusinessResult AddMultipleFarmGroups(Guid specificationId, System.Collections.Generic.List<Guid> farmGroupsIds, DateTime consentementUTCDate, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {

                String queryString = @"INSERT INTO PV.FarmGroupCollabPlatform 
									(DomainId, SpecificationId, FarmGroupId, ConsentementUTCDate)
									VALUES(@DomainId, @SpecificationId, @FarmGroupId, @ConsentementUTCDate)";

                // The loop runs one INSERT command per farm group, reusing the same specification
                // and consent date. It does not remove duplicates from the list, and unlike Add it
                // takes no sync lock. With an empty list nothing is inserted, and the session is
                // still completed if the result reports success.
                foreach (var farmGroupId in farmGroupsIds)
                {
                    using (var sqlCommand = session.CreateSqlCommand(queryString))
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SpecificationId", specificationId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDateParameter("@ConsentementUTCDate", consentementUTCDate));
                        sqlCommand.ExecuteNonQuery();
                    }
                }

                // Complete is reached once, after all inserts have run, so the success check
                // covers every row in the batch together.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Supprime un CollabPlatform en base
        /// </summary>
        public static BusinessResult DeleteFromUnconsent(CollabPlatform collabPlatform, ConnectBase connect)
        {
            BusinessResult businessResult = new BusinessResult();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // The row is matched on all three key columns: specification, farm group and
                // domain. Unlike Add, this method makes no sync call.
                String queryString = @"DELETE PV.FarmGroupCollabPlatform 
								WHERE SpecificationId = @SpecificationId 
								AND FarmGroupId = @FarmGroupId
								AND DomainId = @DomainId";

                using (var sqlCommand = session.CreateSqlCommand(queryString))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SpecificationId", collabPlatform.SpecificationId));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", collabPlatform.FarmGroupId));
                    sqlCommand.ExecuteNonQuery();
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        public static BusinessResult DeleteFromSpecificationIds(HashSet<Guid> specificationIds, ConnectBase connect)
        {
            // Only a null set is rejected. An empty set reaches the query and deletes nothing,
            // because the IN list is then empty.
            ParameterHelper.CheckNullParameter(specificationIds, nameof(specificationIds));
            BusinessResult businessResult = new BusinessResult();

            // Every link for every listed specification is removed in a single statement. The ids
            // are passed as a table-valued parameter, and the HashSet guarantees each id appears
            // only once.
            string deleteQuery = @"   DELETE PV.FarmGroupCollabPlatform
										WHERE DomainId = @DomainId
										AND SpecificationId IN (SELECT Id FROM @Specifications);";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var sqlCommand = session.CreateSqlCommand(deleteQuery))
                {
                    // Here the domain id is read through GetCurrentDomainId and set with SetParam,
                    // while the other methods use CreateDomainIdParameter.
                    sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Specifications", specificationIds));

                    sqlCommand.ExecuteNonQuery();
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }

        /// <summary>
        /// Vérifie qu'il y a un collabPlatform correspondant à la liste d'id à partir d'un même SpecificationId
        /// </summary>
        public static BusinessResult<bool> CheckConsentCollabPlatform(Guid specificationId, List<Guid> farmGroupIds, ConnectBase connect)
        {
            BusinessResult<bool> businessResult = new BusinessResult<bool>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // The query returns the value 1 for each row linking the specification to one of
                // the listed farm groups, and no rows at all when nothing matches.
                string sqlQuery = @"SELECT 1
								FROM PV.FarmGroupCollabPlatform
								WHERE SpecificationId = @SpecificationId 
								AND DomainId = @DomainId
								AND FarmGroupId IN (SELECT Id FROM @FarmGroupIds)";

                using (var sqlCommand = session.CreateSqlCommand(sqlQuery, connect))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SpecificationId", specificationId));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", farmGroupIds));
                    using (var reader = sqlCommand.ExecuteScalar())
                    {
                        // Value is true only when the scalar result equals 1. Since any matching
                        // row yields 1, a single consenting farm group among the list is enough
                        // for true.
                        businessResult.Value = reader.CommandResultAsInt == 1;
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
        /// Récupère la liste des collabPlatforms à partir d'un même FarmGroupId où il y a consentement
        /// </summary>
        public static BusinessResult<CollabPlatformCollection> GetConsentedSubscriptionsFromFarmGroup(Guid farmGroupId, ConnectBase connect)
        {
            BusinessResult<CollabPlatformCollection> businessResult = new BusinessResult<CollabPlatformCollection>();
            var collabPlatforms = new CollabPlatformCollection();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                // The join to PV.Specification matches on both id and domain, so each link carries
                // its specification's SubscriptionId.
                string sqlQuery = @"   SELECT F.SpecificationId, S.SubscriptionId
									FROM PV.FarmGroupCollabPlatform F
									INNER JOIN PV.Specification S ON F.SpecificationId = S.Id AND F.DomainId = S.DomainId
									WHERE F.DomainId = @DomainId 
									AND F.FarmGroupId = @FarmGroupId";

                using (var sqlCommand = session.CreateSqlCommand(sqlQuery))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmGroupId", farmGroupId));
                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Only SpecificationId and SubscriptionId are filled in. FarmGroupId
                            // is left unset, even though every row shares the farmGroupId
                            // argument.
                            var collabPlatform = new CollabPlatform
                            {
                                SpecificationId = reader.GetGuidValue("SpecificationId"),
                                SubscriptionId = reader.GetGuidValue("SubscriptionId")
                            };

                            collabPlatforms.Add(collabPlatform);
                        }
                    }
                }

                // Value is assigned only on success. Otherwise the result keeps the default value
                // it was created with, not a partial collection.
                if (businessResult.IsSuccess)
                {
                    businessResult.Value = collabPlatforms;
                    session.Complete();
                }
            }
            return businessResult;
        }

		/// <summary>
		/// Builds one text line per subscribed farm group for a specification, and returns the
		/// number of lines through ampSubscribersCount.
		/// </summary>
		public static BusinessResult<string> GetAMPSubscribers(Guid specificationId, out int ampSubscribersCount)
		{
			// The out parameter must be assigned before any return, so the count starts at 0 and
			// stays 0 when no row is read.
			ampSubscribersCount = 0;
            BusinessResult<string> businessResult = new BusinessResult<string>();
            List<string> csvList = new List<string>();

            // This session is opened without a ConnectBase, and the query below has no DomainId
            // filter, unlike the other methods.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // Farm groups linked to the specification are joined to their labor entries of
                // kind 1, and then to thirds that have a UserId. ROW_NUMBER, partitioned by farm
                // group name, keeps one row per name. Under SQL Server's default null handling, a
                // missing Name or FirstName makes the whole combined name null. Rows with a
                // combined name sort before those without, then alphabetically. Example: the
                // labors "Smith Ann" and "Jones Bob" under farm group North keep "Jones Bob". Two
                // farm groups with the same name also fall into a single partition.
                string sqlQuery = @"SELECT a.FarmGroupName, a.ThirdName, a.MobilePhone
                                FROM (
	                                SELECT F.Name as FarmGroupName, (T.Name + ' ' + T.FirstName) as ThirdName, MobilePhone, ROW_NUMBER() OVER (PARTITION BY F.Name ORDER BY F.Name, 
									CASE WHEN T.Name + ' ' + T.FirstName IS NOT NULL THEN 1 ELSE 0 END DESC,  T.Name + ' ' + T.FirstName ASC) 
									AS RowNum
	                                FROM PV.FarmGroupCollabPlatform CP
	                                INNER JOIN PV.FarmGroup F ON (F.Id = CP.FarmGroupId AND F.DomainId = CP.DomainId)
	                                LEFT OUTER JOIN PV.FarmLabor L ON ((F.Id = L.FarmGroupId AND F.DomainId = L.DomainId) AND L.FarmLaborKindId = 1)
	                                LEFT OUTER JOIN PV.Third T ON  ((T.Id = L.FarmLaborId AND T.DomainId = L.DomainId) AND T.UserId IS NOT NULL)
	                                WHERE CP.SpecificationId = @SpecificationId) a
                                WHERE a.RowNum = 1";

                using (var sqlCommand = session.CreateSqlCommand(sqlQuery))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SpecificationId", specificationId));
                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
							// Each line starts with the farm group name and appends " - name" and
							// " - phone" only when each value is non-empty. For example, North
							// with phone 0600 but no name gives "North - 0600".
							StringBuilder stringBuilder = new StringBuilder();
							stringBuilder.Append(reader.GetStringValue("FarmGroupName"));
							string mobilePhone = reader.GetStringValue("MobilePhone");
							if (!string.IsNullOrEmpty(reader.GetStringValue("ThirdName")))
							{
								stringBuilder.Append(" - ");
								stringBuilder.Append(reader.GetStringValue("ThirdName"));
							}
							if (!string.IsNullOrEmpty(mobilePhone))
							{
								stringBuilder.Append(" - ");
								stringBuilder.Append(reader.GetStringValue("MobilePhone"));
							}

							csvList.Add(stringBuilder.ToString());
                            // The count rises once per line added, so it always equals
                            // csvList.Count.
                            ampSubscribersCount++;
						}

                        // Lines are joined with "\n" and no trailing separator. With no rows the
                        // value is an empty string.
                        businessResult.Value = String.Join("\n", csvList);
                    }
                }
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }
        public static BusinessResult<List<Guid>> LoadFromSpecification(Guid specificationId, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(specificationId, "specificationId");
            BusinessResult<List<Guid>> businessResult = new BusinessResult<List<Guid>>();
            // Value starts as an empty list, so a specification with no links returns an empty
            // list rather than null.
            businessResult.Value = new List<Guid>();

            string query = @"SELECT FarmGroupId
                            FROM PV.FarmGroupCollabPlatform
                            WHERE SpecificationId = @SpecificationId
                            AND DomainId = @DomainId";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
            {
                using (var sqlCommand = session.CreateSqlCommand(query))
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@SpecificationId", specificationId));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (var reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // One farm group id is added per link row, in the order the reader
                            // returns them. The query has no ORDER BY.
                            businessResult.Value.Add(reader.GetGuidValue("FarmGroupId"));
                        }
                    }
                }

                // As in the other methods, Complete is skipped if reading reported a failure, but
                // the ids collected so far stay in Value.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
            return businessResult;
        }
	}
}
