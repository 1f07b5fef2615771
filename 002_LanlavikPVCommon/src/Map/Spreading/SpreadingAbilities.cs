namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>Whether a spreading unit can receive spreading.</summary>
    public enum SpreadingAbilities
    {
        Enabled = 0
    }
}
