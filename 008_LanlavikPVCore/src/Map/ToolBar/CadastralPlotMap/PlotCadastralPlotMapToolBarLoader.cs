using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map.ToolBar.CadastralPlotMap
{
    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.Plot"/> map.
    /// </summary>
    internal class PlotCadastralPlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Outside direct editing mode this map kind gets no tools.
            if (this.MapMode != MapMode.Direct)
                return;

            // Gets the same tool set as the other plot loaders that call this helper.
            MapToolBarHelper.AddCommonPlotTools(this.Result, this.Sheet, this.Sheets);
        }

        #endregion
    }
}
