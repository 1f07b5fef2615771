namespace Lanlavik.PV.Common.Supply.OtherSupply
{
    /// <summary>Filter of the other supplies.</summary>
    public class OtherSupplyFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public OtherSupplyInfoLevels InfoLevels { get; set; }

        public Lanlavik.PV.Common.Settings.OtherSupplyFilterSettings OtherFilterSettings { get; set; }

        public bool OnlyLoadUsed { get; set; }
    }
}
