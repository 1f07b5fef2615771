namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Kinds of sensitive area a plot lies in (PV.SensitiveArea ids; the list table is not in the first commit).</summary>
    public enum SensitiveArea
    {
    }
}
