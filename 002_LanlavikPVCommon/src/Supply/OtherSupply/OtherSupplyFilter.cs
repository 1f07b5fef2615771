namespace Lanlavik.PV.Common.Supply.OtherSupply
{
    /// <summary>Filter of the other supplies.</summary>
    public class OtherSupplyFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public OtherSupplyInfoLevels InfoLevels { get; set; }

        public Lanlavik.PV.Common.Settings.OtherSupplyFilterSettings OtherFilterSettings { get; set; }

        public bool OnlyLoadUsed { get; set; }

        /// <summary>Whether the warnings of the supplies are to be checked too (the farm groups' merge asks it).</summary>
        public bool IsWarningTestNeeded { get; set; }
    }
}
