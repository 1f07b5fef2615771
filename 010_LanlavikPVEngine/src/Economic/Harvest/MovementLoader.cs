/*
 * Reads the harvest movements of one farm from two SQL queries, one over invoice lines and one
 * over valid actions, into a new Movements index. Harvests and HarvestYears must be set before
 * Load, because each row's harvest id and year id are resolved through them. PlotIds is optional;
 * when it is non-empty, both queries are narrowed to those plots. Load runs the invoice query and
 * then the action query. Each query runs in its own data-access session, which is completed only
 * if the shared BusinessResult still reports success.
 */
using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Engine.Economic.Harvest.Conteneur;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Engine.Economic.Harvest
{
    public class MovementLoader
    {
        /// <summary>
        /// Joins each action support to its plot (for the farm filter), its action (for year and
        /// status), its harvest link and its harvest movement rows, matching DomainId at each join.
        /// ThirdId is read only to choose the movement kind. The text ends inside the WHERE clause,
        /// so the optional plot condition can be appended with AND.
        /// </summary>
        private const string CommandAction = @"
SELECT 
    PV.ActionSupport_Harvest.HarvestId,
    PV.Action.HarvestYearId,
    PV.ActionSupport_HarvestMovement.Quantity,
    PV.ActionSupport_HarvestMovement.ThirdId
FROM PV.ActionSupport
INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId
INNER JOIN PV.Action ON PV.Action.Id = PV.ActionSupport.ActionId AND PV.Action.DomainId = PV.ActionSupport.DomainId
INNER JOIN PV.ActionSupport_Harvest on PV.ActionSupport_Harvest.ActionId = PV.Action.Id AND PV.ActionSupport_Harvest.DomainId = PV.Action.DomainId
AND PV.ActionSupport_Harvest.SupportId = PV.Plot.SupportId AND PV.Plot.DomainId = PV.ActionSupport_Harvest.DomainId
INNER JOIN  PV.ActionSupport_HarvestMovement
    ON  PV.ActionSupport_HarvestMovement.ActionId = PV.ActionSupport_Harvest.ActionId
    AND PV.ActionSupport_HarvestMovement.DomainId = PV.ActionSupport_Harvest.DomainId
    AND PV.ActionSupport_HarvestMovement.SupportId = PV.ActionSupport_Harvest.SupportId
    AND PV.ActionSupport_HarvestMovement.HarvestId = PV.ActionSupport_Harvest.HarvestId 
WHERE
    PV.ActionSupport.DomainId = @DomainId
    AND PV.ActionSupport_Harvest.HarvestId IN (SELECT Id FROM @HarvestIds)
    AND PV.Action.ActionStatusId = @ActionStatusId
    AND PV.Plot.FarmId = @FarmId
    AND PV.Action.HarvestYearId IN (SELECT Id FROM @HarvestYearIds) ";

        /// <summary>
        /// Joins each invoice line to the harvest movement it refers to and to its invoice header,
        /// giving kind, quantity, price, harvest and year. There is no WHERE here, so an optional
        /// Plot join can be added before the filters.
        /// </summary>
        private const string CommandInvoice = @"
SELECT 
    PV.HarvestInvoice.HarvestInvoiceKindId,
    PV.HarvestInvoiceLine.Quantity,
    PV.ActionSupport_HarvestMovement.HarvestId,
    PV.HarvestInvoiceLine.Price,
    PV.HarvestInvoice.HarvestYearId
FROM PV.ActionSupport_HarvestMovement
INNER JOIN PV.HarvestInvoiceLine ON 
    PV.HarvestInvoiceLine.HarvestMovementId = PV.ActionSupport_HarvestMovement.Id
    AND PV.HarvestInvoiceLine.DomainId = PV.ActionSupport_HarvestMovement.DomainId
INNER JOIN PV.HarvestInvoice ON 
    PV.HarvestInvoice.Id = PV.HarvestInvoiceLine.HarvestInvoiceId 
    AND PV.HarvestInvoice.DomainId = PV.HarvestInvoiceLine.DomainId ";        

        public Harvests Harvests
        {
            get;
            set;
        }

        public HarvestYears HarvestYears
        {
            get;
            set;
        }

        /// <summary>
        /// Optional filter; null or empty means every plot of the farm.
        /// </summary>
        public List<Guid> PlotIds
        {
            get;
            set;
        }

        /// <summary>
        /// Replaced by each Load, so every call returns a new index and earlier results are left
        /// untouched.
        /// </summary>
        private Movements Movements
        {
            get;
            set;
        }

        private BusinessResult BusinessResult
        {
            get;
            set;
        }

        private Connect Connect
        {
            get;
            set;
        }

        public MovementLoader(BusinessResult businessResult, Connect connect)
        {
            Connect = connect;
            BusinessResult = businessResult;
        }

        public Movements Load(List<Guid> harvestYearIds, HashSet<Guid> harvestIds, Guid farmId)
        {
            Movements = new Movements();

            // Invoice rows are added before action rows, so in each harvest-year list invoice
            // movements come first.
            LoadMovementFromInvoice(harvestYearIds, harvestIds, farmId);
            LoadMovementFromAction(harvestYearIds, harvestIds, farmId);

            return Movements;
        }

        private void LoadMovementFromAction(List<Guid> harvestYearIds, HashSet<Guid> harvestIds, Guid farmId)
        {
            var cmd = CommandAction;

            // Appended after the last WHERE condition, so it narrows the existing filter.
            if(EnumerableHelper.IsNotNullOrEmpty(PlotIds))
            {
                cmd = cmd + " AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)";
            }

            cmd = cmd + @";";

            // The session is completed below only when BusinessResult reports success; otherwise
            // it is disposed without completion.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
            {
                using (var command = session.CreateSqlCommand(cmd))
                {
                    // The domain comes from the current context, not from the caller; only actions
                    // with status Valid are kept.
                    command.SetParam<object>("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam<object>("@FarmId", farmId);
                    command.SetParam<object>("@ActionStatusId", ActionStatus.Valid);

                    // The id lists are sent as table parameters and read by the IN (SELECT Id ...)
                    // subqueries.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", harvestIds));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));

                    if (EnumerableHelper.IsNotNullOrEmpty(PlotIds))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", PlotIds));
                    }


                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var movement = new Movement();
                            movement.Quantity = reader.GetValue<decimal>("Quantity");

                            // A row with a ThirdId becomes DeliveredAction, and one without
                            // becomes StockedAction; the computers treat these two kinds
                            // differently.
                            var thirdid = reader.GetNullableValue<Guid>("ThirdId");
                            movement.Kind = thirdid.HasValue ? ItemKind.DeliveredAction : ItemKind.StockedAction;

                            // The ids are resolved through the caller-supplied Harvests and
                            // HarvestYears, and the results become the keys under which Movements
                            // files this movement.
                            movement.Harvest = Harvests.Get(reader.GetValue<Guid>("HarvestId"));
                            movement.HarvestYear = HarvestYears.Get(reader.GetValue<Guid>("HarvestYearId"));

                            Movements.Add(movement);
                        }
                    }
                }

                if(BusinessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        private void LoadMovementFromInvoice(List<Guid> harvestYearIds, HashSet<Guid> harvestIds, Guid farmId)
        {
            var cmd = CommandInvoice;

            // The Plot table is only needed for the plot filter, so its join is added only then,
            // ahead of the WHERE added next.
            if (EnumerableHelper.IsNotNullOrEmpty(PlotIds))
            {
                cmd += @" INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.ActionSupport_HarvestMovement.SupportId 
                            AND PV.Plot.DomainId = PV.ActionSupport_HarvestMovement.DomainId ";
            }

            // Invoices are filtered by the invoice header's farm and year, not by those of the
            // action or plot.
            cmd = cmd + @" WHERE PV.HarvestInvoice.DomainId = @DomainId
    AND PV.HarvestInvoice.FarmId = @FarmId
    AND PV.ActionSupport_HarvestMovement.HarvestId IN (SELECT Id FROM @HarvestIds)
    AND PV.HarvestInvoice.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)
";

            // Added after the WHERE so it joins the existing conditions with AND.
            if (EnumerableHelper.IsNotNullOrEmpty(PlotIds))
            {
                cmd = cmd + " AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)";
            }

            cmd = cmd + @";";

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
            {
                using (var command = session.CreateSqlCommand(cmd))
                {
                    command.SetParam<object>("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam<object>("@FarmId", farmId);
                    command.SetParam<object>("@ActionStatusId", ActionStatus.Valid);

                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", harvestYearIds));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", harvestIds));

                    if (EnumerableHelper.IsNotNullOrEmpty(PlotIds))
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", PlotIds));
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var movement = new Movement();
                            movement.Quantity = reader.GetValue<decimal>("Quantity");

                            // The stored integer is read as a HarvestInvoiceKind and mapped to an
                            // ItemKind, which decides which totals the price and stock computers
                            // add it to.
                            var kind = (HarvestInvoiceKind)reader.GetValue<int>("HarvestInvoiceKindId");
                            movement.Kind = kind.ToItemKind();

                            movement.Harvest = Harvests.Get(reader.GetValue<Guid>("HarvestId"));
                            movement.HarvestYear = HarvestYears.Get(reader.GetValue<Guid>("HarvestYearId"));
                            // May be null; HarvestPriceComputer counts a null price as zero value.
                            movement.Price = reader.GetNullableValue<decimal>("Price");
                            Movements.Add(movement);
                        }
                    }
                }

                if (BusinessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
