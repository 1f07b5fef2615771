namespace Lanlavik.PV.Common.Supply.Fertilizer
{
    /// <summary>Unit the component contents of a fertilizer are given in: kg per 100 kg, or kg per m3.</summary>
    public enum FertilizerComponentDataSetUnit
    {
        None = 0,
        kgSlashP100kg,
        kgSlashPm3PointfiveSlashha
    }
}
