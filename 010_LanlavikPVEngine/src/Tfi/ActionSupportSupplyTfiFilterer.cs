/*
 * Keeps from ItemsToFilter only the entries that pass optional database checks. The items go into
 * a table-valued parameter, and GetQuery builds a SELECT that joins them to PV.Phyto, PV.Supply
 * and PV.Action as the flags require. Each returned key triple is mapped back to an input item in
 * FilterResult. FilterOnPhyto, ExceptAdmixture and whether ActionStatusIdsFilter is null decide
 * both the query text and the parameters AddParameters adds, so both methods must change together.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Tfi;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Engine.Tfi
{
    public sealed class ActionSupportSupplyTfiFilterer
    {
        public BusinessResult BR { get; set; }
        public ConnectBase Connect { get; set; }

        public bool FilterOnPhyto { get; set; }
        public bool ExceptAdmixture { get; set; }
        public IEnumerable<int> ActionStatusIdsFilter { get; set; }

        public IEnumerable<ActionSupportSupplyTfi> ItemsToFilter { get; set; }

        public List<ActionSupportSupplyTfi> FilterResult { get; set; }

        public void Execute()
        {
            using (DataTable dataTable = ActionSupportSupplyTfiTableHelper.CreateDataTableWithRows(ItemsToFilter, SqlQueryService.GetCurrentDomainId()))
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi>(Connect, BR))
            {
                // filterOnActionStatus follows ActionStatusIdsFilter being non-null, not
                // non-empty. An empty list still adds the join and the IN clause, and then no row
                // is returned.
                using (var command = dataAccessSession.CreateSqlCommand(GetQuery(FilterOnPhyto, ExceptAdmixture, ActionStatusIdsFilter != null)))
                {
                    AddParameters(command, SqlQueryService.GetCurrentDomainId(), dataTable);

                    using (var result = command.ExecuteReader())
                    {
                        // FilterResult is replaced on each run, and it is an empty list, not null,
                        // when no row passes.
                        FilterResult = new List<ActionSupportSupplyTfi>();
                        while (result.Read())
                        {
                            Guid actionId = result.GetGuidValue("ActionId");
                            Guid supportId = result.GetGuidValue("SupportId");
                            Guid supplyId = result.GetGuidValue("SupplyId");

                            // Each returned triple is mapped back to the first input item with the
                            // same ActionId, SupportId and SupplyId, which is also the item the
                            // helper kept in the table.
                            var actionSupportSupplyTfi = ItemsToFilter.FirstOrDefault(item => item.ActionId == actionId && item.SupportId == supportId && item.SupplyId == supplyId);
                            FilterResult.Add(actionSupportSupplyTfi);
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        private static string GetQuery(bool filterOnPhyto, bool exceptAdmixture, bool filterOnActionStatus)
        {
            var query = new StringBuilder();
            query.AppendLine("SELECT ASSTT.ActionId, ASSTT.SupportId, ASSTT.SupplyId");
            query.AppendLine("FROM @ActionSupportSupplyTfiTable ASSTT");
            if (filterOnPhyto)
            {
                query.AppendLine("INNER JOIN PV.Phyto P ON ASSTT.SupplyId = P.PhytoId AND ASSTT.DomainId = P.DomainId");
            }
            if (exceptAdmixture)
            {
                query.AppendLine("INNER JOIN PV.Supply S ON ASSTT.SupplyId = S.Id AND ASSTT.DomainId = S.DomainId");
            }
            if (filterOnActionStatus)
            {
                query.AppendLine("INNER JOIN PV.Action A ON ASSTT.ActionId = A.Id AND ASSTT.DomainId = A.DomainId");
            }
            query.AppendLine("WHERE ASSTT.DomainId = @DomainId");
            if (filterOnActionStatus)
            {
                query.AppendLine("AND A.ActionStatusId IN (SELECT Id FROM @ActionStatusId)");
            }
            if (exceptAdmixture)
            {
                query.AppendLine("AND S.SupplyKindId <> @AdmixtureId");
            }
            query.Append(";");

            return query.ToString();
        }

        private void AddParameters(DataAccessCommand command, int domainId, DataTable dataTable)
        {
            command.SetParam("@DomainId", domainId);

            command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@ActionSupportSupplyTfiTable",
                ActionSupportSupplyTfiTableHelper.TableTypeName, dataTable));
            if (ActionStatusIdsFilter != null)
            {
                command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ActionStatusId", ActionStatusIdsFilter));
            }

            if (ExceptAdmixture)
            {
                // The admixture kind's data value is a string parsed as an invariant integer; a
                // non-numeric value throws FormatException while the parameters are built.
                command.Parameters.Add(SqlQueryService.CreateIntParameter("@AdmixtureId", int.Parse(EnumHelper.GetDataValue(SupplyKinds.Admixture), CultureInfo.InvariantCulture)));
            }
        }

    }
}
