/*
 * Keeps a plot's planted grapes (vines) in step with a change to the plot. It decides what to do
 * by comparing the plot's stored state, read once through ReadPlotInfo, with the incoming plot and
 * map object. Depending on the result, Execute creates a default vine, deletes the vines'
 * geometries, splits the new plot polygon among the vines, or reshapes a single vine whose
 * geometry matched the plot. New map objects come from CreateMapObject, which caches the planting
 * sheet id and the object business kind id in fields. Connect and Br must be set before Execute,
 * because every data access call shares them and reports errors into Br.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Geometries.Operations;
using Lanlavik.IC.Core.Operations.BoundingBoxes;
using Lanlavik.IC.Core.Representation;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class PlantedGrapesUpdater
    {
        /// <summary>
        /// Lazily loaded cache. Guid.Empty means the value has not been read, so the query runs
        /// again for as long as it stays empty.
        /// </summary>
        private Guid _plantedGrapeObkId;
        /// <summary>
        /// Cached in the same way as _plantedGrapeObkId and filled by GetSheetId.
        /// </summary>
        private Guid _plantingSheetId;
        public Progiciel.Data.Connect Connect { get; set; }
        public BusinessResult Br { get; set; }
        /// <summary>
        /// Optional. When set, AttachementKindChanged marks PlantedGrapesChanged on the plot's
        /// entry.
        /// </summary>
        public PlotChanges Changes { get; set; }
        /// <summary>
        /// The plot as currently stored: its map object, attachment kind, geometry and vine count.
        /// </summary>
        private class PlotInfo
        {
            public Guid MapObjectId { get; set; }
            public AttachmentKind AttachementKind { get; set; }
            public byte[] Wkb { get; set; }
            public string SrsId { get; set; }
            public int PlantedGrapesCount { get; set; }
        }

        /// <summary>
        /// The checks run in order and the first match wins. A stored attachment kind other than
        /// Rignola always creates a vine, even if the map object also changed. Otherwise, a trace
        /// that was removed (stored id set, new id empty) or added (stored id empty, new id set) is
        /// handled. When both ids are set, only a non-null mapObject triggers a geometry update;
        /// when both are empty, nothing happens.
        /// </summary>
        public void Execute(Common.Parcels.Plot.Plot plot, PVMapObject mapObject)
        {
            var info = ReadPlotInfo(plot.Id);
            if (info.AttachementKind != AttachmentKind.Rignola)
            {
                AttachementKindChanged(plot, mapObject, info);
                return;
            }

            if (info.MapObjectId != Guid.Empty && plot.MapObjectId == Guid.Empty)
            {
                TraceDissociated(plot);
                return;
            }
            if (info.MapObjectId == Guid.Empty && plot.MapObjectId != Guid.Empty)
            {
                TraceAssociated(plot, mapObject);
                return;
            }

            if (mapObject != null)
            {
                GeometryModified(plot, mapObject, info);
            }
        }

        /// <summary>
        /// Reshapes a vine only when the plot has exactly one vine and that vine's WKB is
        /// byte-for-byte equal to the geometry loaded for plot.MapObjectId. A vine drawn
        /// differently from the plot is left alone.
        /// </summary>
        private void GeometryModified(Common.Parcels.Plot.Plot plot, PVMapObject mapObject, PlotInfo info)
        {
            if (info.PlantedGrapesCount != 1)
            {
                return;
            }
            var filter = new PlantedGrapeFilter();
            filter.PlotIds = new HashSet<Guid>(plot.Id.Yield());

            var tuples = new List<PlantedGrapeMapObject>();

            var oldmapObject = MapObjectDalService.LoadMapObject(plot.MapObjectId, Connect, Br);

            var dal = new PlantedGrapeDalService
            {
                Connect = this.Connect,
                Br = this.Br
            };
            dal.LoadNoSync(filter, tuples);
            if (tuples.Count == 1 && oldmapObject.Wkb.SequenceEqual(tuples[0].MapObject.Wkb))
            {
                var geo = GeometryBase.FromWKB(mapObject.Wkb, mapObject.SrsId);
                tuples[0].MapObject.Wkb = mapObject.Wkb;

                // Conversion 1 and no surface update are the fallback when the planned-plot unit
                // setting cannot be read.
                var conversion = 1m;
                var planSurfaceIsEqualSurface = false;
                var pksUnitResult = SettingsManager.GetPlotKindSurfaceUnitSettings(PlotKindSurfaceUnitType.PlannedPlot, Connect);
                if (pksUnitResult.IsSuccess && pksUnitResult.Value != null)
                {
                    conversion = GetPlotSurfaceConversion(pksUnitResult.Value);
                    // The match test uses the vine's area before it is overwritten two lines
                    // below; moving it after that line would compare against the new shape.
                    // Example: conversion 10000 and an old area of 25000 give 2.5, which matches a
                    // surface of 2.50 at two decimals.
                    planSurfaceIsEqualSurface = IsPlanSurfaceEqualSurface(tuples[0].PlantedGrape.Surface, (decimal)tuples[0].MapObject.Area / conversion, pksUnitResult.Value);
                }
                tuples[0].MapObject.Area = geo.Area();

                if (planSurfaceIsEqualSurface)
                {
                    // Continuing the example, a new area of 30000 sets the surface to 3. A surface
                    // that did not match the old area is kept as it is.
                    tuples[0].PlantedGrape.Surface = (decimal)tuples[0].MapObject.Area / conversion;
                }


                dal.Update(tuples);
            }
        }

        /// <summary>
        /// Compares both values after rounding them to the unit's decimal count. Math.Round uses
        /// banker's rounding by default, so at two decimals 2.345 becomes 2.34 and 2.355 becomes
        /// 2.36.
        /// </summary>
        private static bool IsPlanSurfaceEqualSurface(decimal surface, decimal planSurface, PlotKindSurfaceUnit pksUnit)
        {
            return Math.Round(surface, pksUnit.DecimalNumber) ==
                   Math.Round(planSurface, pksUnit.DecimalNumber);

        }

        /// <summary>
        /// Returns the Conversion of the unit named in the setting. It returns 1 when loading
        /// failed, the list is empty, or Br already held an earlier failure, because the check
        /// reads the merged Br. A non-empty list that lacks that id makes First throw.
        /// </summary>
        private decimal GetPlotSurfaceConversion(PlotKindSurfaceUnit pksUnit)
        {
            var conversion = 1m;
            var filter = new LookupUnitFilter()
            {
                LoadingLevel = LoadingLevel.Full,
                IdsToLoad = new HashSet<Guid> { pksUnit.UnitId }
            };

            var list = new LoadListService().LoadUnits(filter, this.Connect, out var br);
            this.Br.Merge(br);
            if (this.Br.IsSuccess && !list.IsNullOrEmpty())
            {
                conversion = list.First(item => item.Id == pksUnit.UnitId).Conversion;
            }

            return conversion;
        }

        /// <summary>
        /// Gives the plot's vines a geometry when the plot first gets a trace. The map object must
        /// be a Polygon, or the cast throws.
        /// </summary>
        private void TraceAssociated(Common.Parcels.Plot.Plot plot, PVMapObject mapObject)
        {
            var plotGeo = (Polygon)GeometryBase.FromWKB(mapObject.Wkb, mapObject.SrsId);
            var filter = new PlantedGrapeFilter();
            filter.PlotIds = new HashSet<Guid>(plot.Id.Yield());
            var list = new List<Common.Parcels.Plot.PlantedGrape>();
            var dal = new PlantedGrapeDalService
            {
                Connect = this.Connect,
                Br = this.Br
            };
            dal.LoadNoSync(filter, list);

            var mapObjects = new List<PVMapObject>();

            if (list.Count == 0)
            {
                return;
            }

            // With several vines, the plot polygon is cut into pieces in proportion to each vine's
            // surface.
            if (list.Count == 1)
            {
                mapObjects.Add(this.CreateMapObject(plotGeo));
            }
            else
            {
                // Example: surfaces 1 and 3 on a plot of area 800 request pieces of 200 and 600.
                var totalArea = (double)list.Sum(item => item.Surface);
                var relativeAreas = list.Select(item => (double)item.Surface / totalArea * plotGeo.Area()).ToList();
                // The last target is set to Double.MaxValue instead of its computed share, so the
                // final requested area is unbounded.
                relativeAreas[relativeAreas.Count - 1] = Double.MaxValue;
                var autoSplitter = new PolygonAutoSplitter()
                {
                    Tolerance = 0.001
                };
                var result = autoSplitter.Execute(plotGeo, relativeAreas);
                mapObjects.AddRange(result.Geometries.Select(item => this.CreateMapObject(item)));
            }

            // Vine i gets geometry i, so the split result is paired with the vines in load order
            // and must hold at least one geometry per vine.
            for (var i = 0; i < list.Count; i++)
            {
                list[i].MapObjectId = mapObjects[i].Id;
            }

            var mapObjDal = new MapObjectDalService();
            // The map objects are added before the vines are updated to point at them.
            mapObjDal.AddMapObjects(this.GetSheetId(), mapObjects, this.Connect, this.Br);
            dal.Update(list);
        }

        /// <summary>
        /// Runs when the plot's trace is removed: it collects the map object ids of all of the
        /// plot's vines and deletes those geometries.
        /// </summary>
        private void TraceDissociated(Common.Parcels.Plot.Plot plot)
        {
            var filter = new PlantedGrapeFilter();
            filter.PlotIds = new HashSet<Guid>(plot.Id.Yield());
            var dalContext = new PlantedGrapeDalService
            {
                Connect = this.Connect,
                Br = this.Br
            };
            var mapObjectIds = dalContext.GetMapObjectsIds(filter);
            dalContext.DeleteGeometries(mapObjectIds);
        }

        /// <summary>
        /// Adds one vine with default values from PlantedGrapeRule. Its geometry is a copy of the
        /// incoming map object if one is given, otherwise a copy of the plot's stored geometry if
        /// the plot has one, otherwise nothing. The copy gets a new Id, so the vine does not share
        /// the plot's map object.
        /// </summary>
        private void AttachementKindChanged(Common.Parcels.Plot.Plot plot, PVMapObject mapObject, PlotInfo info)
        {
            var tuple = new PlantedGrapeMapObject();
            tuple.PlantedGrape = new Common.Parcels.Plot.PlantedGrape();
            PlantedGrapeRule.InitializeDefaultValues(tuple.PlantedGrape, plot);

            if (mapObject != null)
            {
                tuple.MapObject = this.CreateMapObject(mapObject.Wkb, mapObject.SrsId);
                tuple.PlantedGrape.MapObjectId = tuple.MapObject.Id;
            }
            else if (info.MapObjectId != Guid.Empty)
            {
                tuple.MapObject = this.CreateMapObject(info.Wkb, info.SrsId);
                tuple.PlantedGrape.MapObjectId = tuple.MapObject.Id;
            }

            var plantedDal = new PlantedGrapeDalService()
            { Connect = this.Connect, Br = this.Br };
            plantedDal.Add(new List<PlantedGrapeMapObject>() { tuple });
            if (this.Changes != null)
            {
                this.Changes.Get(plot.Id).PlantedGrapesChanged = true;
            }
        }

        /// <summary>
        /// Reads the stored plot in one query and counts its vines in a subquery. Returns null when
        /// no plot row has this id. A null MapObjectId is read as Guid.Empty, which Execute uses to
        /// tell traced plots from untraced ones.
        /// </summary>
        private PlotInfo ReadPlotInfo(Guid id)
        {
            var b = new PlotQueryBuilder();
            b.Fields.Set("PV.Plot.MapObjectId",
                         "PV.Plot.AttachmentKindId",
                         "PV.MapObject.BellatroWKB",
                         "PV_System.SpatialReferenceSystem.SrsId",
                         "(SELECT COUNT(*) FROM PV.PlantedGrape WHERE PV.PlantedGrape.DomainId = PV.Plot.DomainId AND PV.PlantedGrape.PlotId = PV.Plot.Id) AS PlantedGrapesCount");
            b.Ids = new[] { id };
            b.Build();

            using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(this.Connect, this.Br))
            {
                using (var cmd = session.CreateSqlCommand(b.Query))
                {
                    b.CopyParams(cmd.Parameters);
                    using (var rslt = cmd.ExecuteReader())
                    {
                        if (rslt.Read())
                        {
                            var plotInfo = new PlotInfo();
                            plotInfo.MapObjectId = rslt.GetValue("MapObjectId", Guid.Empty);
                            plotInfo.AttachementKind = (AttachmentKind)rslt.GetValue<int>("AttachmentKindId");
                            plotInfo.PlantedGrapesCount = rslt.GetValue<int>("PlantedGrapesCount");
                            plotInfo.Wkb = SqlQueryService.GetSqlBytesFromDataReader(rslt, "BellatroWKB");
                            plotInfo.SrsId = rslt.GetValue("SrsId", string.Empty);

                            if (Br.IsSuccess)
                            {
                                session.Complete();
                            }
                            return plotInfo;
                        }
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the business kind id for ObjectKindEnum.PlantedGrape in the current domain and
        /// caches it for this instance.
        /// </summary>
        private Guid GetObjectBusinessKindId()
        {
            if (_plantedGrapeObkId == Guid.Empty)
            {
                using (var session = new DataAccessSession<SqlDataExceptionHandlerPlot>(Connect, Br))
                {
                    using (var cmd = session.CreateSqlCommand(@"
SELECT Id
FROM PV.ObjectBusinessKind
WHERE DomainId = @DomainId AND ObjectKindId = @ObjectKindId
"))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ObjectKindId", (int)ObjectKindEnum.PlantedGrape));
                        using (var rslt = cmd.ExecuteReader())
                        {
                            rslt.Read();
                            _plantedGrapeObkId = rslt.GetValue<Guid>("Id");
                            if (Br.IsSuccess)
                            {
                                session.Complete();
                            }
                        }
                    }
                }
            }
            return _plantedGrapeObkId;
        }

        private Guid GetSheetId()
        {
            if (_plantingSheetId == Guid.Empty)
            {
                // Loaded for the PlantationSheet concept; later calls reuse the cached id.
                _plantingSheetId = SheetDalService.LoadSheetId(Concept.PlantationSheet, Br);
            }
            return _plantingSheetId;
        }

        /// <summary>
        /// Each call creates a new Id, so the same geometry produces distinct map objects. The
        /// bounding box is always computed in EPSG:3857, whatever the geometry's own SrsId.
        /// </summary>
        private PVMapObject CreateMapObject(GeometryBase geo)
        {
            var mapObject = new PVMapObject();
            mapObject.Id = Guid.NewGuid();
            mapObject.Area = geo.Area();
            mapObject.SheetId = this.GetSheetId();
            mapObject.Wkb = geo.ToWKB();
            mapObject.SrsId = geo.SrsId;
            mapObject.ObjectBusinessKindId = GetObjectBusinessKindId();
            // The TransformationCache is disposed as soon as the bounding box is computed.
            using (var transCache = new TransformationCache())
            {
                var srsBndComputer = new GeoBoundingSrsComputer(transCache, "EPSG:3857");
                mapObject.Bounding = srsBndComputer.Compute(geo, null);
            }

            return mapObject;
        }

        /// <summary>
        /// Parses the WKB in the given reference system and delegates to the geometry overload.
        /// </summary>
        private PVMapObject CreateMapObject(byte[] wkb, string srsid)
        {
            var geo = GeometryBase.FromWKB(wkb, srsid);
            return CreateMapObject(geo);
        }
    }
}
