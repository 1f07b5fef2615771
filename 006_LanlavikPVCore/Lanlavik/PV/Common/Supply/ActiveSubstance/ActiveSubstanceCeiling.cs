using System;

namespace Lanlavik.PV.Common.Supply.ActiveSubstance
{
    /// <summary>A ceiling of an active substance for a crop.</summary>
    public class ActiveSubstanceCeiling
    {
        public Guid Id { get; set; }

        public Guid? CropId { get; set; }

        public int ApplicationMaxNumber { get; set; }
    }
}
