using System;

namespace Lanlavik.PV.Common.Fertilizing.Fodder
{
    /// <summary>A fodder of a farm: quantity, dry matter (percent), surface and N/P contents.</summary>
    public class Fodder
    {
        public Guid Id { get; set; }

        public FodderCode FodderCodeId { get; set; }

        /// <summary>Dry matter, in percent.</summary>
        public decimal DryMatter { get; set; }

        public decimal Quantity { get; set; }

        public decimal? Surface { get; set; }

        public decimal? N { get; set; }

        public decimal? P { get; set; }

        public int? StandardYield { get; set; }

        public Guid FodderKindId { get; set; }
    }
}
