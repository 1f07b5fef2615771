/*
 * Loads three localized lookup lists for the current domain from PV_System tables: amount kinds,
 * supply cost kinds and harvest price kinds, each sorted by name. Each method opens a data access
 * session tied to its result, builds the query with a resource-string column aliased Name, copies
 * every row into a new collection and completes the session only when no violation was recorded.
 * Amount kinds also need two lookups made before the query: the right on function "196" and the
 * plot surface unit symbol. The right decides whether one kind is shown, and the symbol is added
 * to the name of another.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Economic
{
    public class LoadEconomicService : Lanlavik.ServiceModel.ServiceBase, ILoadEconomicService
    {

        public BusinessResult<LookupAmountKindCollection> LoadAmountKinds(LookupAmountKindFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            BusinessResult businessResult = new BusinessResult();
            // The rights lookup writes into its own businessResult, which is never merged into
            // result, so a failure here only leaves functionManager null. A null here (no
            // function, or not a FunctionPV) hides the By1000RealFeet kind further down.
            FunctionPV functionManager = ComputeRightDalService.GetFunctions(null, businessResult, false).GetFunction("196") as FunctionPV;

            BusinessResult<LookupAmountKindCollection> result = new BusinessResult<LookupAmountKindCollection>();
            BusinessResult brUnit;

            //Init
            string symbol = string.Empty;
            // The unit symbol stays empty when the unit lookup reports violations or returns no
            // unit; brUnit is not merged into result either.
            Unit unit = new LoadUnitService().LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Beech, out brUnit);
            if (!brUnit.HasViolations() && unit != null)
            {
                symbol = unit.Symbol;
            }

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                // The name column is produced by SqlQueryService.GetResourceString under the alias
                // Name, and the ORDER BY at the end sorts on that alias.
                string query = @" SELECT
                                        PV_System.AmountKind.Id,
                                        PV_System.AmountKind.NameResourceId,
                                        " + SqlQueryService.GetResourceString("PV_System.AmountKind.NameResourceId", "Name") + @"
                                   FROM
                                        PV_System.AmountKind
                                   WHERE
                                        PV_System.AmountKind.DomainId = @DomainId ";

                // The id restriction is applied only for LoadedFromId with a non-null IdsToLoad;
                // any other loading level returns every amount kind of the domain.
                if (filter.LoadingLevel == LoadingLevel.LoadedFromId && filter.IdsToLoad != null)
                {
                    query += " AND PV_System.AmountKind.Id IN (SELECT Id FROM @AmountKindIds) ";
                }
                query += "  ORDER BY Name;";

                using (DataAccessCommand oCmdDataAccess = session.CreateSqlCommand(query))
                {

                    // All three queries restrict rows to the domain returned by
                    // SqlQueryService.GetLanlavikDomainId.
                    oCmdDataAccess.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());

                    // This test must stay identical to the one that appended the IN clause, so
                    // that @AmountKindIds is bound exactly when the query refers to it.
                    if (filter.LoadingLevel == LoadingLevel.LoadedFromId && filter.IdsToLoad != null)
                    {
                        oCmdDataAccess.Parameters.Add(SqlQueryService.CreateIntTableParameter("@AmountKindIds", filter.IdsToLoad));
                    }

                    using (DataAccessReaderResult oReaderResult = oCmdDataAccess.ExecuteReader())
                    {
                        // The collection is created before the first Read, so a query that returns
                        // no rows yields an empty collection rather than a null Value.
                        result.Value = new LookupAmountKindCollection();
                        while (oReaderResult.Read())
                        {
                            // Prise en compte des droits
                            if (oReaderResult.GetStringValue("NameResourceId") != "PV_System.AmountKind.By1000RealFeet" || (functionManager != null && functionManager.RightType != RightType.None))
                            {
                                // Every row except By1000RealFeet is kept. By1000RealFeet is kept
                                // only when function "196" was found and its RightType is not
                                // None.
                                LookupAmountKind lookupAmountKind = new LookupAmountKind
                                {
                                    Id = oReaderResult.GetValue<int>("Id")
                                };

                                // Only the ByPlotSurfaceUnit kind gets the unit symbol after a
                                // space, e.g. Name "Per" with symbol "ha" gives "Per ha". With no
                                // symbol the name ends in a trailing space.
                                if (oReaderResult.GetStringValue("NameResourceId") == "PV_System.AmountKind.ByPlotSurfaceUnit")
                                {
                                    lookupAmountKind.Name = oReaderResult.GetStringValue("Name") + " " + symbol;
                                }
                                else
                                {
                                    lookupAmountKind.Name = oReaderResult.GetStringValue("Name");
                                }

                                result.Value.Add(lookupAmountKind);
                            }
                        }
                    }
                }

                // Complete is called only when result, which the session was created with, holds
                // no violations.
                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Loads every supply cost kind of the domain with no row filtering; the filter is only
        /// checked for null.
        /// </summary>
        public BusinessResult<LookupSupplyCostKindCollection> LoadSupplyCostKinds(LookupSupplyCostKindFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            BusinessResult<LookupSupplyCostKindCollection> result = new BusinessResult<LookupSupplyCostKindCollection>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                string query = @"   SELECT 
	                                      PV_System.SupplyCostKind.Id,
                                          PV_System.SupplyCostKind.NameResourceId,
                                          " + SqlQueryService.GetResourceString("PV_System.SupplyCostKind.NameResourceId", "Name") + @"
                                    FROM
	                                      PV_System.SupplyCostKind
                                    WHERE
	                                      PV_System.SupplyCostKind.DomainId = @DomainId
                                    ORDER BY Name;";

                using (DataAccessCommand oCmdDataAccess = session.CreateSqlCommand(query))
                {
                    oCmdDataAccess.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());

                    using (DataAccessReaderResult oReaderResult = oCmdDataAccess.ExecuteReader())
                    {
                        result.Value = new LookupSupplyCostKindCollection();
                        while (oReaderResult.Read())
                        {
                            result.Value.Add(new LookupSupplyCostKind
                            {
                                Id = oReaderResult.GetValue<int>("Id"),
                                Name = oReaderResult.GetStringValue("Name"),
                            });
                        }
                    }
                }

                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Loads every harvest price kind of the domain; as with supply cost kinds, the filter is
        /// only checked for null.
        /// </summary>
        public BusinessResult<LookupHarvestPriceKindCollection> LoadHarvestPriceKinds(LookupHarvestPriceKindFilter filter)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            BusinessResult<LookupHarvestPriceKindCollection> result = new BusinessResult<LookupHarvestPriceKindCollection>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                string query = @"   SELECT 
	                                      PV_System.HarvestPriceKind.Id,
                                          " + SqlQueryService.GetResourceString("PV_System.HarvestPriceKind.NameResourceId", "Name") + @"
                                    FROM
	                                      PV_System.HarvestPriceKind
                                    WHERE
	                                      PV_System.HarvestPriceKind.DomainId = @DomainId
                                    ORDER BY Name;";

                using (DataAccessCommand oCmdDataAccess = session.CreateSqlCommand(query))
                {
                    oCmdDataAccess.SetParam("@DomainId", SqlQueryService.GetLanlavikDomainId());

                    using (DataAccessReaderResult oReaderResult = oCmdDataAccess.ExecuteReader())
                    {
                        result.Value = new LookupHarvestPriceKindCollection();
                        while (oReaderResult.Read())
                        {
                            // Id is read as short here, unlike the int ids of the other two kinds,
                            // so the column values must fit in a short.
                            result.Value.Add(new LookupHarvestPriceKind
                            {
                                Id = oReaderResult.GetValue<short>("Id"),
                                Name = oReaderResult.GetStringValue("Name"),
                            });
                        }
                    }
                }

                if (!result.HasViolations())
                {
                    session.Complete();
                }
            }

            return result;
        }
    }
}
