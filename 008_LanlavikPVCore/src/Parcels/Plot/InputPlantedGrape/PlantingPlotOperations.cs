/*
 * Accumulates a single flag telling whether planted-grape data must be refreshed after plot edits.
 * Each event method ORs its own condition into RefreshPlantedGrape, so once set the flag stays
 * true until Reset. Attachment-kind changes need a plot with a map object. Geometry edits and
 * trace association need a planting plot. Cut, merge and delete need both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;

namespace Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape
{
    public class PlantingPlotOperations
    {
        public bool RefreshPlantedGrape { get; private set; }

        public void Reset()
        {
            RefreshPlantedGrape = false;
        }

        public void AttachmentKindChanged(IEnumerable<PlotView> plots)
        {
            RefreshPlantedGrape = RefreshPlantedGrape || AnyHaveGeometry(plots);
        }

        public void GeometryModified(IEnumerable<PlotView> plots)
        {
            RefreshPlantedGrape = RefreshPlantedGrape || AnyIsPlanting(plots);
        }

        public void Cutted(IEnumerable<PlotView> plots)
        {
            // && binds before ||, and the two Any tests may match different plots: planting plot A
            // without geometry plus non-planting plot B with geometry still sets the flag.
            RefreshPlantedGrape = RefreshPlantedGrape || AnyIsPlanting(plots) && AnyHaveGeometry(plots);
        }

        public void Merged(IEnumerable<PlotView> plots)
        {
            RefreshPlantedGrape = RefreshPlantedGrape || AnyIsPlanting(plots) && AnyHaveGeometry(plots);
        }

        public void Deleted(IEnumerable<PlotView> plots)
        {
            RefreshPlantedGrape = RefreshPlantedGrape || AnyIsPlanting(plots) && AnyHaveGeometry(plots);
        }

        public void TraceDissociated(IEnumerable<PlotView> plots)
        {
            RefreshPlantedGrape = RefreshPlantedGrape || AnyIsPlanting(plots);
        }

        public void TraceAssociated(IEnumerable<PlotView> plots)
        {
            RefreshPlantedGrape = RefreshPlantedGrape || AnyIsPlanting(plots);
        }

        static bool AnyIsPlanting(IEnumerable<PlotView> plots)
        {
            return plots.Any(item => item.PlotCrop.AttachmentKind == Common.Parcels.Plot.AttachmentKind.Planting);
        }

        static bool AnyHaveGeometry(IEnumerable<PlotView> plots)
        {
            return plots.Any(item => item.MapObjectId != Guid.Empty);
        }
    }
}
