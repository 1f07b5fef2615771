using System;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>A line of a harvest invoice.</summary>
    public class HarvestInvoiceLine
    {
        public Guid Id { get; set; }
    }
}
