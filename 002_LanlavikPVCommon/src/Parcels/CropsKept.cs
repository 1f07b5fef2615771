namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>Which crops a parcels generation keeps (ParcelsGenerationSettings.IsCropsKept, stored as a number): none,
    /// the plots then starting again without crop data, or all.</summary>
    public static class CropsKept
    {
        public const short None = 0;
        public const short All = 1;
    }
}
