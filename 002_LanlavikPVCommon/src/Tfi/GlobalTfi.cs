using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Common.Tfi
{
    /// <summary>A treatment whose TFI is asked of the ministry service, and the local record the answer is copied to.</summary>
    public class GlobalTfi
    {
        public MinistryWebTfiParam Param { get; set; }

        public ActionSupportSupplyTfi ActionSupportSupplyTfi { get; set; }
    }
}
