using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.Economic.Stock;
using Lanlavik.PV.Engine.Economic.Utility;
using Lanlavik.Progiciel.Data;
using Lanlavik.Reporting.Data.ReportDescription;
using global::PV.Engine.Entities.Printing.DalFilters;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// Rows of the stock movements of one supply ("Mouvements_stocks_appros"), one row a movement,
    /// read from the stock engine's movements of the farm (and the farms it manages).
    /// </summary>
    public class StockIterationLoader
    {
        private readonly Connect _connect;
        private readonly BusinessResult _businessResult;

        public StockIterationLoader(Connect connect, BusinessResult businessResult)
        {
            _connect = connect;
            _businessResult = businessResult ?? new BusinessResult();
        }

        /// <summary>
        /// With no farm in the filter no movement can be loaded (the stock engine reads movements
        /// per farm), so no row is returned.
        /// </summary>
        public List<Dictionary<string, object>> Load(ItemStockPriceSupplyPrintingFilter filter, SortDescriptionCollection orderBy)
        {
            if (filter?.FarmId == null)
            {
                return new List<Dictionary<string, object>>();
            }

            bool byDate = filter.PeriodKindId == (int)PeriodKind.Date;
            Farm farm = new FarmLoader(_businessResult, _connect).GetFarm(filter.FarmId.Value);
            if (farm == null || !_businessResult.IsSuccess)
            {
                return new List<Dictionary<string, object>>();
            }

            var loader = new MovementLoader(_businessResult, _connect)
            {
                FarmIds = byDate ? farm.ManagedFarmsIds(filter.EndingDate.Value) : farm.ManagedFarmsIds(),
                SupplyIds = new HashSet<Guid> { filter.SupplyId },
                EndDate = byDate ? filter.EndingDate : null,
            };
            loader.Execute();

            return BuildRows(loader.Movements.Get(filter.SupplyId), filter, loader.FarmIds, orderBy);
        }

        /// <summary>
        /// A date period keeps the movements from its starting date through the whole ending day;
        /// any other period keeps the movements of the filter's harvest year. The stock is the one
        /// after the movement, over the given farms.
        /// </summary>
        internal static List<Dictionary<string, object>> BuildRows(SupplyMovements movements, ItemStockPriceSupplyPrintingFilter filter, List<Guid> farmIds, SortDescriptionCollection orderBy)
        {
            var rows = new List<Dictionary<string, object>>();
            if (movements == null)
            {
                return rows;
            }

            IEnumerable<Movement> kept = filter.PeriodKindId == (int)PeriodKind.Date
                ? movements.Interval(filter.StartingDate.Value, filter.EndingDate.Value)
                : movements.Interval(DateTime.MinValue, DateTime.MaxValue).Where(movement => movement.HarvestYearId == filter.HarvestYearId);

            foreach (Movement movement in kept)
            {
                rows.Add(new Dictionary<string, object>
                {
                    { "DATE_MOUVEMENT", movement.Date },
                    { "TYPE_MOUVEMENT", Lanlavik.PV.Common.Printing.ResourceHelper.GetItemKindLabel(movement.ItemKind) },
                    { "QUANTITE", movement.Quantity },
                    { "PRIX", (object)movement.Price ?? DBNull.Value },
                    { "STOCK", movement.GetAfterStock(farmIds) },
                });
            }

            if (orderBy == null || orderBy.Count == 0)
            {
                return rows;
            }

            IOrderedEnumerable<Dictionary<string, object>> sorted = null;
            foreach (SortDescription sort in orderBy.Where(sort => rows.Count == 0 || rows[0].ContainsKey(sort.FieldName)))
            {
                Func<Dictionary<string, object>, object> key = row => row[sort.FieldName] is DBNull ? null : row[sort.FieldName];
                bool descending = sort.SortDirection == SortDirection.Descending;
                sorted = sorted == null
                    ? (descending ? rows.OrderByDescending(key) : rows.OrderBy(key))
                    : (descending ? sorted.ThenByDescending(key) : sorted.ThenBy(key));
            }

            return sorted?.ToList() ?? rows;
        }
    }
}
