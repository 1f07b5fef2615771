// Stand-in for the maker's framework class Lanlavik.IC.Projections.GeographicCoordinate: a point on the globe, its
// longitude and latitude given in radians, each readable in degrees or in the sexagesimal notation.
using System.Globalization;

namespace Lanlavik.IC.Projections
{
    public class GeographicCoordinate
    {
        public GeographicCoordinate(double longitudeRadians, double latitudeRadians)
        {
            Longitude = new GeographicAngle(longitudeRadians, false);
            Latitude = new GeographicAngle(latitudeRadians, true);
        }

        public GeographicAngle Longitude { get; }

        public GeographicAngle Latitude { get; }
    }

    /// <summary>The longitude or the latitude of a <see cref="GeographicCoordinate"/>.</summary>
    public class GeographicAngle
    {
        private readonly bool _isLatitude;

        public GeographicAngle(double radians, bool isLatitude)
        {
            Radians = radians;
            _isLatitude = isLatitude;
        }

        public double Radians { get; }

        public double Degrees => Angular.RadToDeg(Radians);

        /// <summary>The angle as degrees, minutes and seconds (seconds with <paramref name="precision"/> decimals) and its
        /// hemisphere (N/S for a latitude, E/W for a longitude).</summary>
        public string GetSexagesimalRep(int precision)
        {
            return Angular.RadToSexagesimal(Radians, _isLatitude, precision, CultureInfo.CurrentCulture);
        }
    }
}
