/*
 * Plain data holder for one supply's stock position: opening, ending and gap stock, ending
 * consumption and invoiced quantities, ending stock value, plus supply, unit and farm names and a
 * unit conversion factor.
 */
namespace Lanlavik.PV.Engine.Economic.Stock
{
    using System;

    public class DateStock
    {
        public Guid SupplyId { get; set; }

        public Decimal EndingConsumption { get; set; }

        public Decimal EndingInvoice { get; set; }

        public Decimal BeginStock { get; set; }

        public Decimal EndingStock { get; set; }

        public Decimal GapStock { get; set; }

        public Decimal EndingStockValue { get; set; }

        public String SupplyName { get; set; }

        public String SupplyUnitName { get; set; }

        public String FarmName { get; set; }

        public Decimal SupplyUnitConversion { get; set; }
    }
}
