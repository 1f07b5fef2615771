/*
 * Supplies a report iteration with stock price supply records for a farm. When a cycle starts,
 * InitCycleWithParameters reads the farm id from the enclosing farm iteration. InitCycleFromFarmId
 * then settles on a harvest year, calls StockEngine.UpdateHarvestYearStock for it, queries the
 * matching stock supply ids and stores them in CycleIds. Later, NeedIterationData turns those ids
 * (or SelectedIds, which take priority) and the iteration parameters into a
 * StockPriceSupplyPrintingFilter and loads the data source through DataAccessDalService. Both
 * paths read IterationParameters as StockPriceSupplyIterationParameters, and exceptions raised
 * inside their try blocks go to IterationExceptionHandler instead of propagating.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using PV.Engine.Entities.Printing.IterationParameters;
using PV.Engine.Entities.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Data.FormatState;
using Lanlavik.Reporting.Data.Behaviors;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Common.List.HarvestYear;
using Microsoft.Data.SqlClient;
using System.Data;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class StockPriceSupplyIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Value returned or used to represent the name of the iteration generated
        /// by structure description in ModBoxRef Web site.
        /// </summary>
        public override string Name => StaticName;

        /// <summary>
        /// Static value used the same way of the Name, but can be set before any initializations.
        /// </summary>
        public static string StaticName => "Stocks_appros";

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only requests for this iteration are answered here. Any other iteration name is
            // handed on through NeedOtherIteration, and the method returns true in both cases.
            if (e.Iteration.Name == Name)
            {
                try
                {
                    StockPriceSupplyPrintingFilter filter;
                    var result = new BusinessResult();
                    List<SortedColumn> orderBy = null;
                    List<Guid> stockPriceSupplyIds = new List<Guid>();

                    Guid? currentFarmId = null;
                    Iteration farmIteration = null;

                    // try to get id with iteration data
                    farmIteration = GetIterationInTree(FarmIterationRequest.StaticName, e.Iteration);
                    // The farm iteration is searched with GetIterationInTree, not the parent-only
                    // lookup used in InitCycleWithParameters. When none is found, CurrentFarmId
                    // stays null in the filter.
                    if (farmIteration != null)
                    {
                        currentFarmId = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
                    }

                    var periodKindId = ((StockPriceSupplyIterationParameters)IterationParameters).PeriodKindId;
                    var startingDate = ((StockPriceSupplyIterationParameters)IterationParameters).StartingDate;
                    var endingDate = ((StockPriceSupplyIterationParameters)IterationParameters).EndingDate;
                    // The NFlux flag comes from the type of the reporting request's specific
                    // parameters, not from the iteration parameters that InitCycleFromFarmId reads
                    // its own NFlux flag from.
                    var isNFluxDeclaration = ReportingRequest.SpecificParameters is NFluxDeclarationDocumentParameters;
                    if (IterationParameters != null)
                    {
                        orderBy = ((StockPriceSupplyIterationParameters)IterationParameters).SortedColumns;
                    }

                    // Explicitly selected ids win over the ids gathered when the cycle was
                    // initialised. If both lists are null or empty, the filter receives an empty
                    // id list.
                    if (SelectedIds?.Count > 0)
                    {
                        stockPriceSupplyIds = SelectedIds;
                    }
                    else if (CycleIds?.Count > 0)
                    {
                        stockPriceSupplyIds = CycleIds;
                    }

                    filter = new StockPriceSupplyPrintingFilter()
                    {
                        StockPriceSupplyIds = stockPriceSupplyIds,
                        SupplyIds = ((StockPriceSupplyIterationParameters)IterationParameters).SelectedSupplyIds,
                        CurrentFarmId = currentFarmId,
                        HarvestYearId = ((StockPriceSupplyIterationParameters)IterationParameters).HarvestYearId,
                        PeriodKindId = periodKindId,
                        StartingDate = startingDate,
                        EndingDate = endingDate,
                        FarmIds = ((StockPriceSupplyIterationParameters)IterationParameters).FarmIds,
                        IsForNFluxDeclaration = isNFluxDeclaration
                    };

                    // The iteration's sort descriptions and the parameter columns are both given
                    // to GetOrderBy. The BusinessResult is local and is not inspected after the
                    // load.
                    e.DataSource = new DataAccessDalService().LoadStockPriceSupply(filter, GetOrderBy(e.Iteration.SortDescriptions, orderBy, this), null, result);

                }
                catch (Exception exception)
                {
                    // Exceptions are analysed rather than rethrown, so e.DataSource keeps whatever
                    // value it had and the method still returns true.
                    new IterationExceptionHandler().Analyze(exception, this);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }

            return true;
        }

        /// <summary>
        /// This method set all StockSupply (filtered by FarmId and HarvestYearId) Ids  into the first iteration of the cycle
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Search first farm iteration and put it as idForDataContext
            idForDataContext = null;
            // Without an enclosing farm iteration, idForDataContext stays null and no cycle ids
            // are computed.
            var farmIteration = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);

            if (farmIteration != null)
            {
                idForDataContext = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
                InitCycleFromFarmId(idForDataContext, ((StockPriceSupplyIterationParameters)IterationParameters).HarvestYearId);
            }
        }

        public int InitCycleFromFarmId(Guid? farmId, Guid? harvestYearId)
        {
            // Clear selected ids
            SelectedIds = null;

            var newCycleIds = new List<Guid>();

            int periodKindId = ((StockPriceSupplyIterationParameters)IterationParameters).PeriodKindId;
            DateTime? startingDate = ((StockPriceSupplyIterationParameters)IterationParameters).StartingDate;
            DateTime? endingDate = ((StockPriceSupplyIterationParameters)IterationParameters).EndingDate;
            var isNFluxDeclarationReport = ((StockPriceSupplyIterationParameters)IterationParameters).IsNFluxDeclarationReport;

            // Both bounds default to the current calendar year, and the range query uses them as
            // they are for any period kind other than Period and HarvestYear.
            var startingHarvestYearId = DateTime.Now.Year;
            var endingHarvestYearId = DateTime.Now.Year;

            // For a Period, the range starts at the year of the starting date. It extends to the
            // ending date's year only for the NFlux declaration report and otherwise covers just
            // the starting year, so a period spanning two calendar years selects both years for
            // NFlux and only the first one elsewhere.
            if (periodKindId == (int)PeriodKind.Period)
            {
                startingHarvestYearId = startingDate.Value.Year;
                if (isNFluxDeclarationReport)
                {
                    endingHarvestYearId = endingDate.Value.Year;
                }
                else
                {
                    endingHarvestYearId = startingDate.Value.Year;
                }
            }

            var result = new BusinessResult();

            Guid harvestYearIdKey;
            // For HarvestYear the id comes straight from the parameters. Every other kind maps
            // endingHarvestYearId onto a harvest year row, and FirstOrDefault yields Guid.Empty
            // when no row has that YearId.
            if (periodKindId == (int)PeriodKind.HarvestYear)
            {
                harvestYearIdKey = harvestYearId.Value;
            }
            else
            {
                var harvestYears = LoadHarvestYears(Connect, result);

                harvestYearIdKey = harvestYears.Where(item => item.YearId == endingHarvestYearId).Select(item => item.Id).FirstOrDefault();


                // Take the youngest harvest year by default
                if (harvestYearIdKey == Guid.Empty)
                {
                    // LoadHarvestYears orders rows by ascending YearId, so the last element is the
                    // harvest year with the highest YearId.
                    harvestYearIdKey = harvestYears[harvestYears.Count - 1].Id;
                }
            }


            // The stock of the chosen harvest year is updated before the supply ids are read.
            // Because this call sits outside the try block, an exception from it reaches the
            // caller instead of IterationExceptionHandler.
            StockEngine.UpdateHarvestYearStock(Connect, harvestYearIdKey, farmId.Value, result);

            try
            {

                SqlCommand stockPriceSupplyInitCyclesSqlCommand = null;
                // The WHERE tail depends on the period kind. HarvestYear filters on the
                // StockSupply's own HarvestYearId; any other kind keeps rows whose harvest year
                // YearId lies in the inclusive range. Through the LEFT JOIN, rows without a
                // harvest year get a NULL YearId, which fails both comparisons.
                stockPriceSupplyInitCyclesSqlCommand = Connect.CreateSqlCommand(
                    @"SELECT
                                        PV.StockSupply.Id AS StockSupplyId
                                    FROM
                                        PV.StockSupply
                                        LEFT OUTER JOIN PV.HarvestYear ON PV.HarvestYear.Id = PV.StockSupply.HarvestYearId
                                    WHERE
                                        PV.StockSupply.FarmId = @FarmId
                                        AND
                                        PV.StockSupply.DomainId = @DomainId " +
        (periodKindId == (int)PeriodKind.HarvestYear ?
        @" AND
                                  PV.StockSupply.HarvestYearId = @HarvestYearId ; "
        :
        @" AND
                                  PV.HarvestYear.YearId >= @StartingHarvestYearId
                                  AND
                                  PV.HarvestYear.YearId <= @EndingHarvestYearId ; "));

                stockPriceSupplyInitCyclesSqlCommand.Parameters.Clear();
                stockPriceSupplyInitCyclesSqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                stockPriceSupplyInitCyclesSqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));

                // The parameters added here must follow the same branch used to build the SQL
                // text, because each branch references different variables.
                if (periodKindId == (int)PeriodKind.HarvestYear)
                {
                    stockPriceSupplyInitCyclesSqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId));
                }
                else
                {
                    stockPriceSupplyInitCyclesSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@StartingHarvestYearId", startingHarvestYearId));
                    stockPriceSupplyInitCyclesSqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@EndingHarvestYearId", endingHarvestYearId));
                }

                using (SqlDataReader datareader = stockPriceSupplyInitCyclesSqlCommand.ExecuteReader(CommandBehavior.Default))
                {
                    while (datareader.Read())
                    {
                        newCycleIds.Add(SqlQueryService.GetGuidFromDataReader(datareader, "StockSupplyId"));
                    }
                    datareader.Close();
                }
            }
            catch (Exception exception)
            {
                new IterationExceptionHandler().Analyze(exception, this);
            }

            // CycleIds is replaced only when rows were found, so an empty result keeps the
            // previous cycle ids while the method returns 0.
            if (newCycleIds.Count > 0)
            {
                CycleIds = newCycleIds;
            }

            return newCycleIds.Count;
        }

        /// <summary>
        /// Load the list of harvest years from database.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="br"></param>
        private static List<HarvestYear> LoadHarvestYears(ConnectBase conn, BusinessResult br)
        {
            // Holds the harvest years of the current domain in ascending YearId order, the order
            // InitCycleFromFarmId relies on for its last-element fallback.
            var harvestYears = new List<HarvestYear>();

            var selectHarvestYearsSql =
@"
SELECT 
    PV.HarvestYear.Id, 
    PV.HarvestYear.YearId
FROM PV.HarvestYear
WHERE 
    PV.HarvestYear.DomainId = @DomainId
ORDER BY PV.HarvestYear.YearId
";
            using (var dataAccessSession = new DataAccessSession<Progiciel.Data.SqlClient.DataAccessExceptionHandler>(conn, br))
            using (var getStructureItemTypescommand = dataAccessSession.CreateSqlCommand(selectHarvestYearsSql))
            {
                getStructureItemTypescommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                using (var reader = getStructureItemTypescommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var harvestYear = new HarvestYear();

                        harvestYear.Id = reader.GetValue<Guid>("Id");

                        harvestYear.YearId = reader.GetValue<int>("YearId");

                        harvestYears.Add(harvestYear);
                    }
                }

                // The session is completed only when the BusinessResult reports success.
                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return harvestYears;
        }
    }
}
