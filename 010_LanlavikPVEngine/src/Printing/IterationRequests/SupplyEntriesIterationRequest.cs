/*
 * Supplies a report iteration with the supply entries of a farm, together with transfer invoices
 * in which the farm is source or destination. InitCycleWithParameters picks the cycle ids from the
 * closest context it finds. A parent farm iteration runs the farm-wide query built by
 * GetInitCycleFromFarmIdQuery, while an item supply entry context yields only that entry's id.
 * NeedIterationData then passes those ids (or SelectedIds, which take priority), the period
 * settings, the farm id and the names of the iteration's fields to
 * DataAccessDalService.LoadSupplyEntries. Exceptions raised inside the try blocks go to
 * IterationExceptionHandler instead of propagating.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data.Behaviors;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Data.FormatState;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class SupplyEntriesIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Value returned or used to represent the name of the iteration generated
        /// by structure description in ModBoxRef Web site.
        /// </summary>
        public override string Name => StaticName;

        /// <summary>
        /// Static value used the same way of the Name, but can be set before any initializations.
        /// </summary>
        public static string StaticName => "Entree_appros";

        /// <summary>
        /// Context is searched in a fixed order: a parent farm iteration first, then a parent item
        /// supply entry iteration, then an item supply entries calculated properties iteration.
        /// When none is found, idForDataContext stays null and the cycle ids are left untouched.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            var farmIteration = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);

            if (farmIteration != null)
            {
                idForDataContext = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
                InitCycleFromFarmId(idForDataContext);
            }
            else
            {
                var itemSupplyEntryIteration = GetParentIterationInTree(ItemSupplyEntriesIterationRequest.StaticName, iteration);

                if (itemSupplyEntryIteration != null)
                {
                    idForDataContext = (Guid)itemSupplyEntryIteration.CurrentDataRecord["SUPPLY_ENTRY_ID"];
                    InitCycleFromItemSupplyEntryId(idForDataContext.Value);
                }
                else
                {
                    var itemSupplyEntryCalculatedPropertiesIteration = GetParentIterationInTree(ItemSupplyEntriesCalculatedPropertiesIterationRequest.StaticName, iteration);
                    if (itemSupplyEntryCalculatedPropertiesIteration != null)
                    {
                        // In this branch the item supply entry iteration is located with
                        // GetIterationInTree rather than the parent-only lookup used in the branch
                        // above.
                        itemSupplyEntryIteration = GetIterationInTree(ItemSupplyEntriesIterationRequest.StaticName, iteration);
                        idForDataContext = (Guid)itemSupplyEntryIteration.CurrentDataRecord["SUPPLY_ENTRY_ID"];
                        InitCycleFromItemSupplyEntryId(idForDataContext.Value);
                    }
                }
            }
        }

        /// <summary>
        /// this method set all STOCK_PRIX ID from the ENTREE_APPROS_ID parameter
        /// </summary>
        /// <param name="supplyEntryId"></param>
        private int InitCycleFromItemSupplyEntryId(Guid supplyEntryId)
        {
            // Clear selected ids
            SelectedIds = null;
            var newCycleIds = new List<Guid>();

            // An empty Guid adds nothing, so the method returns 0 and CycleIds keeps its previous
            // value. Otherwise the cycle holds exactly that one id.
            if (!supplyEntryId.IsNullOrEmpty())
            {
                newCycleIds.Add(supplyEntryId);
            }

            if (newCycleIds.Count > 0)
            {
                CycleIds = newCycleIds;
            }

            return newCycleIds.Count;
        }

        /// <summary>
        /// Builds a UNION of supply entry ids and transfer invoice ids, and the UNION drops any id
        /// that appears in both halves. Filters are appended only when their values are present,
        /// and InitCycleFromFarmId adds SQL parameters under the same conditions. Both methods must
        /// change together, or the query will reference an undeclared variable.
        /// </summary>
        public static string GetInitCycleFromFarmIdQuery(Guid? harvestYearId, PeriodKind periodKindId, DateTime? startingDate, DateTime? endingDate, List<int> supplyEntryKindIds)
        {
            var query = new StringBuilder();
            query.AppendLine(@"SELECT DISTINCT PV.SupplyEntry.Id
FROM PV.SupplyEntry
WHERE PV.SupplyEntry.DomainId = @DomainId                                                                                                                                                 
AND PV.SupplyEntry.FarmId = @FarmId");

            // The harvest year filter applies to every period kind except Period, and only for a
            // non-empty id. With an empty id there is no year restriction, and every entry of the
            // farm matches.
            if (!harvestYearId.IsNullOrEmpty() && periodKindId != PeriodKind.Period)
            {
                query.AppendLine(@"AND PV.SupplyEntry.HarvestYearId = @HarvestYearId");
            }

            // Each date bound is applied on its own, so a Period with only a starting date becomes
            // an open-ended range with no @EndingDate reference.
            if (periodKindId == PeriodKind.Period && startingDate.HasValue)
            {
                query.AppendLine(@"AND PV.SupplyEntry.EntryDate >= @StartingDate");
            }

            if (periodKindId == PeriodKind.Period && endingDate.HasValue)
            {
                query.AppendLine(@"AND PV.SupplyEntry.EntryDate <= @EndingDate");
            }

            // The entry kind filter exists only on the SupplyEntry half, so transfer invoices are
            // never filtered by kind.
            if (supplyEntryKindIds != null && !supplyEntryKindIds.IsNullOrEmpty())
            {
                query.AppendLine(@"AND PV.SupplyEntry.SupplyEntryKindId IN (SELECT Id FROM @SupplyEntryKindIds)");
            }

            // The UNION result takes its column name from the first SELECT, so ids from both
            // halves come back under Id, the column InitCycleFromFarmId reads.
            query.AppendLine(
@"UNION
SELECT DISTINCT TI.Id
FROM PV.TransferInvoice TI
WHERE TI.DomainId = @DomainId
AND (TI.SourceFarmId = @FarmId OR TI.DestinationFarmId = @FarmId)");

            if (!harvestYearId.IsNullOrEmpty() && periodKindId != PeriodKind.Period)
            {
                query.AppendLine(@"AND TI.HarvestYearId = @HarvestYearId");
            }

            if (periodKindId == PeriodKind.Period && startingDate.HasValue)
            {
                query.AppendLine(@"AND TI.InvoiceDate >= @StartingDate");
            }

            if (periodKindId == PeriodKind.Period && endingDate.HasValue)
            {
                query.AppendLine(@"AND TI.InvoiceDate <= @EndingDate");
            }
            return query.ToString();
        }
        
        /// <summary>
        /// This method set all supply entries (FILTERED BY FARMId and HarvestYearId) Ids into the first
        /// iteration of the cycle
        /// </summary>
        /// <param name="farmId"></param>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            // Clear selected ids
            SelectedIds = null;
            var newCycleIds = new List<Guid>();
            SqlCommand initCycleSqlCommand = null;

            List<int> supplyEntryKindIds = null;
            // These defaults hold when IterationParameters is null: HarvestYear kind with an empty
            // harvest year id. The resulting query has no year or date restriction at all.
            var periodKindId = PeriodKind.HarvestYear;
            var harvestYearId = Guid.Empty;
            DateTime? startingDate = null;
            DateTime? endingDate = null;

            if (IterationParameters != null)
            {
                supplyEntryKindIds = ((SupplyEntriesIterationParameters)IterationParameters).SupplyEntryKindIds;
                periodKindId = (PeriodKind)((SupplyEntriesIterationParameters)IterationParameters).PeriodKindId;
                harvestYearId = ((SupplyEntriesIterationParameters)IterationParameters).HarvestYearId;
                startingDate = ((SupplyEntriesIterationParameters)IterationParameters).StartingDate;
                endingDate = ((SupplyEntriesIterationParameters)IterationParameters).EndingDate;
            }

            Connect connect = Connect;

            try
            {
                initCycleSqlCommand = connect.CreateSqlCommand(GetInitCycleFromFarmIdQuery(harvestYearId, periodKindId, startingDate, endingDate, supplyEntryKindIds));

                initCycleSqlCommand.Parameters.Clear();
                initCycleSqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                initCycleSqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                // These conditions mirror those in GetInitCycleFromFarmIdQuery one for one. The
                // kind ids travel as a table-valued parameter matched by the IN (SELECT Id FROM
                // @SupplyEntryKindIds) clause.
                if (!harvestYearId.IsNullOrEmpty() && periodKindId != PeriodKind.Period)
                {
                        initCycleSqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                }
                if (periodKindId == PeriodKind.Period && startingDate.HasValue)
                {
                    initCycleSqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate", startingDate));
                }
                if (periodKindId == PeriodKind.Period && endingDate.HasValue)
                {
                    initCycleSqlCommand.Parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate", endingDate));
                }
                if (supplyEntryKindIds != null && !supplyEntryKindIds.IsNullOrEmpty())
                {
                    initCycleSqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyEntryKindIds", supplyEntryKindIds));
                }

                using (SqlDataReader datareader = initCycleSqlCommand.ExecuteReader(CommandBehavior.Default))
                {
                    while (datareader.Read())
                    {
                        newCycleIds.Add(SqlQueryService.GetGuidFromDataReader(datareader, "Id"));
                    }

                    datareader.Close();
                }
            }
            catch (Exception exception)
            {
                new IterationExceptionHandler().Analyze(exception, this);
            }

            // CycleIds is replaced only when the query returned rows, so an empty result keeps the
            // earlier cycle while the count returned is 0.
            if (newCycleIds.Count > 0)
            {
                CycleIds = newCycleIds;
            }

            return newCycleIds.Count;
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    SupplyEntriesPrintingFilter filter;
                    var dalService = new DataAccessDalService();
                    var result = new BusinessResult();
                    List<Guid> SupplyEntryIds = new List<Guid>();
                    List<SortedColumn> orderBy = null;

                    var periodKindId = (int)PeriodKind.HarvestYear;
                    DateTime? startingDate = null;
                    DateTime? endingDate = null;
                    var usedFields = new List<string>();

                    // Selected ids take priority over cycle ids. When both are null or empty, the
                    // filter receives an empty list.
                    if (SelectedIds?.Count > 0)
                    {
                        SupplyEntryIds = SelectedIds;
                    }
                    else if (CycleIds?.Count > 0)
                    {
                        SupplyEntryIds = CycleIds;
                    }

                    // Without parameters, the period stays HarvestYear and both dates stay null.
                    if (IterationParameters != null)
                    {
                        periodKindId = ((SupplyEntriesIterationParameters)IterationParameters).PeriodKindId;
                        startingDate = ((SupplyEntriesIterationParameters)IterationParameters).StartingDate;
                        endingDate = ((SupplyEntriesIterationParameters)IterationParameters).EndingDate;
                    }

                    // Every field name of the iteration is collected and passed to the filter as
                    // UsedFields.
                    foreach (var field in (e.Iteration).Fields)
                    {
                        usedFields.Add(field.Name);
                    }

                    // try to get farm id
                    var currentFarmId = Guid.Empty;
                    // The farm id comes from a parent farm iteration, or else through the item
                    // supply entries chain. It stays Guid.Empty if neither is found.
                    var farmIteration = GetParentIterationInTree(FarmIterationRequest.StaticName, e.Iteration);

                    if (farmIteration != null)
                    {
                        currentFarmId = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
                    }
                    else
                    {
                        currentFarmId = GetCurrentFarmidFromItemSupplyEntriesCalculatedPropertiesIterationRequest(e);
                    }

                    filter = new SupplyEntriesPrintingFilter
                    {
                        SupplyEntryIds = SupplyEntryIds,
                        PeriodKindId = periodKindId,
                        StartingDate = startingDate,
                        EndingDate = endingDate,
                        UsedFields = usedFields,
                        CurrentFarmId = currentFarmId

                    };


                    // orderBy is never assigned in this method, so GetOrderBy always receives null
                    // for the parameter columns.
                    e.DataSource = dalService.LoadSupplyEntries(filter, GetOrderBy(e.Iteration.SortDescriptions, orderBy, this), null, result);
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

        /// <summary>
        /// Walks upward from the calculated properties iteration to its parent item supply entries
        /// iteration, then to that iteration's parent farm iteration. A missing link at any step
        /// returns Guid.Empty.
        /// </summary>
        private static Guid GetCurrentFarmidFromItemSupplyEntriesCalculatedPropertiesIterationRequest(NeedIterationDataEventArgs e)
        {
            Guid currentFarmId = Guid.Empty;
            Iteration parentIteration = null;

            var itemSupplyEntryCalculatedPropertiesIteration = GetParentIterationInTree(ItemSupplyEntriesCalculatedPropertiesIterationRequest.StaticName, e.Iteration);
            if (itemSupplyEntryCalculatedPropertiesIteration != null)
            {
                parentIteration = GetParentIterationInTree(ItemSupplyEntriesIterationRequest.StaticName, itemSupplyEntryCalculatedPropertiesIteration);
            }
            if (parentIteration != null)
            {
                parentIteration = GetParentIterationInTree(FarmIterationRequest.StaticName, parentIteration);
            }
            if (parentIteration != null)
            {
                currentFarmId = (Guid)parentIteration.CurrentDataRecord["EXPLOIT_IDT"];
            }

            return currentFarmId;
        }
    }
}
