namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// Parameters of a print task that stay on the client (they are not sent to the reporting service): the base of
    /// what a kind of printing hands on to its rendering behaviours, such as the map printed with its current view.
    /// </summary>
    public class PrintingLocalParameters
    {
    }
}
