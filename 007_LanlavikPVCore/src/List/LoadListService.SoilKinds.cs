/*
 * Loads lookup lists (soil kinds, EDI soil kinds, target kinds, targets and map-label variables)
 * from SQL Server for one partial part of the list service. Each loader builds its SQL text by
 * concatenating fixed fragments chosen by the filter. It opens a Connect, binds parameters whose
 * names must match the placeholders it added, and maps each reader row into a lookup object. On
 * SqlException a type-specific handler records the error in businessResult and the method returns
 * null, so null means failure while an empty collection means no rows. GetLoadSoilKindsQuery only
 * returns text, so its caller must supply every parameter the chosen fragments reference.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.Map;
using Microsoft.Data.SqlClient;
using LookupEDISoilKind = Lanlavik.PV.Common.List.SoilKind.LookupEDISoilKind;
using EDISoilKindCollection = Lanlavik.PV.Common.List.SoilKind.LookupEDISoilKindCollection;
using LookupEDISoilKindFilter = Lanlavik.PV.Common.List.SoilKind.LookupEDISoilKindFilter;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// Provide method to load object for list
    /// </summary>
    public partial class LoadListService : ServiceBase, ILoadListService, IServiceBase
    {
        #region Soils kind

        /// <summary>
        /// get load query for soil kind
        /// </summary>
        /// <param name="lookupSoilKindFilter">Category filter</param>
        /// <returns></returns>
        static string GetLoadSoilKindsQuery(LookupSoilKindFilter lookupSoilKindFilter)
        {
            // Id and Code are always selected. The remaining columns are appended only when the Id
            // bit is absent from SoilKindInfoLevel. For example, a level containing Id yields a
            // two-column result.
            string query =
                @"  SELECT  PV.SoilKind.Id,
														PV.SoilKind.Code "
                 ;
            //We set all the fields only if the user ask for it
            if ((lookupSoilKindFilter.SoilKindInfoLevel & SoilKindInfoLevel.Id) != SoilKindInfoLevel.Id)
            {
                // AspectId and EDISoilKindName come from tables joined only under the identical
                // test below, so both conditions must stay the same or SQL Server rejects the
                // unknown column references.
                query +=
                         @" , 
														PV.SoilKind.Name,
														PV.SoilKind.EDISoilKindId, 
														PV.SoilKind.IsVisible,
														PV.SoilKind.DomainId,
														PV.SoilKind_Aspect.AspectId,
                                                        PV_System.EDISoilKind.Name AS EDISoilKindName"
                         ;
            }

            query +=
                     " FROM PV.SoilKind ";

            // The INNER JOIN drops every soil kind that has no SoilKind_Aspect row for @DomainId
            // from the full-detail result. The LEFT JOIN keeps soil kinds without an EDI match,
            // leaving EDISoilKindName NULL.
            if ((lookupSoilKindFilter.SoilKindInfoLevel & SoilKindInfoLevel.Id) != SoilKindInfoLevel.Id)
            {
                query +=
                    @" INNER JOIN PV.SoilKind_Aspect On PV.SoilKind_Aspect.SoilKindId = PV.SoilKind.Id and (PV.SoilKind_Aspect.DomainId = @DomainId) 
                                            LEFT OUTER JOIN PV_System.EDISoilKind ON PV_System.EDISoilKind.Id = PV.SoilKind.EDISoilKindId AND PV_System.EDISoilKind.DomainId = PV.SoilKind.DomainId ";
            }

            // This join is needed both by the CityId clause, which reads
            // RegionLevel2_SoilKind.RegionLevel2LocationId, and by the RegionLevel2 join. Because
            // it is a LEFT JOIN, a soil kind linked to several regions appears once per link.
            if (lookupSoilKindFilter.CityId != null || lookupSoilKindFilter.RegionLevel2Code != null)
            {
                query += @" LEFT OUTER JOIN PV.RegionLevel2_SoilKind ON (PV.SoilKind.Id = PV.RegionLevel2_SoilKind.SoilKindId AND PV.SoilKind.DomainId = PV.RegionLevel2_SoilKind.DomainId)";
            }

            if (lookupSoilKindFilter.RegionLevel2Code != null)
            {
                // RegionLevel2 is joined only to compare its Code below. Rows whose link finds no
                // region have a NULL Code, so that comparison filters them out.
                query += @" LEFT OUTER JOIN PV.RegionLevel2 ON (PV.RegionLevel2.LocationId = PV.RegionLevel2_SoilKind.RegionLevel2LocationId AND PV.RegionLevel2.DomainId = PV.RegionLevel2_SoilKind.DomainId)";
            }

            //Filter on loading level
            if (lookupSoilKindFilter.DataKinds == DataKinds.WithCoopDefinition)
            {
                // WithCoopDefinition returns rows of both the current and the Lanlavik domain, so
                // the caller must also bind @LanlavikDomainId. Any other DataKinds value keeps
                // only @DomainId rows.
                query +=
                @" WHERE (PV.SoilKind.DomainId = @DomainId OR PV.SoilKind.DomainId = @LanlavikDomainId)";
            }
            else
            {
                query += @" WHERE (PV.SoilKind.DomainId = @DomainId)";
            }

            if (lookupSoilKindFilter.LoadingLevel == LoadingLevel.IdArray)
            {
                // IdArray needs a table-valued parameter named @Ids with an Id column.
                query += " AND PV.SoilKind.Id in (SELECT Id FROM @Ids)";
            }
            if (lookupSoilKindFilter.LoadingLevel == LoadingLevel.FilterValue)
            {
                // The collation clause from GetCollate is appended directly after the LIKE so it
                // governs this comparison. @FilterValue must be bound by the caller.
                query += " AND PV.SoilKind.Name LIKE @FilterValue ";
                query += SqlQueryService.GetCollate();
            }

            if (lookupSoilKindFilter.CityId != null)
            {
                // A soil kind passes when @CityId is among the city ids of the region on its
                // joined link row. It also passes when it has no RegionLevel2_SoilKind link in
                // either domain, so unlinked soil kinds are offered for every city. This clause
                // references @LanlavikDomainId, so the caller must bind it even without
                // WithCoopDefinition.
                query += @" AND (   (@CityId IN (  
																									SELECT Id 
																									FROM PV.City 
																									WHERE PV.City.DomainId = @DomainId
																									AND PV.City.RegionLevel2LocationId = PV.RegionLevel2_SoilKind.RegionLevel2LocationId
																									UNION
																									SELECT Id
																									FROM PV.City
																									WHERE PV.City.DomainId = @DomainId
																									AND PV.City.NationalCityId = @CityId
																									AND PV.City.RegionLevel2LocationId = PV.RegionLevel2_SoilKind.RegionLevel2LocationId
																									)
																					)
																				OR (PV.SoilKind.Id NOT IN   (   
																																												SELECT PV.RegionLevel2_SoilKind.SoilKindId 
																																												FROM PV.RegionLevel2_SoilKind
																																												WHERE PV.RegionLevel2_SoilKind.DomainId IN (@DomainId, @LanlavikDomainId)
																																											) 
																						) 
																)";
            }

            if (lookupSoilKindFilter.RegionLevel2Code != null)
            {
                // Only rows whose joined region has exactly this code remain. @RegionLevel2Code
                // must be bound whenever RegionLevel2Code is set.
                query += @" AND @RegionLevel2Code = PV.RegionLevel2.Code ";
            }
            // The statement is closed here and returned unexecuted. @DomainId is always required,
            // plus whichever of @LanlavikDomainId, @Ids, @FilterValue, @CityId and
            // @RegionLevel2Code the fragments above introduced.
            query += ";";
            return query;
        }

        #endregion

        #region EDISoilKind

        /// <summary>
        /// Load edi soil kinds
        /// </summary>
        /// <param name="lookupEDISoilKindFilter">Filters to determine edi soil kind</param>
        /// <param name="businessResult">Business errors</param>
        /// <returns>List of <see cref="EDISoilKindCollection"/></returns>
        public EDISoilKindCollection LoadEDISoilKinds(LookupEDISoilKindFilter lookupEDISoilKindFilter, out BusinessResult businessResult)
        {
            // This stays null unless the reader is opened, so a SqlException path returns null
            // rather than a partial list.
            EDISoilKindCollection collection = null;
            // Each call gets a fresh result object, which the exception handler fills if the query
            // fails.
            businessResult = new BusinessResult();
            ParameterHelper.CheckNullParameter(lookupEDISoilKindFilter, "lookupCropFilter");
            ParameterHelper.CheckNullParameter(lookupEDISoilKindFilter.LoadingLevel, "loadingLevel");
            ParameterHelper.CheckNullParameter(lookupEDISoilKindFilter.DataKinds, "dataKinds");

            // These conditional checks mirror the clauses added below: IdArray reads IdsToLoad and
            // FilterValue reads FilterValue.
            if (lookupEDISoilKindFilter.LoadingLevel == LoadingLevel.IdArray)
                ParameterHelper.CheckNullParameter(lookupEDISoilKindFilter.IdsToLoad, "IdsToLoad");
            if (lookupEDISoilKindFilter.LoadingLevel == LoadingLevel.FilterValue)
                ParameterHelper.CheckNullParameter(lookupEDISoilKindFilter.FilterValue, "FilterValue");

            using (Connect dbConnect = new Connect())
            {
                dbConnect.Open();

                // The query has a single @DomainId placeholder. Which domain value fills it is
                // decided by DataKinds when parameters are bound.
                string query = @" SELECT  Id,
													Name,
													Code
									FROM PV_System.EDISoilKind
									WHERE DomainId = @DomainId";

                if (lookupEDISoilKindFilter.LoadingLevel == LoadingLevel.IdArray)
                {
                    // IdsToLoad is bound further down as an int table parameter under this same
                    // name.
                    query += " AND Id in (SELECT Id FROM @IdsToLoad)";
                }

                if (lookupEDISoilKindFilter.LoadingLevel == LoadingLevel.FilterValue)
                {
                    // GetCollate appends the collation for this LIKE comparison, the same way the
                    // soil kind query does.
                    query += " AND Name LIKE @FilterValue ";
                    query += SqlQueryService.GetCollate();
                }

                query += " ;";

                try
                {
                    using (SqlCommand thisCommand = dbConnect.CreateSqlCommand(query))
                    {
                        // Clearing first guarantees the command carries only the parameters added
                        // in the following steps.
                        thisCommand.Parameters.Clear();
                        // OnlyCoopDefinition binds the parameter built by
                        // CreateLanlavikDomainIdParameter. OnlyUserDefinition and
                        // WithCoopDefinition both bind the current domain, so WithCoopDefinition
                        // does not widen this query to a second domain.
                        if (lookupEDISoilKindFilter.DataKinds == DataKinds.OnlyCoopDefinition)
                        {
                            thisCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                        }
                        else
                        {
                            thisCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        }

                        if (lookupEDISoilKindFilter.LoadingLevel == LoadingLevel.IdArray)
                        {
                            // The condition matches the one that added "@IdsToLoad" to the text,
                            // so the placeholder and its value always come together.
                            thisCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@IdsToLoad", lookupEDISoilKindFilter.IdsToLoad));
                        }

                        if (lookupEDISoilKindFilter.LoadingLevel == LoadingLevel.FilterValue)
                        {
                            // The LIKE pattern is built from FilterValue by
                            // CreateStartsWithStringParameter. It pairs with the "Name LIKE
                            // @FilterValue" clause added under the same condition.
                            thisCommand.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupEDISoilKindFilter.FilterValue));
                        }

                        using (SqlDataReader thisReader = thisCommand.ExecuteReader())
                        {
                            // The collection is created before the first Read, so a query with no
                            // matching rows returns an empty collection rather than null.
                            collection = new EDISoilKindCollection();
                            LookupEDISoilKind lookupEDISoilKind;
                            while (thisReader.Read())
                            {
                                lookupEDISoilKind = new LookupEDISoilKind();
                                // Column names here must match the names selected in the query
                                // text above.
                                lookupEDISoilKind.Id = SqlQueryService.GetIntFromDataReader(thisReader, "Id");
                                lookupEDISoilKind.Name = SqlQueryService.GetStringFromDataReader(thisReader, "Name");
                                lookupEDISoilKind.Code = SqlQueryService.GetStringFromDataReader(thisReader, "Code");
                                collection.Add(lookupEDISoilKind);
                            }
                        }
                    }
                }
                catch (SqlException sqle)
                {
                    // A handler typed on SoilKind turns the SqlException into entries in
                    // businessResult. The using block still disposes the connection on this early
                    // return.
                    SqlDataExceptionHandler<Common.List.SoilKind.SoilKind> exceptionHandlerSoilKind = new SqlDataExceptionHandler<Common.List.SoilKind.SoilKind>();
                    exceptionHandlerSoilKind.Analyze(sqle, businessResult);
                    return null;
                }
            }

            return collection;
        }

        #endregion

        /// <summary>
        /// load target kind list
        /// </summary>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public LookupTargetKindCollection LoadTargetKinds(out BusinessResult businessResult)
        {
            LookupTargetKindCollection lookupTargetKindCollection = null;
            businessResult = new BusinessResult();

            using (Connect dbConnect = new Connect())
            {
                dbConnect.Open();

                // Only target kinds of the one domain bound to @DomainId are returned.
                string query = "SELECT Id, Name FROM PV_System.TargetKind WHERE DomainId = @DomainId;";

                try
                {
                    using (SqlCommand thisCommand = dbConnect.CreateSqlCommand(query))
                    {
                        thisCommand.Parameters.Clear();
                        // @DomainId is bound to the Lanlavik domain, not the current one. The out
                        // argument also replaces the businessResult created above with the one
                        // produced by GetLanlavikDomain.
                        thisCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out businessResult)));

                        using (SqlDataReader thisReader = thisCommand.ExecuteReader())
                        {
                            // An empty table yields an empty collection; null is returned only
                            // from the SqlException path.
                            lookupTargetKindCollection = new LookupTargetKindCollection();

                            while (thisReader.Read())
                            {
                                LookupTargetKind lookupTargetKind = new LookupTargetKind
                                {
                                    Id = SqlQueryService.GetIntFromDataReader(thisReader, "Id"),
                                    Name = SqlQueryService.GetStringFromDataReader(thisReader, "Name")
                                };
                                lookupTargetKindCollection.Add(lookupTargetKind);
                            }
                        }
                    }
                }
                catch (SqlException sqlEx)
                {
                    // The target-specific handler records the error in businessResult, which at
                    // this point is the object returned by GetLanlavikDomain.
                    SqlDataExceptionHandlerTarget exceptionHandlerTarget = new SqlDataExceptionHandlerTarget();
                    exceptionHandlerTarget.Analyze(sqlEx, businessResult);
                    return null;
                }
            }

            return lookupTargetKindCollection;
        }

        /// <summary>
        /// load target list
        /// </summary>
        /// <param name="lookupTargetFilter">Contain information to find target</param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public LookupTargetCollection LoadTargets(LookupTargetFilter lookupTargetFilter, out BusinessResult businessResult)
        {
            LookupTargetCollection lookupTargetCollection = null;
            businessResult = new BusinessResult();

            // Each filter field checked here is used unconditionally below. IdsToLoad and
            // FilterValue are checked only for the LoadingLevel that reads them.
            ParameterHelper.CheckNullParameter(lookupTargetFilter, "lookupTargetFilter");
            ParameterHelper.CheckNullParameter(lookupTargetFilter.LoadingLevel, "LoadingLevel");
            ParameterHelper.CheckNullParameter(lookupTargetFilter.DataKinds, "DataKinds");
            if (lookupTargetFilter.LoadingLevel == LoadingLevel.IdArray)
            {
                ParameterHelper.CheckNullParameter(lookupTargetFilter.IdsToLoad, "Ids");

            }
            if (lookupTargetFilter.LoadingLevel == LoadingLevel.FilterValue)
            {
                ParameterHelper.CheckNullParameter(lookupTargetFilter.FilterValue, "FilterValue");
            }
            using (Connect dbConnect = new Connect())
            {
                dbConnect.Open();

                // The WHERE opens a parenthesis that exactly one branch below must close. IdArray
                // closes it after the Id test, FilterValue closes it before the name test,
                // IsVisible closes it after the visibility test, and any other level closes it
                // bare.
                string query = @"SELECT Target.Id, TargetKindId, Target.Name, IsVisible, EDICode,TargetKind.Name as TargetKindName, Target.DomainId 
																					FROM PV.Target 
																						INNER JOIN PV_System.TargetKind On TargetKind.Id = Target.TargetKindId 
																					WHERE ( Target.DomainId = @DomainId";

                //Filter on loading level
                if (lookupTargetFilter.LoadingLevel == LoadingLevel.IdArray)
                {
                    // The closing parenthesis here ends both the subquery and the WHERE group
                    // opened above.
                    query += @" AND Target.Id IN (Select id From @Ids))";
                }
                if (lookupTargetFilter.LoadingLevel == LoadingLevel.FilterValue)
                {
                    // Only prefix searches add the Lanlavik-domain branch. Other loading levels
                    // return rows of whichever single domain @DomainId is bound to, even with
                    // WithCoopDefinition.
                    if (lookupTargetFilter.DataKinds == DataKinds.WithCoopDefinition)
                    {
                        // A Lanlavik-domain target is included only if no current-domain target
                        // points to it through NationalId, so a local copy hides its referential
                        // source. For example, a local target with NationalId X excludes Lanlavik
                        // target X.
                        query += " OR (PV.Target.DomainId = @LanlavikDomainId AND PV.Target.Id NOT IN (Select PV.Target.NationalId From PV.Target where DomainId = @DomainId And PV.Target.NationalId IS NOT NULL))";
                    }
                    // This closes the domain group, so the name and visibility filters apply to
                    // rows from both domains. The result is WHERE (own OR referential) AND Name
                    // LIKE ... AND IsVisible = 1.
                    query += @") AND PV.Target.Name LIKE @FilterValue ";
                    query += SqlQueryService.GetCollate();
                    query += @" AND PV.Target.IsVisible = 1 ";
                }

                if (lookupTargetFilter.LoadingLevel == LoadingLevel.IsVisible)
                {
                    query += " AND IsVisible = 1)";
                }
                // This covers every LoadingLevel not handled above and only balances the
                // parenthesis opened in the WHERE.
                if (lookupTargetFilter.LoadingLevel != LoadingLevel.IdArray && lookupTargetFilter.LoadingLevel != LoadingLevel.FilterValue && lookupTargetFilter.LoadingLevel != LoadingLevel.IsVisible)
                {
                    query += ")";
                }
                query += ";";

                try
                {
                    using (SqlCommand thisCommand = dbConnect.CreateSqlCommand(query))
                    {
                        thisCommand.Parameters.Clear();

                        if (lookupTargetFilter.LoadingLevel == LoadingLevel.IdArray)
                        {
                            // Target ids are Guids, so a Guid table parameter is used here, unlike
                            // the int table used for EDI soil kinds.
                            thisCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupTargetFilter.IdsToLoad));
                        }

                        if (lookupTargetFilter.LoadingLevel == LoadingLevel.FilterValue)
                        {
                            thisCommand.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupTargetFilter.FilterValue));
                        }

                        // OnlyCoopDefinition binds @DomainId to the Lanlavik domain, so the query
                        // returns referential targets. OnlyUserDefinition binds the current domain
                        // instead.
                        if (lookupTargetFilter.DataKinds == DataKinds.OnlyCoopDefinition)
                        {
                            thisCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out businessResult)));
                        }

                        if (lookupTargetFilter.DataKinds == DataKinds.OnlyUserDefinition)
                        {
                            thisCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        }

                        // WithCoopDefinition needs both ids, because @LanlavikDomainId appears in
                        // the OR branch added for prefix searches.
                        if (lookupTargetFilter.DataKinds == DataKinds.WithCoopDefinition)
                        {
                            thisCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            thisCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", PVContextService.GetLanlavikDomain(out businessResult)));
                        }

                        using (SqlDataReader thisReader = thisCommand.ExecuteReader())
                        {
                            lookupTargetCollection = new LookupTargetCollection();

                            while (thisReader.Read())
                            {
                                // IsReferential is 1 when the row's DomainId equals the Lanlavik
                                // domain and 0 otherwise. For example, a row from the current
                                // domain gets 0. GetLanlavikDomain is called once per row, each
                                // call reassigning businessResult.
                                LookupTarget lookupTarget = new LookupTarget
                                {
                                    Id = SqlQueryService.GetGuidFromDataReader(thisReader, "Id"),
                                    TargetKindId = SqlQueryService.GetIntFromDataReader(thisReader, "TargetKindId"),
                                    KindName = SqlQueryService.GetStringFromDataReader(thisReader, "TargetKindName"),
                                    Name = SqlQueryService.GetStringFromDataReader(thisReader, "Name"),
                                    IsVisible = SqlQueryService.GetSmallIntFromDataReader(thisReader, "IsVisible"),
                                    EDICode = SqlQueryService.GetStringFromDataReader(thisReader, "EDICode"),
                                    IsReferential = (short)(SqlQueryService.GetIntFromDataReader(thisReader, "DomainId") == PVContextService.GetLanlavikDomain(out businessResult) ? 1 : 0),
                                };
                                lookupTargetCollection.Add(lookupTarget);
                            }
                        }
                    }
                }
                catch (SqlException sqlex)
                {
                    // The same target handler as LoadTargetKinds records the failure. Returning
                    // null discards any rows already read.
                    SqlDataExceptionHandlerTarget exceptionHandlerTarget = new SqlDataExceptionHandlerTarget();
                    exceptionHandlerTarget.Analyze(sqlex, businessResult);
                    return null;
                }
            }

            return lookupTargetCollection;
        }

        #region variables
        /// <summary>
        /// Load variables
        /// </summary>
        /// <param name="lookupVariableFilter">Filters to determine variables</param>
        /// <param name="businessResult">Business errors</param>
        /// <returns>List of <see cref="LookupVariableCollection"/></returns>
        public LookupVariableCollection LoadVariables(LookupVariableFilter lookupVariableFilter, out BusinessResult businessResult)
        {
            LookupVariableCollection lookupVariableCollection = null;
            businessResult = new BusinessResult();

            // ConceptId and VariableIds are both used below. VariableIds may be empty but is read
            // through Count, so it must be present.
            ParameterHelper.CheckNullParameter(lookupVariableFilter.ConceptId, nameof(lookupVariableFilter.ConceptId));
            ParameterHelper.CheckNullParameter(lookupVariableFilter.VariableIds, nameof(lookupVariableFilter.VariableIds));

            using (Connect dbConnect = new Connect())
            {
                dbConnect.Open();
                // Variables of both the Lanlavik and the current domain are returned for the given
                // concept, so both domain parameters are always bound.
                string query = @"SELECT PV.Variable.Id, PV.Variable.Name
											FROM PV.Variable 
											WHERE  
												(PV.Variable.DomainId = @LanlavikDomainId OR PV.Variable.DomainId = @DomainId)
												AND PV.Variable.ConceptId = @ConceptId ";

                // VariableIds lists ids to exclude, not to load. For example, ids {a, b} remove a
                // and b from the result. An empty list adds no clause and no table parameter.
                if (lookupVariableFilter.VariableIds.Count > 0)
                {
                    query += "AND NOT (PV.Variable.Id IN (SELECT id FROM @Ids))";
                }
                // Only variables flagged as map labels are returned, whatever the other filters.
                query += "AND PV.Variable.IsMapLabel = 1;";

                try
                {
                    using (SqlCommand thisCommand = dbConnect.CreateSqlCommand(query))
                    {
                        thisCommand.Parameters.Clear();

                        thisCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        // Unlike the EDI loader, the parameter name is passed explicitly so that
                        // it matches the @LanlavikDomainId placeholder.
                        thisCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        thisCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", lookupVariableFilter.ConceptId));
                        // This condition matches the one that added "@Ids" to the query, so the
                        // table parameter is bound only when the text references it.
                        if (lookupVariableFilter.VariableIds.Count > 0)
                        {
                            thisCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupVariableFilter.VariableIds));
                        }

                        using (SqlDataReader thisReader = thisCommand.ExecuteReader())
                        {
                            lookupVariableCollection = new LookupVariableCollection();

                            while (thisReader.Read())
                            {
                                // LookupVariable is qualified with Common.Map to pick that
                                // namespace's type for the collection.
                                lookupVariableCollection.Add(new Common.Map.LookupVariable
                                {
                                    Id = SqlQueryService.GetGuidFromDataReader(thisReader, "Id"),
                                    Name = SqlQueryService.GetStringFromDataReader(thisReader, "Name"),
                                });
                            }
                        }
                    }
                }
                catch (SqlException sqlex)
                {
                    // The variable-specific handler records the error in businessResult, and null
                    // tells the caller to read it.
                    SqlDataExceptionHandlerLookupVariable exceptionHandlerLookupVariable = new SqlDataExceptionHandlerLookupVariable();
                    exceptionHandlerLookupVariable.Analyze(sqlex, businessResult);
                    return null;
                }
            }
            return lookupVariableCollection;
        }
        #endregion
    }
}
