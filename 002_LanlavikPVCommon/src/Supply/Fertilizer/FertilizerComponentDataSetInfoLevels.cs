namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>Parts of the component data sets of a fertilizer read.</summary>
    [System.Flags] public enum FertilizerComponentDataSetInfoLevels
    {
        None = 0,
        FertilizerComponentDataSet = 1
    }
}
