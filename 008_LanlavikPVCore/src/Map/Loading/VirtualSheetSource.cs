/*
 * Two sheet sources feed map objects to the engine for a sheet. SigpacSheetSource builds on a
 * downloading base source and sends each downloaded batch through a VirtualSheetSourceContent,
 * which it resets for each newly opened sheet. VirtualSheetSource loads from a MapObjectsLoader
 * instead. OpenAsync picks the sheet's filter and resets a zone recorder, and GetContentAsync must
 * come after it. Each request's view bounds are converted to EPSG:3857, the recorder trims them to
 * the part not yet recorded, that part is loaded on a background task, and the results are stored
 * through the scheduler.
 */
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.VirtualSheets;
using Lanlavik.IC.Core.Web.Wfs;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Common.UIEntityForm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Threading;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Loading;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common;
using Lanlavik.IC.Projections;
using System.Collections.Concurrent;

namespace Lanlavik.PV.Core.Map.Loading
{
    public class ExternalGeometry
    {
        public string GmlId { get; set; }

        /// <summary>
        /// Key/value pairs in a list rather than a dictionary, so the same key can appear more than
        /// once and the order of the properties is kept.
        /// </summary>
        public List<KeyValuePair<string, string>> Properties { get; private set; }

        public ExternalGeometry(string gmlId, List<KeyValuePair<string, string>> properties)
        {
            GmlId = gmlId;
            Properties = properties;
        }
    }

    public class SigpacSheetSource : SigpacSource, IVirtualSheetSource
    {
        private readonly VirtualSheetSourceContent _vssContent;

        public VirtualSheetSourceContent Content
        {
            get { return _vssContent; }
        }

        public SigpacSheetSource(PVMapEngine engine, IAspectProvider aspects, IImageProvider images, IEnumerable<ObjectBusinessKind> obks, ConnectionString cs)
        {
            // The sheet name is read from the connection string entry keyed "SheetName".
            SheetName = cs["SheetName"];
            _vssContent = new VirtualSheetSourceContent(engine, aspects, images, obks);
        }

        public override Task<bool> OpenAsync(MapEngine engine, Guid idSheet)
        {
            // The content is reset with the new sheet id before the base class starts opening, so
            // later batches are tied to this sheet.
            _vssContent.Reset(idSheet);
            return base.OpenAsync(engine, idSheet);
        }

        protected override void Downloaded(List<Feature> features)
        {
            // The batch is transformed first, and only then passed to Cleanup.
            _vssContent.Transform(features);
            VirtualSheetSourceContent.Cleanup(features);
        }

        protected override void Store(List<Feature> features, IDictionary<string, Guid> mappedGmlIds)
        {
            _vssContent.Store(features, mappedGmlIds);
        }


    }

    public class VirtualSheetSource : Lanlavik.IC.Core.VirtualSheets.VirtualSheetSource
    {
        private readonly IAspectProvider _aspects;
        private readonly IImageProvider _images;
        private readonly ZoneRecorderRtree _recorder;
        private readonly MapObjectsLoader _loader;

        public IReadOnlyDictionary<Guid, FilterBase> Filters { get; private set; }

        public PVMapEngine PVMapEngine { get; private set; }

        public MapCategorySheet MapCategorySheet
        {
            get { return _loader.MapCategorySheet; }
        }

        public VirtualSheetSource(PVMapEngine engine, MapObjectsLoader loader, IReadOnlyDictionary<Guid, FilterBase> filters, IAspectProvider aspects, IImageProvider images)
        {
            PVMapEngine = engine;
            _loader = loader;
            this.Filters = filters;
            _aspects = aspects;
            _images = images;
            // The recorder is owned by this instance and keeps the zones already requested;
            // OpenAsync clears it for each new sheet.
            this._recorder = new ZoneRecorderRtree();
        }

        public override Task<bool> OpenAsync(MapEngine engine, Guid idSheet)
        {
            // When the sheet has no entry, filter stays null and the loader runs with no filter;
            // otherwise the loader gets the object returned by Clone, not the one held in Filters.
            this.Filters.TryGetValue(idSheet, out var filter);
            _loader.Filter = filter == null ? null : filter.Clone();
            _recorder.Reset();
            return Task.FromResult(true);
        }

        public override Task GetContentAsync(Request request, SheetUpdater scheduler)
        {
            List<Rectangle2d> subZonesExcluded = null;
            Rectangle2d zone = request.FrustumDevice.Bounding;

            if (request.SrsId != "EPSG:3857")
            {
                // The transformation cache is created for this one conversion and disposed right
                // after.
                using (var cache = new TransformationCache())
                {
                    zone = cache.Get(request.SrsId, "EPSG:3857").Forward(zone);
                }
            }

            // Record can narrow zone and fill subZonesExcluded through ref; when it returns false
            // there is nothing new to load, so a completed task is returned.
            if (!_recorder.Record(ref zone, ref subZonesExcluded))
                return TaskEx.Completed();

            return Task.Factory.StartNew(() =>
            {
                var loaded = this.Load(zone, subZonesExcluded);

                scheduler.Post(() =>
                {
                    // The posted action may run after the engine has been disposed, so storing is
                    // skipped in that case.
                    if (PVMapEngine.Engine.IsDisposed)
                        return;

                    Store(loaded);
                });
            });
        }

        /// <summary>
        /// Charge le contenu d'une zone
        /// </summary>
        private List<PVMapObject> Load(Rectangle2d zone, List<Rectangle2d> subZonesExcluded)
        {
            // The result stays null when the loader yields no objects, and Store then does
            // nothing.
            List<PVMapObject> loaded = null;
            _loader.ZoneToLoad = new ZoneToLoad
            {
                ZoneNeeded = zone,
                SubZonesExcluded = subZonesExcluded
            };
            // The loader is cleared before Load so that MapObjectsResult holds only objects from
            // this zone.
            _loader.Clear();
            _loader.Load();
            if (_loader.MapObjectsResult.Any())
                loaded = _loader.MapObjectsResult.ToList();

            return loaded;
        }

        private void Store(List<PVMapObject> loaded)
        {
            if (loaded == null)
                return;
            // The objects are added under the sheet id of the loader's category sheet, using the
            // aspect and image providers given to the constructor.
            this.PVMapEngine.LoadGeometries(this.MapCategorySheet.SheetId, _aspects, _images, loaded);
        }
    }
}
