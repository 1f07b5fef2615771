namespace Lanlavik.PV.Engine.DataAccess.PAC
{
    /// <summary>
    /// The agricultural surface categories of a PAC crop (PV.PACCrop.AgriculturalSurfaceCategoryId): arable land (TA),
    /// IR, BA, permanent grassland (PP) and permanent crops (CP). The ids are not in the first commit; they are numbered
    /// here in the order the PAC loads bind them.
    /// </summary>
    public enum PACCropAgriculturalSurfaceCategoryId
    {
        TA = 1,
        IR = 2,
        BA = 3,
        PP = 4,
        CP = 5
    }
}
