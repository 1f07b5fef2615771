using System;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Plot
{
    /// <summary>
    /// Base for planted grape legends: every group is drawn as a polygon, and the surface comes
    /// from SurfaceForLegend unless a subclass overrides it.
    /// </summary>
    public abstract class PlantedGrapeLegendMaker : LegendMaker<PlantedGrapeView>
    {
        #region Protected

        protected abstract override Guid GetAspectId(PlantedGrapeView inputItem);

        protected abstract override string GetLabel(PlantedGrapeView inputItem);

        /// <summary>
        ///     Fournit la géométrie de la PlantedGrape
        /// </summary>
        /// <param name="inputItem">Objet PlantedGrapeView</param>
        protected override GeometryType GetGeometryType(PlantedGrapeView inputItem)
        {
            return GeometryType.Polygon;
        }

        /// <summary>
        ///     Fournit la surface associée à l'objet dont on veut récupérer la légende
        /// </summary>
        /// <param name="inputItem">Objet PlantedGrapeView</param>
        /// <returns>Surface associée à l'objet</returns>
        protected override decimal GetSurface(PlantedGrapeView inputItem)
        {
            // GrassingKindPlantedGrapeLegendMaker overrides this to use the grassed surface
            // instead.
            return inputItem.SurfaceForLegend;
        }
        #endregion
    }
}
