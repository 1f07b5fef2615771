/*
 * Reads lookup lists (computed rights, motivations, animal category kinds and livestock kinds)
 * from SQL Server, and forwards the botanical species and animal category loads to other loaders.
 * Most loaders follow one pattern. They check the filter fields that the chosen LoadingLevel
 * needs, build the SQL text by appending clauses, and bind exactly the parameters those clauses
 * name. They then map each row into a lookup collection. A SqlException is handed to a typed
 * exception handler that writes into the BusinessResult out parameter, and the method then returns
 * null. Motivations can also be narrowed by functional rights once the connection is closed.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Common.List.AnimalCategory;
using System.Runtime.CompilerServices;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.List.Motivation;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// Loads Lookup objects (id kind of light objects)
    /// </summary>
    public partial class LoadListService : ServiceBase, ILoadListService
    {

        /// <summary>
        /// Loads the computed rights.
        /// </summary>
        /// <param name="lookupComputedRightFilter">The lookup computed right filter.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns></returns>
        public LookupComputedRightCollection? LoadComputedRights(LookupComputedRightFilter lookupComputedRightFilter, out BusinessResult businessResult)
        {

            #region Parameters
            // The filter and its LoadingLevel are checked first because every branch below reads
            // LoadingLevel.
            ParameterHelper.CheckNullParameter(lookupComputedRightFilter, nameof(lookupComputedRightFilter));
            ParameterHelper.CheckNullParameter(lookupComputedRightFilter.LoadingLevel, nameof(lookupComputedRightFilter.LoadingLevel));

            // Only the input the chosen level uses is checked: IdsToLoad for LoadByIds,
            // FilterValue for LoadByFilter. Any other level needs neither and loads every computed
            // right of the domain.
            if (lookupComputedRightFilter.LoadingLevel == LoadingLevel.LoadByIds)
            {
                ParameterHelper.CheckNullParameter(lookupComputedRightFilter.IdsToLoad, "computedRightIds");
            }
            else if (lookupComputedRightFilter.LoadingLevel == LoadingLevel.LoadByFilter)
            {
                ParameterHelper.CheckNullParameter(lookupComputedRightFilter.FilterValue, nameof(lookupComputedRightFilter.FilterValue));
            }
            #endregion Parameters

            string sqlQuery;
            SqlCommand sqlCommand;
            SqlDataReader dataReader;

            LookupComputedRightCollection? lookupComputedRights = null;
            LookupComputedRight lookupComputedRight;
            // Holds the Id of the last row that produced a lookup; it starts at 0, so the first
            // row with a nonzero Id always starts a new entry.
            int computedRightId = 0;
            int currentComputedRightId = 0;

            businessResult = new BusinessResult();
            using Connect connect = new Connect();
            connect.Open();

            // The LEFT OUTER JOIN yields one row per matching document, or a single row with a
            // null DocumentKindId when none match. A computed right can therefore appear on
            // several rows.
            sqlQuery = @"SELECT PV_System.ComputedRight.Id, PV_System.ComputedRight.Label, PV.Document.DocumentKindId
									FROM PV_System.ComputedRight
									LEFT OUTER JOIN PV.Document ON (PV.Document.ComputedRightId = PV_System.ComputedRight.Id  AND PV.Document.DomainId = PV_System.ComputedRight.DomainId)
									WHERE PV_System.ComputedRight.DomainId = @DomainId ";

            if (lookupComputedRightFilter.LoadingLevel == LoadingLevel.LoadByIds)
            {
                sqlQuery += " AND PV_System.ComputedRight.Id IN (Select id From @Ids) ";
            }

            if (lookupComputedRightFilter.LoadingLevel == LoadingLevel.LoadByFilter)
            {
                // The compared expression comes from SqlQueryService.GetFilterResourceString and
                // is concatenated into the SQL text, while the searched value is bound separately
                // as @FilterValue.
                sqlQuery += " AND " + SqlQueryService.GetFilterResourceString() + " like @FilterValue ";
            }

            // Ordering by Id keeps duplicate rows from the join adjacent, which the grouping test
            // in the read loop relies on.
            sqlQuery += " ORDER BY PV_System.ComputedRight.Id;";

            try
            {
                using (sqlCommand = connect.CreateSqlCommand(sqlQuery))
                {
                    // GetLanlavikDomain assigns its own result to businessResult, replacing the
                    // instance created before the connection was opened.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out businessResult)));
                    if (lookupComputedRightFilter.LoadingLevel == LoadingLevel.LoadByIds)
                    {
                        // Ids are sent as an int table-valued parameter that matches the subquery
                        // on @Ids.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@Ids", lookupComputedRightFilter.IdsToLoad!));
                    }

                    if (lookupComputedRightFilter.LoadingLevel == LoadingLevel.LoadByFilter)
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupComputedRightFilter.FilterValue!));
                    }

                    using (dataReader = sqlCommand.ExecuteReader())
                    {
                        // The collection is created only once the reader opens, so a SqlException
                        // from ExecuteReader leads to the null return in the catch block.
                        lookupComputedRights = new LookupComputedRightCollection();

                        while (dataReader.Read())
                        {
                            computedRightId = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
                            // Only the first row of each Id becomes a lookup. Rows (5,A,1),
                            // (5,A,2), (7,B,null) give two entries: Id 5 with DocumentKindId 1 and
                            // Id 7 with null. The second document kind of Id 5 is dropped.
                            if (computedRightId != currentComputedRightId)
                            {
                                lookupComputedRight = new LookupComputedRight();
                                lookupComputedRight.Id = computedRightId;
                                lookupComputedRight.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Label");
                                lookupComputedRight.DocumentKindId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "DocumentKindId");
                                lookupComputedRights.Add(lookupComputedRight);
                                currentComputedRightId = computedRightId;
                            }
                        }
                    }

                }
            }
            catch (SqlException e)
            {
                // The handler writes the SQL error into businessResult, and the caller receives
                // null. Exceptions of any other type are not caught here.
                SqlDataExceptionHandler<ComputedRight> sqlDataExceptionHandler = new SqlDataExceptionHandler<ComputedRight>();
                sqlDataExceptionHandler.Analyze(e, businessResult);
                return null;
            }
            return lookupComputedRights;
        }

        /// <summary>
        /// Loads the motivations.
        /// </summary>
        /// <param name="lookupMotivationFilter">The lookup motivation filter.</param>
        /// <param name="businessResult">The mw result.</param>
        /// <returns></returns>
        public LookupMotivationCollection? LoadMotivations(LookupMotivationFilter lookupMotivationFilter, out BusinessResult businessResult)
        {
            #region Parameters
            ParameterHelper.CheckNullParameter(lookupMotivationFilter, nameof(lookupMotivationFilter));
            ParameterHelper.CheckNullParameter(lookupMotivationFilter.LoadingLevel, nameof(lookupMotivationFilter.LoadingLevel));
            // DataKinds must be present because the WHERE clause built below depends on it.
            ParameterHelper.CheckNullParameter(lookupMotivationFilter.DataKinds, nameof(lookupMotivationFilter.DataKinds));

            if (lookupMotivationFilter.LoadingLevel == LoadingLevel.LoadByIds)
            {
                ParameterHelper.CheckNullParameter(lookupMotivationFilter.IdsToLoad, "motivationIds");
            }

            if (lookupMotivationFilter.LoadingLevel == LoadingLevel.LoadByFilter)
            {
                ParameterHelper.CheckNullParameter(lookupMotivationFilter.FilterValue, nameof(lookupMotivationFilter.FilterValue));
            }
            #endregion Parameters

            string sqlQuery;
            LookupMotivationCollection? lookupMotivations = null;

            businessResult = new BusinessResult();
            using (Connect connect = new Connect())
            {
                connect.Open();

                // Id is aliased MotivationId, and the reader uses that name.
                sqlQuery = @"SELECT
								Id as MotivationId,
								Name,
								IsVisible,
								DomainId,
                                                SiexCode,
                                                FunctionnalRightId
						 FROM PV.Motivation ";

                // For LoadByIds the domain scope follows DataKinds and visibility is ignored. The
                // id condition then closes the parenthesis opened by the chosen WHERE.
                if (lookupMotivationFilter.LoadingLevel == LoadingLevel.LoadByIds)
                {
                    if (lookupMotivationFilter.DataKinds == DataKinds.Referential)
                    {
                        sqlQuery += " WHERE (DomainId = @LanlavikDomainId ";
                    }
                    else if (lookupMotivationFilter.DataKinds == DataKinds.Specific)
                    {
                        sqlQuery += " WHERE (DomainId = @DomainId ";
                    }
                    else if (lookupMotivationFilter.DataKinds == DataKinds.Both)
                    {
                        // With Both, the text becomes WHERE ((DomainId = @DomainId OR DomainId =
                        // @LanlavikDomainId) AND PV.Motivation.Id in (SELECT Id FROM @Ids)).
                        sqlQuery += " WHERE ((DomainId = @DomainId OR DomainId = @LanlavikDomainId) ";
                    }

                    sqlQuery += " AND PV.Motivation.Id in (SELECT Id FROM @Ids))";
                }
                else
                {
                    // Every level other than LoadByIds keeps only visible motivations. Specific
                    // and Both both start from @DomainId here, so Both adds referential rows only
                    // in the LoadByFilter branch below.
                    if (lookupMotivationFilter.DataKinds == DataKinds.Referential)
                    {
                        sqlQuery += " WHERE (DomainId = @LanlavikDomainId ";
                    }
                    else
                    {
                        sqlQuery += " WHERE (DomainId = @DomainId ";
                    }

                    sqlQuery += "AND PV.Motivation.IsVisible = 1)";

                    if (lookupMotivationFilter.LoadingLevel == LoadingLevel.LoadByFilter)
                    {
                        if (lookupMotivationFilter.DataKinds == DataKinds.Both)
                        {
                            // The extra opening parenthesis groups the domain clause with the
                            // referential OR branch, giving WHERE ((DomainId = @DomainId AND
                            // IsVisible = 1) OR (DomainId = @LanlavikDomainId AND Id NOT IN
                            // (...))).
                            sqlQuery = sqlQuery.Replace(" WHERE (", " WHERE ((");
                            // A referential motivation is left out when a motivation of the
                            // current domain names it in ReferentialMotivationId. This branch does
                            // not test IsVisible.
                            sqlQuery += @" OR (PV.Motivation.DomainId = @LanlavikDomainId 
											AND PV.Motivation.Id NOT IN (
												SELECT PV.Motivation.ReferentialMotivationId 
												FROM PV.Motivation 
												WHERE DomainId = @DomainId And ReferentialMotivationId IS NOT NULL)
											))";
                        }

                        // This condition is appended after the closed domain group, so it applies
                        // to the domain's and the referential motivations alike.
                        sqlQuery += " AND PV.Motivation.Name LIKE @FilterValue ";

                        // The collation text from GetCollate is appended directly after the LIKE
                        // condition.
                        sqlQuery += SqlQueryService.GetCollate();
                    }

                }
                // Every branch ends with ORDER BY Name, so the collection comes back sorted by
                // name.
                sqlQuery += " ORDER BY Name;";

                try
                {
                    using (SqlCommand sqlCommand = connect.CreateSqlCommand(sqlQuery))
                    {
                        // Clearing the parameters makes the bound set match only the additions
                        // below.
                        sqlCommand.Parameters.Clear();
                        // @DomainId is always bound, even when the query text only uses
                        // @LanlavikDomainId.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
                        // The referential domain parameter is added whenever DataKinds carries the
                        // Referential bit. Every branch whose text uses @LanlavikDomainId must
                        // therefore set that bit.
                        if ((lookupMotivationFilter.DataKinds & DataKinds.Referential) == DataKinds.Referential)
                        {
                            sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        }
                        if (lookupMotivationFilter.LoadingLevel == LoadingLevel.LoadByIds)
                        {
                            // Motivation ids are bound as a Guid table, unlike the int ids used
                            // for the other lookups.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupMotivationFilter.IdsToLoad!));
                        }

                        if (lookupMotivationFilter.LoadingLevel == LoadingLevel.LoadByFilter)
                        {
                            // FilterValue is turned into the @FilterValue parameter by
                            // CreateStartsWithStringParameter.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupMotivationFilter.FilterValue!));
                        }

                        using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                        {
                            lookupMotivations = new LookupMotivationCollection();
                            while (dataReader.Read())
                            {
                                LookupMotivation lookupMotivation = new LookupMotivation();

                                lookupMotivation.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "MotivationId");
                                lookupMotivation.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name")!;
                                // IsVisible is read as a small integer rather than a bool.
                                lookupMotivation.IsVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsVisible");
                                // A motivation counts as referential when its DomainId equals the
                                // Lanlavik domain. Each row's call reassigns businessResult, so
                                // after at least one row the returned result is the one from the
                                // last call.
                                lookupMotivation.IsReferential = (short)(SqlQueryService.GetIntFromDataReader(dataReader, "DomainId") == PVContextService.GetLanlavikDomain(out businessResult) ? 1 : 0);
                                lookupMotivation.SiexCode = SqlQueryService.GetStringFromDataReader(dataReader, "SiexCode");
                                lookupMotivation.FunctionnalRightId = SqlQueryService.GetNullableIntFromDataReader(dataReader, "FunctionnalRightId");
                                lookupMotivations.Add(lookupMotivation);
                            }
                        }
                    }
                }
                catch (SqlException e)
                {
                    // The motivation-specific handler records the SQL error, and the method
                    // returns null without applying rights.
                    SqlDataExceptionHandlerMotivation sqlDataExceptionHandler = new SqlDataExceptionHandlerMotivation();
                    sqlDataExceptionHandler.Analyze(e, businessResult);
                    return null;
                }
            }

            // Rights filtering runs after the connection block has closed, and only when
            // ApplyRights is set. It works from each item's FunctionnalRightId and the functions
            // that ComputeRightDalService.GetFunctions returns, and that call is given the same
            // businessResult.
            if (lookupMotivationFilter.ApplyRights)
            {
                RightRuleService.FilterEntities(lookupMotivations, item => item.FunctionnalRightId, ComputeRightDalService.GetFunctions(businessResult: businessResult));
            }

            return lookupMotivations;
        }

        /// <summary>
        /// Loads the botanical species from botanical species identifier.
        /// </summary>
        /// <param name="botanicalSpeciesFilter">The lookup botanical species filter.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns></returns>
        public BotanicalSpecies? LoadBotanicalSpeciesFromBotanicalSpeciesId(BotanicalSpeciesFilter botanicalSpeciesFilter, Connect connect, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            // The caller's connection is passed straight to the DAL service. This method neither
            // opens nor disposes it, so the caller owns its lifetime.
            BusinessResult<BotanicalSpeciesCollection> loadingResult = (new BotanicalSpeciesDalService()).LoadBotanicalSpecies(botanicalSpeciesFilter, connect);
            // Merging copies the loading outcome into the fresh result, and a failed load returns
            // null.
            businessResult.Merge(loadingResult);
            if (!businessResult.IsSuccess)
            {
                return null;
            }
            // On success the first species is returned, or null when the collection is empty.
            return loadingResult.Value!.FirstOrDefault();
        }

        /// <summary>
        /// Loads the animal category kinds.
        /// </summary>
        /// <param name="lookupAnimalCategoryKindFilter">The lookup animal category kind filter.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns></returns>
        public LookupAnimalCategoryKindCollection LoadAnimalCategoryKinds(LookupAnimalCategoryKindFilter lookupAnimalCategoryKindFilter, out BusinessResult businessResult)
        {
            #region Parameters
            ParameterHelper.CheckNullParameter(lookupAnimalCategoryKindFilter, nameof(lookupAnimalCategoryKindFilter));
            // Only IdsToLoad is validated because this loader has no LoadByFilter branch. Every
            // other level loads all kinds of the bound domain.
            if (lookupAnimalCategoryKindFilter.LoadingLevel == LoadingLevel.LoadByIds)
            {
                ParameterHelper.CheckNullParameter(lookupAnimalCategoryKindFilter.IdsToLoad, "idsToLoad");
            }
            #endregion

            businessResult = new BusinessResult();
            LookupAnimalCategoryKindCollection? lookupAnimalCategoryKind = null;
            LookupAnimalCategoryKind _lookupAnimalCategoryKind;
            string sqlQuery;
            try
            {
                using Connect connect = new Connect();
                connect.Open();

                // The Name column is produced by GetResourceString from NameResourceId. The INNER
                // JOIN drops any kind whose ImageId has no matching PV.Image row.
                sqlQuery = @"     SELECT  PV_System.AnimalCategoryKind.Id,
									    " + SqlQueryService.GetResourceString("PV_System.AnimalCategoryKind.NameResourceId", "Name") + @"  
											    , PV.Image.ResourceId
								FROM PV_System.AnimalCategoryKind
									INNER JOIN PV.Image
									ON PV.Image.Id = PV_System.AnimalCategoryKind.ImageId
								WHERE PV_System.AnimalCategoryKind.DomainId = @DomainId";
                if (lookupAnimalCategoryKindFilter.LoadingLevel == LoadingLevel.LoadByIds)
                {
                    sqlQuery += @" AND PV_System.AnimalCategoryKind.Id IN (SELECT Id FROM @Ids)";
                }
                using (SqlCommand sqlCommand = connect.CreateSqlCommand(sqlQuery))
                {
                    sqlCommand.Parameters.Clear();
                    // The query's @DomainId is supplied by CreateLanlavikDomainIdParameter called
                    // without a name, not by CreateDomainIdParameter as in LoadMotivations.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    if (lookupAnimalCategoryKindFilter.LoadingLevel == LoadingLevel.LoadByIds)
                    {
                        // Ids are bound as an int table matching the @Ids subquery.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@Ids", lookupAnimalCategoryKindFilter.IdsToLoad!));
                    }
                    using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                    {
                        lookupAnimalCategoryKind = new LookupAnimalCategoryKindCollection();
                        while (dataReader.Read())
                        {
                            _lookupAnimalCategoryKind = new LookupAnimalCategoryKind()
                            {
                                Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id"),
                                Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name")!,
                                ImageResourceId = SqlQueryService.GetStringFromDataReader(dataReader, "ResourceId")!,
                            };
                            lookupAnimalCategoryKind.Add(_lookupAnimalCategoryKind);
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                SqlDataExceptionHandlerAnimalCategory sqlDataExceptionHandler = new SqlDataExceptionHandlerAnimalCategory();
                sqlDataExceptionHandler.Analyze(e, businessResult);
                // After the handler records the error, the caller receives null.
                return null;
            }
            // Sorting happens in memory by Name, and the result is wrapped in a new collection.
            // Kinds named "Sheep", "Cattle" come back as "Cattle", "Sheep".
            return new LookupAnimalCategoryKindCollection(lookupAnimalCategoryKind!.OrderBy(item => item.Name));
        }

        /// <summary>
        /// Loads the livestock kind.
        /// </summary>
        /// <param name="lookupLivestockKindFilter">The LookupLivestockKind filter.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns></returns>
        public LookupLivestockKindCollection LoadLivestockKinds(LookupLivestockKindFilter lookupLivestockKindFilter, out BusinessResult businessResult)
        {
            #region Parameters
            ParameterHelper.CheckNullParameter(lookupLivestockKindFilter, nameof(lookupLivestockKindFilter));
            if (lookupLivestockKindFilter.LoadingLevel == LoadingLevel.LoadByIds)
            {
                // As with animal category kinds, only LoadByIds needs input. Every other level
                // loads every livestock kind of the domain.
                ParameterHelper.CheckNullParameter(lookupLivestockKindFilter.IdsToLoad, "idsToLoad");
            }
            #endregion

            businessResult = new BusinessResult();
            LookupLivestockKindCollection? lookupLivestockKind = null;
            LookupLivestockKind _lookupLivestockKind;
            string sqlQuery;
            try
            {
                using Connect connect = new Connect();
                connect.Open();

                // There is no image join here, so every livestock kind of the domain can be
                // returned, with Name built by GetResourceString.
                sqlQuery = @"  SELECT  PV_System.LivestockKind.Id,
											" + SqlQueryService.GetResourceString("PV_System.LivestockKind.NameResourceId", "Name") + @" 
									FROM PV_System.LivestockKind
									WHERE PV_System.LivestockKind.DomainId = @DomainId";
                if (lookupLivestockKindFilter.LoadingLevel == LoadingLevel.LoadByIds)
                {
                    sqlQuery += " AND PV_System.LivestockKind.Id IN (SELECT Id FROM @Ids)";
                }
                using (SqlCommand sqlCommand = connect.CreateSqlCommand(sqlQuery))
                {
                    sqlCommand.Parameters.Clear();
                    // @DomainId is bound the same way as for animal category kinds.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    if (lookupLivestockKindFilter.LoadingLevel == LoadingLevel.LoadByIds)
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@Ids", lookupLivestockKindFilter.IdsToLoad!));
                    }
                    using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                    {
                        lookupLivestockKind = new LookupLivestockKindCollection();
                        while (dataReader.Read())
                        {
                            _lookupLivestockKind = new LookupLivestockKind()
                            {
                                Id = SqlQueryService.GetIntFromDataReader(dataReader, "Id"),
                                Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name")!,
                            };
                            lookupLivestockKind.Add(_lookupLivestockKind);
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                // SQL errors go to the same animal category handler used by
                // LoadAnimalCategoryKinds.
                SqlDataExceptionHandlerAnimalCategory sqlDataExceptionHandler = new SqlDataExceptionHandlerAnimalCategory();
                sqlDataExceptionHandler.Analyze(e, businessResult);
                return null;
            }
            // The rows are sorted by Name in memory and returned in a new collection.
            return new LookupLivestockKindCollection(lookupLivestockKind!.OrderBy(item => item.Name));
        }

        /// <summary>
        /// Loads the animal category lookup.
        /// When IldsToLoad is set (with null or not), filters are ignored.
        /// </summary>
        /// <param name="lookupAnimalCategoryFilter">The lookup animal category filter.</param>
        /// <param name="businessResult">the busines result.</param>
        /// <returns></returns>
        public LookupAnimalCategoryCollection LoadAnimalCategories(LookupAnimalCategoryFilter lookupAnimalCategoryFilter, out BusinessResult businessResult)
        {
            // Forwards to the three-argument overload with null as its second argument, and the
            // out result comes from that call.
            return LoadAnimalCategories(lookupAnimalCategoryFilter, null, out businessResult);
        }
    }
}
