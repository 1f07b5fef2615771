namespace Lanlavik.PV.Common.Supply
{
    /// <summary>
    /// Kinds of a nitrogen fertilizer (a supply's NitrogenFertilizerKindId): an uncoated or a coated mineral nitrogen
    /// keeps the equivalence coefficient entered for it. The numbers are chosen here.
    /// </summary>
    public enum FertilizerNitrogenKinds
    {
        Uncoated = 1,
        Coated = 2
    }
}
