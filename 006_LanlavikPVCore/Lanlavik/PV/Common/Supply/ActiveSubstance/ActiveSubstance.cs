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

        public Guid MaxPlotQuantityUnitId { get; set; }

        public ActiveSubstanceCeilingCollection Ceilings { get; set; }

        /// <summary>Id of the substance in the national referential; null for a substance of the user.</summary>
        public Guid? ReferentialActiveSubstanceId { get; set; }

        /// <summary>1 when the substance is locked (read only).</summary>
        public short IsLocked { get; set; }

        public string SiexCode { get; set; }
    }
}
