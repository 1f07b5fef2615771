namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Why a data provider loads entities: for a query, for the ids asked for, for a search on what the user typed, or for
    /// the last entities used.
    /// </summary>
    public enum LoadingKind
    {
        QueryKeyValue = 0,
        IdentifierValues = 1,
        Search = 2,
        Last = 3
    }
}
