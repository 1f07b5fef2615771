// Stand-in for the maker's framework class Lanlavik.Progiciel.Windows.Input.DisplayDataModesAvailables: the ways the
// application's screens show their data: those of every screen (DisplayDataModesAvailablesBase: as text, on the map, as
// images of three sizes), or on a time line of one week, two weeks or one month.
using Lanlavik.Windows.Input;

namespace Lanlavik.Progiciel.Windows.Input
{
    public class DisplayDataModesAvailables : DisplayDataModesAvailablesBase
    {
        public static readonly DisplayDataMode TimeLineOneWeek = new DisplayDataMode("TimeLineOneWeek");

        public static readonly DisplayDataMode TimeLineTwoWeeks = new DisplayDataMode("TimeLineTwoWeeks");

        public static readonly DisplayDataMode TimeLineOneMonth = new DisplayDataMode("TimeLineOneMonth");
    }
}
