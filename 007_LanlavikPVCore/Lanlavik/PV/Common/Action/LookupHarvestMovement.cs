using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>A harvest movement (a delivery of a harvest out of a closed action) with its quantity still to invoice.</summary>
    public class LookupHarvestMovement
    {
        [Key]
        public Guid Id { get; set; }

        public string Code { get; set; }

        public Guid HarvestId { get; set; }

        public string HarvestName { get; set; }

        public int BotanicalSpeciesId { get; set; }

        public Guid? ThirdId { get; set; }

        public decimal InitialQuantity { get; set; }

        public decimal RemainingQuantity { get; set; }

        public DateTime DeliveryDate { get; set; }

        public string PlotName { get; set; }

        public Guid UnitId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid FarmId { get; set; }
    }
}
