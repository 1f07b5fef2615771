namespace Lanlavik.PV.Common.Mobility
{
    /// <summary>
    /// Where a PC-format synchronisation service writes its entities in the exchange file.
    /// </summary>
    public class UpdatePCFormatFilter
    {
        public PCFormatNode PCFormatNode { get; set; }
    }
}
