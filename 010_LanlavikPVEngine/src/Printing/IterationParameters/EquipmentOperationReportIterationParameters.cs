namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the EquipmentOperationReport iteration, set by the reporting request before the print.
    /// </summary>
    public class EquipmentOperationReportIterationParameters : EquipmentReportIterationParameters
    {
    }
}
