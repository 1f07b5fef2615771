namespace Lanlavik.PV.Common.Fertilizing.AverageLivestock
{
    /// <summary>
    /// Kind of output (effluent) a livestock produces. The kinds of the building and the meadow are
    /// numbered 0 to 7; LocalizedFertilizing comes after them.
    /// </summary>
    public enum OutputsKind
    {
        LocalizedFertilizing = 8
    }
}
