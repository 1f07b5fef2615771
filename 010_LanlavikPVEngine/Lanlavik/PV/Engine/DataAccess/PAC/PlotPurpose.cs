namespace Lanlavik.PV.Engine.DataAccess.PAC
{
    /// <summary>The specification categories of a PAC crop, as the PAC indicator load names them.</summary>
    public enum PlotPurpose
    {
        TwoCrops = PACSpecificationCategoryId.TwoCrops,
        ThreeCrops = PACSpecificationCategoryId.ThreeCrops
    }
}
