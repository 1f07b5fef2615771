// Stand-in for the maker's framework enum Lanlavik.Data.Constants.PeriodKinds: the kinds of period a user picks for a search
// (a standard period of two dates, a preset period such as the last month, or the harvest year).
namespace Lanlavik.Data.Constants
{
    public enum PeriodKinds
    {
        Standard = 0,
        Day = 1,
        Week = 2,
        Month = 3,
        Year = 4,
        Harvest = 5
    }
}
