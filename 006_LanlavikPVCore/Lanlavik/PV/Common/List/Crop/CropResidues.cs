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
        Ingested = 11,
        // Names the crop screens give: the residue row (Residue; Stray, a value of its own, as the residues list one entry a value), the straw row and the exported straw one (numbers chosen past the others)
        Residue = 12,
        Stray = 15,
        Straw = 13,
        StrawExported = 14
    }
}
