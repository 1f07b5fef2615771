using Lanlavik.Progiciel.Windows.Input;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>
    /// The ways the product's screens show their data: the framework's (as text, on the map, as images) and its time lines
    /// of one week, two weeks and one month, on which the action screens show their items by date.
    /// </summary>
    public class PVDisplayDataModesAvailables : DisplayDataModesAvailables
    {
    }
}
