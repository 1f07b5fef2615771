namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>Category of the PAC specification of a PAC crop (PV.PACCrop.PACSpecificationCategoryId, read as its number;
    /// 0 when the crop has none). The first commit gives no numbers: they are chosen.</summary>
    public enum PACSpecificationCategory
    {
        None = 0,
        PacPlot = 1,
        CSP = 2,
        AssociatedPlot = 3
    }
}
