namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>How the rows of a vine plot are grassed (PV.PlantedGrape.GrassingKindId).</summary>
    public enum GrapeGrassingKind
    {
        None = 0,
        NaturalGrassing = 1,
        OneGrassingRowOverTwo = 2,
        AlternateRowGrassing = 3
    }
}
