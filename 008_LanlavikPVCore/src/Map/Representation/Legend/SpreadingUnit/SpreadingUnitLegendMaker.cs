using System;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;

namespace Lanlavik.PV.Core.Map.Representation.Legend.SpreadingUnit
{
    /// <summary>
    /// Base for spreading unit legends: every group is drawn as a polygon, and the surface comes
    /// from SurfaceForLegend.
    /// </summary>
    public abstract class SpreadingUnitLegendMaker : LegendMaker<SpreadingUnitView>
    {
        #region  Public

        protected abstract override Guid GetAspectId(SpreadingUnitView inputItem);

        protected abstract override string GetLabel(SpreadingUnitView inputItem);

        /// <summary>
        ///     Fournit la géométrie de la SpreadingUnit
        /// </summary>
        /// <param name="inputItem">Objet SpreadingUnitView</param>
        protected override GeometryType GetGeometryType(SpreadingUnitView inputItem)
        {
            return GeometryType.Polygon;
        }

        /// <summary>
        ///     Fournit la surface associée à l'objet dont on veut récupérer la légende
        /// </summary>
        /// <param name="inputItem">Objet SpreadingUnitView</param>
        /// <returns>Surface associée à l'objet</returns>
        protected override decimal GetSurface(SpreadingUnitView inputItem)
        {
            // The group's surface is SurfaceForLegend, not any other surface field of the unit.
            return inputItem.SurfaceForLegend;
        }
        #endregion
    }
}
