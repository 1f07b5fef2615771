namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>Kind of crop of a plot in the Cuaderno (Spanish field notebook).</summary>
    public enum CuadernoCropKind
    {
        None = 0
    }
}
