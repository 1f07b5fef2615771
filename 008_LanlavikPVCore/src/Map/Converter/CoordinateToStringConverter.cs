/*
 * Formats a map coordinate as display text for WPF bindings, in one direction only. The latitude
 * and longitude labels are read once from application resources when the converter is built and
 * reused on every call. Convert takes the layout from a ProjSystemType converter parameter, and
 * when the parameter is missing or of another type it uses a default that depends on the value:
 * planar for a Point2d, decimal degrees for a GeographicCoordinate.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Projections;
using System.Diagnostics.CodeAnalysis;
using Lanlavik.PV.Core.Map.SideBar.Create;

namespace Lanlavik.PV.Core.Map.Converter
{
    /// <summary>
    /// Convert a Point2d or a GeographicCoordinate to a string.
    /// </summary>
    public class CoordinateToStringConverter : IValueConverter
    {
        private readonly string _lat;
        private readonly string _lon;

        /// <summary>
        /// Initializes a new instance of the <see cref="CoordinateToStringConverter"/> class.
        /// </summary>
        public CoordinateToStringConverter()
        {
            _lat = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.Lat");
            _lon = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.Lon");
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Organized code.")]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays null unless the parameter is a ProjSystemType, so a string or null parameter
            // falls back to the per-value default below.
            ProjSystemType? type = null;

            if (parameter is ProjSystemType)
            {
                type = (ProjSystemType)parameter;
            }

            if (value is Point2d)
            {
                Point2d point = (Point2d)value;

                switch (type ?? ProjSystemType.Planar)
                {
                    case ProjSystemType.GeographicDecimal:
                        // The Point2d is read as degrees, with Y placed after the latitude label:
                        // X 2.5 and Y 45.25 give '<lat> : 45.25000 - <lon> : 2.50000', always with
                        // five decimals.
                        return string.Format("{0} : {1:0.00000} - {2} : {3:0.00000}", _lat, point.Y, _lon, point.X);
                    case ProjSystemType.GeographicDms:
                        // Both components are converted from degrees to radians before the
                        // coordinate is built, and its parts are then written in sexagesimal form
                        // with the 0 argument.
                        GeographicCoordinate geo = new GeographicCoordinate(Angular.DegToRad(point.X), Angular.DegToRad(point.Y));
                        return _lat + " : " + geo.Latitude.GetSexagesimalRep(0) + " - " + _lon + " : " + geo.Longitude.GetSexagesimalRep(0);
                    case ProjSystemType.Planar:
                        // Thousands separators and two decimals come from the current culture: X
                        // 1234.5 gives 1,234.50 under an English culture.
                        return string.Format("X : {0:#,0.00} - Y : {1:#,0.00}", point.X, point.Y);
                    default:
                        throw new NotImplementedException();
                }
            }
            else if (value is GeographicCoordinate)
            {
                GeographicCoordinate geo = (GeographicCoordinate)value;

                switch (type ?? ProjSystemType.GeographicDecimal)
                {
                    case ProjSystemType.GeographicDecimal:
                        return string.Format("{0} : {1:0.00000} - {2} : {3:0.00000}", _lat, geo.Latitude.Degrees, _lon, geo.Longitude.Degrees);
                    case ProjSystemType.GeographicDms:
                        return _lat + " : " + geo.Latitude.GetSexagesimalRep(0) + " - " + _lon + " : " + geo.Longitude.GetSexagesimalRep(0);
                    case ProjSystemType.Planar:
                        // A geographic coordinate is not shown as planar X/Y, so this request
                        // throws instead of returning text.
                        throw new NotSupportedException();
                    default:
                        throw new NotImplementedException();
                }
            }
            else
            {
                // Null and any other value type yield an empty string instead of an exception.
                return string.Empty;
            }
        }

        /// <summary>
        /// Back the convert.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <value>The back convert.</value>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
