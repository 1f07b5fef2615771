using System;

namespace Lanlavik.PV.Common.WelmeTo
{
    /// <summary>A harvest a WelmeTo action used on one of its plots.</summary>
    public class WelmeToActionPlotHarvest
    {
        public Guid HarvestId { get; set; }
    }
}
