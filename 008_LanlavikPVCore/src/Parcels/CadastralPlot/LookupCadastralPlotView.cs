/*
 * Adds to the partial lookup plot view one static EntityInstanceProperty, typed over
 * LookupCadastralPlot and this view. It is created once for the type and shared by every view
 * instance.
 */
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Parcels.Plot.CadastralPlot;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    public partial class LookupCadastralPlotView
    {
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LookupCadastralPlot, LookupCadastralPlotView> LookupCadastralPlotViewInstance = new EntityInstanceProperty<LookupCadastralPlot, LookupCadastralPlotView>();
    }
}
