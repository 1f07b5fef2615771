using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.ToolBar;

namespace Lanlavik.PV.Core.Map.ToolBar.SpreadingMap
{
    /// <summary>
    /// Classe gérant les outils de la feuille SP
    /// </summary>
    public class PlotSpreadingUnitMapToolBarLoader : ToolBarLoader
    {
        /// <summary>
        /// Execute
        /// </summary>
        public override void Execute()
        {
            // Outside consultation mode no tools are added, so the toolbar stays empty.
            if (MapMode != MapMode.Consultation)
                return;

            MapToolBarHelper.AddCommonPlotTools(Result, Sheet, Sheets);
        }
    }
}
