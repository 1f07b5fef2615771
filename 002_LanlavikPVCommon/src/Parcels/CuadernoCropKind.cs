namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>Kind of crop of a plot in the Cuaderno (Spanish field notebook).</summary>
    public enum CuadernoCropKind
    {
        None = 0,
        /// <summary>No kind chosen: stored as NULL (the Cuaderno plot DAL), the same value as None.</summary>
        NotSet = None,
        Undefined = None,
    }
}
