namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
    /// <summary>
    /// Printing settings of the PER document: whether it is printed as provisional.
    /// </summary>
    public class PERPrintingSettings : PrintingSettingsBase
    {
        public bool IsProvisional { get; set; }
    }
}
