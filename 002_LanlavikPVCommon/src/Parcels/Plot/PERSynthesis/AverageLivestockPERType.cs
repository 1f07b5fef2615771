namespace Lanlavik.PV.Common.Parcels.Plot.PERSynthesis
{
    /// <summary>The PER livestock type of an average-livestock line, as the animal query maps the national category code (0: no specific type).</summary>
    public enum AverageLivestockPERType
    {
        MilkCow = 1,
        FatteningCattle = 3,
        FreeStallCattle = 4,
        FreeStallCow = 5,
        Pigs = 6,
        MilkGoat = 7,
        Sheep = 8
    }
}
