/*
 * Carries one harvest quantity on a support with its economic item, filled by
 * ActionSupportHarvestLoader.
 */
using System;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class ActionSupportHarvest
    {
        public EconomicItem EconomicItem { get; set; }
        public Guid HarvestId { get; internal set; }
        public decimal Quantity { get; internal set; }
        public Support Support { get; set; }
    }
}
