/*
 * Fills the toolbar of the spreading exclusion zone sheet, in consultation mode only. It adds a
 * fixed set of navigation, search and selection tools, and no creation or editing tools.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.ToolBar;

namespace Lanlavik.PV.Core.Map.ToolBar.SpreadingMap
{
    public class ExclusionSPZoneMapToolBarLoader : ToolBarLoader
    {
        /// <summary>
        /// Execute
        /// </summary>
        public override void Execute()
        {
            // In any other map mode, Result is left empty.
            if (MapMode != MapMode.Consultation)
                return;

            Result.Add(MapToolKind.Zoom);
            Result.Add(MapToolKind.SearchBusinessObject);
            Result.Add(MapToolKind.BaseMap);
            Result.Add(MapToolKind.Scale);
            Result.Add(MapToolKind.InsertCoordinate);
            Result.Add(MapToolKind.AutomaticModeLegend);
            Result.Add(MapToolKind.SelectionMode);
        }
    }
}
