namespace Lanlavik.PV.Common
{
    /// <summary>The kinds of data: what a synchronisation carries (standard, or referential with mobile), and where data comes from (PV or Lanlavik domain, database or dictionary), as flags.</summary>
    public enum DataKinds
    {
        Undefined = 0,
        Standard = 1,
        ReferentialAndMobile = 2,
        PVDatas = 4,
        LanlavikDatas = 8,
        Database = 16,
        Dictionary = 32,
        Synchronized = 64,
        KindOfSyncDownload = 128,
        ExternalBaseObject = 129,
        Lanlavik = 130,
        SharedOnly = 131,
        None = 132,
        City = 133,
        Native = 134,
        Referential = 135,
        User = 136,
        Mobile = 137,
        FromLanlavik = 138,
        FromClient = 139,
        All = 140,
        INPUT = 141,
        Reference = 142,
        OnlyNational = 143,
        OnlyDomain = 144,
        Yearly = 145,
        Global = 146,
        StandardData = 147,
        Internal = 148
    }
}
