using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map.ToolBar.SoilAnalysisMap
{
    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.Administrative"/> map.
    /// </summary>
    internal class AdministrativeSoilAnalysisMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // No MapMode check, so this map kind gets its tools in every mode, not only in direct
            // editing mode.
            MapToolBarHelper.AddCommonAdministrativeTools(this.Result);
        }

        #endregion
    }
}
