namespace Lanlavik.PV.Common.Wanaka.Device
{
    /// <summary>Filter of the Wanaka device lookup: the devices of one brand, or all of them.</summary>
    public class LookupDeviceFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
        /// <summary>The brand whose devices are listed; null lists every device.</summary>
        public int? DeviceBrandId { get; set; }
    }
}
