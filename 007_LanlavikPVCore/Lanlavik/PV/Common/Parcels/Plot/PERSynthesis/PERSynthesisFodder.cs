using Lanlavik.PV.Common.Fertilizing.Fodder;

namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>A fodder line of the farm for the PER synthesis (bought, sold or produced); the norm crop calculator fills in its N and P needs.</summary>
    public class PERSynthesisFodder
    {
        public decimal Quantity { get; set; }

        public decimal Surface { get; set; }

        public decimal DryMatter { get; set; }

        public FodderCode Code { get; set; }

        public FodderKindCode Kind { get; set; }

        public decimal N { get; set; }

        public decimal P { get; set; }

        public FodderCategory FodderCategory { get; set; }

        public decimal AnnualNNeeds { get; set; }

        public decimal AnnualPNeeds { get; set; }
    }
}
