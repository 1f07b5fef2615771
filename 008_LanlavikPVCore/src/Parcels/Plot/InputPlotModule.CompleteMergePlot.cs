/*
 * Finishes a plot merge and runs the checks that decide whether a merge may start.
 * CheckErrorBeforeMerge runs the violation checks in a fixed order and stops at the first one that
 * fails. It reports the outcome as a tuple of an error flag, a stop flag and a common farm group
 * id. CompleteMergePlotSurfaces fills the merged plot's surfaces from the source plots while the
 * shared _isSurfacesToCalculate flag is cleared. CompleteMergePlotPER copies a PER attribute onto
 * the merged plot only when every source plot agrees on it, and sums the tree counts.
 */
namespace Lanlavik.PV.Core.Parcels.Plot;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using FunctionManager = Lanlavik.Windows.Rights.FunctionManager;
using Math = Lanlavik.Math;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Threading;

public partial class InputPlotModule : PVModule<Lanlavik.PV.Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Lanlavik.PV.Common.Parcels.Plot.Plot, InputPlot.PlotView>
{
    /// <summary>
    /// Complete the merge of plots from PER
    /// </summary>
    /// <param name="mergedPlot">The new plot created from the merge</param>
    /// <param name="selectedItemsBeforeMerge">
    /// List of items from initial selection,
    /// start of the merge process
    /// </param>
    private static void CompleteMergePlotPER(InputPlot.PlotView mergedPlot, List<InputPlot.PlotView> selectedItemsBeforeMerge)
    {
        // If the current user has no right on function 275, the merged plot's PER data is left
        // exactly as it came out of the merge.
        if (FunctionManager.Instance.GetFunction("275").RightType == RightType.None)
        {
            return;
        }

        // Only the first source plot's kind is tested, so the rest of the method assumes the whole
        // selection is farmland. An empty selection also returns here, which keeps the [0] and
        // First() calls below from throwing.
        if (selectedItemsBeforeMerge.Count == 0 || selectedItemsBeforeMerge.First().PlotCrop.PVPlotKind != PVPlotKinds.FARMLAND)
        {
            return;
        }

        // A single group means every source plot holds the same value, and that includes all of
        // them being null. For example, ids 5, 5, 5 copy 5, while 5, 7 copy nothing. When values
        // differ, the merged plot keeps whatever value the merge gave it.
        if (selectedItemsBeforeMerge.GroupBy(p => p.PlotPER.OFAGCropId).Count() == 1)
        {
            mergedPlot.Entity.PlotPER.OFAGCropId = selectedItemsBeforeMerge[0].PlotPER.OFAGCropId;
        }

        if (selectedItemsBeforeMerge.GroupBy(p => p.PlotPER.PreviousOrUndersownCropId).Count() == 1)
        {
            mergedPlot.Entity.PlotPER.PreviousOrUndersownCropId = selectedItemsBeforeMerge[0].PlotPER.PreviousOrUndersownCropId;
        }

        if (selectedItemsBeforeMerge.GroupBy(p => p.PlotPER.OFAGCropSowingKindId).Count() == 1)
        {
            mergedPlot.Entity.PlotPER.OFAGCropSowingKindId = selectedItemsBeforeMerge[0].PlotPER.OFAGCropSowingKindId;
        }

        if (selectedItemsBeforeMerge.GroupBy(p => p.PlotPER.PreviousOrUndersownCropSowingKindId).Count() == 1)
        {
            mergedPlot.Entity.PlotPER.PreviousOrUndersownCropSowingKindId = selectedItemsBeforeMerge[0].PlotPER.PreviousOrUndersownCropSowingKindId;
        }

        if (selectedItemsBeforeMerge.GroupBy(p => p.PlotPER.ContractYear).Count() == 1)
        {
            mergedPlot.Entity.PlotPER.ContractYear = selectedItemsBeforeMerge[0].PlotPER.ContractYear;
        }

        if (selectedItemsBeforeMerge.GroupBy(p => p.PlotPER.IsLandToBuild).Count() == 1)
        {
            mergedPlot.Entity.PlotPER.IsLandToBuild = selectedItemsBeforeMerge[0].PlotPER.IsLandToBuild;
        }

        // Only plots that have a count take part. For example, 3, null and 4 give 7. If no plot
        // has a count, the merged value is not touched, so it is not forced to 0 or null.
        var selectedItems = selectedItemsBeforeMerge.Where(p => p.PlotPER.FruitTreeHighStalkNumber.HasValue);

        if (selectedItems.Any())
        {
            mergedPlot.Entity.PlotPER.FruitTreeHighStalkNumber = selectedItems.Sum(p => p.PlotPER.FruitTreeHighStalkNumber);
        }

        selectedItems = selectedItemsBeforeMerge.Where(p => p.PlotPER.IsolatedTreeNumber.HasValue);

        if (selectedItems.Any())
        {
            mergedPlot.Entity.PlotPER.IsolatedTreeNumber = selectedItems.Sum(p => p.PlotPER.IsolatedTreeNumber);
        }

        // First() returns the same element as [0] here, because the selection is known to be
        // non-empty.
        if (selectedItemsBeforeMerge.GroupBy(p => p.PlotPER.NormCropId).Count() == 1)
        {
            mergedPlot.Entity.PlotPER.NormCropId = selectedItemsBeforeMerge.First().PlotPER.NormCropId;
        }

        if (selectedItemsBeforeMerge.GroupBy(p => p.PlotPER.StandardYield).Count() == 1)
        {
            mergedPlot.Entity.PlotPER.StandardYield = selectedItemsBeforeMerge[0].PlotPER.StandardYield;
        }

        if (selectedItemsBeforeMerge.GroupBy(p => p.PlotPER.CustomYield).Count() == 1)
        {
            mergedPlot.Entity.PlotPER.CustomYield = selectedItemsBeforeMerge[0].PlotPER.CustomYield;
        }

        // N and P follow the same rule as the attributes above: a value is copied only when every
        // source plot has it equal.
        if (selectedItemsBeforeMerge.GroupBy(p => p.PlotPER.N).Count() == 1)
        {
            mergedPlot.Entity.PlotPER.N = selectedItemsBeforeMerge[0].PlotPER.N;
        }

        if (selectedItemsBeforeMerge.GroupBy(p => p.PlotPER.P).Count() == 1)
        {
            mergedPlot.Entity.PlotPER.P = selectedItemsBeforeMerge[0].PlotPER.P;
        }
    }

