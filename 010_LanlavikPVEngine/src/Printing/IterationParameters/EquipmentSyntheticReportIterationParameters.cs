namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the EquipmentSyntheticReport iteration, set by the reporting request before the print.
    /// </summary>
    public class EquipmentSyntheticReportIterationParameters : EquipmentReportIterationParameters
    {
    }
}
