namespace Lanlavik.PV.Engine.Enums
{
    /// <summary>Agricultural surface category of a PAC crop (PV_System.AgriculturalSurfaceCategory).</summary>
    public enum AgriculturalSurfaceCategory
    {
        PRAIRIE_PERMANENTE = 1,
        /// <summary>A main crop, counted in full in the farm's agricultural surface.</summary>
        Main = 2,
        /// <summary>A main crop in interplanting: counted by the share of its main interplantings.</summary>
        MainInterplanting = 3,
        /// <summary>A crop associated with another plot: counted when that plot's crop is main.</summary>
        Associating = 4
    }
}
