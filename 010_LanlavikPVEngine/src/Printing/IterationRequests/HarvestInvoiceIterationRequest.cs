/*
 * Supplies the sales-invoice iteration of a report in one of two cycle modes. Under a farm
 * iteration, InitCycleFromFarmId queries the ids of the farm's standard and supply invoices,
 * narrowed by harvest year or date range and optionally by selected harvests, and sets
 * IsHarvestInvoiceIdsCycle to 1. Under a harvest iteration, InitCycleFromHarvestId makes the
 * harvest id the only cycle entry and sets the flag to 0. NeedIterationData reads that flag to
 * decide whether the loader filters by a list of invoice ids or by one harvest id, and adds the
 * period settings from IterationParameters and the farm from the tree. InitCycleWithParameters
 * must therefore run before NeedIterationData.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class HarvestInvoiceIterationRequest : IterationRequestBase
    {
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }

        public static string StaticName
        {
            get { return "Facture_vente"; }
        }

        /// <summary>
        /// Flag indiquant si le cycle en cours est de type 'HarvestInvoiceIdsCycle'
        /// </summary>
        public short IsHarvestInvoiceIdsCycle { get; set; }

        /// <summary>
        /// A farm parent takes precedence, and the harvest parent is looked up only when no farm
        /// iteration encloses this one. If neither exists, idForDataContext is null and the cycle
        /// and flag keep their previous values.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;

            var farmTree = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);

            if (farmTree != null)
            {
                idForDataContext = (Guid)farmTree.CurrentDataRecord["EXPLOIT_IDT"];
                InitCycleFromFarmId(idForDataContext);
            }
            else
            {
                var harvestTree = GetParentIterationInTree(HarvestIterationRequest.StaticName, iteration);

                if (harvestTree != null)
                {
                    idForDataContext = (Guid)harvestTree.CurrentDataRecord["IDT"];
                    InitCycleFromHarvestId(idForDataContext);
                }
            }
        }

        #region Cycle initialization

        /// <summary>
        /// Builds a one-entry cycle holding the harvest id. Flag 0 tells NeedIterationData to read
        /// CycleIds[0] as a harvest id rather than as invoice ids. harvestId must have a value, or
        /// .Value throws.
        /// </summary>
        private int InitCycleFromHarvestId(Guid? harvestId)
        {
            SelectedIds = null;

            var reportDataCycleIds = new List<Guid>();
            reportDataCycleIds.Add(harvestId.Value);

            if (reportDataCycleIds.Count > 0)
            {
                CycleIds = reportDataCycleIds;
            }

            IsHarvestInvoiceIdsCycle = 0;

            return reportDataCycleIds.Count;
        }

        private int InitCycleFromFarmId(Guid? farmId)
        {
            SelectedIds = null;

            var reportDataCycleIds = new List<Guid>();

            PeriodKind periodKind = PeriodKind.Year;
            Guid? harvestYearId = Guid.Empty;
            DateTime? startingDate = null;
            DateTime? endingDate = null;
            List<Guid> harvestIds = new List<Guid>();

            // Without IterationParameters the defaults apply: a yearly period with an empty year,
            // which the tests below treat as no year filter, and no date or harvest filters.
            if (IterationParameters != null)
            {
                periodKind = (PeriodKind)((HarvestInvoiceIterationParameters)IterationParameters).PeriodKindId;
                harvestYearId = ((HarvestInvoiceIterationParameters)IterationParameters).HarvestYearId;
                startingDate = ((HarvestInvoiceIterationParameters)IterationParameters).StartingDate;
                endingDate = ((HarvestInvoiceIterationParameters)IterationParameters).EndingDate;
                harvestIds = ((HarvestInvoiceIterationParameters)IterationParameters).SelectedHarvestIds;
            }

            var cnx = Connect;

            try
            {
                string sql = @"SELECT DISTINCT HI.Id
                                        FROM PV.HarvestInvoice HI";
                // The FROM part and the conditions are kept apart so the harvest joins can be
                // appended to the FROM part before the WHERE text is joined on at the end. The two
                // invoice kinds are written into the text as the integer values of the enum.
                string sqlConditions = $@" WHERE HI.DomainId = @DomainId  
                                      AND HI.HarvestInvoiceKindId IN ({(int)HarvestInvoiceKind.Standard}, {(int)HarvestInvoiceKind.Supply})
                                      AND HI.FarmId = @FarmId ";

                // Year and date filters exclude each other: a year applies only outside ByDate,
                // and dates apply only in ByDate, where each bound is optional. Example: ByDate
                // with only a starting date gives HI.Date >= @StartingDate and no upper bound.
                if (!GuidHelper.IsNullOrEmpty(harvestYearId) && periodKind != PeriodKind.ByDate)
                {
                    sqlConditions += " AND HI.HarvestYearId = @HarvestYearId ";
                }

                if (periodKind == PeriodKind.ByDate && startingDate.HasValue)
                {
                    sqlConditions += " AND HI.Date >= @StartingDate ";
                }

                if (periodKind == PeriodKind.ByDate && endingDate.HasValue)
                {
                    sqlConditions += " AND HI.Date <= @EndingDate ";
                }

                // The joins through invoice lines and harvest movements keep only invoices with at
                // least one line tied to a selected harvest. DISTINCT collapses the repeats
                // produced by an invoice with several such lines.
                if (EnumerableHelper.IsNotNullOrEmpty(harvestIds))
                {
                    sql += @" INNER JOIN PV.HarvestInvoiceLine HIL ON (HI.DomainId = HIL.DomainId AND HI.Id = HIL.HarvestInvoiceId)
                                      INNER JOIN PV.ActionSupport_HarvestMovement ASHM ON (HIL.DomainId = ASHM.DomainId AND HIL.HarvestMovementId = ASHM.Id)";
                    sqlConditions += " AND ASHM.HarvestId IN (SELECT Id FROM @HarvestIds)";
                }

                sql += sqlConditions + @";";

                var cmd = cnx.CreateSqlCommand(sql);

                // Each parameter below is added under the same test as its condition above.
                // Changing one test without the other leaves a placeholder unbound or adds an
                // unused parameter.
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));

                if (!GuidHelper.IsNullOrEmpty(harvestYearId) && periodKind != PeriodKind.ByDate)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));
                }

                if (periodKind == PeriodKind.ByDate && startingDate.HasValue)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", startingDate));
                }

                if (periodKind == PeriodKind.ByDate && endingDate.HasValue)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", endingDate));
                }

                if (EnumerableHelper.IsNotNullOrEmpty(harvestIds))
                {
                    // The harvest ids go as a table-valued parameter, which the SQL reads with
                    // SELECT Id FROM @HarvestIds.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", harvestIds));
                }


                using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        reportDataCycleIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                    }

                    reader.Close();
                }
            }
            catch (Exception exception)
            {
                // On failure, the ids read so far are kept, and the cycle and flag are still set
                // below.
                new IterationExceptionHandler().Analyze(exception, this);
            }

            // Set even when nothing was found, so that NeedIterationData lists none for this farm.
            CycleIds = reportDataCycleIds;

            IsHarvestInvoiceIdsCycle = 1;

            return reportDataCycleIds.Count;
        }
        #endregion

        /// <summary>
        /// Loads only its own iteration and passes others to NeedOtherIteration. Returns true on
        /// every path, including the early return for an empty farm cycle.
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    HarvestInvoicePrintingFilter filter;

                    var br = new Data.BusinessResult();

                    // These defaults (yearly period, no year, no dates) stand unless
                    // IterationParameters is set.
                    var periodKind = (int)PeriodKind.Year;
                    DateTime? startingDate = null;
                    DateTime? endingDate = null;
                    Guid harvestYearId = Guid.Empty;
                    List<Guid> selectedIds = new List<Guid>();
                    Guid harvestId = Guid.Empty;
                    List<SortedColumn> columns = null;
                    Guid? farmId = null;

                    var farmTree = GetIterationInTree(FarmIterationRequest.StaticName, e.Iteration);

                    if (farmTree != null)
                    {
                        farmId = (Guid)farmTree.CurrentDataRecord["EXPLOIT_IDT"];
                    }

                    if (IterationParameters != null)
                    {
                        periodKind = ((HarvestInvoiceIterationParameters)IterationParameters).PeriodKindId;
                        startingDate = ((HarvestInvoiceIterationParameters)IterationParameters).StartingDate;
                        endingDate = ((HarvestInvoiceIterationParameters)IterationParameters).EndingDate;
                        harvestYearId = ((HarvestInvoiceIterationParameters)IterationParameters).HarvestYearId;
                    }

                    if (IsHarvestInvoiceIdsCycle == 1)
                    {
                        // An explicit selection takes priority over the ids found by the farm
                        // query; if both are empty and no farm set the cycle, the filter gets an
                        // empty list.
                        if (SelectedIds != null && SelectedIds.Count > 0)
                        {
                            selectedIds = SelectedIds;
                        }
                        else if (CycleIds != null && CycleIds.Count > 0)
                        {
                            selectedIds = CycleIds;
                        }
                        // A farm without invoices has an empty cycle: it lists none, where the
                        // loader would read no id as every invoice of the farm.
                        else if (CycleIds != null)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // Flag 0 is harvest mode and also the default before any farm cycle. Here
                        // CycleIds[0] is the harvest id and HarvestInvoiceIds stays an empty list.
                        harvestId = CycleIds[0];
                    }

                    filter = new HarvestInvoicePrintingFilter
                    {
                        PeriodKind = periodKind,
                        StartingDate = startingDate,
                        EndingDate = endingDate,
                        HarvestYearId = harvestYearId,
                        HarvestInvoiceIds = selectedIds,
                        HarvestId = harvestId,
                        FarmId = farmId
                    };

                    // Sorting follows the iteration's SortDescriptions through GetOrderBy, with
                    // columns passed as null.
                    e.DataSource = DataAccessDalService.LoadHarvestInvoices(filter, GetOrderBy(e.Iteration.SortDescriptions, columns, this), null, br);
                }
                catch (Exception exception)
                {
                    new IterationExceptionHandler().Analyze(exception, this);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }

            return true;
        }
    }
}
