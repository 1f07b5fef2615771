namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The parameters of the printing of the chosen equipments.
    /// </summary>
    public class EquipmentSelectionPrintingParameters : DetailPrintingParameters
    {
        /// <summary>The printing of the equipments asked for.</summary>
        public EquipmentPrintings EquipmentPrinting { get; set; }
    }
}
