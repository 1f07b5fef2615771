// Stand-in for the maker's framework class Lanlavik.Data.FormatState.MapPositioningControlFormatState: the saved view of a map:
// its centre, angles and scale.
namespace Lanlavik.Data.FormatState
{
    public class MapPositioningControlFormatState : FormatStateElementBase
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double AngleX { get; set; }

        public double AngleZ { get; set; }

        public double Scale { get; set; }
    }
}