    /// <summary>
    /// Sets the merged plot's entered surface and, for a plot drawn on the map, its plan surface.
    /// The parameter surface is used as the plan value. _isSurfacesToCalculate is cleared for the
    /// whole assignment and set back to true at the end.
    /// </summary>
    private void CompleteMergePlotSurfaces(InputPlot.PlotView mergedPlot, List<InputPlot.PlotView> selectedItemsBeforeMerge, decimal surface)
    {
        _isSurfacesToCalculate = false;

        //BeginEdit before calculation on PlotSurface to avoid actions calculation
        mergedPlot.PlotSurfaces.BeginEdit();

        // A plot with a map object gets both an entered surface and a plan surface. A plot without
        // one gets only the summed entered surface.
        if (!mergedPlot.MapObjectId.IsNullOrEmpty())
        {
            // The number of decimals is taken from the farmland entry of the unit settings. If no
            // such entry exists, it stays 0, so the comparison below rounds to whole units.
            PlotKindSurfaceUnit plotKindSurfaceUnitSetting = SettingsManager.GetSettings<UnitSettings>()
                .PlotKindSurfaceUnitCollection.FirstOrDefault(item => item.PlotKindId == Convert.ToInt32(PlotKindSurfaceUnitType.Farmland.StringValueOf(), CultureInfo.CurrentCulture));

            int decimalNumber = 0;

            if (plotKindSurfaceUnitSetting is not null)
            {
                decimalNumber = plotKindSurfaceUnitSetting.DecimalNumber;
            }

            // If any source plot had an entered surface that differs from its plan surface at
            // display precision, the entered surfaces are summed to keep those manual values. For
            // example, at 2 decimals, 1.004 against 1.001 counts as equal, while 1.01 against 1.00
            // does not. A source plot with no entered surface counts as equal, and one with an
            // entered surface but no plan surface counts as different.
            if (selectedItemsBeforeMerge.Any(item => item.PlotSurfaces.Surface.HasValue && (!item.PlotSurfaces.PlanSurface.HasValue || Math.Round(Math.RoundKind.Normal, item.PlotSurfaces.Surface.Value, decimalNumber) != Math.Round(Math.RoundKind.Normal, item.PlotSurfaces.PlanSurface.Value, decimalNumber))))
            {
                // Sum over nullable decimals skips source plots that have no entered surface.
                mergedPlot.PlotSurfaces.Surface = selectedItemsBeforeMerge.Select(item => item.PlotSurfaces.Surface).Sum();
            }
            else
            {
                mergedPlot.PlotSurfaces.Surface = surface;
            }

            mergedPlot.PlotSurfaces.PlanSurface = surface;
        }
        else
        {
            // The plan surface of a merged plot with no map object is left as it is.
            mergedPlot.PlotSurfaces.Surface = selectedItemsBeforeMerge.Select(item => item.PlotSurfaces.Surface).Sum();
        }

        _isSurfacesToCalculate = true;
    }

