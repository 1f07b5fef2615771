// Stand-in for the Visifire gauge library's control Visifire.Gauges.Gauge (assembly WPFVisifire.Gauges, not served by
// NuGet): a gauge (a dial or a bar showing a value between bounds). The plot graph popup only makes one, to load the
// library before its charts are shown; a plain WPF control.
using System.Windows.Controls;

namespace Visifire.Gauges
{
    public class Gauge : Control
    {
    }
}
