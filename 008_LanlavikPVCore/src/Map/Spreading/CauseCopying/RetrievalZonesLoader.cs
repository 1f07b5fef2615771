/*
 * Builds, for a filter, the geometries of plots and spreading units and a buffered zone around
 * each farm group they belong to. Load copies the filter and pages in plots and spreading units
 * from the services together with their map objects. It turns each into a RetrievalZone parsed
 * from WKB and assigns each zone the farm group of its farm. Finally it unions and buffers the
 * zones of every farm group into ExtendedRetrievalZones. Both loaders and the buffering step
 * report progress through Wait dialogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Topology;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Spreading.CauseCopying
{
    public class RetrievalZonesLoader
    {
        public List<RetrievalZone> RetrievalZones { get; private set; }
        public List<ExtendedRetrievalZone> ExtendedRetrievalZones { get; private set; }

        public RetrievalZonesLoader()
        {
            RetrievalZones = new List<RetrievalZone>();
            ExtendedRetrievalZones = new List<ExtendedRetrievalZone>();
        }

        public void Load(DefaultFilterSettings filter, Dictionary<Guid, LookupFarm> farms, double distance)
        {
            // The loaders receive this copy rather than the caller's instance.
            filter = filter.Clone();
            List<PlotMapObject> plots = LoadPlots(filter);
            List<SpreadingUnitMapObject> spreadingUnits = LoadSpreadingUnits(filter);
            MakeRetrievalZonesFromPlot(plots);
            MakeRetrievalZonesFromSpreadingUnit(spreadingUnits);
            HashSet<Guid> farmGroupIds = new HashSet<Guid>();
            foreach (RetrievalZone retrievalZone in RetrievalZones)
            {
                // Every zone needs a FarmId with an entry in farms: a null FarmId or a missing key
                // throws here.
                retrievalZone.FarmGroupId = farms[retrievalZone.FarmId.Value].FarmGroupId;
                farmGroupIds.Add(retrievalZone.FarmGroupId.Value);
            }
            // The set holds each farm group once, so each group is buffered once however many
            // zones it has.
            MakeExtendedSpreadingTargets(distance, farmGroupIds);
        }

        private void MakeExtendedSpreadingTargets(double distance, HashSet<Guid> farmGroupIds)
        {
            List<ExtendedRetrievalZone> extendedSpreadingTargets = new List<ExtendedRetrievalZone>();
            
            String message = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CauseCopyComputing");
            using (Wait wait = new Wait(farmGroupIds.Count, message, true))
            {
                foreach (Guid farmGroupId in farmGroupIds)
                {
                    // The spatial reference of the first zone is used for every group; First
                    // cannot fail here because the loop only runs when at least one zone supplied
                    // a farm group.
                    MultiGeometry farmGroupGeometry = new MultiGeometry(RetrievalZones.First().Geo.SrsId);
                    farmGroupGeometry.Geometries.AddRange(RetrievalZones
                                                              .Where(su => (su.FarmGroupId == farmGroupId))
                                                              .SelectMany(it => it.Geo.AsCollectionables()));
                    // Merging overlapping zones before buffering yields one outline per farm group
                    // instead of overlapping buffers per zone.
                    GeometryBase geo = farmGroupGeometry.GeosUnaryUnion();
                    // The buffer uses round caps and joins with 16 segments per quarter circle, so
                    // the zone grows by distance in every direction with smooth corners.
                    extendedSpreadingTargets.Add(new ExtendedRetrievalZone()
                    {
                        Geo = geo.BufferWithStyle(distance, 16, GeosBufCapStyles.Round, GeosBufJoinStyles.Round, 1),
                        FarmGroupId = farmGroupId
                    });
                    wait.Position++;
                }
            }
            // The property is replaced, not appended to, so it holds only the groups from the
            // latest Load.
            ExtendedRetrievalZones = extendedSpreadingTargets;
        }

        private void MakeRetrievalZonesFromSpreadingUnit(List<SpreadingUnitMapObject> spreadingUnits)
        {
            foreach (SpreadingUnitMapObject item in spreadingUnits)
            {
                // Spreading units and plots become the same RetrievalZone shape; the geometry is
                // parsed from the map object's WKB in its own spatial reference.
                RetrievalZones.Add(new RetrievalZone()
                {
                    Id = item.SpreadingUnit.Id,
                    FarmId = item.SpreadingUnit.FarmId,
                    Geo = GeometryBase.FromWKB(item.MapObject.Wkb, item.MapObject.SrsId),
                });
            }
        }

        private void MakeRetrievalZonesFromPlot(List<PlotMapObject> plots)
        {
            foreach (PlotMapObject item in plots)
            {
                RetrievalZones.Add(new RetrievalZone()
                {
                    Id = item.Plot.Id,
                    FarmId = item.Plot.PlotDescription.FarmId,
                    Geo = GeometryBase.FromWKB(item.MapObject.Wkb, item.MapObject.SrsId),
                });
            }
        }

        private static List<SpreadingUnitMapObject> LoadSpreadingUnits(DefaultFilterSettings defaultFilter)
        {
            BusinessResult res = new BusinessResult();
            SpreadingUnitFilter spreadingUnitfilter = new SpreadingUnitFilter()
            {
                DefaultFilterSettings = defaultFilter,
            };
            // The total is counted with RespectThreshold off, only to size the list and the
            // progress range; pages are then fetched with it on.
            spreadingUnitfilter.RespectThreshold = false;
            BusinessResult<int> countResult = ServiceProviderHelper<IInputSpreadingUnitService>.Instance.Count(spreadingUnitfilter);
            res.Merge(countResult);
            List<SpreadingUnitMapObject> spreadingUnits = new List<SpreadingUnitMapObject>();
            spreadingUnitfilter.RespectThreshold = true;
            // Guid.Empty as LastLoadedId starts paging from the beginning.
            spreadingUnitfilter.LastLoadedId = Guid.Empty;
            spreadingUnits.Capacity = countResult.Value;
            String message = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CauseCopyLoading");
            using (Wait wait = new Wait(countResult.Value, message, true))
            {
                while (true)
                {
                    BusinessResult<SpreadingUnitCollection> loadResult = ServiceProviderHelper<IInputSpreadingUnitService>.Instance.Load(spreadingUnitfilter);
                    res.Merge(loadResult);
                    // An empty page is the only exit from the loop.
                    if (loadResult.Value.Count == 0)
                        break;

                    // One lookup per page fetches the map objects of all its units; a unit whose
                    // MapObjectId is absent from the result throws KeyNotFoundException.
                    BusinessResult<Dictionary<Guid, Lanlavik.PV.Common.Map.PVMapObject>> pvMapObjectDicResult = ServiceProviderHelper<Core.Map.IMapService>.Instance.LoadDicMapObjects(loadResult.Value.Select(it => it.MapObjectId).ToList());
                    foreach (SpreadingUnit su in loadResult.Value)
                    {
                        spreadingUnits.Add(new SpreadingUnitMapObject()
                        {
                            SpreadingUnit = su,
                            MapObject = pvMapObjectDicResult.Value[su.MapObjectId]
                        });
                    }
                    // Keyset paging: the next request starts after the id of the last unit loaded.
                    spreadingUnitfilter.LastLoadedId = spreadingUnits[spreadingUnits.Count - 1].SpreadingUnit.Id;
                    // Clamped to the count because more items may arrive than were counted; e.g.
                    // if 260 units arrive in pages of 100 against a count of 250, positions go
                    // 100, 200, 250.
                    wait.Position = Lanlavik.Math.Min(spreadingUnits.Count, countResult.Value);
                }
            }
            return spreadingUnits;
        }

        private static List<PlotMapObject> LoadPlots(DefaultFilterSettings defaultFilter)
        {
            BusinessResult res = new BusinessResult();
            PlotInfoLevels loadedInfo = PlotInfoLevels.IdAndLabel;
            // Only plots that have a geometry and whose PlotFilterSettings has IsMainPlotVisible
            // set to 1 are counted and loaded, and only ids and labels are requested.
            PlotFilter plotFilter = new PlotFilter()
            {
                DefaultFilterSettings = defaultFilter,
                PlotFilterSettings = new PlotFilterSettings()
                {
                    IsMainPlotVisible = 1
                }
            };
            plotFilter.RespectThreshold = false;
            plotFilter.OnlyWithGeometry = true;
            BusinessResult<int> countResult = ServiceProviderHelper<IInputPlotService>.Instance.Count(plotFilter);
            res.Merge(countResult);
            List<PlotMapObject> plots = new List<PlotMapObject>();
            plotFilter.RespectThreshold = true;
            plotFilter.LastLoadedId = Guid.Empty;
            plots.Capacity = countResult.Value;
            String message = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CauseCopyLoading");
            using (Wait wait = new Wait(countResult.Value, message, true))
            {
                while (true)
                {
                    BusinessResult<List<Common.Parcels.Plot.Plot>> loadResult = ServiceProviderHelper<IInputPlotService>.Instance.Load(plotFilter, loadedInfo);
                    res.Merge(loadResult);
                    if (loadResult.Value.Count == 0)
                        break;

                    BusinessResult<Dictionary<Guid, Lanlavik.PV.Common.Map.PVMapObject>> pvMapObjectDicResult = ServiceProviderHelper<Core.Map.IMapService>.Instance.LoadDicMapObjects(loadResult.Value.Select(it => it.MapObjectId).ToList());
                    foreach (Lanlavik.PV.Common.Parcels.Plot.Plot plot in loadResult.Value)
                    {
                        plots.Add(new PlotMapObject(plot, pvMapObjectDicResult.Value[plot.MapObjectId]));
                    }
                    // Same paging as for spreading units: continue after the last plot id and
                    // clamp progress to the count.
                    plotFilter.LastLoadedId = plots[plots.Count - 1].Plot.Id;
                    wait.Position = Lanlavik.Math.Min(plots.Count, countResult.Value);
                }
            }
            return plots;
        }
    }
}
