namespace Lanlavik.PV.Common.Settings
{
    /// <summary>The help videos, stored by name.</summary>
    public enum VideoCode
    {
        FertilizingMap,
        SuppliesFertilizerCoeff
    }
}
