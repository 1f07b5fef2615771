/*
 * Connects a WFS source to a virtual sheet of the map engine and passes each stage of a load to
 * one VirtualSheetSourceContent. Opening resets the content for the sheet. Downloaded features are
 * reprojected, then cleaned. Stored features become map objects of that sheet.
 */
using Lanlavik.IC.Common;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.VirtualSheets;
using Lanlavik.IC.Core.Web.Wfs;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Map.Representation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lanlavik.PV.Core.Map.Loading
{
    public class WfsSheetSource : WfsSource, IVirtualSheetSource
    {
        public VirtualSheetSourceContent Content { get; private set; }

        public WfsSheetSource(PVMapEngine engine, IAspectProvider aspects, IImageProvider images, IEnumerable<ObjectBusinessKind> obks, ConnectionString cs) : base(cs)
        {
            Content = new VirtualSheetSourceContent(engine, aspects, images, obks);
        }

        public override Task<bool> OpenAsync(MapEngine engine, Guid idSheet)
        {
            // Reset runs before the base open, so SheetId and SrsId belong to the sheet being
            // opened.
            Content.Reset(idSheet);
            return base.OpenAsync(engine, idSheet);
        }

        protected override void Downloaded(List<Feature> features)
        {
            // Transform comes first, so Cleanup's snap tolerance applies to coordinates in the map
            // SRS.
            Content.Transform(features);
            VirtualSheetSourceContent.Cleanup(features);
        }

        protected override void Store(List<Feature> features, IDictionary<string, Guid> mappedGmlIds)
        {
            Content.Store(features, mappedGmlIds);
        }
    }
}
