using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A manure deposit on a plot (field heap): when it was laid and removed, and the effluent heaped.</summary>
    public class ManureDeposit
    {
        public DateTime? DepositDate { get; set; }

        public DateTime? RemovalDate { get; set; }

        /// <summary>The effluent (free text).</summary>
        public string Effluent { get; set; }
    }
}
