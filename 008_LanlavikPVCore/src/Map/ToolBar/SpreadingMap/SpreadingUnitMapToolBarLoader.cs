/*
 * Builds the spreading unit sheet toolbar in consultation mode from the user's rights on the
 * sheet's function. Creation tools need a right that is not consultation-only. Straightening and
 * division need the right to update and create others. Information, edition and plan tools need
 * either the consultation or the update right on others. The spreading plan tools depend on
 * SpeToolHelper, and the view and selection tools are always added.
 */
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.UIMapForm;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.ToolBar.SpreadingMap
{
    /// <summary>
    /// Classe gérant les outils de la feuille NP
    /// </summary>
    class SpreadingUnitMapToolBarLoader : ToolBarLoader
    {
        /// <summary>
        /// Execute
        /// </summary>
        public override void Execute()
        {
            if (MapMode != MapMode.Consultation)
                return;

            String functionId = UIMapHelper.GetFunctionId(Sheet);

            // Right to consult other users' objects, which is enough for the information and plan
            // tools.
            bool isReadOnly = FunctionManagerClientHelper.HasRight(Lanlavik.Windows.Rights.FunctionManager.Instance, functionId, RightKind.ConsultationOthers);
            // Right to update and create other users' objects, which unlocks the straightening,
            // division and copy tools.
            bool isCreateOrUpdate = FunctionManagerClientHelper.HasRight(Lanlavik.Windows.Rights.FunctionManager.Instance, functionId, RightKind.UpdateAndCreateOthers);


            // New object tools are hidden when the function's right type is consultation only.
            if (!FunctionManagerClientHelper.IsRightTypeConsultation(Lanlavik.Windows.Rights.FunctionManager.Instance, functionId))
            {
                Result.Add(MapToolKind.NewObject);
                Result.Add(MapToolKind.NewObjectFromTool);
            }
            Result.Add(MapToolKind.ThemeSelector);
            Result.Add(MapToolKind.BaseMap);
            Result.Add(MapToolKind.Scale);
            Result.Add(MapToolKind.InsertCoordinate);
            Result.Add(MapToolKind.Zoom);
            if (isCreateOrUpdate)
            {
                Result.Add(MapToolKind.StraighteningPlot);
                Result.Add(MapToolKind.DivisionPlot);
            }
            // CopyTo is also offered without the update right when another sheet allows creation
            // and passes CheckCopyToCompatibility with this one. The current sheet itself is
            // excluded.
            if (isCreateOrUpdate || Sheets.Exists(
                        otherSheet => otherSheet != Sheet &&
                            FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, UIMapHelper.GetFunctionId(otherSheet)) &&
                            MapToolBarHelper.CheckCopyToCompatibility(Sheet, otherSheet)))
            {
                Result.Add(MapToolKind.CopyTo);
            }
            // Either right on other users' objects is enough for these tools.
            if (isReadOnly || isCreateOrUpdate)
            {
                Result.Add(MapToolKind.Information);
                Result.Add(MapToolKind.MapEdition);
                Result.Add(MapToolKind.AddCultureToPlot);
                Result.Add(MapToolKind.HarvestedCropPlan);
                Result.Add(MapToolKind.ProductionPlan);
                Result.Add(MapToolKind.SearchBusinessObject);
            }

            // The spreading plan and plot update tools are added only when SpeToolHelper reports
            // them available, whatever the rights above.
            if (SpeToolHelper.IsSpreadingPlanToolAvailable())
            {
                Result.Add(MapToolKind.SpreadingPlan);
            }
            if (SpeToolHelper.IsUpdatePlotSpeToolAvailable())
            {
                Result.Add(MapToolKind.UpdatePlotSpe);
            }
            Result.Add(MapToolKind.SelectionMode);
            Result.Add(MapToolKind.AutomaticModeLegend);
        }
    }
}
