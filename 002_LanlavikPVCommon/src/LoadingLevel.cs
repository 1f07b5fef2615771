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
        Fill = 5,
        All = 6,
        IdsList = 7,
        WithoutAttribute = 8,
        WithEntityInfo = 9,
        OnlyInfo = 10,
        Detail = 11,
        Code = 12,
        AllParameters = 13,
        FULL = 14,
        LIST = 15,
        Minimum = 16,
        Custom = 17,
        Minimal = 18,
        LEVEL_0 = 19,
        LEVEL_2 = 20,
        Designation = 21,
        Low = 22,
        Complete = 23,
        Light = 24,
        Master = 25,
        Single = 26,
        Multiple = 27,
        Default = 28,
        Long = 29,
        Extended = 30,
        Lookup = 31,
        OneObject = 32,
        SeveralObjects = 33,
        AllObjects = 34,
        ExceptUser = 35
    }
}
