namespace Lanlavik.PV.Core.Export
{
    /// <summary>
    /// The farm identifier an export misses (SIRET or PACAGE); its name is that of the farm view's property the farms
    /// missing it are sorted on.
    /// </summary>
    public enum MissingKind
    {
        Siret = 0,

        Pacage = 1
    }
}
