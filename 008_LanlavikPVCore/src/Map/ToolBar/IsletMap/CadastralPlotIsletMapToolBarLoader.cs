using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map.ToolBar.IsletMap
{
    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.CadastralPlot"/> map.
    /// </summary>
    internal class CadastralPlotIsletMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Outside direct editing mode this map kind gets no tools, and Result stays empty.
            if (this.MapMode != MapMode.Direct)
                return;

            // Gets the same tool set as the other cadastral plot loaders that call this helper.
            MapToolBarHelper.AddCommonCadastralTools(this.Result, this.Sheet, this.Sheets);
        }

        #endregion
    }
}
