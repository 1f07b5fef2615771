/*
 * Completes imported plots in place from reference data. UpdatePlot gives a plot an id and makes
 * sure the city lookup fields exist. It then runs the PAC and PER steps and copies crop defaults
 * from the crop lookup. Last, it resolves the plot's city. The PAC step can set CropId from a PAC
 * crop, so it runs before anything else reads CropId. DeletePlotInActions separately removes every
 * reference to one plot's support from a set of actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Segment;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Import
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    public partial class ImportService : ServiceBase, IImportService
    {
        #region Contracts map

        /// <summary>
        /// Removes every entry that matches the parent plot's SupportId: action plots, and the
        /// support production facts of equipments, thirds, supplies and harvests. The collection is
        /// changed in place and also returned. Actions with no matching entries are left as they
        /// were.
        /// </summary>
        private static ActionCollection DeletePlotInActions(ActionCollection actions, Plot plotParent)
        {
            foreach (var action in actions)
            {
                action.ActionPlots.RemoveAll(actionPlot => actionPlot.SupportId == plotParent.PlotDescription.SupportId);

                foreach (var eq in action.ActionEquipments)
                {
                    eq.ActionSupportProdFacts.RemoveAll(actionSupportProdFact =>
                        actionSupportProdFact.SupportId == plotParent.PlotDescription.SupportId);
                }
                foreach (var third in action.ActionThirds)
                {
                    third.ActionSupportProdFacts.RemoveAll(actionSupportProdFact =>
                        actionSupportProdFact.SupportId == plotParent.PlotDescription.SupportId);
                }
                foreach (var supp in action.ActionSupplies)
                {
                    supp.ActionSupportProdFacts.RemoveAll(actionSupportProdFact =>
                        actionSupportProdFact.SupportId == plotParent.PlotDescription.SupportId);
                }
                foreach (var harv in action.ActionHarvests)
                {
                    harv.ActionSupportProdFacts.RemoveAll(actionSupportProdFact =>
                        actionSupportProdFact.SupportId == plotParent.PlotDescription.SupportId);
                }
            }
            return actions;
        }

        /// <summary>
        /// Order matters here. UpdateCropPAC may fill CropId from the PAC crop, and UpdatePlotPER
        /// reads CropId, so both run before the crop lookup below. mainPlot is read only when the
        /// plot has no city and is neither a main crop nor a border, so callers must supply it in
        /// that case.
        /// </summary>
        private void UpdatePlot(Plot plot, PVMapObject mapObject, Plot mainPlot,
            bool canAddFromReferential, List<FunctionPV> functions)
        {
            var plotBusinessResult = new BusinessResult();
            var businessResult = new BusinessResult();

            // Only a plot without an id gets a new Guid, so an id that is already set survives the
            // import.
            if (plot.Id.IsNullOrEmpty())
                plot.Id = Guid.NewGuid();

            // The city fields are created only when still null, so repeated calls keep what
            // earlier plots stored in them.
            InitializeDicoPlot();
            UpdateCropPAC(plot, functions);
            UpdatePlotPER(plot);

            if (!plot.PlotCrop.CropId.IsNullOrEmpty())
            {
                var filterCrop = new LookupCropFilter
                {
                    //Loading level sert à selectionner les bonnes colonnes dans la requête
                    LoadingLevel = LoadingLevel.No,
                    DataKinds = DataKinds.Application,
                    CropInfoLevels = LookupCropInfoLevels.FertiCrop,
                    IdsToLoad = new HashSet<Guid>
                    {
                        plot.PlotCrop.CropId.Value
                    }
                };
                // Only one id is requested, so FirstOrDefault returns that crop or null. The lines
                // below read lookupCrop only when it was found.
                var lookupCrop = new LoadListService().LoadCrops(filterCrop, null, out var loadBusinessResult).FirstOrDefault();
                plotBusinessResult.Merge(loadBusinessResult);

                if (lookupCrop != null)
                {

                //Met à jour les unités si non renseignées
                if (plot.PlotCrop.YieldUnitId.IsNullOrEmpty() && plot.PlotCrop.ObjectiveYield == 0)
                {
                    plot.PlotCrop.ObjectiveYield = lookupCrop.ObjectiveYield;
                    plot.PlotCrop.YieldUnitId = lookupCrop.YieldUnitId;
                }

                //Par défaut on prend l'unité objectif
                plot.PlotCrop.RealizedYieldUnitId = plot.PlotCrop.YieldUnitId;

                // Only main and secondary crops take residues, destination and regrowth defaults.
                // Each default applies only while the field is still null, so values already set
                // by the import are kept.
                if (plot.PlotCrop.PVPlotKindId == (int)PlotKind.MainCrop || plot.PlotCrop.PVPlotKindId == (int)PlotKind.SecondaryCrop)
                {
                    // Si on ne connait pas le résidu (été modifié par l'import par ex.)
                    if (plot.PlotCrop.ResiduesId == null)
                    {
                        plot.PlotCrop.ResiduesId = lookupCrop.ResiduesId;
                    }

                    if (plot.PlotCrop.CropDestinationId == null)
                    {
                        plot.PlotCrop.CropDestinationId = lookupCrop.CropDestinationId;
                    }

                    if (plot.PlotCrop.RegrowthId == null)
                    {
                        plot.PlotCrop.RegrowthId = lookupCrop.RegrowthId;
                    }
                }

                //Repousse ou Destruction
                if ((plot.PlotCrop.PVPlotKindId == (int)PlotKind.Destruction || plot.PlotCrop.PVPlotKindId == (int)PlotKind.Regrowth) && plot.PlotCrop.DestructionModeId == null && !plot.PlotCrop.CropId.IsNullOrEmpty())
                {
                    plot.PlotCrop.DestructionModeId = lookupCrop.DestructionModeId;
                }

                // Unlike the fields above, FertiCropId is overwritten whenever the crop is found.
                plot.PlotCrop.FertiCropId = lookupCrop.FertiCropId;
                }
            }

            // The city is resolved only when empty. Main and border plots compute it from the map
            // object and farm, and the resulting id is stored as a string. Every other kind copies
            // the main plot's city, which must already be resolved.
            if (string.IsNullOrEmpty(plot.PlotDescription.CityId))
            {
                if (plot.PlotCrop.PVPlotKindId == (int)PlotKind.MainCrop || plot.PlotCrop.PVPlotKindId == (int)PlotKind.Border)
                {
                    //Cas de la plot principale et de la bordure (géré à part)
                    plot.PlotDescription.CityId = new CityPVDalService().GetCityIdForPlot(mapObject,
                        plot.PlotDescription.FarmId, canAddFromReferential, businessResult).ToString();
                }
                else
                {
                    plot.PlotDescription.CityId = mainPlot.PlotDescription.CityId;
                }
            }
        }

        private void InitializeDicoPlot()
        {
            if (_dicIdCity == null)
                _dicIdCity = new Dictionary<Guid, Guid>();

            if (_dicFarmIdCityId == null)
                _dicFarmIdCityId = new Dictionary<Guid, Guid>();

            if (_citiesAlreadyCreated == null)
                _citiesAlreadyCreated = new List<Guid>();
        }

        /// <summary>
        /// Does nothing when right "241" is of type none or the plot is not a main crop. With a
        /// CropId, it creates PlotPAC if needed and fills the PAC crop and specification only when
        /// no PAC crop is set. Without a CropId, it maps an existing PAC crop back to a crop.
        /// </summary>
        private void UpdateCropPAC(Plot plot, List<FunctionPV> functions)
        {

            if (FunctionManagerHelper.IsRightTypeNone(functions, "241"))
                return;

            if (plot.PlotCrop.PVPlotKindId != (int)PlotKind.MainCrop)
                return;

            if (plot.PlotCrop.CropId.HasValue)
            {
                plot.PlotPAC ??= new PlotPAC();

                // met à jour la culture PAC
                if (!plot.PlotPAC.PACCropId.HasValue)
                {
                    plot.PlotPAC.PACCropId = IEDalService.GetPACCropId(plot.PlotCrop.CropId.Value, plot.PlotCrop.VarietyId, out var pacSpecificationId);
                    plot.PlotPAC.PACSpecificationId = pacSpecificationId;
                }

            }
            else if (plot.PlotPAC != null)
            {
                //si la culture null mais qu'on a une culture PAC, on récupère la culture PV via son code PAC.
                if (plot.PlotPAC.PACCropId.HasValue)
                {
                    var cropList = IEDalService.GetCropId(plot.PlotPAC.PACCropId.Value);
                    var cropId = cropList.Value;
                    if (!cropId.IsNullOrEmpty())
                    {
                        plot.PlotCrop.CropId = cropId;

                        //Stockage dictionnaire : cropId - attachementKind
                        _dicCropAttachmentKind ??= new Dictionary<Guid, AttachmentKind>();
                        if (!_dicCropAttachmentKind.ContainsKey(plot.PlotCrop.CropId.Value))
                        {
                            BusinessResult businessResult = new();
                            AttachmentKind attachmentKind = CropDalService.GetAttachmentKind(plot.PlotCrop.CropId.Value, businessResult);
                            _dicCropAttachmentKind.Add(plot.PlotCrop.CropId.Value, attachmentKind);
                        }

                        // The plot's attachment kind is read from the cache whether it was just
                        // added or stored by an earlier plot.
                        plot.PlotCrop.AttachmentKind = _dicCropAttachmentKind[plot.PlotCrop.CropId.Value];
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the rights on every call and returns at once when right "275" is of type none.
        /// It completes PER data only for main, secondary and destruction plots that have a crop.
        /// </summary>
        private static void UpdatePlotPER(Plot plot)
        {
            BusinessResult businessResult = new BusinessResult();
            if (FunctionManagerServerHelper.IsRightTypeNone(ComputeRightDalService.GetFunctions(null, businessResult, false), "275"))
            {
                return;
            }

            //On essaie de compléter les cultures PER
            if ((plot.PlotCrop.PVPlotKindId == (int)PlotKind.MainCrop || plot.PlotCrop.PVPlotKindId == (int)PlotKind.SecondaryCrop
                || plot.PlotCrop.PVPlotKindId == (int)PlotKind.Destruction) && plot.PlotCrop.CropId != null)
            {
                // met à jour la culture PER
                if (plot.PlotPER == null)
                    plot.PlotPER = new PlotPER();

                // PER ids are looked up only when both are null, so a plot with either id set
                // keeps its values. OFAGCropId is kept only for main crops. For example, a
                // secondary plot gets the NormCropId but a null OFAGCropId.
                if (plot.PlotPER.OFAGCropId == null && plot.PlotPER.NormCropId == null)
                {
                    var cropPERTuple = IEDalService.GetPERCropIds(plot.PlotCrop.CropId.Value);
                    plot.PlotPER.OFAGCropId = plot.PlotCrop.PVPlotKindId == (int)PlotKind.MainCrop ? cropPERTuple.Item1 : null;
                    plot.PlotPER.NormCropId = cropPERTuple.Item2;
                }

                // Whenever a norm crop id is present, including one set before the import,
                // StandardYield, N and P are refreshed from the norm crop. If the norm crop is not
                // found, they stay unchanged.
                if (plot.PlotPER != null && plot.PlotPER.NormCropId != null)
                {
                    var loadListService = new LoadListService();
                    var filterNorm = new LookupNormCropFilter
                    {
                        IdsToLoad = new HashSet<Guid>(plot.PlotPER.NormCropId.Value.Yield()),
                        LoadingLevel = LoadingLevel.No
                    };
                    var normCrop = loadListService.LoadNormCrops(filterNorm, out businessResult).FirstOrDefault();
                    if (normCrop != null)
                    {
                        plot.PlotPER.StandardYield = normCrop.StandardYield;
                        plot.PlotPER.N = normCrop.N;
                        plot.PlotPER.P = normCrop.P;
                    }
                }
            }
        }
        #endregion
    }
}
