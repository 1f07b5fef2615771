/*
 * Subclasses BusinessFilterNotifierEventArgs with only a parameterless constructor that defers to
 * the base one, adding no state or behavior.
 */
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    public class CadastralPlotBusinessFilterNotifierEventArgs : BusinessFilterNotifierEventArgs
    {
        public CadastralPlotBusinessFilterNotifierEventArgs() : base()
        {
        }
    }
}
