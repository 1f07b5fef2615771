namespace Lanlavik.PV.Common
{
    /// <summary>The kinds of data a synchronisation carries: the standard data, or the referential with the mobile data.</summary>
    public enum DataKinds
    {
        Undefined = 0,
        Standard = 1,
        ReferentialAndMobile = 2
    }
}
