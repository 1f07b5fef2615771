/*
 * A named List of CadastralPlot; the second constructor copies the given plots in order and throws
 * on null.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    public class CadastralPlotCollection : List<CadastralPlot>
    {
        public CadastralPlotCollection()
        {
        }

        public CadastralPlotCollection(IEnumerable<CadastralPlot> cadastralPlots)
            : base(cadastralPlots)
        {
        }
    }
}
