namespace Lanlavik.PV.Common.Settings
{
    /// <summary>What is being deleted when default filter settings lose their links: harvest years, companies or farms.</summary>
    public enum DeleteDefaultFilterLevel
    {
        HarvestYear,
        Company,
        Farm
    }
}
