namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>
    /// Kinds of nitrogen fertilizer, by their id in PV_System.NitrogenFertilizerKind (the fertilizer screen gives the
    /// inorganic product kind to a fertilizer whose referential supply names none); the id is not in the first commit,
    /// the number is chosen here.
    /// </summary>
    public enum NitrogenFertilizerKinds
    {
        /// <summary>Inorganic nitrogen product.</summary>
        ProductInorganic = 1
    }
}
