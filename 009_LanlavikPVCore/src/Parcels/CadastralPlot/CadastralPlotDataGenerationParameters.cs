/*
 * Binds the generic data-generation parameters to the cadastral plot module, entity and view types
 * without adding members; CadastralPlotDataGenerationHelper takes this type as its parameters.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Contracts;
using Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot;
using Lanlavik.PV.Core.TestUtils;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    public class CadastralPlotDataGenerationParameters : DataGenerationParameters<InputCadastralPlotModule, Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView>
    {
    }
}
