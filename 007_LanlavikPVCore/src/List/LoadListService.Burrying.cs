/*
 * Loads lookup lists of burrying modes, burrying delays and rootstocks from the PV tables by
 * building a SQL SELECT text from the filter's LoadingLevel and DataKinds. Each method then adds
 * only the parameters that its query shape names, and maps each row into a lookup object. Rows
 * whose DomainId equals the Lanlavik domain are flagged as referential. The two burrying methods
 * use a Connect, report through an out BusinessResult and return null on a SqlException.
 * LoadRootstocks instead returns a BusinessResult wrapping the collection and completes its
 * DataAccessSession only when no violations were recorded.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Rootstock;
using Lanlavik.PV.Common.List.Burrying;
using PVEntities = Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.List.Burrying;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Lanlavik.PV.Core.List
{
	/// <summary>
	/// Load lists services class. Provides services to load lists objects.
	/// </summary>
	public partial class LoadListService : ServiceBase, ILoadListService
    {
		#region Methods

		#region LoadBurryingModes(LookupBurryingMode lookupBurryingMode, out BusinessResult businessResult)
		/// <summary>
		/// Return Burrying Modes. 
		/// </summary>
		/// <param name="lookupBurryingModeFilter">Lookup Burrying Mode Filter</param>
		/// <param name="businessResult">Business Result <see cref="BusinessResult"/></param>
		/// <returns>Burrying Modes, or null if the call failed</returns>
		public LookupBurryingModeCollection LoadBurryingModes(LookupBurryingModeFilter lookupBurryingModeFilter, out BusinessResult businessResult)
		{
			#region Check Parameters
			ParameterHelper.CheckNullParameter(lookupBurryingModeFilter, "lookupBurryingModeFilter");
			ParameterHelper.CheckNullParameter(lookupBurryingModeFilter.LoadingLevel, "LoadingLevel");
			ParameterHelper.CheckNullParameter(lookupBurryingModeFilter.DataKinds, "DataKinds");
			// IdsToLoad is required only for WithObjectsLoaded and FilterValue only for
			// WithObjectsLoadedAndFiltered, because those are the only shapes whose query names
			// @Ids or @FilterValue.
			if (lookupBurryingModeFilter.LoadingLevel == LoadingLevel.WithObjectsLoaded)
			{
				ParameterHelper.CheckNullParameter(lookupBurryingModeFilter.IdsToLoad, "burryingModeIds");
			}
			if (lookupBurryingModeFilter.LoadingLevel == LoadingLevel.WithObjectsLoadedAndFiltered)
			{
				ParameterHelper.CheckNullParameter(lookupBurryingModeFilter.FilterValue, "FilterValue");
			}
			#endregion Check Parameters

			//Init Business Result
			businessResult = new BusinessResult();

			#region Select with ADO.Net
			LookupBurryingMode lookupBurryingMode;

			// The connection is disposed on every exit, including the return from inside the
			// reader block and the null return from the catch.
			using (Connect connect = new Connect())
			{
				connect.Open();

				#region Prepare Query
				// The self-join on NationalId takes Code from the row that this one points to.
				// With the LEFT OUTER JOIN, rows with no NationalId are still returned, with a
				// null NationalCode.
				string query = $@"SELECT PV.BurryingMode.Id as BurryingModeId,
											BMR.Code AS NationalCode,
											PV.BurryingMode.Name as Name,
											PV.BurryingMode.IsVisible as IsVisible,
											PV.BurryingMode.DomainId as DomainId,
											PV.BurryingMode.NationalId as NationalId
										  FROM  PV.BurryingMode
										  LEFT OUTER JOIN PV.BurryingMode BMR ON (PV.BurryingMode.NationalId = BMR.Id)";
				// Loading by ids does not test IsVisible, so hidden rows among the requested ids
				// are returned too. An empty IdsToLoad table makes the IN test match nothing,
				// which gives an empty collection.
				if (lookupBurryingModeFilter.LoadingLevel == LoadingLevel.WithObjectsLoaded)
				{
					if (lookupBurryingModeFilter.DataKinds == DataKinds.NonReferential)
					{
						query += " WHERE (PV.BurryingMode.DomainId = @DomainId ";
					}
					else if (lookupBurryingModeFilter.DataKinds == DataKinds.Referential)
					{
						query += " WHERE (PV.BurryingMode.DomainId = @LanlavikDomainId ";
					}
					else if (lookupBurryingModeFilter.DataKinds == DataKinds.Referential_NonReferential)
					{
						query += " WHERE ((PV.BurryingMode.DomainId = @DomainId OR PV.BurryingMode.DomainId = @LanlavikDomainId) ";
					}
					// This closing parenthesis pairs with the one opened by whichever WHERE was
					// appended just above.
					query += " AND PV.BurryingMode.Id in (SELECT Id FROM @Ids))";
				}
				else
				{
					//Filtering dataKinds in SQL
					if (lookupBurryingModeFilter.DataKinds == DataKinds.Referential)
					{
						query += " WHERE (PV.BurryingMode.DomainId = @LanlavikDomainId ";
					}
					else
					{
						// This branch covers both NonReferential and Referential_NonReferential.
						// Without a filter, Referential_NonReferential therefore returns only
						// visible rows of the current domain; referential rows come back only
						// through the OR clause in the filtered case.
						query += " WHERE (PV.BurryingMode.DomainId = @DomainId ";
					}
					// The IsVisible test sits inside the parenthesis opened by the WHERE, so it
					// stays bound to the domain test.
					query += "AND PV.BurryingMode.IsVisible = 1)";

					if (lookupBurryingModeFilter.LoadingLevel == LoadingLevel.WithObjectsLoadedAndFiltered)
					{
						//Add exclusion of referential items (in case it exists) 
						//when this item has already been cloned 
						//in the current domain.
						if (lookupBurryingModeFilter.DataKinds == DataKinds.Referential_NonReferential)
						{
							// SQL evaluates AND before OR, so the text reads (local and visible
							// AND name matches) OR (referential branch AND name matches). The LIKE
							// appended after the OR block filters the referential rows.
							query += " AND PV.BurryingMode.Name LIKE @FilterValue" + SqlQueryService.GetCollate();
							// A visible referential row is kept only if no current-domain row
							// names its Id as NationalId. For example, a referential row R cloned
							// locally as L with L.NationalId = R.Id returns L but not R.
							query += $@" OR (PV.BurryingMode.DomainId = @LanlavikDomainId 
											AND PV.BurryingMode.IsVisible = 1
											AND PV.BurryingMode.Id NOT IN (
												SELECT PV.BurryingMode.NationalId 
												FROM PV.BurryingMode 
												WHERE PV.BurryingMode.DomainId = @DomainId AND PV.BurryingMode.NationalId IS NOT NULL)
											)";
						}
						// For the other DataKinds values this is the only name test. For
						// Referential_NonReferential it closes the OR branch above.
						query += " AND PV.BurryingMode.Name LIKE @FilterValue";
						query += SqlQueryService.GetCollate(); //To make the sql query Accents insensitive.
					}
				}
				// ORDER BY must come after every WHERE fragment, so it is appended last whatever
				// shape was built.
				query += " ORDER BY PV.BurryingMode.Name;";
				#endregion Prepare Query

				try
				{
					#region Create Command and Add Parameters
					using (SqlCommand sqlCommand = connect.CreateSqlCommand(query))
					{
						// The parameters are rebuilt from scratch so that each name appears
						// exactly once, matching the text built above.
						sqlCommand.Parameters.Clear();
						// @DomainId is added in every case; the filtered
						// Referential_NonReferential query also needs it inside the NOT IN
						// subquery.
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
						// @LanlavikDomainId is added only when the Referential flag is set. Any
						// query text that names it has to stay behind the same condition, or the
						// command fails for lack of the parameter.
						if ((lookupBurryingModeFilter.DataKinds & DataKinds.Referential) == DataKinds.Referential)
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
						}
						if (lookupBurryingModeFilter.LoadingLevel == LoadingLevel.WithObjectsLoaded)
						{
							// The query reads this table through SELECT Id FROM @Ids, so the table
							// type must expose an Id column.
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupBurryingModeFilter.IdsToLoad));
						}
						if (lookupBurryingModeFilter.LoadingLevel == LoadingLevel.WithObjectsLoadedAndFiltered)
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupBurryingModeFilter.FilterValue));
						}
						#endregion Create Command and Add Parameters

						using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
						{
							#region Load
							// With no rows this empty collection is returned, so an empty result
							// is not null; null is kept for the failure path below.
							LookupBurryingModeCollection lookupTypeBurryingMode = new LookupBurryingModeCollection();
							while (sqlDataReader.Read())
							{
								//Choose to not use constructor, so no unnecessary new Guid and new Lists.
								lookupBurryingMode = new LookupBurryingMode();
								lookupBurryingMode.Id = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "BurryingModeId");
								lookupBurryingMode.NationalCode = SqlQueryService.GetStringFromDataReader(sqlDataReader, "NationalCode");
								lookupBurryingMode.Name = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Name");
								lookupBurryingMode.IsVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsVisible");
								// IsReferential is 1 when the row's DomainId equals the Lanlavik
								// domain id and 0 otherwise. For example, DomainId 3 against a
								// Lanlavik domain of 3 gives 1. Because businessResult is the out
								// argument here, each row replaces it, so after a non-empty read
								// the caller receives the last call's result.
								lookupBurryingMode.IsReferential =
									(short)(SqlQueryService.GetIntFromDataReader(sqlDataReader, "DomainId")
											== PVContextService.GetLanlavikDomain(out businessResult) ? 1 : 0);
								// NationalId is read as nullable because local rows that are not
								// clones carry no NationalId.
								lookupBurryingMode.NationalId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "NationalId");

								lookupTypeBurryingMode.Add(lookupBurryingMode);
							}
							return lookupTypeBurryingMode;
							#endregion Load
						}
					}
				}
				catch (SqlException sqlException)
				{
					// The handler records the error in businessResult; returning null lets callers
					// tell a failed read from an empty list.
					new SqlDataExceptionHandlerBurryingMode().Analyze(sqlException, businessResult);
					return null;
				}
			}
			#endregion Select with ADO.Net
		}
		#endregion LoadBurryingModes(LookupBurryingMode lookupBurryingMode, out BusinessResult businessResult)


		#region LoadBurryingDelays(LookupBurryingDelay lookupBurryingDelay, out BusinessResult businessResult)
		/// <summary>
		/// Return Burrying Delays. 
		/// </summary>
		/// <param name="lookupBurryingDelayFilter">Lookup Burrying Delay Filter</param>
		/// <param name="businessResult">Business Result <see cref="BusinessResult"/></param>
		/// <returns>Burrying Delays, or null if the call failed</returns>
		public LookupBurryingDelayCollection LoadBurryingDelays(LookupBurryingDelayFilter lookupBurryingDelayFilter, out BusinessResult businessResult)
		{
			#region Check Parameters
			// The checks mirror LoadBurryingModes: IdsToLoad is needed only when loading by ids,
			// and FilterValue only when filtering by name.
			ParameterHelper.CheckNullParameter(lookupBurryingDelayFilter, "lookupBurryingModeFilter");
			ParameterHelper.CheckNullParameter(lookupBurryingDelayFilter.LoadingLevel, "LoadingLevel");
			ParameterHelper.CheckNullParameter(lookupBurryingDelayFilter.DataKinds, "DataKinds");
			if (lookupBurryingDelayFilter.LoadingLevel == LoadingLevel.WithObjectsLoaded)
			{
				ParameterHelper.CheckNullParameter(lookupBurryingDelayFilter.IdsToLoad, "burryingModeIds");
			}
			if (lookupBurryingDelayFilter.LoadingLevel == LoadingLevel.WithObjectsLoadedAndFiltered)
			{
				ParameterHelper.CheckNullParameter(lookupBurryingDelayFilter.FilterValue, "FilterValue");
			}
			#endregion Check Parameters

			//Init Business Result
			businessResult = new BusinessResult();

			#region Select with ADO.Net
			LookupBurryingDelay lookupBurryingDelay;

			using (Connect connect = new Connect())
			{
				connect.Open();

				#region Prepare Query
				string query = $@"SELECT PV.BurryingDelay.Id as BurryingDelayId,
											BDR.Code AS NationalCode, 
											PV.BurryingDelay.Name as Name,
											PV.BurryingDelay.IsVisible as IsVisible,
											PV.BurryingDelay.DomainId as DomainId,
											PV.BurryingDelay.NationalId as NationalId
										  FROM  PV.BurryingDelay
										  LEFT OUTER JOIN PV.BurryingDelay BDR ON (PV.BurryingDelay.NationalId = BDR.Id)";
				// As with modes, loading by ids skips the IsVisible test, and the DataKinds value
				// chooses which domains may match.
				if (lookupBurryingDelayFilter.LoadingLevel == LoadingLevel.WithObjectsLoaded)
				{
					if (lookupBurryingDelayFilter.DataKinds == DataKinds.NonReferential)
					{
						query += " WHERE (PV.BurryingDelay.DomainId = @DomainId ";
					}
					else if (lookupBurryingDelayFilter.DataKinds == DataKinds.Referential)
					{
						query += " WHERE (PV.BurryingDelay.DomainId = @LanlavikDomainId ";
					}
					else if (lookupBurryingDelayFilter.DataKinds == DataKinds.Referential_NonReferential)
					{
						query += " WHERE ((PV.BurryingDelay.DomainId = @DomainId OR PV.BurryingDelay.DomainId = @LanlavikDomainId) ";
					}
					// The trailing parenthesis closes the one opened by the chosen WHERE.
					query += " AND PV.BurryingDelay.Id in (SELECT Id FROM @Ids))";
				}
				else
				{
					//Filtering dataKinds in SQL
					if (lookupBurryingDelayFilter.DataKinds == DataKinds.Referential)
					{
						query += " WHERE (PV.BurryingDelay.DomainId = @LanlavikDomainId ";
					}
					else
					{
						query += " WHERE (PV.BurryingDelay.DomainId = @DomainId ";
					}
					query += "AND PV.BurryingDelay.IsVisible = 1)";

					if (lookupBurryingDelayFilter.LoadingLevel == LoadingLevel.WithObjectsLoadedAndFiltered)
					{
						//Add exclusion of referential items (in case it exists) 
						//when this item has already been cloned 
						//in the current domain.
						if (lookupBurryingDelayFilter.DataKinds == DataKinds.Referential_NonReferential)
						{
							// AND binds before OR, so this LIKE applies to the local visible rows
							// and the one appended after the OR block applies to the referential
							// rows.
							query += " AND PV.BurryingDelay.Name LIKE @FilterValue" + SqlQueryService.GetCollate();
							query += $@" OR (PV.BurryingDelay.DomainId = @LanlavikDomainId 
											AND PV.BurryingDelay.IsVisible = 1
											AND PV.BurryingDelay.Id NOT IN (
												SELECT PV.BurryingDelay.NationalId 
												FROM PV.BurryingDelay 
												WHERE PV.BurryingDelay.DomainId = @DomainId AND PV.BurryingDelay.NationalId IS NOT NULL)
											)";
						}
						// For Referential_NonReferential this closes the OR branch; for the other
						// kinds it is the only name filter.
						query += " AND PV.BurryingDelay.Name LIKE @FilterValue";
						query += SqlQueryService.GetCollate(); //To make the sql query Accents insensitive.
					}
				}
				// Results are sorted by Name after all filters are in place.
				query += " ORDER BY PV.BurryingDelay.Name;";
				#endregion Prepare Query

				try
				{
					#region Create Command and Add Parameters
					using (SqlCommand sqlCommand = connect.CreateSqlCommand(query))
					{
						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
						// @LanlavikDomainId is added only when the Referential flag is set, so the
						// query text may name it only under that same condition.
						if ((lookupBurryingDelayFilter.DataKinds & DataKinds.Referential) == DataKinds.Referential)
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
						}
						if (lookupBurryingDelayFilter.LoadingLevel == LoadingLevel.WithObjectsLoaded)
						{
							// The ids travel as a table-valued parameter that the query reads
							// through its Id column.
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupBurryingDelayFilter.IdsToLoad));
						}
						if (lookupBurryingDelayFilter.LoadingLevel == LoadingLevel.WithObjectsLoadedAndFiltered)
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupBurryingDelayFilter.FilterValue));
						}
						#endregion Create Command and Add Parameters

						using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
						{
							#region Load
							LookupBurryingDelayCollection lookupTypeBurryingDelay = new LookupBurryingDelayCollection();
							while (sqlDataReader.Read())
							{
								//Choose to not use constructor, so no unnecessary new Guid and new Lists.
								lookupBurryingDelay = new LookupBurryingDelay();
								lookupBurryingDelay.Id = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "BurryingDelayId");
								lookupBurryingDelay.NationalCode = SqlQueryService.GetStringFromDataReader(sqlDataReader, "NationalCode");
								lookupBurryingDelay.Name = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Name");
								lookupBurryingDelay.IsVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsVisible");
								// The domain lookup runs once per row and overwrites
								// businessResult each time.
								lookupBurryingDelay.IsReferential =
									(short)(SqlQueryService.GetIntFromDataReader(sqlDataReader, "DomainId")
											== PVContextService.GetLanlavikDomain(out businessResult) ? 1 : 0);
								lookupBurryingDelay.NationalId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "NationalId");

								lookupTypeBurryingDelay.Add(lookupBurryingDelay);
							}
							return lookupTypeBurryingDelay;
							#endregion Load
						}
					}
				}
				catch (SqlException sqlException)
				{
					// A SQL failure is recorded in businessResult and null is returned rather than
					// a partial list.
					new SqlDataExceptionHandlerBurryingDelay().Analyze(sqlException, businessResult);
					return null;
				}
			}
			#endregion Select with ADO.Net
		}
		#endregion LoadBurryingDelays(LookupBurryingDelay lookupBurryingDelay, out BusinessResult businessResult)
        
		#region LoadRootstocks(LookupRootstockFilter lookupRootstockFilter)
		/// <summary>
		/// Return Rootstocks. 
		/// </summary>
		/// <param name="lookupRootstockFilter">Lookup Filter for Rootstock <see cref="LookupRootstockFilter"/></param>
		/// <returns>List of Rootstock and the associated called result</returns>
		public BusinessResult<LookupRootstockCollection> LoadRootstocks(LookupRootstockFilter lookupRootstockFilter)
		{
			#region Check Parameters
			// Unlike the burrying methods, LoadingLevel and DataKinds are not null-checked here;
			// only the ids and the filter value are required, each for its own loading level.
			ParameterHelper.CheckNullParameter(lookupRootstockFilter, "lookupRootstockfilter");

			if (lookupRootstockFilter.LoadingLevel == LoadingLevel.WithObjectsLoaded)
			{
				ParameterHelper.CheckNullParameter(lookupRootstockFilter.IdsToLoad, "rootstockIds");
			}
			if (lookupRootstockFilter.LoadingLevel == LoadingLevel.WithObjectsLoadedAndFiltered)
			{
				ParameterHelper.CheckNullParameter(lookupRootstockFilter.FilterValue, "FilterValue");
			}
			#endregion Check Parameters

			#region Select With DataAccessSession
			LookupRootstock lookupRootstock;

			// Value starts as an empty collection, so callers get a non-null collection even when
			// no row is read or the read fails partway.
			BusinessResult<LookupRootstockCollection> result = new BusinessResult<LookupRootstockCollection>()
			{
				Value = new LookupRootstockCollection()
			};

			// The session is built around result; it is completed further down only when result
			// holds no violations.
			using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
			{

				#region Prepare Query
				string query = $@"SELECT 
                                            PV.Rootstock.Id as RootstockId,
										    RS.Name AS NationalName,
										    PV.Rootstock.Name as Name,
										    PV.Rootstock.IsVisible as IsVisible,
										    PV.Rootstock.DomainId as DomainId,
										PV.Rootstock.NationalId as NationalId,
                                        PV.Rootstock.AspectId as AspectId
										FROM  PV.Rootstock
										LEFT OUTER JOIN PV.Rootstock RS ON (PV.Rootstock.NationalId = RS.Id)";
				// Loading by ids ignores IsVisible, and the DataKinds value chooses the domain
				// test, as in the burrying methods.
				if (lookupRootstockFilter.LoadingLevel == LoadingLevel.WithObjectsLoaded)
				{
					if (lookupRootstockFilter.DataKinds == DataKinds.NonReferential)
					{
						query += " WHERE (PV.Rootstock.DomainId = @DomainId ";
					}
					else if (lookupRootstockFilter.DataKinds == DataKinds.Referential)
					{
						query += " WHERE (PV.Rootstock.DomainId = @LanlavikDomainId ";
					}
					else if (lookupRootstockFilter.DataKinds == DataKinds.Referential_NonReferential)
					{
						query += " WHERE ((PV.Rootstock.DomainId = @DomainId OR PV.Rootstock.DomainId = @LanlavikDomainId) ";
					}
					query += " AND PV.Rootstock.Id in (SELECT Id FROM @Ids))";
				}
				else
				{
					//Filtering dataKinds in SQL
					if (lookupRootstockFilter.DataKinds == DataKinds.Referential)
					{
						query += " WHERE (PV.Rootstock.DomainId = @LanlavikDomainId ";
					}
					else
					{
						query += " WHERE (PV.Rootstock.DomainId = @DomainId ";
					}
					query += "AND PV.Rootstock.IsVisible = 1)";

					if (lookupRootstockFilter.LoadingLevel == LoadingLevel.WithObjectsLoadedAndFiltered)
					{
						//Add exclusion of referential items (in case it exists) 
						//when this item has already been cloned 
						//in the current domain.
						if (lookupRootstockFilter.DataKinds == DataKinds.Referential_NonReferential)
						{
							// Operator precedence makes this AND apply to the local visible rows,
							// and the LIKE appended after the OR block apply to the referential
							// rows.
							query += " AND PV.Rootstock.Name LIKE @FilterValue" + SqlQueryService.GetCollate();
							query += $@" OR (PV.Rootstock.DomainId = @LanlavikDomainId 
											AND PV.Rootstock.IsVisible = 1
											AND PV.Rootstock.Id NOT IN (
												SELECT PV.Rootstock.NationalId 
												FROM PV.Rootstock 
												WHERE PV.Rootstock.DomainId = @DomainId AND PV.Rootstock.NationalId IS NOT NULL)
											)";
						}
						// For Referential_NonReferential this closes the OR branch; for the other
						// kinds it is the only name filter.
						query += " AND PV.Rootstock.Name LIKE @FilterValue";
						query += SqlQueryService.GetCollate(); //To make the sql query Accents insensitive.
					}
				}
				// ORDER BY is appended after all WHERE fragments.
				query += " ORDER BY PV.Rootstock.Name;";
				#endregion Prepare Query

				try
				{
					#region Create Command and Add Parameters
					using (var sqlCommand = dataAccessSession.CreateSqlCommand(query))
					{
						sqlCommand.Parameters.Clear();
						sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));
						// @LanlavikDomainId is added only when the Referential flag is set, so the
						// query text may name it only under that same condition.
						if ((lookupRootstockFilter.DataKinds & DataKinds.Referential) == DataKinds.Referential)
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
						}
						if (lookupRootstockFilter.LoadingLevel == LoadingLevel.WithObjectsLoaded)
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupRootstockFilter.IdsToLoad));
						}
						if (lookupRootstockFilter.LoadingLevel == LoadingLevel.WithObjectsLoadedAndFiltered)
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupRootstockFilter.FilterValue));
						}
						#endregion Create Command and Add Parameters

						// The Lanlavik domain is read once before the loop, and its outcome is
						// merged into result instead of replacing it.
						var lanlavikDomainId = PVContextService.GetLanlavikDomain(out BusinessResult lanlavikDomainResult);
						result.Merge(lanlavikDomainResult);

						using (var sqlDataReader = sqlCommand.ExecuteReader())
						{
							#region Load
							while (sqlDataReader.Read())
							{
								//Choose to not use constructor, so no unnecessary new Guid and new Lists.
								lookupRootstock = new LookupRootstock();
								// These reader extensions read by column alias, so they rely on
								// the aliases chosen in the SELECT above.
								lookupRootstock.Id = sqlDataReader.GetGuidValue("RootstockId");
								lookupRootstock.Name = sqlDataReader.GetStringValue("Name");
								lookupRootstock.IsVisible = sqlDataReader.GetValue<short>("IsVisible");
								// 1 marks a row whose DomainId equals the Lanlavik domain id read
								// before the loop, and 0 marks any other.
								lookupRootstock.IsReferential =
									(short)(sqlDataReader.GetValue<int>("DomainId")
											== lanlavikDomainId ? 1 : 0);
								lookupRootstock.NationalId = sqlDataReader.GetNullableValue<Guid>("NationalId");
								// Only the aspect's Id is filled from AspectId; no other aspect
								// data is loaded here.
								lookupRootstock.Aspect = new Aspect()
								{
									Id = sqlDataReader.GetGuidValue("AspectId")
								};

								result.Value.Add(lookupRootstock);
							}
							#endregion Load
						}
					}
				}
				catch (SqlException sqlException)
				{
					// The handler records the SQL error in result; rows already added stay in
					// result.Value.
					new SqlDataExceptionHandler<LookupRootstock>().Analyze(sqlException, result);
				}

				// When violations exist the session is disposed without Complete being called.
				if (!result.HasViolations())
				{
					dataAccessSession.Complete();
				}
			}
			#endregion Select with DataAccessSession

			// The same result object carries both the collection and any violations gathered from
			// the domain lookup or the SQL error.
			return result;
		}
		#endregion LoadRootstocks(LookupRootstockFilter lookupRootstockFilter)
		#endregion Methods
	}
}
