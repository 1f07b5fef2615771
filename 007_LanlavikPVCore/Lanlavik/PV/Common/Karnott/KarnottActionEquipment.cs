using System;

namespace Lanlavik.PV.Common.Karnott
{
    /// <summary>An equipment a Karnott action used.</summary>
    public class KarnottActionEquipment
    {
        public Guid EquipmentId { get; set; }
    }
}
