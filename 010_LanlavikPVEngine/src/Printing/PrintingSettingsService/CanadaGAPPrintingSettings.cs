namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the CanadaGAP document: whether the supply label is respected.
    /// </summary>
    public class CanadaGAPPrintingSettings : PrintingSettingsBase
    {
        public bool RespectSupplyLabel { get; set; }
    }
}
