namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Business concept (kind of entity) a setting, a characteristic, an import or a trace belongs to; its name completes
    /// the resource keys of the import log titles.
    /// </summary>
    public enum Concept
    {
        None = 0,
        Plot = 1,
        ActionComputed = 2,
        AnimalCategory = 3,
        Unit = 4,
        Crop = 5,
        Phyto = 6
    }
}
