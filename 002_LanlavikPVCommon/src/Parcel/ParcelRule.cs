using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.Parcel
{
    public static class ParcelRule
    {
        /// <summary>
        /// Defaults to showing every decimal place, trailing zeros included.
        /// </summary>
        public static string SurfaceFormat(UnitSettings unitSettings, PlotKindSurfaceUnitType plotKindSurfaceUnitType)
        {
            return SurfaceFormat(unitSettings, plotKindSurfaceUnitType, true);
        }

        /// <summary>
        /// Builds a .NET custom numeric format from the DecimalNumber of the given plot kind's
        /// unit. With 3 decimals it gives "#,###,##0.000" when allDecimals is true, and
        /// "#,###,##0.###" otherwise, which drops trailing zeros. It returns an empty string when
        /// no unit is configured, and First throws if the kind is absent.
        /// </summary>
        public static string SurfaceFormat(this UnitSettings unitSettings, PlotKindSurfaceUnitType plotKindSurfaceUnitType, bool allDecimals)
        {
            string retour = string.Empty;
            ParameterHelper.CheckNullParameter(plotKindSurfaceUnitType, "plotKindSurfaceUnitType");
            var plouKindseUnits = unitSettings.PlotKindSurfaceUnitCollection;
            if (plouKindseUnits.Count > 0)
            {
                int decimalNumber = (plouKindseUnits.First(item => item.PlotKindId == (int)plotKindSurfaceUnitType)).DecimalNumber;
                retour = "#,###,##0";
                string formatDecimal;
                if (allDecimals)
                {
                    formatDecimal = "0";
                }
                else
                {
                    formatDecimal = "#";
                }

                // The decimal point is added only before the first decimal digit, so 0 decimals
                // leaves the integer-only format.
                for (int i = 0; i < decimalNumber; i++)
                {
                    if (i == 0)
                    {
                        retour = retour + "." + formatDecimal;
                    }
                    else
                    {
                        retour = retour + formatDecimal;
                    }
                }
            }
            return retour;
        }

        /// <summary>
        /// Unlike SurfaceFormat, this returns null instead of throwing when the settings are null,
        /// the collection is empty or the kind is unknown.
        /// </summary>
        public static PlotKindSurfaceUnit GetPlotKindSurfaceUnit(UnitSettings unitSettings, PlotKindSurfaceUnitType kind)
        {
            if (unitSettings == null || unitSettings.PlotKindSurfaceUnitCollection.IsNullOrEmpty())
            {
                return null;
            }
            return unitSettings.PlotKindSurfaceUnitCollection.FirstOrDefault(item => item.PlotKindId == (int)kind);
        }

    }
}
