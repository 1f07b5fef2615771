namespace Lanlavik.PV.Engine.DataAccess.Stock
{
    #region #using Directives

    //----------------------------------------------------------------------
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Engine.Economic;
    using Lanlavik.PV.Engine.Economic.Stock;

    using PV.Common.DalTools;

    using Rights;

    using Data;

    using Data.SqlClient;
    using System;
    using System.Data;
    using Microsoft.Data.SqlClient;
    using global::PV.Engine.Entities.Printing.DalFilters;
    using Lanlavik.PV.Common.Economic.Supply;
    using Progiciel.Data;

    //----------------------------------------------------------------------

    #endregion

    /// <summary>
    /// Data access layer class for loading stock prices
    /// </summary>
    public sealed class StockPriceSupplyLoader
    {
        #region #constants

        //----------------------------------------------------------------------
        // The query to retrieve the associated supply ids from the stock
        //----------------------------------------------------------------------
        private const string GetAssociatedSupplyIdsQuery =
            @"SELECT StockSupply.SupplyId AS SUPPLY_ID 
FROM PV.StockSupply AS StockSupply
WHERE StockSupply.DomainId = @DomainId
AND StockSupply.Id IN (SELECT Id FROM @StockPriceSupplyIds);";

        //----------------------------------------------------------------------

        #endregion

        #region #properties

        //----------------------------------------------------------------------
        // Database Builder instance
        //----------------------------------------------------------------------
        /// <summary>
        /// Particular connection class that will allow access to an SQL, Oracle or XML database
        /// set on the business object before launching any operation it does
        /// </summary>
        public Lanlavik.Data.ConnectBase Connect { get; set; }

        //----------------------------------------------------------------------
        // return's class
        //----------------------------------------------------------------------
        private Lanlavik.Data.BusinessResult _br;

        /// <summary>
        /// A <see cref="Lanlavik.Data.BusinessResult"/> instance set by default on the business object
        /// but that could be replaced by a new call to a special method to indicate that we
        /// need a brand new one.
        /// Use this object to handle whether it is a of a list or a unique object.
        /// </summary>
        public Lanlavik.Data.BusinessResult BR
        {
            get
            {
                if (_br == null)
                {
                    _br = new Lanlavik.Data.BusinessResult();
                }

                return _br;
            }
            set
            {
                _br = value;
            }
        }

        //----------------------------------------------------------------------

        /// <summary>
        /// Stock price supply filter.
        /// </summary>
        public StockPriceSupplyPrintingFilter Filter { get; set; }

        /// <summary>
        /// The order by.
        /// </summary>
        public string OrderBy { get; set; }

        //----------------------------------------------------------------------
        #endregion

        #region #public
        /// <summary>
        /// Performs load operation of the supply view
        /// using the informations of the current instance of business object
        /// properties.
        /// </summary>
        /// <returns></returns>
        public IDataReader Execute()
        {
            // A null supply list in the filter is replaced by a new list, so ids added below never
            // reach the filter object itself.
            var supplyIds = Filter.SupplyIds ?? new List<Guid>();
            var stockPriceSupplyIds = Filter.StockPriceSupplyIds ?? new List<Guid>();
            var harvestYearId = Filter.HarvestYearId;
            // Throws if the filter carries no current farm; every later step needs a farm id.
            var farmId = Filter.CurrentFarmId.Value;
            // Every step below shares this one connection; the reader returned at the end closes
            // it when the reader is disposed.
            var connect = (Progiciel.Data.Connect)Lanlavik.PV.Common.DalTools.DalHelper.GetConnectLocal(Connect);
            IDataReader reader = null;
            SqlCommand command = null;
            try
            {
                var userSettings = VelreTo.LoadUserSettings(connect, BR);
                // Each step reports failure through BR instead of throwing, so the flag is checked
                // after every step and null is returned before any later step runs.
                if (!BR.IsSuccess)
                {
                    return null;
                }

                // Stock update
                if (supplyIds.Count == 0 && stockPriceSupplyIds.Count > 0)
                {
                    var associatedSupplyIds = GetAssociatedSupplyIds(stockPriceSupplyIds, connect, BR);
                    if (!BR.IsSuccess)
                    {
                        return null;
                    }

                    // This widens the local supply list, so the query built later also filters on
                    // these supplies and gets the @SupplyIds parameter.
                    supplyIds.AddRange(associatedSupplyIds);
                }

                // A harvest year refresh works on the whole farm year and ignores the supply list;
                // only the date refresh is limited to supplies.
                if (Filter.PeriodKindId == (int)PeriodKind.HarvestYear)
                {
                    StockEngine.UpdateHarvestYearStock(connect, harvestYearId, farmId, BR);
                }
                else
                {
                    // StartingDate and EndingDate must both be set for a date period, or Value
                    // throws. Distinct drops supplies found both in the filter and through stock
                    // price supply ids.
                    StockEngine.WriteDateStock(farmId, Filter.StartingDate.Value, Filter.EndingDate.Value, supplyIds.Distinct(), connect, BR);
                }

                // One check covers whichever stock refresh ran above; the price query must not run
                // over stock that failed to refresh.
                if (!BR.IsSuccess)
                {
                    return null;
                }

                var functionManager = Lanlavik.PV.Common.Right.ComputeRightDalService.GetFunctions(connect, BR, false);
                if (!BR.IsSuccess)
                {
                    return null;
                }

                // Query
                string query = BuildLoadStockPriceSupplyQuery(Filter, OrderBy, supplyIds, stockPriceSupplyIds, functionManager, userSettings);
                command = connect.CreateSqlCommand(query);

                // Parameters
                AddSqlParameters(Filter, supplyIds, stockPriceSupplyIds, harvestYearId, farmId, command);

                // The connection is closed when the caller disposes the reader, so the caller owns
                // it from here.
                reader = command.ExecuteReader(CommandBehavior.CloseConnection);
                return reader;
            }
            catch (SqlException se)
            {
                // The SQL error is recorded in BR for the caller and then rethrown unchanged.
                new SqlDataExceptionHandler<object>().Analyze(se, BR);
                throw;
            }
            finally
            {
                if (reader == null)
                {
                    command?.Dispose();
                    Lanlavik.PV.Common.DalTools.DalHelper.DisposeConnectLocal(connect, Connect);
                }
            }
        }

        /// <summary>
        /// Gets the supply ids from the stock price supply.
        /// </summary>
        /// <param name="stockPriceSupplyIds">List of stock price supply ids.</param>
        /// <param name="connect">Connection to the database.</param>
        /// <param name="br">Business result.</param>
        /// <returns>List of supply ids.</returns>
        private static List<Guid> GetAssociatedSupplyIds(IEnumerable<Guid> stockPriceSupplyIds, ConnectBase connect, Lanlavik.Data.BusinessResult br)
        {
            var result = new List<Guid>();
            // The work is committed only when Complete is called, which happens only if BR still
            // reports success after the read.
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                using (var command = dataAccessSession.CreateSqlCommand(GetAssociatedSupplyIdsQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@StockPriceSupplyIds", stockPriceSupplyIds));
                    using (DataAccessReaderResult dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            result.Add(SqlQueryService.GetGuidFromDataReader(dataReader, "SUPPLY_ID"));
                        }
                    }
                }

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Adding of parameters to SQL request
        /// </summary>
        /// <param name="filter">Price supply printing filter.</param>
        /// <param name="supplyIds">Supply ids.</param>
        /// <param name="stockPriceSupplyIds">Stock price supply ids..</param>
        /// <param name="harvestYearId">Harvest year id..</param>
        /// <param name="farmId">Farm id..</param>
        /// <param name="command">Sql command to add parameters to.</param>
        private static void AddSqlParameters(
            StockPriceSupplyPrintingFilter filter,
            List<Guid> supplyIds,
            List<Guid> stockPriceSupplyIds,
            Guid harvestYearId,
            Guid farmId,
            SqlCommand command)
        {
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
            // Table parameters are added only when their lists hold ids. This matches the FilterOn
            // flags in the query builder, so the query and its parameters must keep the same
            // emptiness tests.
            if (stockPriceSupplyIds.Count > 0)
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@StockPriceSupplyIds", stockPriceSupplyIds));
            }

            if (supplyIds.Count > 0)
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", supplyIds));
            }

            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
            // Date parameters exist only for a date period. @EndingHarvestYearId is the calendar
            // year of the ending date, e.g. an ending date in 2023 gives 2023.
            if (filter.PeriodKindId == (int)PeriodKind.Date)
            {
                command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", filter.StartingDate));
                command.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", filter.EndingDate));
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@EndingHarvestYearId", filter.EndingDate.Value.Year));
            }
        }

        /// <summary>
        /// Builds the query to load supply stock prices
        /// </summary>
        /// <param name="filter">Price supply printing filter.</param>
        /// <param name="orderBy">Order by clause.</param>
        /// <param name="supplyIds">Supply ids.</param>
        /// <param name="stockPriceSupplyIds">Stock price supply ids.</param>
        /// <param name="functionManager">Function manager.</param>
        /// <param name="setting">User settings.</param>
        /// <returns></returns>
        private static string BuildLoadStockPriceSupplyQuery(StockPriceSupplyPrintingFilter filter, string orderBy, List<Guid> supplyIds, List<Guid> stockPriceSupplyIds, FunctionManager functionManager, EconomicUserSettings setting)
        {
            // Build query
            var builder = new LoadStockPriceSupplyQueryBuilder
            {
                PeriodKind = (Lanlavik.PV.Common.PeriodKind)filter.PeriodKindId,
                SupplyPriceKind = (SupplyPriceKind)setting.SupplyCostKindId,
                FilterOnSupply = supplyIds.Count > 0,
            };

            // Set from the same non-empty test that AddSqlParameters uses, so the query refers to
            // @StockPriceSupplyIds only when that parameter is added.
            builder.FilterOnStockPriceSupply = stockPriceSupplyIds != null && stockPriceSupplyIds.Count > 0;
            builder.FunctionManager = functionManager;
            builder.OrderBy = orderBy;
            // A missing flag counts as false.
            builder.IsForNFluxDeclaration = filter.IsForNFluxDeclaration.GetValueOrDefault(false);
            builder.Build();
            return builder.Query;
        }
        #endregion
    }
}
