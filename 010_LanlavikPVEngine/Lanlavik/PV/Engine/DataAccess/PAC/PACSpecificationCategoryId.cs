namespace Lanlavik.PV.Engine.DataAccess.PAC
{
    /// <summary>
    /// The specification categories of a PAC crop (PV.PACCrop.PACSpecificationCategoryId) the PAC loads single out: two
    /// and three crops grown together. The ids are not in the first commit; they are numbered here.
    /// </summary>
    public enum PACSpecificationCategoryId
    {
        TwoCrops = 1,
        ThreeCrops = 2
    }
}
