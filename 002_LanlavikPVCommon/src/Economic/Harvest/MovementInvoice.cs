using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    /// <summary>A harvest movement that has invoice lines, as the devices sync it (its id only).</summary>
    public class MovementInvoice
    {
        public Guid Id { get; set; }
    }
}
