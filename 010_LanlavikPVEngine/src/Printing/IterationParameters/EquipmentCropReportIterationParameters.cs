namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the EquipmentCropReport iteration, set by the reporting request before the print.
    /// </summary>
    public class EquipmentCropReportIterationParameters : EquipmentReportIterationParameters
    {
    }
}
