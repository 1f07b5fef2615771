/*
 * Rebuilds fertilization data for plots after a merge and splits one plot into new plots during a
 * cut. UpdateFertiFromMergePlots first checks whether common-tools advice is closed for the first
 * merged plot's harvest year and farm. While it is open, the fertilization plots are reloaded in
 * full and the OAD settings are copied onto them. Otherwise the plots are reloaded light, their
 * crop and nutrient results are reset, and the settings are copied. After saving, planned
 * fertilizing supports are deleted, fertilizing actions are rebuilt and the plots are
 * recalculated. CutPlots runs the cut rules and code updates, then hands the work to PlotCutter
 * and returns the changes it recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Advice;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.Rights;
using System.Data.Common;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Common.Import;
using LanlavikRight = Lanlavik.PV.Common.Right;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
 public partial class InputPlotService: ServiceBase, IInputPlotService
 {
  /// <summary>
  /// Needs at least one merged plot. The incoming fertiPlots only supply the shared group name; the
  /// variable is then replaced by plots reloaded for the merged plot ids, and later steps use
  /// those.
  /// </summary>
  private static void UpdateFertiFromMergePlots(BusinessResult businessResult, FertiPlotCollection fertiPlots, PlotCollection mergedPlots,
   OADDescription oadDescription, bool computeToolUse)
  {
   // Worked out from the incoming plots before they are replaced. Groups "A","A" give "A"; "A","B"
   // give an empty string.
   var groupPlots = GetCommonFertiPlotsGroup(fertiPlots);
   var fertiService = new FertiService();
   BusinessResult updateResult;
   var filter = new FertiPlotFilter
   {
    IsFertiPlotCreating = true,
    LoadingLevel = LoadingLevel.Light,
    PlotIds = new HashSet<Guid>(mergedPlots.Select(item => item.Id))
   };
   // mergedPlots[0] throws on an empty list; the advice check only looks at the first plot's
   // harvest year and farm.
   var defaultFilter = new DefaultFilterSettings()
   {
    HarvestYearId = mergedPlots[0].PlotDescription.HarvestYearId,
    FarmIds = mergedPlots[0].PlotDescription.FarmId.Yield().ToList()
   };
   // The else branch also runs when the advice check leaves businessResult unsuccessful, not only
   // when the advice is closed.
   if(!AdviceRuleService.IsAdviceClosed(defaultFilter: defaultFilter, businessResult: businessResult, adviceKind: AdviceKind.Commontools) && businessResult.IsSuccess)
   {
    filter.FertiPlotInfoLevels = FertiPlotInfoLevels.FertiPlot;
    // The result of the load is passed on to the save, so load and save problems are merged into
    // businessResult together.
    fertiPlots = fertiService.GetFertiPlots(filter, out updateResult);
    foreach(var fertiPlot in fertiPlots)
    {
     fertiPlot.OADDescription.OADFertilizingId = oadDescription.OADFertilizingId;
     fertiPlot.OADDescription.IsFarmstarEco = oadDescription.IsFarmstarEco;
     fertiPlot.OADDescription.OADFarmstarVariety = oadDescription.OADFarmstarVariety;
     fertiPlot.OADDescription.OADSowingDensity = oadDescription.OADSowingDensity;
     fertiPlot.OADDescription.OADVarietyOutletId = oadDescription.OADVarietyOutletId;
     fertiPlot.OADDescription.OADSpaceBetweenRanks = oadDescription.OADSpaceBetweenRanks;
     fertiPlot.OADDescription.OADFarmstarCropAssociatedId = oadDescription.OADFarmstarCropAssociatedId;
     fertiPlot.OADDescription.OADFarmstarRecoveryEstimateId = oadDescription.OADFarmstarRecoveryEstimateId;
     fertiPlot.OADDescription.OADPlowing = oadDescription.OADPlowing;
     fertiPlot.OADDescription.OADFertilizingWidth = oadDescription.OADFertilizingWidth;
     fertiPlot.OADDescription.OADModulationFile = oadDescription.OADModulationFile;
     fertiPlot.OADDescription.OADAbelioOption = oadDescription.OADAbelioOption;
     fertiPlot.OADDescription.OADOrganicInputFrequencyNResult = oadDescription.OADOrganicInputFrequencyNResult;
     fertiPlot.FertiPlotDescription.ComputeToolUse = computeToolUse;
     // With no common group, each plot keeps the group it already had rather than being given an
     // empty one.
     if(groupPlots.IsNotNullOrEmpty())
     {
      fertiPlot.FertiPlotDescription.FertiPlotsGroup = groupPlots;
     }
    }
    FertiDalService.SaveFertiPlots(fertiPlots, new FertiPlotFilter(), null, updateResult);
    businessResult.Merge(updateResult);
   }
   else
   {
    // This branch works on its own result, which is merged into businessResult after the save.
    updateResult = new BusinessResult();
    filter.FertiPlotInfoLevels = FertiPlotInfoLevels.Light;
    fertiPlots = FertiDalService.GetFertiPlots(filter, new List<Guid>(), updateResult);
    foreach(var fertiPlot in fertiPlots)
    {
     // Clears the crop and every nutrient and rainfall result. The group is assigned
     // unconditionally here, so plots whose groups differed end up with an empty group.
     fertiPlot.FertiPlotDescription.CropId = null;
     fertiPlot.FertiPlotDescription.FertiPlotNResult = new FertiPlotNResult();
     fertiPlot.FertiPlotDescription.FertiPlotPResult = new FertiPlotPResult();
     fertiPlot.FertiPlotDescription.FertiPlotKResult = new FertiPlotKResult();
     fertiPlot.FertiPlotDescription.FertiPlotSResult = new FertiPlotSResult();
     fertiPlot.FertiPlotDescription.FertiPlotMGResult = new FertiPlotMGResult();
     fertiPlot.FertiPlotDescription.FertiPlotCaOResult = new FertiPlotCaOResult();
     fertiPlot.FertiPlotDescription.FertiPlotPluvio = new FertiPlotPluvio();
     fertiPlot.FertiPlotDescription.FertiPlotsGroup = groupPlots;
     fertiPlot.OADDescription.OADFertilizingId = oadDescription.OADFertilizingId;
     fertiPlot.OADDescription.OADFarmstarVariety = oadDescription.OADFarmstarVariety;
     fertiPlot.OADDescription.OADSowingDensity = oadDescription.OADSowingDensity;
     fertiPlot.OADDescription.OADVarietyOutletId = oadDescription.OADVarietyOutletId;
     fertiPlot.OADDescription.OADSpaceBetweenRanks = oadDescription.OADSpaceBetweenRanks;
     fertiPlot.OADDescription.OADFarmstarCropAssociatedId = oadDescription.OADFarmstarCropAssociatedId;
     fertiPlot.OADDescription.OADFarmstarRecoveryEstimateId = oadDescription.OADFarmstarRecoveryEstimateId;
     fertiPlot.OADDescription.OADPlowing = oadDescription.OADPlowing;
     fertiPlot.OADDescription.OADFertilizingWidth = oadDescription.OADFertilizingWidth;
     fertiPlot.OADDescription.OADCode = oadDescription.OADCode;
     fertiPlot.OADDescription.OADModulationFile = oadDescription.OADModulationFile;
     fertiPlot.OADDescription.OADAbelioOption = oadDescription.OADAbelioOption;
     fertiPlot.OADDescription.OADOrganicInputFrequencyNResult = oadDescription.OADOrganicInputFrequencyNResult;
    }
    FertiDalService.SaveFertiPlots(fertiPlots, new FertiPlotFilter(), null, updateResult);
    businessResult.Merge(updateResult);
   }
   // Uses the reloaded plots. It removes the planned fertilizing supports for each plot's
   // PlotSupportId before the actions for the merged plots are rebuilt.
   if(!businessResult.HasViolations() && fertiPlots.IsNotNullOrEmpty())
   {
    var actionService = new InputActionService();
    actionService.DeleteActionSupports(fertiPlots.Select(item => item.FertiPlotDescription.PlotSupportId).ToList(),
     null, DeleteKinds.Fertilizing, Lanlavik.PV.Common.Action.ActionStatuses.Planned, out var deleteResult);
    businessResult.Merge(deleteResult);
    // Checked again so that actions are not rebuilt on top of a failed deletion.
    if(!businessResult.HasViolations())
    {
     fertiService.UpdateFertilizingActions(mergedPlots, null, Lanlavik.PV.Common.Action.ActionStatuses.None, out var updateSupportResult);
     businessResult.Merge(updateSupportResult);
    }
   }
   // Uses IsSuccess rather than HasViolations, so the recalculation needs the whole accumulated
   // result to be successful.
   if(businessResult.IsSuccess && fertiPlots.IsNotNullOrEmpty())
   {
    fertiService.CalcAndSave(fertiPlots, ServiceLevel.Normal,out var saveResult);
    businessResult.Merge(saveResult);
   }
  }
  /// <summary>
  /// Returns the group that all plots share; a null or empty collection gives an empty string. If
  /// every group is null, Distinct yields one value and null is returned.
  /// </summary>
  private static string GetCommonFertiPlotsGroup(FertiPlotCollection fertiPlots)
  {
   if(fertiPlots != null && fertiPlots.Count > 0)
   {
    var myFertis = fertiPlots;
    if(myFertis.Select(p => p.FertiPlotDescription.FertiPlotsGroup).Distinct().Count() == 1)
    {
     return myFertis[0].FertiPlotDescription.FertiPlotsGroup;
    }
   }
   return string.Empty;
  }
  /// <summary>
  /// Only new plots whose kind is Parcel go through the cut rule check; other kinds skip it but are
  /// still given to the cutter.
  /// </summary>
  public BusinessResult<List<PlotChange>> CutPlots(Guid cuttedPlotId, Dictionary<Guid, List<Guid>> cuttedSecondaryPlotIds, List<Common.Parcels.Plot.Plot> newPlots, List<PVMapObject> newMapObjects, Guid sheetId)
  { 
   var businessResult = new BusinessResult<List<PlotChange>>();
   // Apply plot rule for cutting
   PlotRuleService.CheckCuttedPlot(cuttedPlotId, newPlots.Where(newPlot => newPlot.PlotCrop.PVPlotKindId == PlotKinds.Parcel).ToList(), null, businessResult);
   if(!businessResult.IsSuccess)
   {
    return businessResult;
   }
   var changes = new PlotChanges();
   // The computed right functions are loaded once here and passed to the cutter.
   var functions = ComputeRightDalService.GetFunctions(null, businessResult);
   // Assigns codes to the new plots and records them in changes, which the cutter then adds to.
   PlotRuleService.UpdatePlotCodes(newPlots, changes, null, businessResult);
   if(!businessResult.IsSuccess)
   {
    return businessResult;
   }
   // The cutter shares businessResult and changes with this method, so whatever it records is
   // returned; the using block disposes it after Execute.
   using(var plotCutter = new PlotCutter())
   {
    plotCutter.Functions = functions;
    plotCutter.CuttedPlotId = cuttedPlotId;
    plotCutter.CuttedSecondaryPlotIds = cuttedSecondaryPlotIds;
    plotCutter.NewPlots = newPlots;
    plotCutter.NewMapObjects = newMapObjects;
    plotCutter.SheetId = sheetId;
    plotCutter.BusinessResult = businessResult;
    plotCutter.Changes = changes;
    plotCutter.Execute();
   }
   // Value is set even if Execute added violations, so callers must check the result as well as
   // the list.
   businessResult.Value = changes.ToList();
   return businessResult;
  }
 }
}
