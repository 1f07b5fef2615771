namespace Lanlavik.PV.Engine.DataAccess.PAC
{
    /// <summary>The agricultural surface categories of a PAC crop, as the PAC indicator load names them.</summary>
    public enum PACProductionCategory
    {
        TA = PACCropAgriculturalSurfaceCategoryId.TA,
        IR = PACCropAgriculturalSurfaceCategoryId.IR,
        BA = PACCropAgriculturalSurfaceCategoryId.BA,
        PP = PACCropAgriculturalSurfaceCategoryId.PP,
        CP = PACCropAgriculturalSurfaceCategoryId.CP
    }
}