    /// <summary>
    /// The checks stop at the first failure. Rule violations set both flags. The two confirmation
    /// checks set only flagError, because they come from the user refusing or a dialog, not from a
    /// rule. commonFarmGroupId is filled only when every earlier check passes.
    /// </summary>
    private (bool, bool, Guid) CheckErrorBeforeMerge(BusinessResult businessResult, bool isTraceMerge, int traceCount, List<InputPlot.PlotView> selectedItemsBeforeMerge, Guid farmGroupId)
    {
        (bool flagError, bool flagStop, Guid commonFarmGroupId) result = (false, false, Guid.Empty);

        if (CheckHasViolationPlotKinds(farmGroupId, isTraceMerge, traceCount, selectedItemsBeforeMerge, businessResult))
        {
            result.flagError = true;
            result.flagStop = true;
            return result;
        }

        if (CheckHasViolationGeometry(selectedItemsBeforeMerge, businessResult))
        {
            result.flagError = true;
            result.flagStop = true;
            return result;
        }

        if (CheckHasViolationUndersownCrops(selectedItemsBeforeMerge, businessResult))
        {
            result.flagError = true;
            result.flagStop = true;
            return result;
        }

        if (CheckHasViolationBotanicalSpecies(selectedItemsBeforeMerge, businessResult))
        {
            result.flagError = true;
            result.flagStop = true;
            return result;
        }

        // When this returns false, the merge is abandoned as an error without the stop flag.
        if (!DisplayErrorIfPlotsWithDiffSurfaceUnitsHasActions(selectedItemsBeforeMerge, ServiceProviderHelper<IInputPlotService>.Instance, DialogBox.DialogBoxService))
        {
            result.flagError = true;
            return result;
        }

        // This fails when the user does not agree to lose the fertilizing data of the selected
        // plots.
        if (!CheckAndAgreeToLooseFertilizingData(selectedItemsBeforeMerge.Select(item => item.Id), "Core.Parcels.Plot.Message.ConfirmLooseFertilizingDataOnMerge"))
        {
            result.flagError = true;
            return result;
        }


        (bool hasViolation, Guid commonFarmGroupId) planManagmentData = CheckHasViolationMergeGeometries(isTraceMerge, businessResult);

        // The common farm group id is stored before the violation test, so it is returned even
        // when this last check fails.
        result.commonFarmGroupId = planManagmentData.commonFarmGroupId;

        if (planManagmentData.hasViolation)
        {
            result.flagError = true;
            result.flagStop = true;
            return result;
        }

        return result;
    }

    private bool CheckHasViolationPlotKinds(Guid farmGroupId, bool isTraceMerge, int traceCount, List<InputPlot.PlotView> selectedItemsBeforeMerge, BusinessResult businessResult)
    {
        // A nonzero traceCount that differs from the selection size is treated as a mixed
        // selection. A traceCount of 0 skips this test.
        if (selectedItemsBeforeMerge.Count != traceCount && traceCount != 0)
        {
            businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.MergeFieldsAndTracesError"));

            // The violation is handed to CheckBusinessResult at once, before returning, and the
            // other rejecting checks do the same.
            CheckBusinessResult(businessResult);
            return true;
        }

        // Both conditions must hold for a violation. So a selection passes if all plots are
        // farmland or farmland-right in farmGroupId, or if all are MAIN plots sharing the current
        // item's MainPlotId. For example, two farmland plots of the same group pass even though
        // neither is MAIN.
        if (selectedItemsBeforeMerge.Any(selectedItem => (selectedItem.PlotCrop.PVPlotKind != PVPlotKinds.FARMLAND && selectedItem.PlotCrop.PVPlotKind != PVPlotKinds.FARMLAND_RIGHT) || selectedItem.FarmGroupId != farmGroupId)
            && selectedItemsBeforeMerge.Any(selectedItem => selectedItem.PlotCrop.PVPlotKind != PVPlotKinds.MAIN || selectedItem.PlotCrop.MainPlotId != CurrentItems.CurrentItem.PlotCrop.MainPlotId))
        {
            if (isTraceMerge)
            {
                businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.MergeFieldsBoxTraceFarmGroupError"));
            }
            else
            {
                // Outside a trace merge, the message depends on the solution and the user. An
                // education customer with a student user gets the organism-type text, and everyone
                // else gets the individual-type text.
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Edu
                    && FunctionManagerClientHelper.GetUserKind(FunctionManager.Instance) == UserKind.Student)
                {
                    businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.MergeFieldsBoxOrganismTypeError"));
                }
                else
                {
                    businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.MergeFieldsBoxIndividualTypeError"));
                }
            }

            CheckBusinessResult(businessResult);
            return true;
        }

        return false;
    }

    private bool CheckHasViolationGeometry(List<InputPlot.PlotView> selectedItemsBeforeMerge, BusinessResult businessResult)
    {
        //Vérifie que la parcelle n'a pas déjà été dessinée
        //Les parcelles dessinées ne peuvent pas être fusionnées
        if (IsMapMode)
        {
            return false;
        }

        // Outside map mode, a single source plot with a map object is enough to reject the whole
        // selection.
        if (selectedItemsBeforeMerge.Any(selectedItem => !selectedItem.MapObjectId.IsNullOrEmpty()))
        {
            businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.MergeFieldsBoxModeError"));
            CheckBusinessResult(businessResult);
            return true;
        }

        return false;
    }
}
