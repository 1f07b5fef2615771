/*
 * Merges several selected plots into one new plot. Merge wraps the work in a merge-mode flag,
 * refuses any selection that mixes Classic and Standalone attachment kinds, and hands the rest to
 * ComputeMerge. ComputeMerge runs the pre-merge checks and reads the area of the resulting
 * geometry, converted to the current surface unit. It then adds a new plot of the first selected
 * plot's kind and fills it through CompleteMergePlot and UpdatePlotView before ValidMerge.
 * CompleteMergePlot copies only the values the selected plots agree on, and passes the merge on to
 * the spreading surfaces and planting operations.
 */
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule : UIEntityForm.PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, Action.IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>
    {
        #region Propriétés

        /// <summary>
        /// Runs only when the PER view has a norm crop. It looks up that crop, asks the plot
        /// service for the N needs of the entity being updated, checks the result on the view, then
        /// copies N and the calculated flag back. Without a norm crop, N is left untouched.
        /// </summary>
        private void CustomYieldProperty_Changed(object sender, Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.PlotPER, InputPlot.PlotPERView, decimal?> e)
        {
            if (e.EntityView.NormCropId.HasValue)
            {
                Common.List.Crop.LookupNormCrop normCrop = InstanceFor<List.Crop.LookupNormCropDataProvider>().GetEntity(e.EntityView.NormCropId.Value);

                BusinessResult<(decimal? N, bool IsNCalculated)> resultCalculateN = ServiceProviderHelper<IInputPlotService>.Instance.CalculateNNeeds(e.EntityView.UpdatingEntity, normCrop);
                e.EntityView.CheckBusinessResult(resultCalculateN);
                e.EntityView.IsNCalculated = resultCalculateN.Value.IsNCalculated;
                e.EntityView.N = resultCalculateN.Value.N;
            }
        }

        /// <summary>
        /// Obtient le droit d'union
        /// </summary>
        public RightType UnionPlotRightType
        {
            get
            {
                // Creation is returned only when function "4" exists and the helper reports a
                // creation right for it; every other case gives None.
                if (FunctionManager.Instance.GetFunction("4") != null && Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "4"))
                    return RightType.Creation;
                else
                    return RightType.None;
            }
        }
        public event EventHandler<Map.UIMapForm.MergePlotDialogEventArgs> ShowMergeDialog;
        /// <summary>
        /// Raises ShowMergeDialog with fresh arguments and returns whatever DialogResult a
        /// subscriber put there. With no subscriber, the arguments' initial value comes back.
        /// </summary>
        private Windows.DialogResult MergeShowDialog()
        {
            Map.UIMapForm.MergePlotDialogEventArgs e = new Map.UIMapForm.MergePlotDialogEventArgs();
            ShowMergeDialog?.Invoke(this, e);
            return e.DialogResult;
        }

        public bool IsInMergeMode
        {
            // True only while Merge is running, since Merge sets the field and its finally block
            // clears it.
            get { return _isInMergeMode; }
        }

        #endregion



        #region Méthodes

        /// <summary>
        /// The base merge runs first. The finally block clears the merge-mode flag even if
        /// ComputeMerge throws. Nothing is merged unless more than one item is selected.
        /// </summary>
        public override void Merge()
        {
            //Lancement d'une union
            base.Merge();

            _isInMergeMode = true;
            try
            {
                if (CurrentItems != null && CurrentItems.SelectedItems.Count > 1)
                {
                    // ComputeMerge runs unless the selection holds both a Classic and a Standalone
                    // plot. Two Classic plots merge; one Classic and one Standalone show the error
                    // message. Plots of any other kind never block the merge.
                    if (!CurrentItems.SelectedItems.Any((item) => item.PlotCrop.AttachmentKind == AttachmentKind.Classic) || !CurrentItems.SelectedItems.Any((item) => item.PlotCrop.AttachmentKind == AttachmentKind.Standalone))
                        ComputeMerge();
                    else
                        Windows.DialogBox.ShowMessage("Core.Parcels.Plot.InputPlotForm.MergePlantedGrapeOtherCropError", MessageBoxButton.OK);
                }
                // The selected count is refreshed even when no merge took place.
                UpdateSelectedPlotCount();
            }
            finally
            {
                _isInMergeMode = false;
            }
        }

        private void ComputeMerge()
        {
            bool isMapPlot;


            PlotView mergedPlot;
            bool saveOperation = false;
            Guid mergedPlotId = Guid.Empty;
            List<PlotView> selectedItemsBeforeMerge;

            try
            {
                Wait.ShowWaitStatus();

                // Both flags stay set while the new plot is built. In the finally block,
                // IsNotNeededToValidate is always cleared, but IsDeleteCancelable is set to false
                // only when the checks reported a save operation.
                IsNotNeededToValidate = true;
                IsDeleteCancelable = true;

                // Copying the selection keeps later steps working on the plots as they were
                // chosen, whatever adding the new plot does to the selection. First on the next
                // line cannot fail here, because Merge requires more than one selected item.
                selectedItemsBeforeMerge = CurrentItems.SelectedItems.ToList();
                Guid farmGroupIdBeforeMerge = CurrentItems.SelectedItems.Select(item => item.FarmGroupId).First();

                //Réalisation de vérifications pour lancer l'opération de fusion de parcelles
                BusinessResult result = new BusinessResult();

                // On détermine si on est en mode trace (SpatialMap sans carte ou trace FVI)
                int isTraceCount = selectedItemsBeforeMerge.Count(item => item.IsTrace);
                // Map mode applies only when every selected plot is a trace: 3 traces out of 3
                // gives true, 2 out of 3 gives false.
                isMapPlot = (isTraceCount == selectedItemsBeforeMerge.Count);
                (bool isFusionInterrupted, bool saveOp, Guid objGeoMergedPlot) = CheckErrorBeforeMerge(result, isMapPlot, isTraceCount, selectedItemsBeforeMerge, farmGroupIdBeforeMerge);
                saveOperation = saveOp;
                // Returning here still runs the finally block but skips ValidMerge, so an
                // interrupted merge adds no plot.
                if (isFusionInterrupted)
                    return;

                Guid plotGeometryResultId = objGeoMergedPlot;

                _mapObjectToDelete = new List<Guid>();

                // Obtention de la surface corrigée
                decimal surfaceComputed = 0;
                // With no geometry id the surface stays 0. Otherwise the geometry's area is
                // divided by the unit's conversion factor when that factor is not 0. For example,
                // an area of 25000 with a factor of 10000 gives 2.5.
                if (!GuidHelper.IsNullOrEmpty(plotGeometryResultId))
                {
                    surfaceComputed = (decimal)ToolManager.IO.GetGeometry(MapCategorySheetView.SheetId, plotGeometryResultId).Geometry.Area();
                }
                // Conversion en l'unité souhaitée
                if (SurfaceLookupUnit.Conversion != 0)
                    surfaceComputed = surfaceComputed / SurfaceLookupUnit.Conversion;


                //Création d' une nouvelle parcelle
                PVPlotKindToAdd = selectedItemsBeforeMerge[0].PlotCrop.PVPlotKind;
                // PVPlotKindToAdd carries the first selected plot's kind through this add and is
                // reset to None right after it.
                mergedPlot = CurrentItems.Add();
                mergedPlotId = mergedPlot.Id;
                PVPlotKindToAdd = Common.Parcels.Plot.PVPlotKinds.None;
                // The new plot's id is recorded in _mergedPlotIds before its content is filled in.
                _mergedPlotIds.Add(mergedPlot.Id);

                CompleteMergePlot(mergedPlot, selectedItemsBeforeMerge, plotGeometryResultId, surfaceComputed);

                UpdatePlotView(mergedPlot, selectedItemsBeforeMerge);

                // Only a sowed merged plot becomes the current item of CurrentPlots.
                if (mergedPlot.PlotCrop?.PVPlotKind == Common.Parcels.Plot.PVPlotKinds.Sowed)
                    CurrentPlots.MoveCurrentTo(mergedPlot);
            }
            finally
            {
                IsNotNeededToValidate = false;
                if (saveOperation)
                {
                    IsDeleteCancelable = false;
                }
            }

            // Reached only when no exception and no early return occurred, so validation always
            // sees a fully built merged plot.
            ValidMerge(isMapPlot, mergedPlot, mergedPlotId, selectedItemsBeforeMerge);
        }

        /// <summary>
        /// Obtention des informations de la nouvelle PER
        /// </summary>
        /// <param name="mergedPlot">Nouvelle parcelle</param>
        /// <param name="selectedItemsBeforeMerge">Vues des parcelles selectionnées</param>
        /// <param name="plotGeometryResultId">Id de l'objet géographique de la nouvelle parcelle</param>
        /// <param name="surface">Valeur de la nouvelle surface, dans l'unité surface actuelle</param>
        private void CompleteMergePlot(PlotView mergedPlot, List<PlotView> selectedItemsBeforeMerge, Guid plotGeometryResultId, decimal surface)
        {

            // In map mode, the new plot drops the map id it received on creation in favour of the
            // merged geometry id. It takes its business kind from the first selected plot, and the
            // geometry under the old id is removed from the sheet.
            if (IsMapMode)
            {
                // Mise à jour du PK de la géométrie
                Guid mapObjectIdNew = mergedPlot.MapObjectId;
                mergedPlot.MapObjectId = plotGeometryResultId;
                mergedPlot.MapObjectIdOnEntity = plotGeometryResultId;
                mergedPlot.ObjectBusinessKindId = selectedItemsBeforeMerge[0].ObjectBusinessKindId;
                PVMapEngine.RemoveGeometries(MapCategorySheetView.SheetId, mapObjectIdNew.Yield());

                // On reselectionne l'objet geo
                if (IsMainSheetActive)
                    InitSelection();
            }

            //Calcul du dénominatif à partir de la plus grande parcelle
            if (FunctionManager.Instance.GetFunction("239").RightType != RightType.None)
            {
                // The holding reference comes from the largest plot. Because the test is strict,
                // the first of equal plots wins: surfaces 2, 5, 5 take the second plot's
                // reference. If no surface is above 0, the reference stays empty.
                decimal maxSurface = 0;
                string holdingReference = string.Empty;
                foreach (PlotView plotview in selectedItemsBeforeMerge)
                {
                    if (plotview.Entity.PlotSurfaces.Surface > maxSurface)
                    {
                        maxSurface = plotview.Entity.PlotSurfaces.Surface;
                        holdingReference = plotview.Entity.PlotDescription.HoldingReference;
                    }
                }
                mergedPlot.Entity.PlotDescription.HoldingReference = holdingReference;
            }

            // Obtention des informations de la viticulture
            CompleteMergePlotPER(mergedPlot, selectedItemsBeforeMerge);

            // Initialisation de la palette slave
            this._isSlaveExpanded = IsSlaveExpanded;
            // The slave panel's expanded state is saved in _isSlaveExpanded before it is collapsed
            // for the merge.
            IsSlaveExpanded = false;
            // Both spreading surfaces and the planting operations receive the selected plots so
            // they can merge their own data.
            _speSpreadingSurface.Merged(mergedPlot, selectedItemsBeforeMerge);
            _zntSpreadingSurface.Merged(mergedPlot, selectedItemsBeforeMerge);
            PlantingPlotOperations.Merged(selectedItemsBeforeMerge);

            // Fusion des surfaces
            CompleteMergePlotSurfaces(mergedPlot, selectedItemsBeforeMerge, surface);
            // Transmission du SurfaceUnitId
            SetSurfaceUnitIdDuringMerge(mergedPlot, selectedItemsBeforeMerge);

            // Si les modalités de conduites sont identiques, on les affecte.
            if (selectedItemsBeforeMerge.GroupBy(p => p.PlotDescription.FarmingPracticeId).Count() == 1)
            {
                // FarmingPracticeId is copied only when every selected plot has the same value,
                // that is, when there is a single group. IsPlowing is then taken from the first
                // plot even if the others differ.
                mergedPlot.PlotDescription.BeginEdit();
                mergedPlot.PlotDescription.FarmingPracticeId = selectedItemsBeforeMerge.First().PlotDescription.FarmingPracticeId;
                mergedPlot.PlotDescription.IsPlowing = selectedItemsBeforeMerge.First().PlotDescription.IsPlowing;
            }

            // Si les conduites sont identiques, on les affecte.
            if (selectedItemsBeforeMerge.GroupBy(p => p.PlotDescription.OrganicAgricultureConductId).Count() == 1)
            {
                // The organic conduct is copied only when all selected plots share it; otherwise
                // the new plot keeps its value from creation.
                mergedPlot.PlotDescription.BeginEdit();
                mergedPlot.PlotDescription.OrganicAgricultureConductId = selectedItemsBeforeMerge.First().PlotDescription.OrganicAgricultureConductId;
            }
            // D21657 - La parcelle fusionnée est une porte-greffe seulement si toutes les parcelles sont des porte-greffes
            if (selectedItemsBeforeMerge.All(item => item.PlotCrop.AttachmentKind == AttachmentKind.Standalone))
            {
                // Standalone is set only when every plot is Standalone, and Classic only when
                // every plot is Classic. Any other mix leaves the value the new plot was created
                // with.
                mergedPlot.PlotCrop.BeginEdit();
                mergedPlot.PlotCrop.AttachmentKind = AttachmentKind.Standalone;
            }
            else if (selectedItemsBeforeMerge.All(item => item.PlotCrop.AttachmentKind == AttachmentKind.Classic))
            {
                mergedPlot.PlotCrop.BeginEdit();
                mergedPlot.PlotCrop.AttachmentKind = AttachmentKind.Classic;
            }
            // D22049 - La parcelle fusionnée est un céréale pâturée par les vaches laitières si toutes les parcelles sont des parcelles pâturées par les vaches laitière
            if (selectedItemsBeforeMerge.All(item => item.PlotCrop.IsGrazedByDairyCows.HasValue && item.PlotCrop.IsGrazedByDairyCows.GetValueOrDefault()))
            {
                // Set to true only when every plot has the flag present and true. A single null or
                // false leaves the new plot's value unchanged.
                mergedPlot.PlotCrop.BeginEdit();
                mergedPlot.PlotCrop.IsGrazedByDairyCows = true;
            }
        }
        #endregion
    }
}
