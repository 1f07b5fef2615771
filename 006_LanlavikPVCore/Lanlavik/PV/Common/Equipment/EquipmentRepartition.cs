using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>The share (percentage) of an equipment given to a farm for a harvest year.</summary>
    public class EquipmentRepartition
    {
        public Guid EquipmentId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid FarmId { get; set; }

        public int DomainId { get; set; }

        public decimal? Percentage { get; set; }
    }
}
