using System;

namespace Lanlavik.PV.Common.WelmeTo
{
    /// <summary>A third a WelmeTo action used on one of its plots.</summary>
    public class WelmeToActionPlotThird
    {
        public Guid ThirdId { get; set; }
    }
}
