using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map.ToolBar.IsletMap
{
    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.WorkCropPlotting"/> map.
    /// </summary>
    internal class DrawIsletMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Outside direct editing mode no drawing tools are offered.
            if (this.MapMode != MapMode.Direct)
                return;

            // Gets the same drawing tool set as the other WorkCropPlotting loaders.
            MapToolBarHelper.AddCommonDrawTools(this.Result, this.Sheet, this.Sheets);
        }

        #endregion
    }
}
