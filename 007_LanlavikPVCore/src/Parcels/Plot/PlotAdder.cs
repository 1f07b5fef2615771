/*
 * Saves a batch of new or synchronised plots, with their map objects and dependent data, inside
 * one DataAccessSession opened on Conn. After the properties are set, Execute pairs each plot with
 * its map object and rebuilds missing map objects for Dpouille and GroupTract plots. It can also
 * run the fertilization computation and complete specifications, then hands the pairs to
 * PlotDalAdder. After that it updates planted grapes, main-plot attachment kinds, economic data,
 * characteristics, crop cycle dates and sources. Most steps are skipped once Br reports a failure,
 * and the session is completed only if Br is still successful at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Map;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Parcels.Plot.Source;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class PlotAdder
    {
        /// <summary>
        /// Connection used by the outer session; the nested steps receive session.Connection
        /// instead.
        /// </summary>
        public ConnectBase Conn { get; set; }
        /// <summary>
        /// Shared result that each step merges into or checks; Execute replaces a null value with a
        /// new instance.
        /// </summary>
        public BusinessResult Br { get; set; }
        public Guid SheetId { get; set; }
        public UnitConversionMode ConvMode { get; set; }
        public bool GeneratePlantedGrapes { get; set; }
        /// <summary>
        /// Chooses the optional steps in Execute: CreateOnly turns on fertilization and
        /// attachment-kind updates, and CreateOnly, AddOnly and EditMode turn on specification
        /// completion.
        /// </summary>
        public SyncTypes SyncType { get; set; }
        /// <summary>
        /// Optional collector of per-plot changes; when null, the planted-grape flags and the merge
        /// of crop cycle changes are skipped.
        /// </summary>
        public PlotChanges Changes { get; set; }

        public PlotAdder(ConnectBase conn, BusinessResult br)
        {
            Conn = conn;
            Br = br;
            // Defaults: convert from the secondary to the main unit, and generate planted grapes
            // after the plots are stored.
            ConvMode = UnitConversionMode.SecondToMain;
            GeneratePlantedGrapes = true;
        }

        public void Execute(IReadOnlyCollection<Common.Parcels.Plot.Plot> plots, IReadOnlyCollection<PVMapObject> mapObjects)
        {
            if (this.Br == null)
            {
                this.Br = new BusinessResult();
            }

            // An empty batch returns before any session is opened.
            if (plots.Count == 0)
            {
                return;
            }

            // ToDictionary throws if two map objects share an Id.
            Dictionary<Guid, PVMapObject> dicMapObjects = (mapObjects == null)
                ? new Dictionary<Guid, PVMapObject>()
                : mapObjects.ToDictionary(mapObject => mapObject.Id);

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(this.Conn, this.Br))
            {
                // When mapObjects is null, no duplication happens, even though the dictionary is
                // then empty and every plot would count as missing its map object.
                if (mapObjects != null)
                {
                    // Si l'objet carto de la dpouille n'est pas fournie, on la duplique
                    DuplicateMainPlotMapObject(GetMainPlotMapObjectToDuplicate(plots, dicMapObjects, Common.Parcels.Plot.PVPlotKinds.Dpouille).ToList(), session.Connection as Progiciel.Data.Connect, this.Br);
                    // Each kind gets its own call because DuplicateMainPlotMapObject resolves the
                    // business kind from the first plot of its list.
                    DuplicateMainPlotMapObject(GetMainPlotMapObjectToDuplicate(plots, dicMapObjects, Common.Parcels.Plot.PVPlotKinds.GroupTract).ToList(), session.Connection as Progiciel.Data.Connect, this.Br);
                }

                List<PlotMapObject> mapObjectFarmPlots = plots.Select(plot =>
                {
                    // TryGetValue leaves pVMapObject null when the plot's map object was not
                    // supplied, so a pair can have no map object.
                    dicMapObjects.TryGetValue(plot.MapObjectId, out PVMapObject pVMapObject);
                    return new PlotMapObject(plot, pVMapObject); // msdn : associe un élément de la première enumeration à un élément de la 2è pour obtenir une enumeration d'un type différent
                }).ToList();

                // Only pairs that have a map object get a business kind.
                PlotDalService.SetObjectBusinessKind(mapObjectFarmPlots.Where(item => item.MapObject != null).ToList(), session.Connection, this.Br);

                List<Tuple<Guid, CropCycle>> plotLastCropCycleId;
                PlotChanges changes;

                if (this.Br.IsSuccess && SyncType == SyncTypes.CreateOnly)
                {
                    // The computation returns a new plot collection. Later steps that read plots
                    // use it, while mapObjectFarmPlots keeps the plot objects paired above.
                    BusinessResult<PlotCollection> businessResult = new PlotFertiEngineHelperService().FertiComputationPlots(new PlotCollection(plots), false, session.Connection as Progiciel.Data.Connect);
                    this.Br.Merge(businessResult);
                    if (!this.Br.IsSuccess)
                    {
                        // Returning here skips Complete, so the session is disposed uncompleted.
                        return;
                    }

                    plots = businessResult.Value;
                    FertilizingRule.UpdatePlotChangeMethods(this.Changes, plots);
                }

                // The last crop cycles of the main plots are captured before any write;
                // CropCycleStartDateComputer.Execute applies them further down, after the plots
                // are stored.
                plotLastCropCycleId = CropCycleStartDateComputer.ExecuteOnDependant(mapObjectFarmPlots.Select(item => item.Plot.PlotCrop.MainPlotId), session.Connection, this.Br);

                // Lorsqu'il s'agit d'une création, on regénère les spécifications pour qu'elles soient en phase avec les spécifications client
                if (SyncType == SyncTypes.CreateOnly || SyncType == SyncTypes.AddOnly || SyncType == SyncTypes.EditMode)
                {
                    new AddSpecifications(session.Connection, this.Br)
                        .CompleteWithFarmSpecifications(mapObjectFarmPlots.Select(item => item.Plot).ToList(), Changes);
                }

                // PlotDalAdder shares the session's connection and Br and is disposed right after
                // it writes the pairs.
                using (PlotDalAdder plotDalAdder = new PlotDalAdder(session.Connection as Progiciel.Data.Connect, this.Br))
                {
                    plotDalAdder.Execute(mapObjectFarmPlots, SheetId, ConvMode);
                }

                if (this.Br.IsSuccess && this.GeneratePlantedGrapes)
                {
                    var listPlantedGrapeMapObjectIds = PlotDalService.AddPlantedGrapes(mapObjectFarmPlots, (Progiciel.Data.Connect)session.Connection, this.Br);

                    if (this.Changes != null)
                    {
                        foreach (var item in listPlantedGrapeMapObjectIds)
                        {
                            // Each returned planted grape flags its plot; several grapes of one
                            // plot set the same flag again.
                            this.Changes.Get(item.PlantedGrape.PlotId).PlantedGrapesChanged = true;
                        }
                    }
                }

                if (this.Br.IsSuccess && SyncType == SyncTypes.CreateOnly)
                {
                    UpdateMainPlotAttachmentKinds(plots, session.Connection, this.Br);
                }

                if (this.Br.IsSuccess)
                {
                    PlotDalService.InvalidateEconomic(plots.Select(item => item.Id), session.Connection as Progiciel.Data.Connect, Br);
                }

                if (this.Br.IsSuccess)
                {
                    this.Br.Merge(PlotDalService.SavePlotCharacteristics(plots, session.Connection as Progiciel.Data.Connect));
                }

                // These lines run whatever the state of Br. A fresh PlotChanges gathers only the
                // crop cycle changes, and those ids get a new modification date before the set is
                // merged into Changes.
                changes = new PlotChanges();
                CropCycleStartDateComputer.Execute(plotLastCropCycleId, changes, session.Connection, this.Br);
                PlotDalService.UpdateLastModificationUTCDate(changes.Select(item => item.Id), session.Connection, this.Br);

                if (Changes != null)
                {
                    Changes.Merge(changes);
                }

                if (this.Br.IsSuccess)
                {
                    AddPlotSources(plots, session.Connection as Progiciel.Data.Connect, this.Br);
                }

                if (this.Br.IsSuccess)
                {
                    // This is the only Complete for the whole batch; a failure in any step above
                    // leaves the session uncompleted.
                    session.Complete();
                }
            }
        }

        private static void AddPlotSources(IReadOnlyCollection<Common.Parcels.Plot.Plot> plots, ConnectBase connect, BusinessResult br)
        {
            // Only plots whose description carries a SourceId produce a PlotSource; the adder runs
            // even when the list is empty.
            var plotSources = plots.Where(item => item.PlotDescription.SourceId.HasValue)
                .Select(item => new PlotSource { PlotId = item.Id, SourceId = item.PlotDescription.SourceId.Value })
                .ToList();

            new PlotSourceAdder
            {
                Connect = connect,
                BR = br,
                PlotSources = plotSources,
            }.Execute();
        }

        /// <summary>
        /// La dpouille n'a plus d'objectcartographique, il faut la refaire.
        /// </summary>
        /// <param name="secMissingMapObjects"></param>
        private static void DuplicateMainPlotMapObject(IList<Common.Parcels.Plot.Plot> secMissingMapObjects, Lanlavik.Progiciel.Data.Connect connect, BusinessResult br)
        {
            if (secMissingMapObjects.Count == 0)
            {
                return;
            }

            // The business kind id is taken from the first plot only, so the list must hold plots
            // of a single kind; Execute calls this method once per kind.
            Guid objBusinessKindIdDpouille = MapObjectDalService.GetObjectBusinessKindId(PlotDalService.PVPlotKindToObjetKind((Common.Parcels.Plot.PVPlotKinds)secMissingMapObjects.First().PlotCrop.PVPlotKindId), SheetBusinessKindKind.Link, connect, br);

            // Main plot ids are made distinct before their map object ids are fetched, and the
            // results are indexed by plot id.
            Dictionary<Guid, PlotIdMapObjectId> mainPlotIds = PlotDalService
                .GetMapObjectsIds(secMissingMapObjects.Select(item => item.PlotCrop.MainPlotId).Distinct().ToList(), connect, br)
                .ToDictionary(item => item.PlotId);

            // Each pair is (main plot's map object id, the plot's own map object id). The indexer
            // throws KeyNotFoundException if no map object id was returned for a main plot.
            List<Tuple<Guid, Guid>> sourceParentsAndSourceIdList = secMissingMapObjects.Select(item =>
                Tuple.Create(mainPlotIds[item.PlotCrop.MainPlotId].MapObjectId, item.MapObjectId)
            ).ToList();

            new MapObjectDalService().Duplicate(sourceParentsAndSourceIdList, null, objBusinessKindIdDpouille, connect, br);
        }

        /// <summary>
        /// Selects plots of the given kind whose non-empty MapObjectId is absent from the supplied
        /// index; the sequence is lazy and the caller materialises it.
        /// </summary>
        private static IEnumerable<Common.Parcels.Plot.Plot> GetMainPlotMapObjectToDuplicate(IEnumerable<Common.Parcels.Plot.Plot> plots, Dictionary<Guid, PVMapObject> mapObjectsIndex, Common.Parcels.Plot.PVPlotKinds plotKind)
        {
            return plots.Where(p => p.PlotCrop.PVPlotKindId == (int)plotKind && p.MapObjectId != Guid.Empty && !mapObjectsIndex.ContainsKey(p.MapObjectId));
        }

        /// <summary>
        /// Les plots "filles" rendent les parcelles couvertes (= 3), la parcelle "mre" est donc "libre" (= 1). Diffrents process ont un pb de ce ct, on met  jour ici
        /// pour les nouvelles parcelles cres.
        /// </summary>
        /// <param name="plots"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        private static void UpdateMainPlotAttachmentKinds(IReadOnlyCollection<Common.Parcels.Plot.Plot> plots, ConnectBase connect, BusinessResult businessResult)
        {
            // Liste des parcelles mre dont il faut mettre  jour le champ AttachmentKindId
            HashSet<Guid> ids = new HashSet<Guid>(plots
                .Where(p => p.PlotCrop.PVPlotKindId != (int)PVPlotKinds.Plot && p.PlotCrop.PVPlotKindId != (int)PVPlotKinds.GroupTract)
                .Select(p => p.PlotCrop.MainPlotId));

            // A null businessResult is replaced with a local instance so the session has a result
            // to report into; the caller never sees it.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (DataAccessSession<SqlDataExceptionHandlerPlot> session = new DataAccessSession<SqlDataExceptionHandlerPlot>(connect, businessResult))
            {
                // The AttachmentKindId <> condition skips main plots that are already Free, so
                // they are not rewritten.
                const string query = @"  
UPDATE PV.Plot SET
    AttachmentKindId = @AttachmentKindId
WHERE Id = @Id
AND AttachmentKindId <> @AttachmentKindId
AND DomainId = @DomainId;";

                // The HashSet yields each main plot once: two Dpouille plots under the same main
                // plot M cause a single update of M.
                foreach (Guid id in ids)
                {
                    using (DataAccessCommand command = session.CreateSqlCommand(query))
                    {
                        command.ClearParams();
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@Id", id);
                        command.SetParam("@AttachmentKindId", (int)PlotAttachmentKinds.Free);
                        SyncSqlQueryService.UseContextInQuery(PlotDalService.SyncConcept, command);
                        command.ExecuteNonQuery();
                    }
                }

                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
    }
}
