/*
 * Provides the merge-time checks and completion steps of the plot input module. Each
 * CheckHasViolation method inspects the plots selected before a merge, adds one Error violation to
 * the shared BusinessResult when a merge must be blocked, passes that result to
 * CheckBusinessResult, and returns a stop flag. ValidMerge then either commits the merge, moving
 * PAC plot specifications to the merged plot and updating the map, or restores the earlier
 * selection. Both paths end by resetting the shared merge state.
 * CheckAndAgreeToLooseFertilizingData asks for confirmation only when fertilizing data exists for
 * the given plots.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Windows;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Helpers;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;

using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.ServiceModel;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Core.Fertilizing;
using ApplicationResources = Lanlavik.ApplicationResources;

namespace Lanlavik.PV.Core.Parcels.Plot
{
 /// <summary>
 /// Dialogue de saisie d'une fiche de parcelle
 /// </summary>
 public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, Core.Action.IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>
 {
     #region Methods
     /// <summary>
     /// Vérifie la present de violation bloquante concernant les ascendants
     /// </summary>
     /// <param name="selectedItemsBeforeMerge">element des parcelles sélectionnee avant la fustion</param>
     /// <param name="businessResult">le résultat du contrôle métier qui sera enrichit</param>
     private bool CheckHasViolationUndersownCrops(List<InputPlot.PlotView> selectedItemsBeforeMerge, BusinessResult businessResult)
     {
         // The first undersown plot whose main plot belongs to the selection is the reference
         // crop. Every other matching undersown plot must share its CropId.
         InputPlot.PlotView previousUndersown = CurrentItems.Where(currentItem => currentItem.PlotCrop.PVPlotKind == Common.Parcels.Plot.PVPlotKinds.Undersown && selectedItemsBeforeMerge.Select(selectedItem => selectedItem.PlotCrop.MainPlotId).Contains(currentItem.PlotCrop.MainPlotId)).FirstOrDefault();
         InputPlot.PlotView nextUndersown = CurrentItems.Where(currentItem => currentItem.PlotCrop.PVPlotKind == Common.Parcels.Plot.PVPlotKinds.NextUndersown && selectedItemsBeforeMerge.Select(selectedItem => selectedItem.PlotCrop.MainPlotId).Contains(currentItem.PlotCrop.MainPlotId)).FirstOrDefault();
         // If no undersown plot matches, the reference is null, but the filtered sequence is then
         // empty, so the CropId comparison never runs. Example: selected plots with undersown
         // crops A and A pass, while A and B fail the check.
         if ((from plot in CurrentItems.Where(currentItem => currentItem.PlotCrop.PVPlotKind == Common.Parcels.Plot.PVPlotKinds.Undersown && selectedItemsBeforeMerge.Select(selectedItem => selectedItem.PlotCrop.MainPlotId).Contains(currentItem.PlotCrop.MainPlotId))
                 where plot.PlotCrop.CropId != previousUndersown.PlotCrop.CropId
                 select plot).Any()
             || (from plot in CurrentItems.Where(currentItem => currentItem.PlotCrop.PVPlotKind == Common.Parcels.Plot.PVPlotKinds.NextUndersown && selectedItemsBeforeMerge.Select(selectedItem => selectedItem.PlotCrop.MainPlotId).Contains(currentItem.PlotCrop.MainPlotId))
                 where plot.PlotCrop.CropId != nextUndersown.PlotCrop.CropId
                 select plot).Any())
         {
             // The violation is added before CheckBusinessResult so that the call reports this
             // error. Returning true tells the caller to stop the merge.
             businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.MergeFieldsBoxUndersownError"));
             CheckBusinessResult(businessResult);
             return true;
         }
         return false;
     }

     /// <summary>
     /// Vérifie la present de violation bloquante concernant les especes botaniques
     /// </summary>
     /// <param name="selectedItemsBeforeMerge">element des parcelles sélectionnee avant la fustion</param>
     /// <param name="businessResult">le résultat du contrôle métier qui sera enrichit</param>
     private bool CheckHasViolationBotanicalSpecies(List<InputPlot.PlotView> selectedItemsBeforeMerge, BusinessResult businessResult)
     {
         // The reference is the first selected plot's crop, or null when it has no crop. The list
         // must not be empty, because index 0 is read without a check.
         LookupCrop cropBotanicalSpecies = null;
         if (selectedItemsBeforeMerge[0].PlotCrop.CropId.HasValue)
             cropBotanicalSpecies = LookupCropDataProvider.GetEntity(selectedItemsBeforeMerge[0].PlotCrop.CropId.Value);

         bool isSameBotanicalSpecies = true;
         int index = 0;
         // The loop stops at the first plot that differs, so later crops are not looked up.
         while (isSameBotanicalSpecies && selectedItemsBeforeMerge.Count > index)
         {
             if (selectedItemsBeforeMerge[index].PlotCrop.CropId.HasValue)
             {
                 // A plot with a crop differs when the reference has no crop, or when its
                 // botanical species id is not the reference's.
                 if (cropBotanicalSpecies == null || cropBotanicalSpecies.BotanicalSpeciesId != LookupCropDataProvider.GetEntity(selectedItemsBeforeMerge[index].PlotCrop.CropId.Value).BotanicalSpeciesId)
                     isSameBotanicalSpecies = false;
             }
             else
             {
                 // A plot without a crop matches only if the first plot also had none.
                 if (cropBotanicalSpecies != null)
                     isSameBotanicalSpecies = false;
             }
             index++;
         }
         // Differing species block the merge only when at least one selected plot has its
         // harvesting date locked (value 1). Mixed species with no locked harvest pass.
         if (!isSameBotanicalSpecies && selectedItemsBeforeMerge.Any(selectedItem => selectedItem.PlotCrop.IsHarvestingDateLocked == 1))
         {
             businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, ResourcesString.GetString("Core.Parcels.Plot.%Activity%.Message.MergeFieldsBoxHarvestError"));
             CheckBusinessResult(businessResult);
             return true;
         }
         return false;
     }

     /// <summary>
     /// Vérifie la present de violation bloquante concernant la geometry
     /// </summary>
     /// <param name="businessResult">le résultat du contrôle métier qui sera enrichit</param>
     private (bool stop, Guid plotUsedGeometryId) CheckHasViolationMergeGeometries(bool isTraceMerge, BusinessResult businessResult)
     {
         // The tuple maps to (stop, plotUsedGeometryId). Outside map mode no geometry check
         // applies, so the result is (false, Guid.Empty).
         var plotIds = (false, Guid.Empty);
         if (!IsMapMode)
             return plotIds;

         // The union tool writes the geometry id into the tuple's second field by reference. That
         // id is returned even when the result is None.
         var result = ToolManager.Union.Execute(ref plotIds.Item2);
         if (result == ToolUnion.Results.None)
             return plotIds;
         string messageViolation = string.Empty;
         // Only ManyPolygon and AutoTouch produce a message. The trace variant of the resource key
         // is chosen when the merge came from a trace.
         if (result == ToolUnion.Results.ManyPolygon)
             messageViolation = isTraceMerge ? "Core.Parcels.Plot.Message.MergeFieldsBoxTraceMultiPolygonError" : "Core.Parcels.Plot.Message.MergeFieldsBoxMultiPolygonError";
         else if (result == ToolUnion.Results.AutoTouch)
             messageViolation = isTraceMerge ? "Core.Parcels.Plot.Message.MergeFieldsBoxTraceSelfTouchPolygonError" : "Core.Parcels.Plot.Message.MergeFieldsBoxSelfTouchPolygonError";
         if (messageViolation.IsNotNullOrEmpty())
             businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, ApplicationResources.Instance.GetString(messageViolation));
         CheckBusinessResult(businessResult);
         // Any union result other than None sets stop to true, even when no message was added.
         plotIds.Item1 = true;
         return plotIds;
     }

     /// <summary>
     /// Completes or cancels a merge and always resets the merge state at the end.
     /// </summary>
     private void ValidMerge(bool isTraceMerge, InputPlot.PlotView mergedPlot, Guid mergedPlotId, List<InputPlot.PlotView> selectedItemsBeforeMerge)
     {
         // && binds tighter than ||. A trace merge whose default save succeeds skips the dialog.
         // Otherwise the merge dialog decides.
         if (isTraceMerge && Manager.SaveExecutedDefault(this) || MergeShowDialog() == DialogResult.OK)
         {
             // PAC specifications are moved only when the merge produced a real plot id.
             if (!mergedPlotId.IsNullOrEmpty())
             {
                 LookupPACAssociatedPlotSpecificationFilter mergedPlotPACAssociatedPlotSpecificationFlter = new LookupPACAssociatedPlotSpecificationFilter();
                 mergedPlotPACAssociatedPlotSpecificationFlter.LoadingLevel = LoadingLevel.Extended;
                 mergedPlotPACAssociatedPlotSpecificationFlter.IdsToLoad = new HashSet<Guid>() { mergedPlotId };
                 CheckBusinessResult(LookupPACAssociatedPlotSpecificationDataProvider.GetEntities(mergedPlotPACAssociatedPlotSpecificationFlter));
                 // The specifications of each source plot are reassigned to the merged plot. Its
                 // properties are then reloaded, leaving out shifts.
                 UpdatePACAssociatedPlotSpecifications(selectedItemsBeforeMerge.Select(item => item.Id).ToList(), mergedPlotId);

                 ReloadProperties(new HashSet<Guid>() { mergedPlotId }, PlotInfoLevels.AllWithoutShift);
             }
             CurrentItems.Refresh();
             // The view is refreshed first so that the merged plot can become the current item.
             CurrentItems.MoveCurrentTo(mergedPlot);
             GetCurrentPlots();

             if (IsMapMode)
             {
                 // The map objects queued in _mapObjectToDelete are removed from the active sheet.
                 // The merged plot's objects are then reordered.
                 PVMapEngine.RemoveGeometries(ToolManager.Sheet.ActiveSheetId, _mapObjectToDelete);
                 if (mergedPlot.PlotCrop != null) OrderPlotMapObjects(mergedPlot.PlotCrop.MainPlotId);
             }
         }
         else
         {
             GetCurrentPlots();
             // This flag is true when the current item is not one of the plots selected before the
             // merge. In that case the first of those plots becomes current.
             bool isCurrentItemSelected = !selectedItemsBeforeMerge.Any(item => item.Id == CurrentItems.CurrentItem.Id);
             InputPlot.PlotView currentSelectedItem = null;
             foreach (var item in selectedItemsBeforeMerge)
             {
                 // First throws if a previously selected plot is no longer in CurrentItems after
                 // GetCurrentPlots.
                 currentSelectedItem = CurrentItems.First(element => element.Id == item.Id);
                 if (isCurrentItemSelected)
                 {
                     CurrentItems.MoveCurrentTo(currentSelectedItem);
                     isCurrentItemSelected = false;
                 }

                 currentSelectedItem.IsSelected = true;
             }
             if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlotCrop != null) OrderPlotMapObjects(CurrentItems.CurrentItem.PlotCrop.MainPlotId);
         }
         // These resets run on both paths: the slave panel goes back to its saved expanded state,
         // and the merged id list is emptied before the legend is redrawn.
         IsDeleteCancelable = false;
         IsSlaveExpanded = _isSlaveExpanded;
         _mergedPlotIds.Clear();
         RefreshLegend();
     }
     #endregion Methods

     #region Traitements fertilisation
     /// <summary>
     /// Controle et demande avant de supprimer les parcelles su'il ne faudra pas
     /// </summary>
     /// <param name="plotIds">identifiants des parcelles</param>
     private bool CheckAndAgreeToLooseFertilizingData(IEnumerable<Guid> plotIds, string confirmMessage)
     {
         // Only the basic fertilizing level is loaded, because the check needs to know only
         // whether any record exists.
         FertiPlotFilter filter = new FertiPlotFilter
         {
             PlotIds = new HashSet<Guid>(plotIds),
             LoadingLevel = LoadingLevel.Extended,
             FertiPlotInfoLevels = FertiPlotInfoLevels.Basic
         };
         BusinessResult<FertiPlotCollection> result = ServiceProviderHelper<Core.Fertilizing.IFertiService>.Instance.LoadFertiPlots(filter);
         CheckBusinessResult(result);
         // With at least one fertilizing plot, the caller proceeds only when the user answers OK.
         // With none, the result is true without a prompt.
         if (result.Value.Count > 0)
             return DialogBox.Confirm(confirmMessage) == System.Windows.MessageBoxResult.OK;
         else
             return true;
     }
     #endregion Traitements fertilisation
 }
}
