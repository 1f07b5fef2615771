/*
 * Supplies item supply entry detail rows to the "Detail_entree_appros" report iteration. The cycle
 * is set up in one of two modes. Under a parent supply entries iteration, the single IDENTIFIANT
 * becomes the cycle and IsSupplyIdsCycle is 0. Under a farm iteration, a SQL query collects the
 * supply ids linked to that farm, either through supply entries or through transfer invoices, and
 * IsSupplyIdsCycle is 1. NeedIterationData reads that flag to decide whether the filter gets a
 * list of supply ids or one supply entry id. The FarmId stored during farm initialisation is
 * copied into every filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.DataAccess;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// ItemSupplyEntriesIterationRequest
    /// <summary>
    public class ItemSupplyEntriesIterationRequest : IterationRequestBase
    {

        #region Public properties

        /// <summary>
        /// FarmId
        /// </summary>
        public System.Guid FarmId
        {
            // Set only by the farm branch of InitCycleWithParameters, and only when the farm id is
            // neither null nor empty. Otherwise it keeps its earlier value, which starts as
            // Guid.Empty.
            get;
            set;
        }

        /// <summary>
        /// IsSupplyIdsCycle
        /// </summary>
        public short IsSupplyIdsCycle
        {
            // 1 means CycleIds holds supply ids found for a farm; 0 (the default) means CycleIds
            // holds one supply entry id. NeedIterationData builds a different filter for each
            // value.
            get;
            set;
        }
        #endregion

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
            get { return "Detail_entree_appros"; }
        }



        //Récupère supply ou farm

        /// <summary>
        /// InitCycleWithParameters
        /// </summary>
        public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            // A parent supply entries iteration takes priority. When one is found, its IDENTIFIANT
            // is used and the return skips the farm lookup entirely.
            idForDataContext = null;
            Reporting.Data.ReportDescription.Iteration supplyEntriesIterationRequest = GetParentIterationInTree(SupplyEntriesIterationRequest.StaticName, iteration);
            if (supplyEntriesIterationRequest != null)
            {
                idForDataContext = (System.Guid)supplyEntriesIterationRequest.CurrentDataRecord["IDENTIFIANT"];
                InitCycleFromSupplyEntryId((Guid)idForDataContext);
                return;
            }
            Reporting.Data.ReportDescription.Iteration farmIterationRequest = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (farmIterationRequest != null)
            {
                idForDataContext = (System.Guid)farmIterationRequest.CurrentDataRecord["EXPLOIT_IDT"];
                // The null-or-empty check only guards the FarmId assignment; InitCycleFromFarmId
                // is still called with the cast value.
                if (!(GuidHelper.IsNullOrEmpty(idForDataContext)))
                {
                    this.FarmId = (Guid)idForDataContext;
                }
                InitCycleFromFarmId((Guid)idForDataContext);
            }
        }

        /// <summary>
        /// Obtention de la requête pour l'initialisation du cycle à partir de l'exploitation.
        /// </summary>
        /// <param name="harvestYearId">Id de la campagne</param>
        /// <param name="periodKindId">Type de période</param>
        /// <param name="startingDate">Date de début</param>
        /// <param name="endingDate">Date de fin</param>
        /// <returns>Requête d'initialisation du cycle à partir de l'exploitation</returns>
        public static string GetInitCycleFromFarmIdQuery(Guid? harvestYearId, PeriodKind periodKindId, DateTime? startingDate, DateTime? endingDate)
        {
            // Builds a UNION of two SELECT DISTINCT queries, both limited to @DomainId. The first
            // finds supply ids on item entries of the farm's supply entries. The second finds
            // supply ids on transfer invoice items whose invoice has the farm as source or
            // destination. Each half gets the same optional filters. The harvest year applies only
            // when the period kind is not Period, and the dates apply only when it is. For
            // example, with Period, a start date and no end date, both halves get ">=
            // @StartingDate" and any harvest year is ignored.
            StringBuilder query = new StringBuilder();
            query.AppendLine(
                // Param event sur supply
                @"SELECT DISTINCT PV.ItemSupplyEntry.SupplyId
FROM PV.ItemSupplyEntry
INNER JOIN PV.SupplyEntry ON PV.SupplyEntry.Id = PV.ItemSupplyEntry.SupplyEntryId AND PV.SupplyEntry.DomainId = PV.ItemSupplyEntry.DomainId
WHERE PV.SupplyEntry.FarmId = @FarmId
AND PV.ItemSupplyEntry.DomainId = @DomainId");

            if (!(GuidHelper.IsNullOrEmpty(harvestYearId)) && periodKindId != PeriodKind.Period)
                query.AppendLine(@"AND PV.SupplyEntry.HarvestYearId = @HarvestYearId");
            if (periodKindId == PeriodKind.Period && startingDate.HasValue)
                query.AppendLine(@"AND PV.SupplyEntry.EntryDate >= @StartingDate");
            if (periodKindId == PeriodKind.Period && endingDate.HasValue)
                query.AppendLine(@"AND PV.SupplyEntry.EntryDate <= @EndingDate");

            // UNION drops duplicates across the two halves, so a supply that has both entries and
            // transfers appears once.
            query.AppendLine(
                    // Param bon transfert sur supply
@"UNION
SELECT DISTINCT TII.SupplyId
FROM PV.TransferInvoiceItem TII
INNER JOIN PV.TransferInvoice TI ON TII.TransferInvoiceId = TI.Id AND TII.DomainId = TI.DomainId
WHERE TII.DomainId = @DomainId
AND (TI.SourceFarmId = @FarmId OR TI.DestinationFarmId = @FarmId)");

            if (!(GuidHelper.IsNullOrEmpty(harvestYearId)) && periodKindId != PeriodKind.Period)
                query.AppendLine(@"AND TI.HarvestYearId = @HarvestYearId");
            if (periodKindId == PeriodKind.Period && startingDate.HasValue)
                query.AppendLine(@"AND TI.InvoiceDate >= @StartingDate");
            if (periodKindId == PeriodKind.Period && endingDate.HasValue)
                query.AppendLine(@"AND TI.InvoiceDate <= @EndingDate");

            query.AppendLine(";");

            return query.ToString();
        }

        /// <summary>
        /// InitCycleFromFarmId
        /// </summary>
        /// <returns>int</returns>
        private int InitCycleFromFarmId(Guid farmId)
        {
            // Without IterationParameters the defaults are Interval, with no harvest year and no
            // dates. The query then filters only on farm and domain.
            SelectedIds = null;
            List<Guid> SuppliesToPrint = new List<Guid>();

            SqlCommand selectCommand;

            PeriodKind periodKindId = PeriodKind.Interval;
            Guid? harvestYearId = null;
            DateTime? startingDate = null;
            DateTime? endingDate = null;
            if (IterationParameters != null)
            {
                periodKindId = (PeriodKind)((ItemSupplyEntriesIterationParameters)this.IterationParameters).PeriodKindId;
                harvestYearId = ((ItemSupplyEntriesIterationParameters)this.IterationParameters).HarvestYearId;
                startingDate = ((ItemSupplyEntriesIterationParameters)this.IterationParameters).StartingDate;
                endingDate = ((ItemSupplyEntriesIterationParameters)this.IterationParameters).EndingDate;
            }

            // Reuses the base class connection rather than opening a new one, and does not dispose
            // it.
            Connect connect = this.Connect;
            try
            {
                selectCommand = connect.CreateSqlCommand(GetInitCycleFromFarmIdQuery(harvestYearId, periodKindId, startingDate, endingDate));

                // Parameters are added under exactly the same conditions that added the matching
                // clauses in GetInitCycleFromFarmIdQuery. The two sets of conditions must stay in
                // step so that every @ name in the SQL has a value.
                selectCommand.Parameters.Clear();
                selectCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                selectCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                if (!(GuidHelper.IsNullOrEmpty(harvestYearId)) && periodKindId != PeriodKind.Period)
                    selectCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@HarvestYearId", harvestYearId.Value));
                if (periodKindId == PeriodKind.Period && startingDate.HasValue)
                    selectCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", startingDate));
                if (periodKindId == PeriodKind.Period && endingDate.HasValue)
                    selectCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", endingDate));

                using (SqlDataReader reader = selectCommand.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {

                        // Each row contributes one SupplyId, read from the column of that name.
                        SuppliesToPrint.Add(SqlQueryService.GetGuidFromDataReader(reader, "SupplyId"));
                    }
                }

            }
            catch (Exception ex)
            {
                // A failed query or read is passed to the handler, and execution continues with
                // whatever ids were collected before the failure.
                IterationExceptionHandler iteh = new IterationExceptionHandler();
                iteh.Analyze(ex, this);
            }

            // The flag is set to supply-id mode even when nothing was found. CycleIds is replaced
            // only when at least one id came back, so zero results leave the earlier CycleIds in
            // place and return 0.
            this.IsSupplyIdsCycle = (short)1;
            if (SuppliesToPrint.Count > 0)
            {
                CycleIds = SuppliesToPrint;
            }
            return SuppliesToPrint.Count;
        }

        /// <summary>
        /// InitCycleFromSupplyEntryId
        /// </summary>
        /// <returns>int</returns>
        public int InitCycleFromSupplyEntryId(Guid entrySupplyId)
        {
            // The given id becomes the only cycle entry, and the flag switches to single-entry
            // mode (0). The method always returns 1.
            SelectedIds = null;
            List<Guid> SuppliesToPrint = new List<Guid>();
            SuppliesToPrint.Add(entrySupplyId);

            if (SuppliesToPrint.Count > 0)
            {
                CycleIds = SuppliesToPrint;
            }
            this.IsSupplyIdsCycle = (short)0;
            return SuppliesToPrint.Count;
        }

        /// <summary>
        /// NeedIterationData
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only the "Detail_entree_appros" iteration is served here; other names go to
            // NeedOtherIteration. Exceptions are passed to the handler, and true is returned in
            // every case.
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    /// <summary>
                    /// ItemSupplyEntriesPrintingFilter
                    /// </summary>
                    ItemSupplyEntriesPrintingFilter oFilter;

                    /// <summary>
                    /// BusinessResult
                    /// </summary>
                    BusinessResult oBusinessResult = new BusinessResult();

                    /// <summary>
                    /// oSortedColumns
                    /// </summary>
                    List<SortedColumn> oSortedColumns = null;

                    /// <summary>
                    /// oSupplyEntryIds
                    /// </summary>
                    List<Guid> oSupplyEntryIds = null;
                    Guid oHarvestYearId = Guid.Empty;

                    Guid oSupplyEntryId = Guid.Empty;
                    List<int> nSupplyEntryKindIds = null;
                    List<string> lstUsedFields = new List<string>();
                    // The names of the fields the iteration uses are collected and passed to the
                    // filter as UsedFields.
                    foreach (Reporting.Data.ReportDescription.Field field in e.Iteration.Fields)
                    {
                        lstUsedFields.Add(field.Name);
                    }
                    if (IterationParameters != null)
                    {
                        // Without parameters, HarvestYearId stays Guid.Empty and
                        // SupplyEntryKindIds stays null in the filter.
                        oHarvestYearId = ((ItemSupplyEntriesIterationParameters)this.IterationParameters).HarvestYearId;
                        nSupplyEntryKindIds = ((ItemSupplyEntriesIterationParameters)this.IterationParameters).SupplyEntryKindIds;
                    }
                    // In supply-id mode, a non-empty SelectedIds takes precedence over CycleIds.
                    // If both are empty, SupplyIds stays null. In single-entry mode, SupplyIds
                    // stays null and the first cycle id becomes SupplyEntryId.
                    if (this.IsSupplyIdsCycle == (short)1)
                    {
                        if (SelectedIds != null && SelectedIds.Count > 0)
                        {
                            oSupplyEntryIds = SelectedIds;
                        }
                        else if (CycleIds != null && CycleIds.Count > 0)
                        {
                            oSupplyEntryIds = CycleIds;
                        }
                    }
                    else
                    {
                        oSupplyEntryId = CycleIds[0];
                    }

                    oFilter = new ItemSupplyEntriesPrintingFilter();
                    oFilter.HarvestYearId = oHarvestYearId;
                    oFilter.FarmId = this.FarmId;
                    oFilter.SupplyIds = oSupplyEntryIds;
                    oFilter.SupplyEntryId = oSupplyEntryId;
                    oFilter.SupplyEntryKindIds = nSupplyEntryKindIds;
                    // Like the harvest year and entry kinds above, these casts run only when
                    // IterationParameters is set.
                    if (IterationParameters != null)
                    {
                        oFilter.PeriodKindId = (PeriodKind)((ItemSupplyEntriesIterationParameters)this.IterationParameters).PeriodKindId;
                        oFilter.StartingDate = ((ItemSupplyEntriesIterationParameters)this.IterationParameters).StartingDate;
                        oFilter.EndingDate = ((ItemSupplyEntriesIterationParameters)this.IterationParameters).EndingDate;
                    }
                    oFilter.UsedFields = lstUsedFields;
                    // GetOrderBy turns the iteration's sort descriptions into the ordering, with
                    // no predefined sorted columns supplied.
                    e.DataSource = new DataAccessDalService().LoadItemSupplyEntries(oFilter, GetOrderBy(e.Iteration.SortDescriptions, oSortedColumns, this), null, oBusinessResult);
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

        #endregion

        #endregion
    }
}
