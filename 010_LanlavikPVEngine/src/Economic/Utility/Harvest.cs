/*
 * One harvest row, as HarvestLoader builds it: Unit first holds an Id-only stub, which the loader
 * then replaces with the loaded Unit, or null if no unit is found.
 */
namespace Lanlavik.PV.Engine.Economic.Utility
{
    using System;

    public class Harvest
    {
        public Guid Id { get; set; }

        public String Name { get; set; }

        public Unit Unit { get; set; }

        public Int32 HarvestKindId { get; set; }

        public String BotanicalSpeciesName { get; internal set; }

        public Int16? VegetalProductId { get; set; }
    }
}
