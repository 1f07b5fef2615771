using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>The lines of a harvest invoice.</summary>
    public class HarvestInvoiceLineCollection : List<HarvestInvoiceLine>
    {
    }
}
