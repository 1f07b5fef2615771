using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Wanaka
{
    /// <summary>An order of a Wanaka offer for a farm: the device used and the plots.</summary>
    public class WanakaOrder
    {
        public Guid Id { get; set; }

        public Guid OfferId { get; set; }

        public Guid FarmId { get; set; }

        public bool UsingDevice { get; set; }

        public int? DeviceBrandId { get; set; }

        public int? DeviceId { get; set; }

        public int? FormatFileId { get; set; }

        public List<WanakaOrderPlot> OrderPlots { get; set; }
    }
}
