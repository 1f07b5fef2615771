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
        Fill = 7,
        All = 8,
        IdsList = 9,
        WithoutAttribute = 10,
        WithEntityInfo = 11,
        OnlyInfo = 12,
        Detail = 13,
        Code = 14,
        AllParameters = 15,
        FULL = 16,
        LIST = 17,
        Minimum = 18,
        Custom = 19,
        Minimal = 20,
        LEVEL_0 = 21,
        LEVEL_2 = 22,
        Designation = 23,
        Low = 24,
        Complete = 25,
        Light = 26,
        Master = 27,
        Single = 28,
        Multiple = 29,
        Default = 30,
        Long = 31,
        Extended = 32,
        Lookup = 33,
        OneObject = 34,
        SeveralObjects = 35,
        AllObjects = 36,
        ExceptUser = 37,
        FullDescription = 38
    }
}
