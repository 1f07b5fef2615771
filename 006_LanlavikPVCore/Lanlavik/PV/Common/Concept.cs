namespace Lanlavik.PV.Common
{
    /// <summary>Business concept (kind of entity) a setting or a characteristic belongs to.</summary>
    public enum Concept
    {
        None = 0,
        Plot = 1
    }
}
