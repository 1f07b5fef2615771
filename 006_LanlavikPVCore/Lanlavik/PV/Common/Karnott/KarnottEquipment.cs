using System;

namespace Lanlavik.PV.Common.Karnott
{
    /// <summary>An equipment as the Karnott device knows it: its family (the kind's name) and Karnott kind.</summary>
    public class KarnottEquipment
    {
        public Guid EquipmentId { get; set; }

        public string Name { get; set; }

        public decimal Width { get; set; }

        public string Family { get; set; }

        public string Kind { get; set; }
    }
}
