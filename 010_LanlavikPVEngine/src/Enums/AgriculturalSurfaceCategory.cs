namespace Lanlavik.PV.Engine.Enums
{
    /// <summary>Agricultural surface category of a PAC crop (PV_System.AgriculturalSurfaceCategory).</summary>
    public enum AgriculturalSurfaceCategory
    {
        PRAIRIE_PERMANENTE = 1
    }
}
