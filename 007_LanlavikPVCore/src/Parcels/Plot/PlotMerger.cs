/*
 * Merges several plots into one or more merged plots inside one new transaction. It loads the
 * plots being replaced, inserts the merged and added plots, and moves what hung on the replaced
 * plots onto the merged plots: action supports and their production factors, harvest movements,
 * PAC specifications, plot history, credit costs, delivery notes, planted grapes, intra-plot data
 * and Wanaka order plots. It then deletes the replaced plots. A caller fills the public properties
 * and calls Execute, which runs every step in a fixed order on the one Connect kept in _connect.
 * Problems are collected in BusinessResult, and the transaction commits only when none was
 * recorded.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Wanaka;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Characteristic;
using Lanlavik.PV.Core.Economic.OtherCreditCost;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Wanaka;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Parcels;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Core.Fertilizing.FertilizerDelivery;
using Lanlavik.Progiciel.Data;
using Lanlavik.Resources;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;

    public class PlotMerger
    {
        /// <summary>
        /// Accumulates the ActionSupport rows that one action has on the replaced plots, so
        /// GetMergeActionSupportData can fold them into the single row that AddActionSupport writes
        /// for the merged plot.
        /// </summary>
        private class MergeActionSupportData
        {
            /// <summary>
            /// Sum of WorkedSurface over the replaced rows. It starts at 0, so an action with no
            /// matching rows yields a zero surface.
            /// </summary>
            public decimal WorkedSurface { get; set; }
            /// <summary>
            /// Smallest SupportOrder seen. It stays null until the first row is read, which is how
            /// GetMergeActionSupportData tells the first row from the others.
            /// </summary>
            public int? SupportOrder { get; set; }
            /// <summary>
            /// Distinct growth stage ids, null included. AddActionSupport copies a value only when
            /// this set holds exactly one entry, so {null} gives null and {g1, g2} also gives null.
            /// </summary>
            public HashSet<Guid?> GrowthStageIds { get; set; }
            /// <summary>
            /// Distinct SPEKindId values of the replaced rows. Together with ZntKindIds, it decides
            /// whether AddActionSupport passes explicit kinds or lets SQL take them from the
            /// action's operation.
            /// </summary>
            public HashSet<Guid?> SpeKindIds { get; set; }
            /// <summary>
            /// Distinct ZNTKindId values of the replaced rows, handled exactly like SpeKindIds.
            /// </summary>
            public HashSet<Guid?> ZntKindIds { get; set; }
            /// <summary>
            /// Comments of the replaced rows joined with CRLF. It stays null while no row has had a
            /// non-null comment.
            /// </summary>
            public string Comment { get; set; }
            /// <summary>
            /// Support ids of the replaced rows that carry the action. MergeHarvestMovements uses
            /// them to find the harvest movements to copy onto the merged plot.
            /// </summary>
            public HashSet<Guid> SupportIds { get; set; }

            /// <summary>
            /// The sets are created here so the reader loop in GetMergeActionSupportData can add to
            /// them without null checks.
            /// </summary>
            public MergeActionSupportData()
            {
                ZntKindIds = new HashSet<Guid?>();
                GrowthStageIds = new HashSet<Guid?>();
                SpeKindIds = new HashSet<Guid?>();
                SupportIds = new HashSet<Guid>();
                WorkedSurface = 0;
            }
        }
        #region Attributes

        /// <summary>
        /// Connection shared by every step of Execute. It is assigned inside Execute's using block,
        /// so the private helpers only have a usable connection while Execute is running.
        /// </summary>
        private Connect _connect;

        #region Deleted plots
        /// <summary>
        /// Plots listed in DeletedPlotIds, loaded by InitDeletedPlots before the transaction opens.
        /// The tracability, crop cycle, planted grape and credit cost steps read these in-memory
        /// values rather than the database.
        /// </summary>
        private PlotCollection _deletedPlots;
        #endregion

        #endregion

        #region Properties
        /// <summary>
        /// Plots created by the merge besides the merged ones. AddNewPlots inserts them with
        /// planted grape generation switched on.
        /// </summary>
        public PlotCollection AddedPlots { get; set; }
        /// <summary>
        /// Plots that replace the deleted ones. Execute does nothing when this is null or empty.
        /// AddNewPlots sorts it in place by PVPlotKindId, so later uses of MergedPlots[0] and
        /// First() see the lowest kind.
        /// </summary>
        public PlotCollection MergedPlots { get; set; }
        /// <summary>
        /// Existing plots to rewrite through UpdatePlots. An empty collection skips that step.
        /// </summary>
        public PlotCollection ModifiedPlots { get; set; }
        /// <summary>
        /// Map objects stored by AddGeometries before the plots that reference them through
        /// MapObjectId. They are also looked up by id when new planted grapes are created.
        /// </summary>
        public List<PVMapObject> NewMapObjects { get; set; }
        /// <summary>
        /// Sheet on which the new geometries and plots are stored and updated.
        /// </summary>
        public Guid SheetId { get; set; }
        /// <summary>
        /// Ids of the plots being replaced. They are loaded first, used as the source set by most
        /// merging queries, and deleted last.
        /// </summary>
        public HashSet<Guid> DeletedPlotIds { get; set; }

        /// <summary>
        /// Collects violations from every step. A violation anywhere keeps the transaction from
        /// committing.
        /// </summary>
        public BusinessResult BusinessResult { get; set; }
        /// <summary>
        /// Gives access rights by function code. InitDeletedPlots and UpdatePlots widen the loaded
        /// or written information levels when a function's RightType is not Null, and SetCropDates
        /// hands it to CropDatesUpdater.
        /// </summary>
        public FunctionManager FunctionManager { get; set; }

        /// <summary>
        /// Collection des modifications effectuées par la fusion.
        /// </summary>
        public PlotChanges Changes { get; set; }
        #endregion

        #region Methods

        ///<summary>
        /// Permet de fusionner la selection des parcelles courantes 
        ///</summary>
        internal void Execute()
        {
            // Without merged plots there is nothing to attach the replaced data to, so no plot is
            // loaded and no transaction is opened.
            if (MergedPlots == null || !MergedPlots.Any())
                return;

            //Récupérer les parcelles à supprimer si elles existent
            InitDeletedPlots();
            // The replaced plots are loaded just before this scope opens, without _connect.
            // RequiresNew gives the merge its own transaction, apart from any ambient one. If the
            // scope is disposed without Complete, every write below is rolled back.
            using (var ts = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                // The chained assignment stores the connection in _connect so every private step
                // uses it. The using block disposes it when Execute leaves.
                using (Connect connect = _connect = new Connect())
                {
                    // Only SqlException is caught here. Any other exception leaves the method, and
                    // since Complete was not called, the scope rolls back.
                    try
                    {
                        // Order matters from here on. Business kinds are set on new map objects
                        // before AddGeometries stores them. Crop cycle and dates are set on
                        // MergedPlots before AddNewPlots inserts them. The plots must exist before
                        // actions and other records are moved onto them.
                        connect.Open();
                        //MAJ des objets métier
                        InitObjectBusinessKindId();

                        //MAJ du cycle de culture des parcelles
                        SetTracabilityCloseInfo();

                        // SetCropCycle only changes MergedPlots in memory; its value reaches the
                        // database when AddNewPlots inserts those plots a few steps later.
                        SetCropCycle();
                        SetCropDates();

                        //Ajout des nouvelles géométries si saisie externe
                        AddGeometries();

                        //Ajout des nouvelles parcelles
                        AddNewPlots();

                        //MAJ des parcelles
                        UpdatePlots();

                        // MaJ des actions.
                        MergeActions();

                        //Merge PAC associated plot specification
                        MergePacAssociatedPlotSpecification();
                        //MAJ de l'historique
                        MergeHistoryFromPlot();
                        // MaJ othercreditcost
                        MergeOtherCreditCostFromPlot();

                        //MAJ des bons de livraison d'engrais dans les fonctions de l'épandage
                        MergeDeliveryNotes();

                        //Création des lignes de references
                        PlotDalService.CreateReferenceLines(_deletedPlots, MergedPlots, connect, BusinessResult);

                        // The planted grape steps run after AddNewPlots, which inserts merged
                        // plots with GeneratePlantedGrapes off. MergePlantedGrapes acts only when
                        // some replaced plot has a plantation plan attachment, and
                        // CreateNewPlantedGrapes only when none has, so at most one of them
                        // changes anything.
                        MergePlantedGrapes();
                        CreateNewPlantedGrapes();
                        // Intra-plot and Wanaka order updates still run while the replaced plots
                        // exist, like every step before the delete.
                        MergeIntraPlot();
                        MergeWanakaOrderPlots();

                        // Returning here leaves the scope without Complete, so everything written
                        // so far is rolled back and the replaced plots stay in place.
                        if (BusinessResult.HasViolations())
                            return;

                        // If the connection is no longer open at this point, it is reopened so the
                        // delete runs on the same Connect inside the scope.
                        if (connect.CurrentConnection.State != ConnectionState.Open)
                            connect.Open();

                        //Suppression des parcelles désignées
                        // on force la suppression des fonctions de l'epandage pour eviter un warning a la supression des parcelles
                        PlotDalService.DeletePlots(new PlotFilter(), DeletedPlotIds, DeleteKinds.UCode, connect, BusinessResult);

                        // DeletePlots can add violations of its own, so the result is checked
                        // again before committing.
                        if (!BusinessResult.HasViolations())
                        {
                            //Validation de la transaction
                            ts.Complete();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // The SQL error is turned into violations on BusinessResult. The scope is
                        // then disposed without Complete, so the whole merge rolls back.
                        new SqlDataExceptionHandlerPlot().Analyze(ex, BusinessResult);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the TracabilityClose with the latest UTCDate among the replaced plots, ignoring
        /// plots without one, and gives each merged plot its own clone. With closes dated day 3 and
        /// day 7, every merged plot receives a copy of the day-7 close. When no replaced plot has a
        /// close, bestClose is null and each merged plot's close is cleared.
        /// </summary>
        private void SetTracabilityCloseInfo()
        {
            TracabilityClose bestClose = _deletedPlots.Select(item => item.TracabilityClose)
                .Where(item => item != null)
                .MaxBy(item => item.UTCDate);

            foreach (Plot plot in MergedPlots)
            {
                plot.TracabilityClose = bestClose?.Clone();
            }
        }

        /// <summary>
        /// Takes the crop cycle of the replaced plot with the largest PlotSurfaces.Surface and
        /// clones it once per merged plot, so merged plots never share one instance. With replaced
        /// surfaces 2.0 and 5.5, the cycle of the 5.5 plot is copied. Changes records the cycle
        /// only where CropCycle.AreEquals reports a difference. The plot's cycle is overwritten
        /// either way, and set to null if the source had none.
        /// </summary>
        private void SetCropCycle()
        {
            Plot plot = _deletedPlots.MaxBy(item => item.PlotSurfaces.Surface);
            foreach (Plot mergePlot in MergedPlots)
            {
                CropCycle cropCycle = plot.CropCycle?.Clone();

                if (Changes != null && !CropCycle.AreEquals(mergePlot.CropCycle, cropCycle))
                    Changes.Get(mergePlot.Id).CropCycle = cropCycle;
                mergePlot.CropCycle = cropCycle;
            }
        }

        /// <summary>
        /// Runs CropDatesUpdater over the merged plots on the open connection, with the rights held
        /// in FunctionManager.
        /// </summary>
        private void SetCropDates()
        {
            CropDatesUpdater cropDatesUpdater = new CropDatesUpdater(_connect, BusinessResult){Functions = FunctionManager};
            List<Plot> updatedPlots = cropDatesUpdater.Execute(MergedPlots);

            // Only the plots the updater returns get their PlotCrop recorded as the Crop change.
            // Changes is optional and skipped when null.
            if (Changes != null)
            {
                foreach (Plot plot in updatedPlots)
                {
                    Changes.Get(plot.Id).Crop = plot.PlotCrop;
                }
            }
        }

        /// <summary>
        /// Passes the replaced plot ids and the set of merged plot ids to IntraPlotService on the
        /// shared connection. Its result is merged into BusinessResult.
        /// </summary>
        private void MergeIntraPlot()
        {
            BusinessResult.Merge(IntraPlotService.CutAndMergeIntraPlot(DeletedPlotIds.ToList(), new HashSet<Guid>(MergedPlots.Select(plot => plot.Id)), _connect));
        }

        /// <summary>
        /// Methode pour merger les plantations de vigne des parcelles
        /// </summary>
        private void MergePlantedGrapes()
        {
            // There is nothing to move unless at least one replaced plot is attached to a
            // plantation plan map object. CreateNewPlantedGrapes handles the opposite case.
            if (_deletedPlots.All(item => item.PlotCrop.AttachmentKind != AttachmentKind.PlantationPlanMapObject))
                return;

            PlantedGrapeDalService plantedGrapeDalService = new PlantedGrapeDalService();
            plantedGrapeDalService.Br = BusinessResult;
            plantedGrapeDalService.Connect = _connect;
            PlantedGrapeFilter plantedGrapeFilter = new PlantedGrapeFilter();
            // The filter targets the planted grapes of every replaced plot, whatever its kind. The
            // same filter is used both to load and to delete them.
            plantedGrapeFilter.PlotIds = new HashSet<Guid>(DeletedPlotIds);
            plantedGrapeFilter.RespectThreshold = false;
            // MergedPlots was sorted by PVPlotKindId in AddNewPlots, so MergedPlots[0] is the
            // merged plot of lowest kind, and only that plot receives the grapes.
            if (MergedPlots[0].PlotCrop.AttachmentKind == AttachmentKind.PlantationPlanMapObject)
            {
                List<PlantedGrapeMapObject> plantedGrapeMapObjects = new List<PlantedGrapeMapObject>();
                plantedGrapeDalService.LoadNoSync(plantedGrapeFilter, plantedGrapeMapObjects);
                // On a load violation, or when the replaced plots have no planted grapes, the
                // method returns before deleting anything and without flagging Changes.
                if (BusinessResult.HasViolations() || plantedGrapeMapObjects.Count == 0)
                    return;
                foreach (PlantedGrapeMapObject plantedGrapeMapObject in plantedGrapeMapObjects)
                {
                    // Each loaded grape becomes a new row. It is moved to the first merged plot
                    // and gets a fresh Id. Its map object, when present, also gets a fresh Id, and
                    // the grape is pointed at it.
                    plantedGrapeMapObject.PlantedGrape.PlotId = MergedPlots[0].Id;
                    plantedGrapeMapObject.PlantedGrape.Id = Guid.NewGuid();

                    if (plantedGrapeMapObject.MapObject != null)
                    {
                        plantedGrapeMapObject.MapObject.Id = Guid.NewGuid();

                        plantedGrapeMapObject.PlantedGrape.MapObjectId = plantedGrapeMapObject.MapObject.Id;
                    }
                }
                // The originals are deleted through the same filter before the copies are added.
                plantedGrapeDalService.Delete(plantedGrapeFilter);
                plantedGrapeDalService.Add(plantedGrapeMapObjects);
            }
            else
            {
                // When the first merged plot has no plantation plan attachment, the replaced
                // plots' planted grapes are removed and no copies are made.
                plantedGrapeDalService.Delete(plantedGrapeFilter);
            }

            // The change flag is set on the first merged plot whichever branch ran.
            if (Changes != null)
            {
                Changes.Get(MergedPlots[0].Id).PlantedGrapesChanged = true;
            }
        }

        /// <summary>
        /// Methode pour merger les plantations de vigne des parcelles
        /// </summary>
        private void CreateNewPlantedGrapes()
        {
            // Runs only when no replaced plot had plantation plan grapes to carry over, and the
            // first merged plot (the one with the lowest PVPlotKindId) is itself attached to a
            // plantation plan.
            if (_deletedPlots.Any(item => item.PlotCrop.AttachmentKind == AttachmentKind.PlantationPlanMapObject))
                return;

            if (MergedPlots[0].PlotCrop.AttachmentKind != AttachmentKind.PlantationPlanMapObject)
                return;

            // Every merged plot with that attachment gets planted grapes, not only the first.
            List<Plot> newPlots = MergedPlots.Where(plot => plot.PlotCrop.AttachmentKind == AttachmentKind.PlantationPlanMapObject).ToList();

            // ToDictionary needs distinct ids among NewMapObjects; a duplicate id throws
            // ArgumentException.
            Dictionary<Guid, PVMapObject> newMapObjectsIdx = NewMapObjects.ToDictionary(mapObject => mapObject.Id);

            PlotDalService.AddPlantedGrapes(newPlots.Select(plot =>
            {
                // A plot whose map object is not among the new ones gets a null map object, since
                // TryGetValue leaves mapObject at its default.
                newMapObjectsIdx.TryGetValue(plot.MapObjectId, out PVMapObject mapObject);
                return new PlotMapObject(plot, mapObject);
            }), _connect, BusinessResult);

            if (Changes != null)
            {
                foreach (Plot plot in newPlots)
                {
                    Changes.Get(plot.Id).PlantedGrapesChanged = true;
                }
            }
        }

        /// <summary>
        /// On met à jour les actions, le PlotId devient la parcelle mergée
        /// On supprime les ActionSupport des parcelles mergées et on crée des nouveaux ActionSupport
        /// </summary>
        private void MergeActions()
        {
            // For each merged plot, the action supports on the replaced plots of the same kind are
            // folded into one support on the merged plot.
            foreach (Plot mergedPlot in MergedPlots)
            {
                //Boucle pour ne faire qu'une passe si le PVPlotKind de la mergedPlot est égale à 2(TIC), 1(PAC) ou 16(Drafted)
                if (mergedPlot.PlotCrop.PVPlotKindId == 0 || mergedPlot.PlotCrop.PVPlotKindId == 2)
                {
                    // A kind-0 plot is always skipped, because it makes ticFound true by itself. A
                    // kind-2 plot runs only when every merged plot is kind 2. With kinds {1, 2},
                    // only the kind-1 plot is processed; with {2} alone, the kind-2 plot is
                    // processed.
                    bool ticFound = MergedPlots.Any(plot => plot.PlotCrop.PVPlotKindId != 2);
                    if (ticFound)
                        continue;
                }

                // The replaced ids are read from PV.Plot by kind, so this must run before
                // DeletePlots removes those rows.
                List<Guid> deletedPlotIdsWithSamePVPlotKindIds = GetDeletedPlotIdsWithSamePVPlotKindIds(mergedPlot);

                UpdateActions(mergedPlot, deletedPlotIdsWithSamePVPlotKindIds);
            }
        }

        /// <summary>
        /// PlotId spécification des declarations de surfaces lors du stockage des récoltes
        /// PlotId est le dernier plotId associé au PlotPACId   
        /// </summary>
        private void MergePacAssociatedPlotSpecification()
        {
            foreach (Plot mergedPlot in MergedPlots)
            {
                // Each kind-1 merged plot receives all DeletedPlotIds, not only those of kind 1.
                // When several kind-1 merged plots exist, each update overwrites the previous one,
                // and the last plot processed wins.
                if (mergedPlot.PlotCrop.PVPlotKindId == 1)
                {
                    BusinessResult.Merge(UpdatePACAssociatedPlotSpecification(DeletedPlotIds, mergedPlot.Id));
                }
            }
        }

        /// <summary>
        /// Mise à jour des bons de livraison d'engrais : les parcelles supprimées sont remplacées par la parcelle mergée
        /// </summary>
        private void MergeDeliveryNotes()
        {
            foreach (Plot mergedPlot in MergedPlots)
            {
                //Boucle pour ne faire qu'une passe si le PVPlotKind de la mergedPlot est égale à 2(TIC), 1(PAC) ou 16(Drafted)
                if (mergedPlot.PlotCrop.PVPlotKindId == 0 || mergedPlot.PlotCrop.PVPlotKindId == 2)
                {
                    // Same skip rule as MergeActions: a kind-0 plot never runs, and a kind-2 plot
                    // only runs when every merged plot is kind 2.
                    bool ticFound = MergedPlots.Any(plot => plot.PlotCrop.PVPlotKindId != 2);
                    if (ticFound)
                        continue;
                }

                List<Guid> deletedPlotIdsWithSamePVPlotKindIds = GetDeletedPlotIdsWithSamePVPlotKindIds(mergedPlot);
                // The delivery note service receives the replaced ids of the merged plot's kind
                // together with the merged plot itself. Its result is merged into BusinessResult.
                BusinessResult.Merge(FertilizerDeliveryNoteDalService.UpdateFertilizerDeliveryNoteSpreadingPlot(deletedPlotIdsWithSamePVPlotKindIds, mergedPlot, _connect));
            }
        }

        /// <summary>
        /// Mis à jour des ordres wanaka suite à la fusion d'une ou plusieurs parcelles
        /// </summary>
        private void MergeWanakaOrderPlots()
        {
            // Only kinds 1 and 2 are handled, and without the skip rule of MergeActions, so a
            // kind-1 and a kind-2 merged plot each update their own orders.
            foreach (Plot mergedPlot in MergedPlots.Where(x => x.PlotCrop.PVPlotKindId == 2 || x.PlotCrop.PVPlotKindId == 1))
            {
                BusinessResult.Merge(WanakaOrderDalService.UpdateMergedOrderPlots(mergedPlot, GetDeletedPlotIdsWithSamePVPlotKindIds(mergedPlot), _connect));
            }
        }

        /// <summary>
        /// For one merged plot, moves every action found on the replaced plots of its kind, or on
        /// the merged plot itself, onto the merged plot's support. This writes one ActionSupport
        /// row with aggregated values, one row per production factor, and copies of the harvest
        /// movements.
        /// </summary>
        private void UpdateActions(Plot mergedPlot, List<Guid> deletedPlotIdsWithSamePVPlotKindIds)
        {
            //récupère les actions des parcelles à supprimer. Un action peut n'exister que sur une seule parcelles ou plusieurs parcelles
            List<Guid> actionIds = GetActionIdFromDeletePlots(mergedPlot, deletedPlotIdsWithSamePVPlotKindIds);
            List<Guid> actionSupports;
            MergeActionSupportData actionSupportData;

            foreach (Guid actionId in actionIds)
            {
                //Vérifie si l'action existe sur une des parcelles mergées
                actionSupports = GetPlotIds(actionId);

                // GetPlotIds lists every plot that has a support for the action; only whether that
                // list is empty matters here.
                if (actionSupports.Any())
                {
                    //Recupère les données de l'action sur les parcelles à supprimer
                    actionSupportData = GetMergeActionSupportData(actionId, deletedPlotIdsWithSamePVPlotKindIds);

                    //Rajoute l'actionSupport sur la parcelle mergée
                    AddActionSupport(mergedPlot, actionId, actionSupportData);

                    //Rajoute les ProdFact
                    AddProdFacts(mergedPlot, actionId, deletedPlotIdsWithSamePVPlotKindIds);

                    //Merge movements
                    MergeHarvestMovements(mergedPlot, actionId, actionSupportData);
                }
            }
        }

        /// <summary>
        /// Loads the harvest movements of the action on the replaced plots' supports. Each is
        /// rewritten onto the merged plot's support with a new Id and inserted as a new row.
        /// Movements are added before their characteristic values, which point at them through
        /// MovementId.
        /// </summary>
        private void MergeHarvestMovements(Plot mergedPlot, Guid actionId, MergeActionSupportData plotData)
        {
            var parameter = new HarvestMovementFilter
            {
                ActionIds = new List<Guid> { actionId },
                SupportIds = plotData.SupportIds.ToList(),
            };

            var harvestLoader = new HarvestMovementDalLoader(BusinessResult, _connect);
            List<HarvestMovement> movements = harvestLoader.Load(parameter);

            foreach (HarvestMovement movement in movements)
            {
                movement.SupportId = mergedPlot.PlotDescription.SupportId;
                movement.Id = Guid.NewGuid();
                UpdateCharacteristicValues(movement);
            }

            HarvestMovementDalService.Add(movements, BusinessResult, _connect);

            CharacteristicDalService cchDalService = new CharacteristicDalService { BR = BusinessResult, Connect = _connect };
            cchDalService.AddCharacteristicValues(movements.Where(item => item.CharacteristicValues != null).SelectMany(item => item.CharacteristicValues));
        }

        /// <summary>
        /// Points each characteristic value at the movement's new Id. Movements without
        /// characteristic values are left alone and are filtered out when values are saved.
        /// </summary>
        private static void UpdateCharacteristicValues(HarvestMovement movement)
        {
            if (movement.CharacteristicValues == null)
            {
                return;
            }

            movement.CharacteristicValues.ForEach(item => item.MovementId = movement.Id);
        }

        /// <summary>
        /// Loads the replaced plots with description, crop, surface and closing data, with
        /// RespectThreshold off. It goes through a new PlotDalService without _connect, since it
        /// runs before Execute opens its connection.
        /// </summary>
        private void InitDeletedPlots()
        {
            PlotFilter plotFilter = new PlotFilter
            {
                LoadingLevel = LoadingLevel.Complete,
                Ids = DeletedPlotIds,
                RespectThreshold = false
            };

            PlotInfoLevels infoLevels = PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotCrop | PlotInfoLevels.PlotSurface | PlotInfoLevels.Closing;
            // Planned fertilizing is added to the loaded levels only when the right on function
            // "305" is not RightType.Null.
            if (FunctionManager.GetFunction("305").RightType != RightType.Null)
            {
                infoLevels |= PlotInfoLevels.PlannedFertilizing;
            }
            _deletedPlots = new PlotDalService().LoadPlots(plotFilter, infoLevels, BusinessResult);
        }


        /// <summary>
        /// Copies the action's production factors from the replaced plots onto the merged plot, one
        /// table at a time. For each distinct factor id found on those plots, AddProdFact inserts a
        /// single row that aggregates all their rows. These four names are the only table names
        /// that GetProdFactIds and AddProdFact recognise.
        /// </summary>
        private void AddProdFacts(Plot mergedPlot, Guid actionId, List<Guid> deletedPlotIdsWithSamePVPlotKindIds)
        {
            List<string> tableNames = new List<string>();
            tableNames.Add("PV.ActionSupport_Equipment");
            tableNames.Add("PV.ActionSupport_Third");
            tableNames.Add("PV.ActionSupport_Harvest");
            tableNames.Add("PV.ActionSupport_Supply");

            foreach (string tableName in tableNames)
            {
                List<Guid> prodFactIds = GetProdFactIds(actionId, tableName, deletedPlotIdsWithSamePVPlotKindIds);
                foreach (Guid prodFactId in prodFactIds)
                {
                    AddProdFact(mergedPlot, actionId, tableName, prodFactId, deletedPlotIdsWithSamePVPlotKindIds);
                }
            }
        }

        /// <summary>
        /// Inserts one row for the merged plot's support in the given table, with values folded
        /// from the rows of the same action and factor on the replaced plots. Durations and
        /// quantities are summed, and SupportOrder takes the minimum. For example, equipment rows
        /// with Duration 1.5 and 2.0 and SupportOrder 4 and 2 give one row with Duration 3.5 and
        /// SupportOrder 2.
        /// </summary>
        private void AddProdFact(Plot mergedPlot, Guid actionId, string tableName, Guid prodFactId, List<Guid> deletedPlotIdsWithSamePVPlotKindIds)
        {
            string sqlCommand = String.Empty;
            if (tableName == "PV.ActionSupport_Equipment")
            {
                sqlCommand =
                                    @"  INSERT INTO PV.ActionSupport_Equipment 
                                                                    (ActionId
                                                                    , SupportId
                                                                    , EquipmentId
                                                                    , DomainId
                                                                    , Duration
                                                                    , SupportOrder)
                                                                    VALUES 
                                                                    (@ActionId
                                                                    , @SupportId
                                                                    , @ProdFactId
                                                                    , @DomainId
                                                                    , (SELECT SUM(PV.ActionSupport_Equipment.Duration)
                                                                      FROM PV.ActionSupport_Equipment
                                                                      INNER JOIN PV.Plot
                                                                      ON PV.ActionSupport_Equipment.SupportId = PV.Plot.SupportId
                                                                      WHERE PV.ActionSupport_Equipment.DomainId = @DomainId
                                                                      AND PV.Plot.DomainId = @DomainId
                                                                      AND PV.ActionSupport_Equipment.ActionId = @ActionId
                                                                      AND PV.ActionSupport_Equipment.EquipmentId = @ProdFactId
                                                                      AND PV.Plot.Id IN (SELECT Id FROM @PlotIds))
                                                                    , (SELECT MIN(PV.ActionSupport_Equipment.SupportOrder)
                                                                      FROM PV.ActionSupport_Equipment
                                                                      INNER JOIN PV.Plot
                                                                      ON PV.ActionSupport_Equipment.SupportId = PV.Plot.SupportId
                                                                      WHERE PV.ActionSupport_Equipment.DomainId = @DomainId
                                                                      AND PV.Plot.DomainId = @DomainId
                                                                      AND PV.ActionSupport_Equipment.ActionId = @ActionId
                                                                      AND PV.ActionSupport_Equipment.EquipmentId = @ProdFactId
                                                                      AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)));";
            }

            // Third rows sum both Duration and Quantity, each in its own subquery with the same
            // filter.
            if (tableName == "PV.ActionSupport_Third")
            {
                sqlCommand =
                                    @"  INSERT INTO PV.ActionSupport_Third 
                                                                    (ActionId
                                                                    , SupportId
                                                                    , ThirdId
                                                                    , DomainId
                                                                    , Duration
                                                                    , SupportOrder
                                                                    , Quantity)
                                                                    VALUES 
                                                                    (@ActionId
                                                                    , @SupportId
                                                                    , @ProdFactId
                                                                    , @DomainId
                                                                    , (SELECT SUM(PV.ActionSupport_Third.Duration)
                                                                      FROM PV.ActionSupport_Third
                                                                      INNER JOIN PV.Plot
                                                                      ON PV.ActionSupport_Third.SupportId = PV.Plot.SupportId
                                                                      WHERE PV.ActionSupport_Third.DomainId = @DomainId
                                                                      AND PV.Plot.DomainId = @DomainId
                                                                      AND PV.ActionSupport_Third.ActionId = @ActionId
                                                                      AND PV.ActionSupport_Third.ThirdId = @ProdFactId
                                                                      AND PV.Plot.Id IN (SELECT Id FROM @PlotIds))
                                                                    , (SELECT MIN(PV.ActionSupport_Third.SupportOrder)
                                                                      FROM PV.ActionSupport_Third
                                                                      INNER JOIN PV.Plot
                                                                      ON PV.ActionSupport_Third.SupportId = PV.Plot.SupportId
                                                                      WHERE PV.ActionSupport_Third.DomainId = @DomainId
                                                                      AND PV.Plot.DomainId = @DomainId
                                                                      AND PV.ActionSupport_Third.ActionId = @ActionId
                                                                      AND PV.ActionSupport_Third.ThirdId = @ProdFactId
                                                                      AND PV.Plot.Id IN (SELECT Id FROM @PlotIds))
                                                                    ,    (SELECT SUM(PV.ActionSupport_Third.Quantity)
                                                                      FROM PV.ActionSupport_Third
                                                                      INNER JOIN PV.Plot
                                                                      ON PV.ActionSupport_Third.SupportId = PV.Plot.SupportId
                                                                      WHERE PV.ActionSupport_Third.DomainId = @DomainId
                                                                      AND PV.Plot.DomainId = @DomainId
                                                                      AND PV.ActionSupport_Third.ActionId = @ActionId
                                                                      AND PV.ActionSupport_Third.ThirdId = @ProdFactId
                                                                      AND PV.Plot.Id IN (SELECT Id FROM @PlotIds))
                                                                        );";
            }

            // Supply rows sum both Quantity and PostTreatmentQuantity, while SupportOrder still
            // takes the minimum.
            if (tableName == "PV.ActionSupport_Supply")
            {
                sqlCommand =
                                    @"  INSERT INTO PV.ActionSupport_Supply 
                                                                    (ActionId
                                                                    , SupportId
                                                                    , SupplyId
                                                                    , DomainId
                                                                    , Quantity
                                                                    , SupportOrder
                                                                    , PostTreatmentQuantity)
                                                                    VALUES 
                                                                    (@ActionId
                                                                    , @SupportId
                                                                    , @ProdFactId
                                                                    , @DomainId
                                                                    , (SELECT SUM(PV.ActionSupport_Supply.Quantity)
                                                                      FROM PV.ActionSupport_Supply
                                                                      INNER JOIN PV.Plot
                                                                      ON PV.ActionSupport_Supply.SupportId = PV.Plot.SupportId
                                                                      WHERE PV.ActionSupport_Supply.DomainId = @DomainId
                                                                      AND PV.Plot.DomainId = @DomainId
                                                                      AND PV.ActionSupport_Supply.ActionId = @ActionId
                                                                      AND PV.ActionSupport_Supply.SupplyId = @ProdFactId
                                                                      AND PV.Plot.Id IN (SELECT Id FROM @PlotIds))
                                                                    , (SELECT MIN(PV.ActionSupport_Supply.SupportOrder)
                                                                      FROM PV.ActionSupport_Supply
                                                                      INNER JOIN PV.Plot
                                                                      ON PV.ActionSupport_Supply.SupportId = PV.Plot.SupportId
                                                                      WHERE PV.ActionSupport_Supply.DomainId = @DomainId
                                                                      AND PV.Plot.DomainId = @DomainId
                                                                      AND PV.ActionSupport_Supply.ActionId = @ActionId
                                                                      AND PV.ActionSupport_Supply.SupplyId = @ProdFactId
                                                                      AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)),
                                                                      (SELECT SUM(PV.ActionSupport_Supply.PostTreatmentQuantity)
                                                                      FROM PV.ActionSupport_Supply
                                                                      INNER JOIN PV.Plot
                                                                      ON PV.ActionSupport_Supply.SupportId = PV.Plot.SupportId
                                                                      WHERE PV.ActionSupport_Supply.DomainId = @DomainId
                                                                      AND PV.Plot.DomainId = @DomainId
                                                                      AND PV.ActionSupport_Supply.ActionId = @ActionId
                                                                      AND PV.ActionSupport_Supply.SupplyId = @ProdFactId
                                                                      AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)));";
            }

            if (tableName == "PV.ActionSupport_Harvest")
            {
                // Harvest rows keep a unit rather than a sum: TOP 1 without ORDER BY takes the
                // UnitId of any one matching row.
                sqlCommand =
                                    @"  INSERT INTO PV.ActionSupport_Harvest 
                                                                    (ActionId
                                                                    , SupportId
                                                                    , HarvestId
                                                                    , DomainId
                                                                    , UnitId
                                                                    , SupportOrder)
                                                                    VALUES 
                                                                    (@ActionId
                                                                    , @SupportId
                                                                    , @ProdFactId
                                                                    , @DomainId
                                                                    , (SELECT TOP 1 PV.ActionSupport_Harvest.UnitId
                                                                      FROM PV.ActionSupport_Harvest
                                                                      INNER JOIN PV.Plot
                                                                      ON PV.ActionSupport_Harvest.SupportId = PV.Plot.SupportId
                                                                      WHERE PV.ActionSupport_Harvest.DomainId = @DomainId
                                                                      AND PV.Plot.DomainId = @DomainId
                                                                      AND PV.ActionSupport_Harvest.ActionId = @ActionId
                                                                      AND PV.ActionSupport_Harvest.HarvestId = @ProdFactId
                                                                      AND PV.Plot.Id IN (SELECT Id FROM @PlotIds))
                                                                    , (SELECT MIN(PV.ActionSupport_Harvest.SupportOrder)
                                                                      FROM PV.ActionSupport_Harvest
                                                                      INNER JOIN PV.Plot
                                                                      ON PV.ActionSupport_Harvest.SupportId = PV.Plot.SupportId
                                                                      WHERE PV.ActionSupport_Harvest.DomainId = @DomainId
                                                                      AND PV.Plot.DomainId = @DomainId
                                                                      AND PV.ActionSupport_Harvest.ActionId = @ActionId
                                                                      AND PV.ActionSupport_Harvest.HarvestId = @ProdFactId
                                                                      AND PV.Plot.Id IN (SELECT Id FROM @PlotIds)));";
            }

            // All four statements use the same parameters. @PlotIds is a table parameter with the
            // replaced plot ids of the merged plot's kind, and @SupportId is the merged plot's
            // support.
            using (SqlCommand cmd = _connect.CreateSqlCommand(sqlCommand))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", deletedPlotIdsWithSamePVPlotKindIds));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", mergedPlot.PlotDescription.SupportId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ProdFactId", prodFactId));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the distinct factor ids in one table that the action uses on the replaced plots'
        /// supports. The id column is chosen from the table name, and the name itself is placed in
        /// the SQL text, so only the four names used in AddProdFacts produce a valid query.
        /// </summary>
        private List<Guid> GetProdFactIds(Guid actionId, string tableName, List<Guid> deletedPlotIdsWithSamePVPlotKindIds)
        {
            List<Guid> prodFactGuids = new List<Guid>();

            String sqlCommand =
                                "  SELECT DISTINCT " + tableName;

            if (tableName == "PV.ActionSupport_Equipment")
                sqlCommand += @".EquipmentId";
            if (tableName == "PV.ActionSupport_Third")
                sqlCommand += @".ThirdId";
            if (tableName == "PV.ActionSupport_Harvest")
                sqlCommand += @".HarvestId";
            if (tableName == "PV.ActionSupport_Supply")
                sqlCommand += @".SupplyId";

            sqlCommand +=
                                @" AS ProdFactId
                                                            FROM " + tableName + @"
                                                            WHERE " + tableName + @".DomainId = @DomainId
                                                            AND " + tableName + @".ActionId = @ActionId
                                                            AND " + tableName + @".SupportId IN (   SELECT PV.Plot.SupportId
                                                                                                    FROM PV.Plot
                                                                                                    WHERE PV.Plot.DomainId = @DomainId
                                                                                                    AND PV.Plot.Id IN (SELECT Id FROM @PlotIds));";

            using (SqlCommand cmd = _connect.CreateSqlCommand(sqlCommand))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", deletedPlotIdsWithSamePVPlotKindIds));
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        prodFactGuids.Add(SqlQueryService.GetGuidFromDataReader(dr, "ProdFactId"));
                    }
                }
            }
            return prodFactGuids;
        }


        /// <summary>
        /// Inserts the single ActionSupport row that the merged plot's support gets for the action,
        /// built from the aggregated replaced rows.
        /// </summary>
        private void AddActionSupport(Plot mergedPlot, Guid actionId, MergeActionSupportData actionSupportData)
        {
            // get info about action kind and zone kind or let sql know that it will have to compute it.
            Guid? growthStage = null;
            Guid? speKind = null;
            Guid? znkKind = null;
            // A kind or growth stage is copied only when all replaced rows agree on it. Rows
            // holding g1 and g2, or g1 and null, leave it null.
            if (actionSupportData.GrowthStageIds.Count == 1)
                growthStage = actionSupportData.GrowthStageIds.First();

            if (actionSupportData.SpeKindIds.Count == 1)
                speKind = actionSupportData.SpeKindIds.First();

            if (actionSupportData.ZntKindIds.Count == 1)
                znkKind = actionSupportData.ZntKindIds.First();

            String sqlCommand =
                @"  INSERT INTO PV.ActionSupport (ActionId, SupportId, DomainId,RecognitionId, SPEKindId, ZNTKindId, GrowthStageId, WorkedSurface, SupportOrder, Comment)
                                                        VALUES (@ActionId, @SupportId, @DomainId,@ActionSupportId, ";
            // When IsNullOrEmpty holds for both kinds, the SQL fills SPEKindId and ZNTKindId from
            // the action's operation. Otherwise the two parameters are used, and either one may be
            // null.
            if (speKind.IsNullOrEmpty() && znkKind.IsNullOrEmpty())
            {
                sqlCommand += @" (   SELECT TOP 1 SPEKindId
                                                                    FROM PV.Operation
                                                                    INNER JOIN PV.Action
                                                                    ON PV.Action.OperationId = PV.operation.Id
                                                                    WHERE PV.Operation.DomainId = @DomainId
                                                                    AND PV.Action.DomainId = @DomainId
                                                                    AND PV.Action.Id = @ActionId)
                                                                , ( SELECT TOP 1 ZNTKindId
                                                                    FROM PV.Operation
                                                                    INNER JOIN PV.Action
                                                                    ON PV.Action.OperationId = PV.operation.Id
                                                                    WHERE PV.Operation.DomainId = @DomainId
                                                                    AND PV.Action.DomainId = @DomainId
                                                                    AND PV.Action.Id = @ActionId)";
            }
            else
            {
                sqlCommand += @" @SPEKindId, @ZNTKindId";
            }

            sqlCommand +=
                @" , @GrowthStageId, @WorkedSurface, @SupportOrder, @Comment);"; 
            
            using (SqlCommand cmd = _connect.CreateSqlCommand(sqlCommand))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", mergedPlot.PlotDescription.SupportId));
                // The comment is cut to its first 500 characters, since joining the comments of
                // many replaced rows can make it longer.
                if (actionSupportData.Comment != null && actionSupportData.Comment.Length > 500)
                    actionSupportData.Comment = actionSupportData.Comment.Substring(0, 500);
                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Comment", actionSupportData.Comment, false));
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@GrowthStageId", growthStage));
                cmd.Parameters.Add(SqlQueryService.CreateDecimalParameter("@WorkedSurface", actionSupportData.WorkedSurface));
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@SupportOrder", actionSupportData.SupportOrder));
                // The new row's RecognitionId is a fresh Guid, passed under the parameter name
                // @ActionSupportId.
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionSupportId", Guid.NewGuid()));
                // The kind parameters are added only in the branch whose SQL text names them,
                // keeping the text and the parameters in step.
                if (!speKind.IsNullOrEmpty() || !znkKind.IsNullOrEmpty())
                {
                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@SPEKindId", speKind));
                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ZNTKindId", znkKind));
                }

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads every ActionSupport row of the action on the replaced plots and folds them into
        /// one MergeActionSupportData. Rows (surface 1.5, order 3, comment a) and (surface 2.25,
        /// order 1, comment b) give WorkedSurface 3.75, SupportOrder 1 and the comment a, CRLF, b.
        /// </summary>
        private MergeActionSupportData GetMergeActionSupportData(Guid actionId, List<Guid> deletedPlotIdsWithSamePVPlotKindIds)
        {
            MergeActionSupportData actionSupportData = new MergeActionSupportData();
            String sqlCommand =
                                @"  SELECT  Comment
, WorkedSurface
, SupportOrder
, GrowthStageId
, SPEKIndId
, ZNTKindId
, SupportId                                    
FROM PV.ActionSupport
WHERE DomainId = @DomainId
AND ActionId = @ActionId
AND SupportId IN (  SELECT PV.Plot.SupportId
                FROM PV.Plot
                WHERE PV.Plot.DomainId = @DomainId
                AND PV.Plot.Id IN (SELECT Id FROM @PlotIds))";
            using (SqlCommand cmd = _connect.CreateSqlCommand(sqlCommand))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", deletedPlotIdsWithSamePVPlotKindIds));
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // concatenate comments using new line..
                        String comment = SqlQueryService.GetStringFromDataReader(dr, "Comment");
                        // Null comments are skipped so they add no empty lines.
                        if (comment != null)
                        {
                            if (actionSupportData.Comment == null)
                                actionSupportData.Comment = comment;
                            else
                                actionSupportData.Comment += "\r\n" + comment;
                        }
                        actionSupportData.WorkedSurface += SqlQueryService.GetDecimalFromDataReader(dr, "WorkedSurface");
                        // The first row sets SupportOrder, and later rows replace it only with a
                        // smaller value.
                        if (!actionSupportData.SupportOrder.HasValue)
                            actionSupportData.SupportOrder = SqlQueryService.GetIntFromDataReader(dr, "SupportOrder");
                        else
                        {
                            int newOrder = SqlQueryService.GetIntFromDataReader(dr, "SupportOrder");
                            if (newOrder < actionSupportData.SupportOrder.Value)
                                actionSupportData.SupportOrder = newOrder;
                        }
                        // The sets keep distinct values only, so two rows with the same growth
                        // stage count as one, and AddActionSupport will copy it.
                        actionSupportData.GrowthStageIds.Add(SqlQueryService.GetNullableGuidFromDataReader(dr, "GrowthStageId"));
                        actionSupportData.SpeKindIds.Add(SqlQueryService.GetNullableGuidFromDataReader(dr, "SPEKindId"));
                        actionSupportData.ZntKindIds.Add(SqlQueryService.GetNullableGuidFromDataReader(dr, "ZNTKindId"));
                        actionSupportData.SupportIds.Add(SqlQueryService.GetGuidFromDataReader(dr, "SupportId"));
                    }
                }
            }
            return actionSupportData;
        }

        /// <summary>
        /// Returns the ids of every plot in the domain that has an ActionSupport for the action,
        /// merged and replaced plots alike, one entry per matching support row.
        /// </summary>
        private List<Guid> GetPlotIds(Guid actionId)
        {
            List<Guid> guids = new List<Guid>();
            String sqlCommand = @"  SELECT PV.Plot.Id AS Id
                                                    FROM PV.Plot
                                                        INNER JOIN PV.ActionSupport
                                                        ON PV.Plot.SupportId = PV.ActionSupport.SupportId
                                                    WHERE PV.Plot.DomainId = @DomainId
                                                    AND PV.ActionSupport.DomainId = @DomainId
                                                    AND PV.ActionSupport.ActionId = @ActionId;";
            using (SqlCommand cmd = _connect.CreateSqlCommand(sqlCommand))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        guids.Add(SqlQueryService.GetGuidFromDataReader(dr, "Id"));
                    }
                }
            }
            return guids;
        }

        /// <summary>
        /// Initialisation des ObjetBusinessKindId
        /// </summary>
        private void InitObjectBusinessKindId()
        {
            // For each added or merged plot whose map object is among the new ones and has no
            // ObjectBusinessKindId yet, derives that id from the plot's PVPlotKindId as an
            // attached-plot kind. Lookup problems go to a local BusinessResult that is not merged,
            // so they never reach BusinessResult.
            foreach (Plot plot in AddedPlots.Concat(MergedPlots))
            {
                PVMapObject newMapObject = NewMapObjects.FirstOrDefault(mo => mo.Id == plot.MapObjectId);
                if (newMapObject != null && newMapObject.ObjectBusinessKindId.IsNullOrEmpty())
                {
                    BusinessResult br = new BusinessResult();

                    PVPlotKinds nature = (PVPlotKinds)plot.PlotCrop.PVPlotKindId;
                    newMapObject.ObjectBusinessKindId = MapObjectDalService.GetObjectBusinessKindId(
                        PlotDalService.PVPlotKindToObjetKind(nature),
                        SheetBusinessKindKind.AttachedPlot,
                        _connect,
                        br);
                }
            }
        }

        /// <summary>
        /// Ajout des nouvelles géométries
        /// </summary>
        private void AddGeometries()
        {
            // Nothing is stored when there are no new map objects.
            if (NewMapObjects != null && NewMapObjects.Any())
            {
                new MapObjectDalService()
                    .AddMapObjects(SheetId, NewMapObjects, _connect, BusinessResult);
            }
        }

        /// <summary>
        /// MAJ des parcelles
        /// </summary>
        private void UpdatePlots()
        {
            // Updates only ModifiedPlots. Information levels widen with the rights on functions
            // "275" and "312", and borders are included when the solution's country code is FR.
            if (!ModifiedPlots.Any())
                return;

            PlotInfoLevels infoLevels = PlotInfoLevels.PlotDescription |
                                        PlotInfoLevels.PlotCrop |
                                        PlotInfoLevels.PlotSurface |
                                        PlotInfoLevels.HarvestDestinationAndUser;

            if (FunctionManager.GetFunction("275").RightType != RightType.Null)
                infoLevels |= PlotInfoLevels.PlotChange;

            if (FunctionManager.GetFunction("312").RightType != RightType.Null)
                infoLevels |= PlotInfoLevels.Options;

            if (FunctionManagerServerHelper.GetSolutionCountryCode() == CountryCode.FR.ToString())
            {
                infoLevels |= PlotInfoLevels.Borders;
            }

            // An empty map object list is passed, because AddGeometries has already stored the new
            // geometries.
            BusinessResult.Merge(new PlotDalService().UpdatePlots(new PlotFilter(), ModifiedPlots, new List<PVMapObject>(),
                                         SheetId, infoLevels, Changes, _connect));
        }


        /// <summary>
        /// Ajout des nouvelles parcelles
        /// </summary>
        private void AddNewPlots()
        {
            // One PlotAdder is reused for both batches, and only GeneratePlantedGrapes is switched
            // between the calls.
            PlotAdder plotAdder = new PlotAdder(_connect, BusinessResult);
            plotAdder.SheetId = SheetId;
            plotAdder.ConvMode = UnitConversionMode.StepUnitNormative;
            plotAdder.Changes = Changes;

            //Ajout des parcelles mergé
            if (MergedPlots.Any())
            {
                //Parcelles définitives puis parcelles en cours de modification
                MergedPlots.Sort((x, y) => x.PlotCrop.PVPlotKindId - y.PlotCrop.PVPlotKindId);

                // Merged plots are inserted without generated planted grapes, because
                // MergePlantedGrapes or CreateNewPlantedGrapes set them later. The Sort above also
                // fixes which plot MergedPlots[0] and First() return in later steps: kinds 16, 2
                // and 1 become 1, 2 and 16.
                plotAdder.GeneratePlantedGrapes = false;
                plotAdder.Execute(MergedPlots, NewMapObjects);
            }

            //Ajout des parcelles à crée
            if (AddedPlots.Any())
            {
                // Added plots get their planted grapes generated by PlotAdder itself.
                plotAdder.GeneratePlantedGrapes = true;
                plotAdder.Execute(AddedPlots, NewMapObjects);
            }
        }

        /// <summary>
        /// Récupère les actionId en fonction des plotId à merger
        /// </summary>
        /// <returns></returns>
        private List<Guid> GetActionIdFromDeletePlots(Plot mergedPlot, List<Guid> deletedPlotIdsWithSamePVPlotKindIds)
        {
            // Lists the distinct actions that have a support on the replaced plots of the merged
            // plot's kind, or on the merged plot itself, which Union adds to the id list.
            List<Guid> actionIds = new List<Guid>();
            String sqlCommand =
                "  SELECT DISTINCT PV.ActionSupport.ActionId AS ActionId\r\n                                                FROM PV.ActionSupport\r\n                                                    INNER JOIN PV.Plot\r\n                                                    ON PV.ActionSupport.SupportId = PV.Plot.SupportId\r\n                                                WHERE PV.ActionSupport.DomainId = @DomainId\r\n                                                AND PV.Plot.DomainId = @DomainId\r\n                                                AND PV.Plot.Id IN (SELECT Id FROM @PlotIds);";
            using (SqlCommand cmd = _connect.CreateSqlCommand(sqlCommand))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", deletedPlotIdsWithSamePVPlotKindIds.Union(new List<Guid>() { mergedPlot.Id }).ToList()));
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        actionIds.Add(SqlQueryService.GetGuidFromDataReader(dr, "ActionId"));
                    }
                }
            }
            return actionIds;
        }

        /// <summary>
        /// Récupère les PlotId à merger en fonction de la parcelle mergée
        /// EX: si la parcelle mergée est une TIC on récupère seulement les parcelles TIC supprimées
        /// </summary>
        /// <returns></returns>
        private List<Guid> GetDeletedPlotIdsWithSamePVPlotKindIds(Plot mergedPlot)
        {
            // Narrows DeletedPlotIds to the ids whose stored PVPlotKindId equals the merged
            // plot's. It reads PV.Plot, so it only works before DeletePlots runs. With replaced
            // plots of kinds 1, 1 and 2 and a kind-1 merged plot, two ids come back.
            List<Guid> plotIds = new List<Guid>();
            String sqlCommand =
                                @"   SELECT PV.Plot.Id
                                FROM PV.Plot
                                WHERE PV.Plot.DomainId = @DomainId
                                AND PV.Plot.PVPlotKindId = @PVPlotKindId
                                AND PV.Plot.Id IN (SELECT Id FROM @PlotIds);";
            using (SqlCommand cmd = _connect.CreateSqlCommand(sqlCommand))
            {
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@PVPlotKindId", mergedPlot.PlotCrop.PVPlotKindId));
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", DeletedPlotIds));
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        plotIds.Add(SqlQueryService.GetGuidFromDataReader(dr, "Id"));
                    }
                }
            }
            return plotIds;
        }

        /// <summary>
        /// Set merged plot id as previous plot id of all plots whose previous plot was removed.
        /// </summary>
        private void MergeHistoryFromPlot()
        {
            // Re-points plot history: every plot whose PreviousPlotId is a replaced plot now
            // points to the first merged plot of kind 1, 2 or 16. Because AddNewPlots sorted
            // MergedPlots by kind, the kind-1 plot is chosen when merged kinds are 1 and 2.
            if (!MergedPlots.Any())
                return;

            String sqlCommand =
                                @"  UPDATE PV.Plot
                                    SET PV.Plot.PreviousPlotId = @MergePlotId
                                    WHERE PV.Plot.PreviousPlotId IN (SELECT Id FROM @DeletedPlotIds)
                                    AND PV.Plot.DomainId = @DomainId;";
            using (SqlCommand cmd = _connect.CreateSqlCommand(sqlCommand))
            {
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@MergePlotId", MergedPlots.Where(plot => plot.PlotCrop.PVPlotKindId == 1 || plot.PlotCrop.PVPlotKindId == 2 || plot.PlotCrop.PVPlotKindId == 16).Select(newPlot => newPlot.Id).First()));
                cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@DeletedPlotIds", DeletedPlotIds));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Moves the indemnity-producer credit cost supports from the replaced plots to the merged
        /// plot of the same kind, working in memory, and then saves the changed costs.
        /// </summary>
        private void MergeOtherCreditCostFromPlot()
        {
            var otherCreditCostsResult = OtherCreditCostDalService.LoadOtherCreditCosts(null, LoadingLevel.Filter, filter: new OtherCreditCostFilter
            {
                OtherCreditCostCategoryKind = OtherCreditCostCategoryKind.IndemnityProducers,
                PlotIds = _deletedPlots.Select(plot => plot.Id).ToList(),
                DefaultFilterSettings = null
            }, connect: _connect);

            BusinessResult.Merge(otherCreditCostsResult);
            // Runs only when no violation has been recorded so far, including those from earlier
            // steps, and at least one cost was found.
            if (BusinessResult.IsSuccess && otherCreditCostsResult.Value.Any())
            {
                var otherCreditCosts = otherCreditCostsResult.Value;

                foreach (OtherCreditCost item in otherCreditCosts)
                {
                    List<Guid> plotIdsToRemove = new List<Guid>();
                    foreach (OtherCreditCostSupport otherCreditCostSupport in item.OtherCreditCostSupports)
                    {
                        Plot deletedPlot = _deletedPlots.Find(x => x.Id == otherCreditCostSupport.PlotId);

                        if (deletedPlot != null)
                        {
                            // The merged plot is matched on the replaced plot's PVPlotKindId held
                            // in memory. A replaced plot with no merged plot of its kind keeps its
                            // support unchanged.
                            Plot newMergedPlot = MergedPlots.Find(y => y.PlotCrop.PVPlotKindId == deletedPlot.PlotCrop.PVPlotKindId);
                            if (newMergedPlot != null)
                            {
                                // If the cost has no support on the merged plot yet, this support
                                // is re-pointed. Otherwise its surface is added to the existing
                                // one and it is marked for removal. For supports A (2.0) and B
                                // (3.0) and merged plot M, A becomes M; then B finds A, now on M,
                                // which grows to 5.0, and B is removed.
                                OtherCreditCostSupport oldSupport = item.OtherCreditCostSupports.Find(z => z.PlotId == newMergedPlot.Id);
                                if (oldSupport == null)
                                {
                                    otherCreditCostSupport.PlotId = newMergedPlot.Id;
                                }
                                else
                                {
                                    decimal addedSurface = otherCreditCostSupport.Surface;

                                    oldSupport.Surface += addedSurface;
                                    plotIdsToRemove.Add(otherCreditCostSupport.PlotId);
                                }
                            }
                        }
                    }

                    // Removal waits until the loop ends, because a List must not change size while
                    // it is being enumerated.
                    foreach (Guid plotId in plotIdsToRemove)
                    {
                        item.OtherCreditCostSupports.RemoveAll(otherCreditCostSupport => otherCreditCostSupport.PlotId == plotId);
                    }
                }

                // Every loaded cost is written back, whether or not its supports changed.
                var result = OtherCreditCostDalService.UpdateOtherCreditCosts(otherCreditCosts, _connect);
                BusinessResult.Merge(result);
            }
        }

        /// <summary>
        /// Set new plot id as associated specification of the PAC plots that were merged.
        /// </summary>
        /// <param name="oldPlotIds"></param>
        /// <param name="newPlotId"></param>
        private BusinessResult UpdatePACAssociatedPlotSpecification(HashSet<Guid> oldPlotIds, Guid newPlotId)
        {
            ParameterHelper.CheckNullParameter(oldPlotIds, nameof(oldPlotIds));
            ParameterHelper.CheckNullParameter(newPlotId, nameof(newPlotId));

            BusinessResult br = new BusinessResult();
            // With no replaced ids, no SQL runs and the untouched local result is returned.
            if (oldPlotIds.Count > 0)
            {
                // The session runs on _connect with its own local result and is completed only
                // when that result is a success. The caller merges the returned result into
                // BusinessResult.
                using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(_connect, br))
                {
                    /*
                     * update of PlotPAC table
                     * 
                     * Find all PlotPAC Which have been merge, but have a specification (AssociatedSpecificationPlotPACId)  
                     * and set the specification to the new PlotId
                     * 
                     * PlotPAC can be associate to only one PAC Table, one FEP Table and one specification Table
                     * it means that only one value can be set for each Subdivision
                     */

                    const string SQL_CMD =
                        @"  UPDATE PV.PlotPAC SET
                                PV.PlotPAC.AssociatedSpecificationPlotPACId = @NewPlotId
                                WHERE PV.PlotPAC.PlotPACId IN (SELECT Id FROM @OldPlotIds)
                                AND DomainId = @DomainId;";

                    using (var cmd = session.CreateSqlCommand(SQL_CMD))
                    {
                        // The domain is set here with SetParam and the current domain id, rather
                        // than through CreateDomainIdParameter as in the other queries.
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.SetParam("@NewPlotId", newPlotId);
                        cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@OldPlotIds", oldPlotIds));
                        cmd.ExecuteNonQuery();
                    }

                    if (br.IsSuccess)
                        session.Complete();
                }
            }

            return br;
        }
        #endregion
    }

}
