namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>What becomes of a crop's residues.</summary>
    public enum CropResidues
    {
        None = 0,
        Exported,
        ExportedMainStemProduct,
        ResiduesMainStemAndLeaves,
        Stubble = 4,
        MainProduct = 5,
        ExportSurface = 6,
        Grain = 7,
        GrainLeaf = 8,
        Residus = 9,
        Void = 10,
        Ingested = 11
    }
}
