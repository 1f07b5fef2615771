using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Wanaka
{
    /// <summary>An order of a Wanaka offer for a farm and harvest year (PV.WanakaOrder): the device used, the growth stage,
    /// lodging risk and delivery dates the offer asks for, and the plots.</summary>
    public class WanakaOrder
    {
        public Guid Id { get; set; }

        public Guid OfferId { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public bool UsingDevice { get; set; }

        public int? DeviceBrandId { get; set; }

        public int? DeviceId { get; set; }

        public int? FormatFileId { get; set; }

        public int? WanakaStageGrowthId { get; set; }

        public bool? RiskOfLodging { get; set; }

        public DateTime? FirstDeliveryDate { get; set; }

        public DateTime? SecondDeliveryDate { get; set; }

        public DateTime? ThirdDeliveryDate { get; set; }

        public DateTime? FourthDeliveryDate { get; set; }

        public List<WanakaOrderPlot> OrderPlots { get; set; }
    }
}
