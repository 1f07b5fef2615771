namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>The lookup list a loading-list entry holds (the client caches it in the data provider of that lookup).</summary>
    public enum LookupEntityType
    {
        THIRD = 0,
        ANIMALCATEGORY = 1,
        CROP = 2,
        GROWTHSTAGE = 3,
        OPERATION = 4,
        SOILKIND = 5,
        SUPPLYBATCHNUMBER = 6,
        TARGET = 7,
        SURFACE = 8,
        SUPPLY = 9,
        FERTILIZERAPPLICATIONMETHOD = 10,
        PHENOLOGICALSTAGE = 11,
        TREATMENTORIGIN = 12,
        EFFLUENTTREATMENT = 13,
        GOODPRACTICE = 14,
        FERTICROP = 15,
        PACCROP = 16,
        OFAGCROP = 17
    }
}
