/*
 * Supplies the legend parts common to every plot kind: each plot is drawn as a polygon and
 * measured by its recorded surface, while subclasses supply only the aspect id and label. It also
 * exposes unit settings and the decimal count configured for plot surfaces.
 */
using System;
using System.Globalization;
using System.Linq;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Settings;

namespace Lanlavik.PV.Core.Map.Representation.Legend.Field
{
    public abstract class PlotLegendMaker : LegendMaker<PlotView>
    {
        #region Public

        public static UnitSettings UnitSettings
        {
            get
            {
                return SettingsManager.GetSettings<UnitSettings>();
            }
        }

        /// <summary>
        /// Fournit le nombre de decimale d'un champ parcelle.
        /// </summary>
        public static int DecimalNumber
        {
            get
            {
                int nbDecimals = 0;
                // Picks the first surface-unit entry whose PlotKindId equals the integer parsed
                // from the string value of PlotKindSurfaceUnitType.PlotKind; when none matches,
                // the count stays 0.
                Common.List.Unit.PlotKindSurfaceUnit plotKind = UnitSettings.PlotKindSurfaceUnitCollection.FirstOrDefault(item => item.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.PlotKind), CultureInfo.CurrentCulture));

                if (plotKind != null)
                    nbDecimals = plotKind.DecimalNumber;

                return nbDecimals;
            }
        }

        protected abstract override Guid GetAspectId(PlotView inputItem);

        protected abstract override string GetLabel(PlotView inputItem);

        protected override decimal GetSurface(PlotView inputItem)
        {
            // Surface must have a value, since reading Value on an empty nullable throws
            // InvalidOperationException.
            return inputItem.PlotSurfaces.Surface.Value;
        }

        protected override GeometryType GetGeometryType(PlotView inputItem)
        {
            return GeometryType.Polygon;
        }
        #endregion
    }
}
