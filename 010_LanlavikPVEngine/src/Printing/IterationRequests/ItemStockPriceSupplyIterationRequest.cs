/*
 * Loads the stock price supply rows for a single supply into the "Mouvements_stocks_appros" report
 * iteration. InitCycleWithParameters reads the IDT_APPRO value from the current record of the
 * enclosing stock price supply iteration. It then passes that value to InitCycleFromSupplyId,
 * which stores it as the only entry of CycleIds. NeedIterationData later takes CycleIds[0] as the
 * supply id. It adds the farm from a farm iteration in the tree and the harvest year and period
 * settings from the iteration parameters. So the cycle must be initialised before data is
 * requested.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using PV.Engine.Entities.Printing.IterationParameters;
using PV.Engine.Entities.Printing.DalFilters;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Engine.DataAccess;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class ItemStockPriceSupplyIterationRequest : IterationRequestBase
    {

        #region Public methods

        #region IIterationRequest Members

        /// <summary>
        /// Name
        /// </summary>
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }

        /// <summary>
        /// Name static
        /// </summary>
        public static string StaticName
        {
            get { return "Mouvements_stocks_appros"; }
        }


        /// <summary>
        /// Only an iteration whose name equals "Mouvements_stocks_appros" gets data here; any other
        /// name is forwarded to NeedOtherIteration. The method returns true on every path, even
        /// after an exception has been passed to IterationExceptionHandler.Analyze.
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    ItemStockPriceSupplyPrintingFilter oFilter;
                    BusinessResult oBusinessResult = new BusinessResult();



                    Guid? nFarmId = null;
                    // When no farm iteration is found, FarmId stays null in the filter.
                    Reporting.Data.ReportDescription.Iteration oFarmIterationRequest = GetIterationInTree(FarmIterationRequest.StaticName, e.Iteration);
                    if (oFarmIterationRequest != null)
                    {
                        nFarmId = (System.Guid)oFarmIterationRequest.CurrentDataRecord["EXPLOIT_IDT"];
                    }
                    // IterationParameters is cast here with no null check, so it must hold an
                    // ItemStockPriceSupplyIterationParameters. Any cast failure lands in the catch
                    // below.
                    Guid nHarvestYearId = ((ItemStockPriceSupplyIterationParameters)IterationParameters).HarvestYearId;
                    int nPeriodKindId = ((ItemStockPriceSupplyIterationParameters)IterationParameters).PeriodKindId;
                    DateTime? dtStartingDate = ((ItemStockPriceSupplyIterationParameters)IterationParameters).StartingDate;
                    DateTime? dtEndingDate = ((ItemStockPriceSupplyIterationParameters)IterationParameters).EndingDate;

                    // SupplyId is the single id that InitCycleFromSupplyId stored. If no cycle was
                    // set up, indexing CycleIds throws and the catch handles it.
                    oFilter = new ItemStockPriceSupplyPrintingFilter()
                    {
                        SupplyId = CycleIds[0],
                        FarmId = nFarmId,
                        HarvestYearId = nHarvestYearId,
                        PeriodKindId = nPeriodKindId,
                        StartingDate = dtStartingDate,
                        EndingDate = dtEndingDate,
                    };

                    // A new Connect is opened just for this load and is disposed when the using
                    // block ends, after the data source has been assigned.
                    using (Connect connect = new Connect())
                    {
                        connect.Open();
                        e.DataSource = DataAccessDalService.LoadItemStockPriceSupply(oFilter, e.Iteration.SortDescriptions, connect, oBusinessResult);
                    }
                }
                catch (Exception ex)
                {
                    IterationExceptionHandler iteh = new IterationExceptionHandler();
                    iteh.Analyze(ex, this);
                }

            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }

        /// <summary>
        /// InitCycleWithParameters
        /// </summary>
        public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // The context id is the IDT_APPRO column of the parent stock price supply iteration's
            // current record. If there is no such parent, the id stays null and CycleIds is left
            // as it was.
            Reporting.Data.ReportDescription.Iteration stockPriceSupplyReportElement = GetParentIterationInTree(StockPriceSupplyIterationRequest.StaticName, iteration);
            if (stockPriceSupplyReportElement != null)
            {
                idForDataContext = (System.Guid)stockPriceSupplyReportElement.CurrentDataRecord["IDT_APPRO"];
                InitCycleFromSupplyId((Guid)idForDataContext);
            }

        }

        /// <summary>
        /// InitCycleFromSupplyId
        /// </summary>
        /// <returns>int</returns>
        public int InitCycleFromSupplyId(Guid supplyId)
        {
            // Clears any selection and replaces CycleIds with a one-element list holding supplyId.
            // The count check therefore always passes, and the method returns 1.
            SelectedIds = null;
            List<Guid> SuppliesToPrint = new List<Guid>();
            SuppliesToPrint.Add(supplyId);

            if (SuppliesToPrint.Count > 0)
            {
                CycleIds = SuppliesToPrint;
            }
            return SuppliesToPrint.Count;
        }



        #endregion

        #endregion
    }
}
