namespace Lanlavik.PV.Common.Tfi
{
    /// <summary>A harvest year the ministry TFI service lists (its answer to the harvest-year query).</summary>
    public class MinistryHarvestYear
    {
        /// <summary>The year's business id, compared as written with the year asked for.</summary>
        public string Id { get; set; }
    }
}
