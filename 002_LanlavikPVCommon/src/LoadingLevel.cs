namespace Lanlavik.PV.Common
{
    /// <summary>How much of an entity a load reads: only the ids, the ids and labels, or a small, medium or full set of fields.</summary>
    public enum LoadingLevel
    {
        Full = 0,
        Id = 1,
        Label = 2,
        Small = 3,
        Medium = 4,
        /// <summary>The ids and the display labels.</summary>
        Id_And_Display = 5,
        Fill = 6,
        All = 7,
        IdsList = 8,
        WithoutAttribute = 9,
        WithEntityInfo = 10,
        OnlyInfo = 11,
        Detail = 12,
        Code = 13,
        AllParameters = 14,
        FULL = 15,
        LIST = 16,
        Minimum = 17,
        Custom = 18,
        Minimal = 19,
        LEVEL_0 = 20,
        LEVEL_2 = 21,
        Designation = 22,
        Low = 23,
        Complete = 24,
        Light = 25,
        Master = 26,
        Single = 27,
        Multiple = 28,
        Default = 29,
        Long = 30,
        Extended = 31,
        Lookup = 32,
        OneObject = 33,
        SeveralObjects = 34,
        AllObjects = 35,
        ExceptUser = 36
    }
}
