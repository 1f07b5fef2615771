namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Where the groups of a fertilization group kind come from.</summary>
    public enum FertiGroupSourceKind
    {
        NotUsed = 0,
        FertiGStageGroup = 1
    }
}
