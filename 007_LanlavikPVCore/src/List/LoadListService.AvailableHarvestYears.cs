/*
 * Loads lookup data for list screens: the harvest years available for a given usage, object kinds,
 * brush patterns, managed countries with their default spatial reference system, and operations by
 * id. For harvest years, GetAvailableLookupHarvestYears picks a usage-specific SQL text and the
 * matching parameters, maps each row into a LookupHarvestYear according to the usage, and sorts
 * the result. For ActionSynthesis, the query can also include the year after the latest one when
 * CanAddNextHarvestYear allows it. Each loader opens its own Connect and maps rows field by field;
 * on SqlException it passes the error to a handler that records violations in the BusinessResult,
 * and returns null. GetOperation instead uses the caller's connection and fills a dictionary owned
 * by the caller, so an id is loaded from the database once per dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Core.List.Operation;
using Sys = System;

using SqlDataExceptionHandler = Lanlavik.Progiciel.Data.SqlClient.DataAccessExceptionHandler;

namespace Lanlavik.PV.Core.List
{
    /// <summary>
    /// Load service of Action.
    /// </summary>
    public partial class LoadListService : ServiceBase, ILoadListService
    {
        /// <summary>
        /// Gets the available Lookup harvest years.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="functionManager">The function manager.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>Collection of LookupHarvestYear</returns>
        public static LookupHarvestYearCollection GetAvailableLookupHarvestYears(AvailableLookupHarvestYearFilter parameters, FunctionManager functionManager, out BusinessResult businessResult)
        {
            // Stays null unless rows are read or ActionSynthesis gets an empty result; a null
            // return with an error violation tells the caller that no year can be offered.
            LookupHarvestYearCollection lookupHarvestYearCollection = null;
            businessResult = new BusinessResult();
            
            // Activity synthesis is scoped to farms, so with no farm ids an empty collection is
            // returned without opening a connection; this also means the @Ids and @Trace
            // parameters that the ActionSynthesis query references are always added later.
            if (parameters.HarvestYearUsage == HarvestYearUsage.ActionSynthesis
                && parameters.FarmIds.Count == 0)
            {
                return new LookupHarvestYearCollection();
            }

            using (Connect connect = new Connect())
            {
                connect.Open();
                // The query text is built before the try block, so for ActionSynthesis the nested
                // CanAddNextHarvestYear call, which opens its own connection, runs outside the
                // SqlException handler below.
                string queryLoadLookupHarvestYears = GetLookupHarvestYearQuery(parameters, functionManager, businessResult);

                try
                {
                    using (SqlCommand loadLookupHarvestYearsCommand = connect.CreateSqlCommand(queryLoadLookupHarvestYears))
                    {
                        // Must use the same parameters object as the query choice above, because
                        // the parameters added have to match the placeholders in the chosen SQL
                        // text, and both depend on HarvestYearUsage.
                        AddLookupHarvestYearCommandParameter(parameters, loadLookupHarvestYearsCommand);

                        using (SqlDataReader dataReader = loadLookupHarvestYearsCommand.ExecuteReader())
                        {
                            // Tells "nothing to list" apart from "nothing available": for
                            // ActionSynthesis an empty result is a normal empty list, while for
                            // the other usages it becomes an error violation and the method
                            // returns null.
                            if (dataReader.HasRows == false)
                            {
                                if (parameters.HarvestYearUsage == HarvestYearUsage.ActionSynthesis)
                                {
                                    lookupHarvestYearCollection = new LookupHarvestYearCollection();
                                }
                                else
                                {
                                    businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.ERROR, "Core.List.HarvestYear.%Activity%.Message.NoMoreHarvestYearAvailable");
                                }
                            }
                            else
                            {
                                lookupHarvestYearCollection = new LookupHarvestYearCollection();
                                while (dataReader.Read())
                                {
                                    // Each row is mapped according to the usage, because only some
                                    // queries return the HarvestYearId, HasPlot and HasAction
                                    // columns.
                                    lookupHarvestYearCollection.Add(ReadLookupHarvestYear(parameters, dataReader));
                                }
                            }                           
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // SQL errors are turned into violations on businessResult by the harvest-year
                    // handler; the caller gets null and must inspect the violations.
                    SqlDataExceptionHandler sqlDataExceptionHandler = new HarvestYear.SqlDataExceptionHandlerHarvestYear();
                    sqlDataExceptionHandler.Analyze(sqlException, businessResult);
                    return null;
                }
            }
            
            if (lookupHarvestYearCollection != null)
            {
                // A UNION ALL without ORDER BY returns rows in no guaranteed order, so sorting
                // with the collection's own ordering gives callers a predictable sequence.
                lookupHarvestYearCollection.Sort();
            }

            return lookupHarvestYearCollection;
        }
        
        /// <summary>
        /// Read a Lookup harvest year
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="dataReader">The data reader.</param>
        /// <returns>the object</returns>
        private static LookupHarvestYear ReadLookupHarvestYear(AvailableLookupHarvestYearFilter parameters, SqlDataReader dataReader)
        {
            LookupHarvestYear result = new LookupHarvestYear();

            // These two usages read existing harvest years, so the stored HarvestYear id is kept
            // and the item refers to that database row.
            if (parameters.HarvestYearUsage == HarvestYearUsage.ActionSynthesis || parameters.HarvestYearUsage == HarvestYearUsage.AverageLivestockCopy)
            {
                result.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "HarvestYearId");

                // The ActionSynthesis query can append a next-year row whose HarvestYearId is
                // NULL; any row whose id reads as Guid.Empty gets a fresh Guid so that the item
                // still has a non-empty Id.
                if (result.Id == Sys.Guid.Empty)
                {
                    result.Id = Sys.Guid.NewGuid();
                }
            }
            else
            {
                // AddHarvestYear rows come only from PV_System.Year and have no stored harvest
                // year yet, so each candidate gets a newly generated Guid.
                result.Id = Sys.Guid.NewGuid();
            }

            // In every query the year number is returned under the column "Id", aliased from
            // HarvestYear.YearId where harvest years are read.
            result.YearId = SqlQueryService.GetIntFromDataReader(dataReader, "Id");
            // Every item read here is marked visible; the queries that read harvest years already
            // filter on IsVisible = 1.
            result.IsVisible = 1;

            // HasPlot and HasAction are selected only by the ActionSynthesis query, so they are
            // read only for that usage; each is a 0/1 flag stored as short.
            if (parameters.HarvestYearUsage == HarvestYearUsage.ActionSynthesis)
            {
                result.HasPlot = (short)SqlQueryService.GetIntFromDataReader(dataReader, "HasPlot");
                result.HasAction = (short)SqlQueryService.GetIntFromDataReader(dataReader, "HasAction");
            }
            
            return result;
        }

        /// <summary>
        /// Adds the Lookup harvest year command parameter.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="loadLookupHarvestYearCommand">The load lookup harvest year command.</param>
        private static void AddLookupHarvestYearCommandParameter(AvailableLookupHarvestYearFilter parameters, SqlCommand loadLookupHarvestYearCommand)
        {
            // Clearing first means a reused command never carries parameters from an earlier call;
            // every query needs @DomainId, which is taken from the current service context.
            loadLookupHarvestYearCommand.Parameters.Clear();
            loadLookupHarvestYearCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", ServiceContext.Current.DomainId));
            
            // Matches the ActionSynthesis query, which filters plots and actions by @Ids and
            // leaves plots of kind TRACE out of HasPlot through @Trace.
            if (parameters.FarmIds != null && parameters.FarmIds.Count != 0 && parameters.HarvestYearUsage == HarvestYearUsage.ActionSynthesis)
            {
                loadLookupHarvestYearCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", parameters.FarmIds));
                loadLookupHarvestYearCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Trace", (int)PlotKind.TRACE));
            }

            if (parameters.HarvestYearUsage == HarvestYearUsage.AverageLivestockCopy)
            {
                // @Ids is added only when farms are given, which matches the query text: it
                // references @Ids only in that case and otherwise matches average livestock rows
                // with a NULL FarmId.
                if (parameters.FarmIds != null && parameters.FarmIds.Count != 0)
                {
                    loadLookupHarvestYearCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", parameters.FarmIds));
                }

                // @HarvestYearId names the reference harvest year; the query returns only harvest
                // years whose YearId is smaller than that year's YearId.
                loadLookupHarvestYearCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", parameters.CurrentHarvestYearId));
            }
        }

        /// <summary>
        /// Gets the Lookup harvest year query.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="functionManager">The function manager.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>The request</returns>
        private static string GetLookupHarvestYearQuery(AvailableLookupHarvestYearFilter parameters, FunctionManager functionManager, BusinessResult businessResult)
        {
            string result;
            // Each usage has its own SQL text; any other usage gets an empty string.
            switch (parameters.HarvestYearUsage)
            {
                case HarvestYearUsage.AddHarvestYear:
                    // Example: if the domain's stored harvest years have a smallest YearId of 10
                    // and a largest of 14, this returns 9 and 15, each only if that Id exists in
                    // PV_System.Year; with ShowOnlyLastHarvestYear set, only 15 is returned.
                    if (parameters.ShowOnlyLastHarvestYear == false)
                    {
                        result = @"  SELECT Id
												FROM PV_System.Year
												WHERE Id = (SELECT MIN(PV.HarvestYear.YearId)
															FROM PV.HarvestYear 
															WHERE PV.HarvestYear.DomainId = @DomainId
														  ) - 1
												UNION ALL ";
                    }
                    else
                    {
                        // Starting from an empty string lets the += below append just the
                        // next-year select.
                        result = string.Empty;
                    }

                    result +=
                              @" SELECT Id
												FROM PV_System.Year
												WHERE Id = (SELECT MAX(PV.HarvestYear.YearId)
															FROM PV.HarvestYear 
															WHERE PV.HarvestYear.DomainId = @DomainId
														  ) + 1;";
                    break;

                // Lists every visible harvest year of the domain. HasPlot is 1 when one of the
                // given farms has a plot of another kind than trace in that year. HasAction is 1
                // when an action of that year is linked through ActionSupport to a plot of those
                // farms in the same year.
                case HarvestYearUsage.ActionSynthesis:
                    result = @"  (SELECT 
														PV.HarvestYear.YearId as Id,                                                                  
														PV.HarvestYear.Id as HarvestYearId, 
														CASE WHEN EXISTS (SELECT PV.Plot.HarvestYearId
																		  FROM PV.Plot
																		  WHERE PV.Plot.DomainId = PV.HarvestYear.DomainId          
																		  AND PV.Plot.FarmId IN (SELECT id FROM @Ids)
																		  AND PV.HarvestYear.Id = PV.Plot.HarvestYearId
																		  AND PV.Plot.PVPlotKindId <> @Trace)
														THEN 1
														ELSE 0
														END as HasPlot,
                                                            CASE WHEN EXISTS (SELECT A.HarvestYearId
																		  FROM PV.Action A
                                                                              INNER JOIN PV.ActionSupport AST ON AST.ActionId = A.Id AND AST.DomainId = A.DomainId
                                                                              INNER JOIN PV.Plot P on P.SupportId = AST.SupportId AND P.DomainId = AST.DomainId  
																		  WHERE A.DomainId = PV.HarvestYear.DomainId  
																		  AND P.FarmId IN (SELECT id FROM @Ids)
																		  AND PV.HarvestYear.Id = A.HarvestYearId
                                                                              AND P.HarvestYearId = PV.HarvestYear.Id)
														THEN 1
														ELSE 0
														END as HasAction
													FROM PV.HarvestYear
													WHERE PV.HarvestYear.DomainId = @DomainId                                                                                                              AND PV.HarvestYear.IsVisible = 1)";

                    // The next year after the latest is offered only when the farm list is
                    // non-empty and CanAddNextHarvestYear returns true; its row has a NULL
                    // HarvestYearId and both flags set to 0.
                    if ((parameters.FarmIds != null) && (parameters.FarmIds.Count > 0) && CanAddNextHarvestYear(parameters.FarmIds, functionManager, businessResult))
                    {
                        result += @" UNION ALL
															(SELECT 
																Id, 
																NULL as HarvestYearId,
																0 as HasPlot,
                                                                    0 as HasAction
															FROM PV_System.Year
															WHERE Id = (SELECT MAX(PV.HarvestYear.YearId)
																		FROM PV.HarvestYear 
																		WHERE PV.HarvestYear.DomainId = @DomainId
																		) + 1);";
                    }

                    break;

                // Returns visible harvest years earlier than the one identified by @HarvestYearId
                // that have average livestock data, either for the given farms or, when no farms
                // are given, for rows without a farm.
                case HarvestYearUsage.AverageLivestockCopy:
                    result = @"  SELECT  PV.HarvestYear.YearId AS Id
															, PV.HarvestYear.Id AS HarvestYearId
													FROM PV.HarvestYear
														INNER JOIN PV.AverageLivestock 
														ON (PV.HarvestYear.Id = PV.AverageLivestock.HarvestYearId";
                    // The join condition is left open by the previous string, and each branch
                    // below closes it with its closing parenthesis.
                    if (parameters.FarmIds == null || parameters.FarmIds.Count == 0)
                    {
                        result += " AND PV.AverageLivestock.FarmId IS NULL)";
                    }
                    else
                    {
                        result += " AND PV.AverageLivestock.FarmId IN (SELECT Id FROM @Ids))";
                    }

                    result +=
                               @" WHERE PV.HarvestYear.DomainId = @DomainId
													AND PV.HarvestYear.YearId < (   SELECT TOP 1 PV.HarvestYear.YearId
																				FROM PV.HarvestYear
																				WHERE PV.HarvestYear.DomainId = @DomainId
																				AND PV.HarvestYear.Id = @HarvestYearId)
													AND PV.HarvestYear.IsVisible = 1;";
                    break;

                default:
                    result = "";
                    break;
            }

            return result;
        }
        /// <summary>
        /// Look at if it is possible to add a harvestYear after the maximum harvestYear.
        /// Function can be use only by Review Analyst (AGR or GE) or Field Manager.
        /// If the maximum HarvestYear isn't include in all Plot table for farmIds, the adding is denied.
        /// </summary>
        /// <param name="farmIds">information app needed for calcul</param>
        /// <param name="functionManager">Access manager</param>
        /// <param name="businessResult"> information about result of the method</param>
        /// <returns> True if it is possible to add a harvestYear after the maximum harvestYear else False </returns>
        private static bool CanAddNextHarvestYear(List<Sys.Guid> farmIds, FunctionManager functionManager, BusinessResult businessResult)
        {
            // Throws on a null farm list before any rights check or database access.
            ParameterHelper.CheckNullParameter(farmIds, "farmIds");

            // A null businessResult is replaced by a local object that the caller never sees; it
            // then only drives the commit decision at the end.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            bool result = false;
            
            // only creation rights have the right to add a harvestYear for action statement
            if (FunctionManagerServerHelper.IsRightTypeCreation(functionManager, "25") == false)
            {
                // Without the creation right, no query is run and no next year is offered.
                return false;
            }

            // The check runs in a new, independent transaction scope (RequiresNew), so it does not
            // join any ambient transaction of the caller.
            using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(System.Transactions.TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // We have to block the addition if a farm does not have a crop planned with this year.
                    string queryLoadLookupHarvestYears =
                                                    @" IF EXISTS (
											SELECT PV.Plot.Id
											FROM PV.Plot
											INNER JOIN PV.HarvestYear ON (PV.Plot.HarvestYearId = PV.HarvestYear.Id)
											WHERE PV.Plot.DomainId = @DomainId
											AND PV.Plot.FarmId IN (SELECT id FROM @Ids)
											AND PV.HarvestYear.DomainId = @DomainId
											AND PV.HarvestYear.Id = (	SELECT TOP 1 PV.HarvestYear.Id 
																FROM PV.HarvestYear
																WHERE PV.HarvestYear.DomainId = @DomainId
																ORDER BY YearId DESC)
									)
										SELECT 1
									ELSE
										SELECT 0;";

                    // The query yields 1 when at least one plot of the given farms belongs to the
                    // domain harvest year with the highest YearId, and 0 otherwise; for example,
                    // one matching plot in the latest year is enough to return true.
                    using (SqlCommand loadLookupHarvestYearsCommand = connect.CreateSqlCommand(queryLoadLookupHarvestYears))
                    {
                        // The domain id parameter comes from the helper and fills the @DomainId
                        // placeholder that the query uses three times.
                        loadLookupHarvestYearsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        loadLookupHarvestYearsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", farmIds));

                        // Both branches of the IF select an integer literal, so the scalar is cast
                        // directly to int; 1 gives true and 0 gives false.
                        if ((int)loadLookupHarvestYearsCommand.ExecuteScalar() > 0)
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                }

                // Nothing in this method adds violations, so the scope is completed unless a
                // businessResult passed in already held violations.
                if (businessResult.HasViolations() == false)
                {
                    transactionScope.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Each joined row gives one LookupObjectKind, so an object kind linked to several sheet
        /// business kinds appears once per sheet business kind, told apart by the composite key;
        /// only object kinds configured for the current domain are returned.
        /// </summary>
        public LookupObjectKindCollection LoadObjectKind(out BusinessResult businessResult)
        {
            LookupObjectKindCollection result = null;
            businessResult = new BusinessResult();
            using (Connect connect = new Connect())
            {
                connect.Open();
                // Ne charge que les objetsKind coté client qui ont au moins une description dans ObjectBusinessKind.
                // Pour les autres types d'objectKind, il va y avoir une exception dans le client lors de GetPlotPresenter.
                string queryToLoad = @"
SELECT
	PV_System.ObjectKind.Id,
	PV_System.ObjectKind.Name,
	PV.ObjectBusinessKind.DomainId, 
	PV.ObjectBusinessKind.AspectId,
	PV.SheetBusinessKind.SheetBusinessKindKindId
FROM PV_System.ObjectKind
	INNER JOIN PV.ObjectBusinessKind ON (PV.ObjectBusinessKind.ObjectKindId = PV_System.ObjectKind.Id and PV.ObjectBusinessKind.DomainId = @DomainId)
    	INNER JOIN PV.ObjectBusKind_SheetBusKind ON (PV.ObjectBusKind_SheetBusKind.ObjectBusinessKindId = PV.ObjectBusinessKind.Id)
	        INNER JOIN PV.SheetBusinessKind ON (PV.SheetBusinessKind.Id = PV.ObjectBusKind_SheetBusKind.SheetBusinessKindId)
";
                if (businessResult.HasViolations() == false)
                {
                    try
                    {
                        using (SqlCommand loadCommand = connect.CreateSqlCommand(queryToLoad))
                        {
                            loadCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            using (SqlDataReader datareader = loadCommand.ExecuteReader())
                            {
                                // The collection is created as soon as the reader opens, so a
                                // query with no rows returns an empty collection rather than null.
                                result = new LookupObjectKindCollection();
                                while (datareader.Read())
                                {
                                    LookupObjectKind lookupObjectKind = new LookupObjectKind();
                                    lookupObjectKind.Name = SqlQueryService.GetStringFromDataReader(datareader, "Name");
                                    // The key pairs the sheet business kind kind with the object
                                    // kind, both cast from their integer ids to the matching
                                    // enums.
                                    lookupObjectKind.LookupObjectKindKey = new LookupObjectKindKey() { SheetBusinessKindKind = (SheetBusinessKindKind)SqlQueryService.GetIntFromDataReader(datareader, "SheetBusinessKindKindId"), ObjectKind = (ObjectKind)SqlQueryService.GetIntFromDataReader(datareader, "Id") };
                                    lookupObjectKind.AspectId = SqlQueryService.GetGuidFromDataReader(datareader, "AspectId");
                                    result.Add(lookupObjectKind);
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // SQL errors are turned into violations on businessResult by the crop
                        // exception handler, and the method returns null.
                        SqlDataExceptionHandler sqlDataExceptionHandler = new Crop.SqlDataExceptionHandlerCrop();
                        sqlDataExceptionHandler.Analyze(ex, businessResult);
                        return null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Library to loading all the brush pattern of the database
        /// </summary>
        /// <param name="businessResult">Business result</param>
        /// <returns>Collection of brush pattern</returns>
        public BrushPatternCollection LoadBrushPattern(out BusinessResult businessResult)
        {
            BrushPatternCollection result = null;
            businessResult = new BusinessResult();

            using (Connect connect = new Connect())
            {
                connect.Open();

                string queryToLoad =
@"SELECT  
									PV.BrushPattern.Id as Id,
									PV.BrushPattern.ResourceId as ResourceId
									FROM  PV.BrushPattern
									WHERE PV.BrushPattern.DomainId = @LanlavikDomainId
								";

                if (businessResult.HasViolations() == false)
                {
                    try
                    {
                        using (SqlCommand loadCommand = connect.CreateSqlCommand(queryToLoad))
                        {
                            loadCommand.Parameters.Clear();
                            // Brush patterns belong to the Lanlavik domain, not the current domain;
                            // the call below replaces businessResult, so violations it records are
                            // what the caller receives.
                            loadCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@LanlavikDomainId", PVContextService.GetLanlavikDomain(out businessResult)));
                            using (SqlDataReader datareader = loadCommand.ExecuteReader())
                            {
                                // As in the other loaders, an empty result gives an empty
                                // collection; each pattern keeps its Guid and its resource id
                                // string.
                                result = new BrushPatternCollection();
                                BrushPattern brushPattern;
                                while (datareader.Read())
                                {
                                    brushPattern = new BrushPattern();
                                    brushPattern.Id = SqlQueryService.GetGuidFromDataReader(datareader, "Id");
                                    brushPattern.ResourceId = SqlQueryService.GetStringFromDataReader(datareader, "ResourceId");

                                    result.Add(brushPattern);
                                }
                            }
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The handler writes into the businessResult that is current when the
                        // error occurs, which can be the one set by the domain lookup above.
                        SqlDataExceptionHandler sqlDataExceptionHandler = new Crop.SqlDataExceptionHandlerCrop();
                        sqlDataExceptionHandler.Analyze(ex, businessResult);
                        return null;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Library to loading all the Managed Countries with the SRS
        /// </summary>
        /// <param name="businessResult">Business result</param>
        /// <returns>Collection of LookupCountryCollection</returns>
        public LookupCountryCollection LoadCountries(out BusinessResult businessResult)
        {
            LookupCountryCollection result = null;
            businessResult = new BusinessResult();

            using (Connect connect = new Connect())
            {
                connect.Open();

                string queryToLoad =
@"SELECT  
									 " + SqlQueryService.GetResourceString("PV_System.ManagedCountry.NameResourceId", "Name") +
@",                                                   
									PV_SYSTEM.ManagedCountry.Id as Id,
									PV_SYSTEM.ManagedCountry_SRS.SpatialReferenceSystemId
									FROM  PV_SYSTEM.ManagedCountry,PV_SYSTEM.ManagedCountry_SRS
									WHERE PV_SYSTEM.ManagedCountry.DomainId = @LanlavikDomainId
									AND PV_SYSTEM.ManagedCountry_SRS.ManagedCountryId = PV_SYSTEM.ManagedCountry.Id
									AND PV_SYSTEM.ManagedCountry_SRS.IsDefaultValue = 1;
								";

                try
                {
                    using (SqlCommand loadCommand = connect.CreateSqlCommand(queryToLoad))
                    {
                        loadCommand.Parameters.Clear();
                        // Unlike LoadBrushPattern, the Lanlavik domain id comes from a parameter
                        // helper here, so businessResult is never replaced.
                        loadCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        using (SqlDataReader datareader = loadCommand.ExecuteReader())
                        {
                            result = new LookupCountryCollection();
                            LookupCountry lookupCountry;
                            while (datareader.Read())
                            {
                                lookupCountry = new LookupCountry();
                                lookupCountry.Name = SqlQueryService.GetStringFromDataReader(datareader, "Name");
                                // ManagedCountryId and DefaultSRSId are read as integers from the
                                // country Id and the SRS id columns.
                                lookupCountry.ManagedCountryId = SqlQueryService.GetIntFromDataReader(datareader, "Id");
                                lookupCountry.DefaultSRSId = SqlQueryService.GetIntFromDataReader(datareader, "SpatialReferenceSystemId");

                                result.Add(lookupCountry);
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    SqlDataExceptionHandler sqlDataExceptionHandler = new Crop.SqlDataExceptionHandlerCrop();
                    sqlDataExceptionHandler.Analyze(ex, businessResult);
                    return null;
                }
            }

            return result;
        }

        /// <summary>
        /// Get opration corresponding to the given operation id
        /// </summary>
        /// <param name="operationId">Operation id</param>
        /// <param name="memorizedOperations">Dictionary of already loaded memorizedOperations</param>
        /// <param name="connect">Connection to database</param>
        /// <param name="businessResult">Businesse result</param>
        /// <returns>Operation corresponding to the given operation id</returns>
        public static LookupOperation GetOperation(Guid operationId, Dictionary<Guid, LookupOperation> memorizedOperations, ConnectBase connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(operationId, nameof(operationId));
            ParameterHelper.CheckNullParameter(memorizedOperations, nameof(memorizedOperations));

            LookupOperation lookupOperation;
            // TryGetValue leaves lookupOperation null when the id is not in the dictionary, which
            // triggers the load below.
            memorizedOperations.TryGetValue(operationId, out lookupOperation);

            if (lookupOperation == null)
            {
                // Look for the operation inside MWC
                LookupOperationFilter lookupOperationFilter = new LookupOperationFilter
                {
                    IdsToLoad = new HashSet<Guid>() { operationId },
                    DataKinds = DataKinds.StandardData | DataKinds.LookupData,
                    LoadingLevel = LoadingLevel.ALLDATA,
                };
                // Violations from the load are copied into the caller's businessResult.
                BusinessResult loadResult;
                // Loads on the caller's connection, so no connection is opened or closed here.
                LookupOperationCollection collection = LoadOperations(lookupOperationFilter, connect, out loadResult);
                // The caller's businessResult may be null; in that case the load violations are
                // simply not passed on.
                businessResult?.Merge(loadResult);

                // Only a successful, non-empty load is cached; an id that fails or is not found is
                // not stored, so every later call queries again and returns null until it loads.
                if (loadResult.IsSuccess && collection.Any())
                {
                    lookupOperation = collection.First();
                    // Storing the operation lets later calls that pass the same dictionary skip
                    // the database for this id.
                    memorizedOperations.Add(operationId, lookupOperation);
                }
            }
            return lookupOperation;
        }
    } // End of Class
}
