namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Production kind of a plot (PV.Plot.ProductionKindId); the loaders send its number as the id.</summary>
    public enum ProductionKind
    {
        Undefined = 0
    }
}
