namespace Lanlavik.PV.Common.Wanaka.Device
{
    /// <summary>Filter of the lookup of the file formats a Wanaka device reads.</summary>
    public class LookupFileFormatFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
