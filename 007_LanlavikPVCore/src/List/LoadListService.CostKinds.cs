/*
 * Loads lookup lists from the database: operation cost kinds, other credit cost kinds, regional
 * office kinds, irrigation class kinds, production kinds, variety outlets and Farmstar varieties,
 * each limited to a domain passed as a SQL parameter. Every method follows the same pattern: check
 * the filter if there is one, build the SQL text, open a DataAccessSession tied to a
 * BusinessResult, bind parameters, read rows into a typed lookup collection, and complete the
 * session only if the result is still successful. Methods that support a ById loading level add an
 * IN clause over a table-valued parameter, and they build the SQL text and the parameter list
 * under the same conditions so the two stay in step. In methods that fetch the domain through
 * GetLanlavikDomain, a failed lookup skips the reader and returns a null Value.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.Economic.Operation;

namespace Lanlavik.PV.Core.List
{
    public partial class LoadListService : Lanlavik.ServiceModel.ServiceBase, ILoadListService
    {
        #region LoadOperationCostKinds

        /// <summary>
        /// Returns each economic item in the domain that is referenced by an OperationCostKind row,
        /// with its resource-based name and Guid id. It takes no filter. The domain parameter comes
        /// from CreateLanlavikDomainIdParameter, so no BusinessResult from a domain lookup is
        /// merged here, and the reader runs without the success check the other methods make.
        /// </summary>
        public BusinessResult<LookupOperationCostKindCollection> LoadOperationCostKinds()
        {
            // Init result
            BusinessResult<LookupOperationCostKindCollection> result = new BusinessResult<LookupOperationCostKindCollection>();
            LookupOperationCostKindCollection loadedList = null;
            LookupOperationCostKind lookup;

            // The session gets null plus the result object and uses
            // SqlDataExceptionHandlerOperationPrice as its handler type, unlike the generic
            // SqlDataExceptionHandler<T> used by the other methods; result.IsSuccess later decides
            // whether the session is completed.
            using (DataAccessSession<SqlDataExceptionHandlerOperationPrice> session = new DataAccessSession<SqlDataExceptionHandlerOperationPrice>(null, result))
            {
                // The Name column is built by GetResourceStringFromTarget. The IN subquery keeps
                // only items that appear in OperationCostKind, and because IN does not multiply
                // rows, an item referenced by several cost kinds still appears once. There is no
                // ORDER BY, so rows come back in whatever order the database chooses.
                String sQuery = @"SELECT  "
                                + SqlQueryService.GetResourceStringFromTarget("PV.EconomicItem.NameResourceId", "Name") + @",                                                   
												PV.EconomicItem.Id as Id                                    
										FROM  PV.EconomicItem
											WHERE PV.EconomicItem.DomainId = @LanlavikDomainId
												AND PV.EconomicItem.Id in (SELECT PV.OperationCostKind.EconomicItemId FROM PV.OperationCostKind)";

                using (DataAccessCommand command = session.CreateSqlCommand(sQuery))
                {
                    // Add domain parameter
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        // Init lookup object
                        loadedList = new LookupOperationCostKindCollection();
                        // Each row becomes one lookup: Name is read with string.Empty as the
                        // fallback value and Id is read as a Guid.
                        while (dataReader.Read())
                        {
                            // Set lookup Id and Name
                            lookup = new LookupOperationCostKind()
                            {
                                Name = dataReader.GetValue<string>("Name", string.Empty),
                                Id = dataReader.GetGuidValue("Id")
                            };

                            loadedList.Add(lookup);
                        }
                    }
                }

                // Complete session
                if (result.IsSuccess)
                    session.Complete();
            }

            // Valued result
            result.Value = loadedList;

            // Return result
            return result;
        }


        #endregion

        #region LoadOtherCreditCostKinds

        /// <summary>
        /// Returns the economic items linked to OtherCreditCostKind rows of a single category in
        /// the current domain, sorted by name. The category comes from
        /// filter.OtherCreditCostCategoryKind.
        /// </summary>
        public BusinessResult<LookupOtherCreditCostKindCollection> LoadOtherCreditCostKinds(LookupOtherCreditCostKindFilter filter)
        {
            #region Filter

            // The filter is checked before the result or session exist, because its category is
            // read unconditionally further down.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(filter, "filter");

            #endregion

            // Init result
            BusinessResult<LookupOtherCreditCostKindCollection> result = new BusinessResult<LookupOtherCreditCostKindCollection>();
            LookupOtherCreditCostKindCollection loadedList = null;
            LookupOtherCreditCostKind lookup;

            using (DataAccessSession<SqlDataExceptionHandler<LookupOtherCreditCostKindCollection>> session = new DataAccessSession<SqlDataExceptionHandler<LookupOtherCreditCostKindCollection>>(result))
            {

                // All restrictions sit in the ON clause of the INNER JOIN, which for an inner join
                // filters rows the same way a WHERE would. The DomainId equality between the two
                // tables, together with the @LanlavikDomainId test, keeps both sides in the
                // requested domain. ORDER BY 1 sorts on the first selected column, the Name.
                String sQuery = @"SELECT " + SqlQueryService.GetResourceStringFromTarget("PV.EconomicItem.NameResourceId", "Name") + @", PV.EconomicItem.Id as Id                                    
											FROM  PV.EconomicItem INNER JOIN PV.OtherCreditCostKind
											ON (PV.EconomicItem.Id = PV.OtherCreditCostKind.EconomicItemId
											AND PV.EconomicItem.DomainId = PV.OtherCreditCostKind.DomainId)
											AND PV.OtherCreditCostKind.DomainId = @LanlavikDomainId
											AND PV.OtherCreditCostKind.OtherCreditCostCategoryId = @OtherCreditCostCategoryId
											ORDER BY 1 ASC";

                using (DataAccessCommand command = session.CreateSqlCommand(sQuery))
                {
                    // The category enum is cast to int, so it is compared with
                    // OtherCreditCostCategoryId as its numeric value.
                    command.SetParam("@OtherCreditCostCategoryId", (int)filter.OtherCreditCostCategoryKind);

                    BusinessResult businessResult;
                    // GetLanlavikDomain returns the domain id and reports its own outcome through
                    // businessResult. Merging that outcome into result makes a failed lookup
                    // visible to the IsSuccess check below: the reader is then skipped, loadedList
                    // stays null and the caller receives a null Value along with the failure.
                    command.SetParam("@LanlavikDomainId", Lanlavik.PV.Common.PVContextService.GetLanlavikDomain(out businessResult));
                    result.Merge(businessResult);

                    if (result.IsSuccess)
                    {
                        using (DataAccessReaderResult dataReader = command.ExecuteReader())
                        {
                            // Init lookup object
                            loadedList = new LookupOtherCreditCostKindCollection();

                            while (dataReader.Read())
                            {
                                lookup = new LookupOtherCreditCostKind();

                                // The row id is stored in EconomicItemId, not in an Id property,
                                // so callers must read that member.
                                lookup.EconomicItemId = dataReader.GetGuidValue("Id");
                                lookup.Name = dataReader.GetStringValue("Name");

                                loadedList.Add(lookup);
                            }
                        }
                    }
                }

                // Complete session
                if (result.IsSuccess)
                    session.Complete();
            }

            // Value result
            result.Value = loadedList;

            // Return result
            return result;
        }

        #endregion

        #region LoadRegionalOfficeKind

        /// <summary>
        /// Returns all regional office kinds of the current domain with integer ids, sorted by
        /// name. The filter is only checked for null, and none of its members affect the query.
        /// </summary>
        public BusinessResult<LookupRegionalOfficeKindCollection> LoadRegionalOfficeKind(LookupRegionalOfficeKindFilter filter)
        {
            #region Filter

            ParameterHelper.CheckNullParameter(filter, "filter");
            #endregion

            // Init result
            BusinessResult<LookupRegionalOfficeKindCollection> result = new BusinessResult<LookupRegionalOfficeKindCollection>();
            LookupRegionalOfficeKindCollection loadedList = null;

            using (DataAccessSession<SqlDataExceptionHandler<LookupRegionalOfficeKindCollection>> session = new DataAccessSession<SqlDataExceptionHandler<LookupRegionalOfficeKindCollection>>(result))
            {

                // This query and the ones below use GetResourceString rather than
                // GetResourceStringFromTarget to build the Name column; ORDER BY 1 sorts on that
                // name.
                String sQuery = @"SELECT " + SqlQueryService.GetResourceString("PV_System.RegionalOfficeKind.NameResourceId", "Name") + @", PV_System.RegionalOfficeKind.Id as Id                                        
											FROM  PV_System.RegionalOfficeKind 
											WHERE PV_System.RegionalOfficeKind.DomainId = @LanlavikDomainId
											ORDER BY 1 ASC;";

                using (DataAccessCommand command = session.CreateSqlCommand(sQuery))
                {
                    BusinessResult businessResult;
                    command.SetParam("@LanlavikDomainId", Lanlavik.PV.Common.PVContextService.GetLanlavikDomain(out businessResult));
                    result.Merge(businessResult);

                    if (result.IsSuccess)
                    {
                        using (DataAccessReaderResult dataReader = command.ExecuteReader())
                        {
                            // Init lookup object
                            loadedList = new LookupRegionalOfficeKindCollection();

                            LookupRegionalOfficeKind lookup;
                            while (dataReader.Read())
                            {
                                lookup = new LookupRegionalOfficeKind();
                                // Id is read as an int, with 0 passed as the fallback value.
                                lookup.Id = dataReader.GetValue<int>("Id", 0);
                                lookup.Name = dataReader.GetStringValue("Name");

                                loadedList.Add(lookup);
                            }
                        }
                    }
                }

                // Complete session
                if (result.IsSuccess)
                    session.Complete();
            }

            // Value result
            result.Value = loadedList;

            // Return result
            return result;
        }

        #endregion

        #region LoadIrrigationClassKind

        /// <summary>
        /// Returns irrigation class kinds of the current domain, either all of them or only those
        /// whose ids are listed in filter.IdsToLoad when LoadingLevel is ById. The query has no
        /// ORDER BY.
        /// </summary>
        public BusinessResult<LookupIrrigationClassKindCollection> LoadIrrigationClassKind(LookupIrrigationClassKindFilter filter)
        {
            #region Filter

            ParameterHelper.CheckNullParameter(filter, "filter");
            // LoadingLevel must be set, and IdsToLoad is required only for ById, so other loading
            // levels may leave it null.
            ParameterHelper.CheckNullParameter(filter.LoadingLevel, "loadingLevel");
            if (filter.LoadingLevel == Common.LoadingLevel.ById)
                ParameterHelper.CheckNullParameter(filter.IdsToLoad, "irrigationClassKindIds");

            #endregion

            // Init result
            BusinessResult<LookupIrrigationClassKindCollection> result = new BusinessResult<LookupIrrigationClassKindCollection>();
            LookupIrrigationClassKindCollection loadedList = null;
            LookupIrrigationClassKind lookup;

            using (DataAccessSession<SqlDataExceptionHandler<LookupIrrigationClassKindCollection>> session = new DataAccessSession<SqlDataExceptionHandler<LookupIrrigationClassKindCollection>>(result))
            {

                String sQuery = @"SELECT " + SqlQueryService.GetResourceString("PV_System.IrrigationClassKind.NameResourceId", "Name") + @", PV_System.IrrigationClassKind.Id as Id                                        
											FROM  PV_System.IrrigationClassKind 
											WHERE PV_System.IrrigationClassKind.DomainId = @LanlavikDomainId ";

               

                // In ById mode the table-valued parameter restricts the rows. For example,
                // IdsToLoad {2, 7} returns at most ids 2 and 7. An id that does not exist in this
                // domain is silently absent from the result rather than reported.
                if (filter.LoadingLevel == Common.LoadingLevel.ById)
                {
                    sQuery += " AND PV_System.IrrigationClassKind.Id IN (SELECT Id FROM @IrrigationClassKindIds)";
                }

                using (DataAccessCommand command = session.CreateSqlCommand(sQuery))
                {
                    BusinessResult businessResult;
                    command.SetParam("@LanlavikDomainId", Lanlavik.PV.Common.PVContextService.GetLanlavikDomain(out businessResult));

                    // The table parameter is added under exactly the same condition as the IN
                    // clause above; if the clause were present without the parameter, SQL Server
                    // would reject the undeclared @IrrigationClassKindIds variable.
                    if (filter.LoadingLevel == Common.LoadingLevel.ById)
                    {
                        command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@IrrigationClassKindIds", filter.IdsToLoad));
                    }

                    // The domain lookup outcome is merged after all parameters are bound but
                    // before the reader runs, so a failed lookup still prevents execution.
                    result.Merge(businessResult);

                    if (result.IsSuccess)
                    {
                        using (DataAccessReaderResult dataReader = command.ExecuteReader())
                        {
                            // Init lookup object
                            loadedList = new LookupIrrigationClassKindCollection();
                            while (dataReader.Read())
                            {
                                // Set lookup Id and Name
                                lookup = new LookupIrrigationClassKind();
                                lookup.Id = dataReader.GetValue<int>("Id", 0);
                                lookup.Name = dataReader.GetStringValue("Name");

                                // Add to lookup list
                                loadedList.Add(lookup);
                            }
                        }
                    }
                }

                // Complete session
                if (result.IsSuccess)
                    session.Complete();
            }

            // Value result
            result.Value = loadedList;

            return result;
        }

        #endregion

        #region LoadProductionKind

        /// <summary>
        /// Returns all production kinds of the current domain with integer ids, sorted by name. As
        /// with regional office kinds, the filter is only checked for null.
        /// </summary>
        public BusinessResult<LookupProductionKindCollection> LoadProductionKind(LookupProductionKindFilter filter)
        {
            #region Filter

            ParameterHelper.CheckNullParameter(filter, "filter");
            #endregion

            // Init result
            BusinessResult<LookupProductionKindCollection> result = new BusinessResult<LookupProductionKindCollection>();
            LookupProductionKindCollection loadedList = null;
            

            using (DataAccessSession<SqlDataExceptionHandler<LookupProductionKindCollection>> session = new DataAccessSession<SqlDataExceptionHandler<LookupProductionKindCollection>>(result))
            {

                // ORDER BY 1 sorts on the resource-based Name column.
                String sQuery = @"SELECT " + SqlQueryService.GetResourceString("PV_System.ProductionKind.NameResourceId", "Name") + @", PV_System.ProductionKind.Id as Id                                        
											FROM  PV_System.ProductionKind 
											WHERE PV_System.ProductionKind.DomainId = @LanlavikDomainId
											ORDER BY 1 ASC";

                using (DataAccessCommand command = session.CreateSqlCommand(sQuery))
                {
                    BusinessResult businessResult;
                    command.SetParam("@LanlavikDomainId", Lanlavik.PV.Common.PVContextService.GetLanlavikDomain(out businessResult));
                    result.Merge(businessResult);

                    if (result.IsSuccess)
                    {
                        using (DataAccessReaderResult dataReader = command.ExecuteReader())
                        {
                            // Init lookup object
                            loadedList = new LookupProductionKindCollection();
                            LookupProductionKind lookup;
                            while (dataReader.Read())
                            {
                                lookup = new LookupProductionKind();
                                lookup.Id = dataReader.GetValue<int>("id", 0);
                                lookup.Name = dataReader.GetStringValue("Name");

                                loadedList.Add(lookup);
                            }
                        }
                    }
                }

                // Complete session
                if (result.IsSuccess)
                    session.Complete();
            }

            // Value result
            result.Value = loadedList;

            // Return result
            return result;
        }

        #endregion

        #region LoadVarietyOutlets

        /// <summary>
        /// Returns variety outlets of the current domain in one of three modes. With LoadingLevel
        /// ById it returns the listed ids; otherwise, with FarmstarVarietyId set, it returns the
        /// outlets mapped to that variety; otherwise it returns every outlet. The query has no
        /// ORDER BY.
        /// </summary>
        public BusinessResult<LookupVarietyOutletCollection> LoadVarietyOutlets(Common.List.Crop.LookupVarietyOutletFilter filter)
        {
            #region Filter

            // Unlike the other filters in this class, the null check reports the name
            // lookupVarietyOutletFilter, and IdsToLoad is required only in ById mode.
            ParameterHelper.CheckNullParameter(filter, "lookupVarietyOutletFilter");
            ParameterHelper.CheckNullParameter(filter.LoadingLevel, "loadingLevel");
            if (filter.LoadingLevel == Common.LoadingLevel.ById)
                ParameterHelper.CheckNullParameter(filter.IdsToLoad, "VarietyOutletIds");

            #endregion

            // Init result
            LookupVarietyOutletCollection loadedList = null;
            LookupVarietyOutlet lookup;
            String sQuery;
            DataAccessCommand comm;
            DataAccessReaderResult dr;

            // Init result
            BusinessResult<LookupVarietyOutletCollection> result = new BusinessResult<LookupVarietyOutletCollection>();

            using (DataAccessSession<SqlDataExceptionHandler<LookupVarietyOutletCollection>> session = new DataAccessSession<SqlDataExceptionHandler<LookupVarietyOutletCollection>>(result))
            {

                sQuery = "  SELECT  PV_System.VarietyOutlet.Id,\r\n" +
                                 " " + Common.DalTools.SqlQueryService.GetResourceString("PV_System.VarietyOutlet.NameResourceId", "Name") + " \r\n" +
                                                            "		FROM PV_System.VarietyOutlet ";
                // The mapping table is joined only when the mode is not ById and a
                // FarmstarVarietyId is given. The WHERE branch below tests the same pair of
                // conditions, so the mapping table is referenced only when it has been joined.
                if (filter.LoadingLevel != Common.LoadingLevel.ById)
                {
                    if (filter.FarmstarVarietyId != null)
                    {
                        sQuery += " INNER JOIN PV_System.FarmstarVariety_VarietyOutlet ON PV_System.VarietyOutlet.Id = PV_System.FarmstarVariety_VarietyOutlet.VarietyOutletId  ";
                    }
                }
                 
                // This method names the domain parameter @DomainId, not @LanlavikDomainId, and
                // binds it with CreateIntParameter.
                sQuery += " WHERE PV_System.VarietyOutlet.DomainId = @DomainId ";

                // ById takes precedence. For example, with LoadingLevel ById, IdsToLoad {4, 9} and
                // FarmstarVarietyId 12, the query filters on ids 4 and 9 only, and variety 12
                // contributes neither a join, a predicate nor a parameter.
                if (filter.LoadingLevel == Common.LoadingLevel.ById)
                {
                    sQuery += " AND PV_System.VarietyOutlet.Id IN (SELECT id FROM @Ids) ";
                }
                else if (filter.FarmstarVarietyId != null)
                {
                    sQuery += " AND  PV_System.FarmstarVariety_VarietyOutlet.FarmstarVarietyId = @FarmstarVarietyId ";
                }

                using (comm = session.CreateSqlCommand(sQuery))
                {
                    // The parameter collection is cleared before binding, so the command carries
                    // only the parameters added here.
                    comm.Parameters.Clear();
                    BusinessResult businessResult;
                    // The same GetLanlavikDomain call supplies the domain value and fills
                    // businessResult, which is merged after the optional parameters are added.
                    comm.Parameters.Add(Common.DalTools.SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out businessResult)));
                    if (filter.LoadingLevel == Common.LoadingLevel.ById)
                    {
                        comm.Parameters.Add(Common.DalTools.SqlQueryService.CreateIntTableParameter("@Ids", filter.IdsToLoad));
                    }
                    else if (filter.FarmstarVarietyId != null)
                    {
                        // The nullable FarmstarVarietyId is cast to int only after the null test,
                        // which mirrors the SQL branch that references @FarmstarVarietyId.
                        comm.Parameters.Add(Common.DalTools.SqlQueryService.CreateIntParameter("@FarmstarVarietyId", (int)filter.FarmstarVarietyId));
                    }
                    result.Merge(businessResult);

                    if (result.IsSuccess)
                    {
                        using (dr = comm.ExecuteReader())
                        {
                            loadedList = new LookupVarietyOutletCollection();
                            while (dr.Read())
                            {
                                lookup = new LookupVarietyOutlet();
                                // Id is read with GetValue<int> without a fallback argument,
                                // unlike the other int lookups in this class.
                                lookup.Id = dr.GetValue<int>("Id");
                                lookup.Name = dr.GetStringValue("Name");
                                loadedList.Add(lookup);
                            }
                        }
                    }
                }


                // Complete session
                if (result.IsSuccess)
                    session.Complete();
            }

            // Value result
            result.Value = loadedList;

            // Return result
            return result;
        }

        #endregion

        #region LoadFarmstarVarieties

        /// <summary>
        /// Returns Farmstar varieties of the current domain, sorted by name. Depending on the
        /// filter it returns the listed ids in ById mode, or the varieties of one botanical
        /// species, with ByLabel additionally limited to non-negative zones.
        /// </summary>
        public BusinessResult<LookupFarmstarVarietyCollection> LoadFarmstarVarieties(Common.List.Crop.LookupFarmstarVarietyFilter filter)
        {
            #region Filter

            ParameterHelper.CheckNullParameter(filter, "lookupCropFilter");
            ParameterHelper.CheckNullParameter(filter.LoadingLevel, "loadingLevel");
            if (filter.LoadingLevel == Common.LoadingLevel.ById)
                ParameterHelper.CheckNullParameter(filter.IdsToLoad, "FarmstarVarietyIds");

            #endregion

            // Init result
            LookupFarmstarVarietyCollection loadedList = null;
            LookupFarmstarVariety lookup;
            String sQuery;
            DataAccessCommand comm;
            DataAccessReaderResult dr;

            // Init result
            BusinessResult<LookupFarmstarVarietyCollection> result = new BusinessResult<LookupFarmstarVarietyCollection>();

            using (DataAccessSession<SqlDataExceptionHandler<LookupVarietyOutletCollection>> session = new DataAccessSession<SqlDataExceptionHandler<LookupVarietyOutletCollection>>(result))
            {

                sQuery = "  SELECT  PV_System.FarmstarVariety.Id,\r\n" +
                          "                         PV_System.FarmstarVariety.Zone,\r\n" +
                           "                        PV_System.FarmstarVariety.EDIBotanicalSpecies, \r\n" +
                                "                   PV_System.FarmstarVariety.Name,\r\n" +
                                "                   PV_System.FarmstarVariety.VarietyId ";
                // BS.Id is selected only when the BotanicalSpecies join is added under the
                // identical condition below, so the alias is never referenced without its join.
                // The reader does not read this extra column.
                if (filter.LoadingLevel != Common.LoadingLevel.ById)
                {
                    if (filter.BotanicalSpeciesId != null)
                    {
                        sQuery += " , BS.Id  ";
                    }
                }

                sQuery += " FROM PV_System.FarmstarVariety ";

                if (filter.LoadingLevel != Common.LoadingLevel.ById)
                {
                    if (filter.BotanicalSpeciesId != null)
                    {
                        // The join matches the variety's EDI species code against
                        // BotanicalSpecies. Because the WHERE clause then requires BS.Id =
                        // @BotanicalSpeciesId, varieties with no matching species row drop out
                        // whenever the species filter is in use.
                        sQuery += " LEFT JOIN PV_System.BotanicalSpecies AS BS ON PV_System.FarmstarVariety.EDIBotanicalSpecies = BS.EDIBotanicalSpeciesCode ";
                    }
                }

                sQuery += " WHERE PV_System.FarmstarVariety.DomainId = @DomainId ";

                // ByLabel keeps only rows whose zone is 0 or more. Since ByLabel is not ById, this
                // can combine with the species filter, for example zone >= 0 AND BS.Id = 3.
                if (filter.LoadingLevel == Common.LoadingLevel.ByLabel)
                {
                    sQuery += " AND PV_System.FarmstarVariety.zone >= 0 ";
                }

                // As in LoadVarietyOutlets, ById overrides BotanicalSpeciesId: no join, predicate
                // or parameter is added for the species in that mode.
                if (filter.LoadingLevel == Common.LoadingLevel.ById)
                {
                    sQuery += " AND PV_System.FarmstarVariety.Id IN (SELECT id FROM @Ids) ";
                }
                else if (filter.BotanicalSpeciesId != null)
                {
                    sQuery += " AND BS.Id = @BotanicalSpeciesId ";
                }

                // Rows are sorted by variety name, and this query ends with a semicolon.
                sQuery += " ORDER BY PV_System.FarmstarVariety.Name  ;";

                using (comm = session.CreateSqlCommand(sQuery))
                {
                    comm.Parameters.Clear();
                    BusinessResult businessResult;
                    comm.Parameters.Add(Common.DalTools.SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out businessResult)));
                    // The parameters follow the same ById-first branching as the SQL text, so @Ids
                    // and @BotanicalSpeciesId are each bound only when the query references them.
                    if (filter.LoadingLevel == Common.LoadingLevel.ById)
                    {
                        comm.Parameters.Add(Common.DalTools.SqlQueryService.CreateIntTableParameter("@Ids", filter.IdsToLoad));
                    }
                    else if (filter.BotanicalSpeciesId != null)
                    {
                        comm.Parameters.Add(Common.DalTools.SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", (int)filter.BotanicalSpeciesId));
                    }
                  
                   
                    result.Merge(businessResult);

                    if (result.IsSuccess)
                    {
                        using (dr = comm.ExecuteReader())
                        {
                            loadedList = new LookupFarmstarVarietyCollection();

                            while (dr.Read())
                            {
                                lookup = new LookupFarmstarVariety();
                                // Id and Zone are read as ints without fallback, the two text
                                // columns as strings, and VarietyId as a nullable Guid so that a
                                // missing variety link stays null.
                                lookup.Id = dr.GetValue<int>("Id");
                                lookup.Zone = dr.GetValue<int>("Zone");
                                lookup.EDIBotanicalSpecies = dr.GetStringValue("EDIBotanicalSpecies");
                                lookup.Name = dr.GetStringValue("Name");
                                lookup.VarietyId = dr.GetNullableValue<Guid>("VarietyId");
                                loadedList.Add(lookup);
                            }
                        }
                    }
                }


                // Complete session
                if (result.IsSuccess)
                    session.Complete();
            }

            // Value result
            result.Value = loadedList;

            // Return result
            return result;
        }

        #endregion

    }
}
