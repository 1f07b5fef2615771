namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>Mode of a guidance; its number is stored in PV.Guidance.Mode.</summary>
    public enum GuidanceMode
    {
    }
}
