/*
 * Fills the FertiPlot sheet toolbar in consultation mode only. The creation tools are added only
 * when the right on the sheet's function is not consultation-only. Then come the view tools and
 * the common FertiPlot tools.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Map.ToolBar.FertiPlotMap
{
    public class FertiPlotFertiPlotMapToolBarLoader : ToolBarLoader
    {
        public override void Execute()
        {
            // In any other map mode, Result is left unchanged.
            if (MapMode == MapMode.Consultation)
                BuildResultForConsultationMode();
        }

        private void BuildResultForConsultationMode()
        {
            string functionId = UIMapHelper.GetFunctionId(Sheet);
            if(!FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, functionId))
            {
                Result.Add(MapToolKind.NewObject);
                Result.Add(MapToolKind.NewObjectFromTool);
            }
            Result.Add(MapToolKind.ThemeSelector);
            Result.Add(MapToolKind.Zoom);
            Result.Add(MapToolKind.BaseMap);
            Result.Add(MapToolKind.Measure);
            MapToolBarHelper.AddCommonFertiPlotTools(Result);
        }
    }
}
