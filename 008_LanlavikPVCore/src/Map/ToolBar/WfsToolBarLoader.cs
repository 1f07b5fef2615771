/*
 * Fills the inherited Result with map toolbar tools for WFS mode, adding copy-from-sheet only when
 * another sheet qualifies.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Map.ToolBar
{
    public class WfsToolBarLoader : ToolBarLoader
    {
        public override void Execute()
        {
            // Other map modes leave Result unchanged.
            if (MapMode != Lanlavik.PV.Common.Map.MapMode.WFS) return;

            Result.Add(MapToolKind.Print);
            Result.Add(MapToolKind.HelpCompatibility);
            Result.Add(MapToolKind.Crawler);
            // CopyFromSheet is added at most once, and only if a sheet other than Sheet grants a
            // creation right and passes the copy compatibility check.
            if (Sheets.Exists(delegate (LookupSheet otherSheet)
            {
                return otherSheet != Sheet && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, UIMapHelper.GetFunctionId(otherSheet))
                    && MapToolBarHelper.CheckCopyToCompatibility(Sheet, otherSheet);
            }))
            {
                Result.Add(MapToolKind.CopyFromSheet);
            }

        }
    }
}
