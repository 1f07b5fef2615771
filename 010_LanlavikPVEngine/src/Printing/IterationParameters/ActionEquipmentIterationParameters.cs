namespace Lanlavik.PV.Engine.Printing.IterationParameters
{
    /// <summary>
    /// Parameters of the ActionEquipment iteration, set by the reporting request before the print.
    /// </summary>
    public class ActionEquipmentIterationParameters : IterationParametersBase
    {
    }
}
