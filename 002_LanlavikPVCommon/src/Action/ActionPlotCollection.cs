using System.Collections.Generic;

namespace Lanlavik.PV.Common.Action
{
    public class ActionPlotCollection : List<ActionPlot>
    {
    }
}
