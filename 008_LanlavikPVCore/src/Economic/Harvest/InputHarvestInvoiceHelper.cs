using System;
using Lanlavik.PV.Common.Economic.Harvest;

namespace Lanlavik.PV.Core.Economic.Harvest
{
    /// <summary>
    /// Helpers of the harvest invoice input.
    /// </summary>
    public static class InputHarvestInvoiceHelper
    {
        /// <summary>
        /// Whether the line's harvest is kept in stock as an article (a supply of a farm) rather than sold: its destination
        /// names a supply.
        /// </summary>
        /// <param name="line">the invoice line</param>
        /// <returns>true when the line goes to a supply's stock</returns>
        public static bool IsArticleStock(HarvestInvoiceLine line)
        {
            return line?.Destination != null && line.Destination.SupplyId != Guid.Empty;
        }
    }
}
