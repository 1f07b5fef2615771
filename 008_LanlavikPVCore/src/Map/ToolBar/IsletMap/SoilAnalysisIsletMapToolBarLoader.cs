using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map.ToolBar.IsletMap
{
    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.SoilAnalysis1"/> map.
    /// </summary>
    internal class SoilAnalysisIsletMapToolBarLoader : ToolBarLoader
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

            // Gets the same tool set as the other soil analysis loaders that call this helper.
            MapToolBarHelper.AddCommonSoilAnalysisTools(this.Result, this.Sheet, this.Sheets);
        }

        #endregion
    }
}
