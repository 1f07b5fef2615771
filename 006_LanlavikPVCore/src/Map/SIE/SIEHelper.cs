using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;

namespace Lanlavik.PV.Core.Map.SIE
{
    /// <summary>
    /// Contains the rules to deal with SIE elements
    /// </summary>
    public static class SIEHelper
    {
        /// <summary>
        /// Indicates if the given obj bus kind is a polygon.
        /// </summary>
        /// <param name="objectBusinessKind">The obj bus kind to check.</param>
        /// <returns>True if it is alright, otherwise false.</returns>
        public static bool IsPolygon(ObjectBusinessKind objectBusinessKind)
        {
            // Only zones and buildings count as SIE polygons.
            return objectBusinessKind.ObjectKind == ObjectKind.SIEZone ||
                objectBusinessKind.ObjectKind == ObjectKind.SIEBuilding;
        }

        /// <summary>
        /// Indicates if the given obj bus kind is a line.
        /// </summary>
        /// <param name="objectBusinessKind">The obj bus kind to check.</param>
        /// <returns>True if it is alright, otherwise false.</returns>
        public static bool IsLine(ObjectBusinessKind objectBusinessKind)
        {
            // SIEAreaReceivingLine appears twice in this list; removing one copy does not change
            // the result.
            return objectBusinessKind.ObjectKind == ObjectKind.SIELine ||
                objectBusinessKind.ObjectKind == ObjectKind.SIEWaterReceivingLine ||
                objectBusinessKind.ObjectKind == ObjectKind.SIEAreaReceivingLine ||
                objectBusinessKind.ObjectKind == ObjectKind.SIEExportLine ||
                objectBusinessKind.ObjectKind == ObjectKind.SIEDrainageLine ||
                objectBusinessKind.ObjectKind == ObjectKind.SIELineDiffuse ||
                objectBusinessKind.ObjectKind == ObjectKind.SIEDrainageLineDiffuse ||
                objectBusinessKind.ObjectKind == ObjectKind.SIEAreaReceivingLine ||
                objectBusinessKind.ObjectKind == ObjectKind.SIELineImpr ||
                objectBusinessKind.ObjectKind == ObjectKind.SIEDrainageLinePassingSurface;
        }
    }
}
