/*
 * Supplies the sales-invoice-line iteration, which sets up a cycle only when it sits under a
 * sales-invoice iteration. If a harvest iteration is also in the tree, the harvest id becomes the
 * single cycle entry and IsHarvestInvoiceLineIdsCycle is 0. Otherwise
 * InitCycleFromHarvestInvoiceId queries the line ids of the current invoice, narrowed by selected
 * harvests and by harvest year or date range, and sets the flag to 1. NeedIterationData uses the
 * flag to pass either those line ids or a harvest and invoice pair to LoadHarvestInvoiceLines, and
 * adds the period settings from IterationParameters.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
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
    public class HarvestInvoiceLineIterationRequest : IterationRequestBase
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
            get { return "Ligne_facture_vente"; }
        }

        /// <summary>
        /// Exploit Id
        /// </summary>
        public Guid FarmId { get; set; }

        /// <summary>
        /// Flag indiquant si le cycle en cours est de type 'HarvestInvoiceLineIdsCycle'
        /// </summary>
        public short IsHarvestInvoiceLineIdsCycle { get; set; }

        /// <summary>
        /// With no invoice iteration above, nothing is set and idForDataContext stays null. The
        /// invoice record's IDT_FACTURE is used only when no harvest iteration is found.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;

            var iterationTree = GetParentIterationInTree(HarvestInvoiceIterationRequest.StaticName, iteration);

            if (iterationTree != null)
            {
                var harvestTree = GetIterationInTree(HarvestIterationRequest.StaticName, iteration);

                if (harvestTree != null)
                {
                    idForDataContext = (Guid)harvestTree.CurrentDataRecord["IDT"];
                    InitCycleFromHarvestId(idForDataContext);
                }
                else
                {
                    idForDataContext = (Guid)iterationTree.CurrentDataRecord["IDT_FACTURE"];
                    InitCycleFromHarvestInvoiceId(idForDataContext.Value);
                }
            }
        }

        #region Cycle initialization

        /// <summary>
        /// Works as in the invoice request: a one-entry cycle holding the harvest id, flag 0, and a
        /// result of 1. harvestId must have a value, or .Value throws.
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

            IsHarvestInvoiceLineIdsCycle = 0;

            return reportDataCycleIds.Count;
        }

        private int InitCycleFromHarvestInvoiceId(Guid harvestInvoiceId)
        {
            SelectedIds = null;

            var reportDataCycleIds = new List<Guid>();

            PeriodKind periodKind = PeriodKind.Year;
            Guid? harvestYearId = null;
            DateTime? startingDate = null;
            DateTime? endingDate = null;
            List<Guid> harvestIds = new List<Guid>();

            // Without IterationParameters the defaults mean a yearly period with no year, no dates
            // and no harvest filter.
            if (IterationParameters != null)
            {
                periodKind = (PeriodKind)((HarvestInvoiceLineIterationParameters)IterationParameters).PeriodKindId;
                harvestYearId = ((HarvestInvoiceLineIterationParameters)IterationParameters).HarvestYearId;
                startingDate = ((HarvestInvoiceLineIterationParameters)IterationParameters).StartingDate;
                endingDate = ((HarvestInvoiceLineIterationParameters)IterationParameters).EndingDate;
                harvestIds = ((HarvestInvoiceLineIterationParameters)IterationParameters).SelectedHarvestIds;
            }

            var cnx = Connect;

            try
            {
                // The LEFT join keeps lines that have no harvest movement. Only the harvest
                // selection condition depends on that join.
                string sql = @"SELECT DISTINCT
                                                HIL.Id
                                        FROM
                                                PV.HarvestInvoiceLine HIL
                                                INNER JOIN PV.HarvestInvoice HI ON HI.Id = HIL.HarvestInvoiceId AND HI.DomainId = HIL.DomainId
                                                LEFT OUTER JOIN PV.ActionSupport_HarvestMovement ASHM ON (HIL.DomainId = ASHM.DomainId AND HIL.HarvestMovementId = ASHM.Id)
                                        WHERE
                                                HIL.HarvestInvoiceId = @HarvestInvoiceId
                                                AND
                                                HIL.DomainId = @DomainId 
                                        ";
                // With selected harvests, a line whose movement join found nothing has a null
                // HarvestId and fails the IN test, so lines without a movement drop out.
                if (EnumerableHelper.IsNotNullOrEmpty(harvestIds))
                {
                    sql += " AND ASHM.HarvestId IN (SELECT Id FROM @HarvestIds) ";
                }

                // Year and date filters test the parent invoice, not the line, and exclude each
                // other: a year applies outside ByDate, and optional date bounds apply only in
                // ByDate.
                if (!GuidHelper.IsNullOrEmpty(harvestYearId) && periodKind != PeriodKind.ByDate)
                {
                    sql += " AND HI.HarvestYearId = @HarvestYearId ";
                }

                if (periodKind == PeriodKind.ByDate && startingDate.HasValue)
                {
                    sql += " AND HI.Date >= @StartingDate ";
                }

                if (periodKind == PeriodKind.ByDate && endingDate.HasValue)
                {
                    sql += " AND HI.Date <= @EndingDate ";
                }

                sql += ";";

                var cmd = cnx.CreateSqlCommand(sql);

                // Parameters are added under the same tests as their SQL conditions, so each
                // placeholder in the text gets exactly one binding.
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestInvoiceId", harvestInvoiceId));
                if (EnumerableHelper.IsNotNullOrEmpty(harvestIds))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", harvestIds));
                }
                if (!GuidHelper.IsNullOrEmpty(harvestYearId) && periodKind != PeriodKind.ByDate)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId.Value));
                }

                if (periodKind == PeriodKind.ByDate && startingDate.HasValue)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", startingDate));
                }

                if (periodKind == PeriodKind.ByDate && endingDate.HasValue)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", endingDate));
                }


                using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        reportDataCycleIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                    }
                }
            }
            catch (Exception exception)
            {
                // A failed query keeps the ids read so far, and the cycle and flag are still set
                // below.
                new IterationExceptionHandler().Analyze(exception, this);
            }

            // Set even when nothing was found, so that NeedIterationData lists none for this
            // invoice.
            CycleIds = reportDataCycleIds;

            IsHarvestInvoiceLineIdsCycle = 1;

            return reportDataCycleIds.Count;
        }
        #endregion

        /// <summary>
        /// Returns true on every path; requests for other iterations are passed to
        /// NeedOtherIteration.
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    HarvestInvoiceLinePrintingFilter filter;

                    var br = new Data.BusinessResult();
                    List<Guid> selectedIds = new List<Guid>();
                    Guid harvestId = Guid.Empty;
                    Guid harvestInvoiceId = Guid.Empty;
                    List<SortedColumn> columns = null;

                    // Flag 1: explicit SelectedIds take priority over the queried line ids.
                    if (IsHarvestInvoiceLineIdsCycle == 1)
                    {
                        if (SelectedIds != null && SelectedIds.Count > 0)
                        {
                            selectedIds = SelectedIds;
                        }
                        else if (CycleIds != null && CycleIds.Count > 0)
                        {
                            selectedIds = CycleIds;
                        }
                        // An invoice without lines has an empty cycle: it lists none, where the
                        // loader would read no id as every invoice line.
                        else if (CycleIds != null)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // Flag 0 is harvest mode and also the default. The loader gets the harvest
                        // id, the current invoice's IDT_FACTURE (or Guid.Empty when no invoice
                        // iteration is found) and an empty list of line ids.
                        harvestId = CycleIds[0];
                        var harvestInvoiceIterationTree = GetIterationInTree(HarvestInvoiceIterationRequest.StaticName, e.Iteration);

                        if (harvestInvoiceIterationTree != null)
                        {
                            harvestInvoiceId = (Guid)harvestInvoiceIterationTree.CurrentDataRecord["IDT_FACTURE"];
                        }
                    }

                    // The period fields are taken from IterationParameters only when they are set,
                    // as in cycle setup.
                    filter = new HarvestInvoiceLinePrintingFilter
                    {
                        HarvestInvoiceLineIds = selectedIds,
                        HarvestId = harvestId,
                        HarvestInvoiceId = harvestInvoiceId
                    };

                    if (IterationParameters != null)
                    {
                        filter.PeriodKindId = ((HarvestInvoiceLineIterationParameters)IterationParameters).PeriodKindId;
                        filter.HarvestYearId = ((HarvestInvoiceLineIterationParameters)IterationParameters).HarvestYearId;
                        filter.StartingDate = ((HarvestInvoiceLineIterationParameters)IterationParameters).StartingDate;
                        filter.EndingDate = ((HarvestInvoiceLineIterationParameters)IterationParameters).EndingDate;
                    }

                    // Sorting comes from the iteration's SortDescriptions via GetOrderBy, with
                    // columns passed as null.
                    e.DataSource = DataAccessDalService.LoadHarvestInvoiceLines(filter, GetOrderBy(e.Iteration.SortDescriptions, columns, this), null, br);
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
