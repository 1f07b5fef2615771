using System;

namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>Description of a farm labor.</summary>
    public class FarmLaborDescription
    {
        /// <summary>Personal identification number.</summary>
        public string Identification { get; set; }

        public FarmLaborKinds FarmLaborKind { get; set; }

        /// <summary>The farm group the farm labor belongs to.</summary>
        public Guid? FarmGroupId { get; set; }

        public short IsVisible { get; set; }
    }
}
