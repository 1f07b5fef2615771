using System;

namespace Lanlavik.PV.Common.WelmeTo
{
    /// <summary>A supply a WelmeTo action used on one of its plots.</summary>
    public class WelmeToActionPlotSupply
    {
        public Guid SupplyId { get; set; }
    }
}
