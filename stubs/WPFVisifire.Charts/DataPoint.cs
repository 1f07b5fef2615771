// Stand-in for the Visifire chart library's class Visifire.Charts.DataPoint (assembly WPFVisifire.Charts): a point of a
// series, a WPF control whose data context is the item it shows.
using System.Windows.Controls;

namespace Visifire.Charts
{
    public class DataPoint : Control
    {
    }
}
