// Stand-in for the maker's framework enum Lanlavik.Data.Task.DaysOfWeek: the days a scheduled task runs, as flags.
using System;

namespace Lanlavik.Data.Task
{
    [Flags]
    public enum DaysOfWeek
    {
        None = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64,
        All = Monday | Tuesday | Wednesday | Thursday | Friday | Saturday | Sunday
    }
}
