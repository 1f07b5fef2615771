/*
 * Carries one equipment's use within an action on a support, with its surface, duration and
 * economic item, as indexed by ActionSupportEquipments.
 */
using System;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class ActionSupportEquipment
    {
        public Guid EquipmentId { get; set; }
        public decimal WorkedSurface { get; set; }
        public decimal Duration { get; set; }
        public EconomicItem EconomicItem { get; set; }
        public Support Support { get; set; }
        public Guid ActionId { get; set; }
    }
}
