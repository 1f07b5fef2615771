using System;

namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    /// <summary>An active substance: code, name, the maximum quantity on a plot and its ceilings by crop.</summary>
    public class ActiveSubstance
    {
        public Guid Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public decimal? MaxPlotQuantity { get; set; }

        public Guid? MaxPlotQuantityUnitId { get; set; }

        public ActiveSubstanceCeilingCollection Ceilings { get; set; }
    }
}
