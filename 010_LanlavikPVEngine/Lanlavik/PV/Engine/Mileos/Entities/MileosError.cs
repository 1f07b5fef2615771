namespace Lanlavik.PV.Engine.Mileos.Entities
{
    /// <summary>The error the Mileos service gives for one plot of a sending (advisors, treatments, irrigations, rain
    /// corrections); the client contract answers one per plot id.</summary>
    public class MileosError
    {
    }
}
