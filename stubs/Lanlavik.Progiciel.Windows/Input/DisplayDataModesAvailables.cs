// Stand-in for the maker's framework class Lanlavik.Progiciel.Windows.Input.DisplayDataModesAvailables: the ways the
// application's screens show their data: as text (lists and forms), on the map, as images of three sizes, or on a time
// line of one week, two weeks or one month.
using Lanlavik.Windows.Input;

namespace Lanlavik.Progiciel.Windows.Input
{
    public static class DisplayDataModesAvailables
    {
        public static readonly DisplayDataMode Text = new DisplayDataMode("Text");

        public static readonly DisplayDataMode Map = new DisplayDataMode("Map");

        public static readonly DisplayDataMode ImageWithSmallSize = new DisplayDataMode("ImageWithSmallSize");

        public static readonly DisplayDataMode ImageWithNormalSize = new DisplayDataMode("ImageWithNormalSize");

        public static readonly DisplayDataMode ImageWithLargeSize = new DisplayDataMode("ImageWithLargeSize");

        public static readonly DisplayDataMode TimeLineOneWeek = new DisplayDataMode("TimeLineOneWeek");

        public static readonly DisplayDataMode TimeLineTwoWeeks = new DisplayDataMode("TimeLineTwoWeeks");

        public static readonly DisplayDataMode TimeLineOneMonth = new DisplayDataMode("TimeLineOneMonth");
    }
}
