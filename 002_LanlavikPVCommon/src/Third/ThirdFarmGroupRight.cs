using System;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>The right of a third on a farm group.</summary>
    public class ThirdFarmGroupRight
    {
        public Guid FarmGroupId { get; set; }

        public Guid Id { get; set; }
    }
}
