namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the EquipmentPlotReport iteration, set by the reporting request before the print.
    /// </summary>
    public class EquipmentPlotReportIterationParameters : EquipmentReportIterationParameters
    {
    }
}
