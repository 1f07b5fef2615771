/*
 * Builds the NDVI map legend from the colour and label pairs that MapHelper.GetSentinelLegendItems
 * returns. Each pair becomes one LegendItem with a new surface aspect, which is registered in the
 * shared AspectDataProvider and referenced by its id.
 */
using System.Collections.Generic;
using System.Linq;

using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.IC.Core.Representation;
using Lanlavik.Rights;

using System;
using Lanlavik.PV.Common;


namespace Lanlavik.PV.Core.Map.Representation.Legend
{
    public class NdviLegendMaker
    {
        private readonly AspectDataProvider _aspectDataProvider;
        
        
        public NdviLegendMaker(AspectDataProvider aspectDataProvider)
        {
            _aspectDataProvider = aspectDataProvider;
        }

        /// <summary>
        /// Création de la légende NDVI
        /// </summary>
        /// <returns>Liste des LegendItem</returns>
        internal List<LegendItem> Make()
        {
            // Items keep the order of the source pairs. Each call creates and registers new
            // aspects with fresh Guids, so calling Make twice adds a second set to the provider.
            return MapHelper.GetSentinelLegendItems().Select(item => MakeLegendItem(item)).ToList();
        }

        /// <summary>
        /// Item1 is the swatch colour, used for both fill and outline. Item2 is a resource key that
        /// ApplicationResources turns into the displayed label.
        /// </summary>
        private LegendItem MakeLegendItem(Tuple<System.Drawing.Color, string> it)
        {
            var legendItem = new LegendItem();

            var aspect = new Aspect();
            aspect.Id = Guid.NewGuid();

            aspect.AspectSurface = new AspectSurface();
            aspect.AspectSurface.FillColor = it.Item1;
            // The outline takes the fill colour, so the swatch shows a single uniform colour.
            aspect.AspectSurface.LineColor = aspect.AspectSurface.FillColor;
            aspect.AspectSurface.LineStyle = LineStyle.Solid;
            aspect.AspectSurface.LineWidth = 2;
            aspect.AspectSurface.BrushPattern = new BrushPattern() { Id = BrushPattern.IdNoBrush };

            // The aspect is added to the provider before the MapLegendItem stores its AspectId, so
            // that id refers to an aspect the provider holds.
            _aspectDataProvider.Add(aspect);

            legendItem.MapLegendItem = new MapLegendItem() { AspectId = aspect.Id, ThemeValue = ApplicationResources.Instance.GetString(it.Item2)};

            legendItem.Aspect = aspect;
            legendItem.AspectRightType = RightType.R;

            return legendItem;
        }
    }
}
