using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map.ToolBar.IsletMap
{
    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.Raster"/> map.
    /// </summary>
    internal class RasterIsletMapToolBarLoader : ToolBarLoader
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

            // Sheets is not passed, so the tools added here cannot depend on the other open maps.
            MapToolBarHelper.AddCommonRasterTools(this.Result, this.Sheet);
        }

        #endregion
    }
}
