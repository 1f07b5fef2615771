using System;

namespace Lanlavik.PV.Common.WelmeTo
{
    /// <summary>A equipment a WelmeTo action used on one of its plots.</summary>
    public class WelmeToActionPlotEquipment
    {
        public Guid EquipmentId { get; set; }
    }
}
