namespace Lanlavik.PV.Common.List.Crop
{
    /// <summary>How a meadow is used (its exports differ with it).</summary>
    public enum CropDestination
    {
        None = 0,
        ExploitationByIntensiveGrazing,
        ExploitationByGrazing,
        ExploitationInSilage,
        ExploitationInHay,
        ExploitationByMowing,
        ExploitationByLateMowing,
        ExploitationByGrazedAndMowing,
        ExploitationByGreenMowing,
        GrasslandShortGrassPasture = 9,

        // The destinations the ferti prints give a meadow by its farming mode.
        PermanentConvertibleGrassland = 10,
        GrassLandPermanentProductive = 11,
        PermanentConvertibleGrasslandDehydratable = 12,
        GrasslandProductivePermanentEnruled = 13,
        Hey = 14,
        LatePasture = 15,
        ExclusiveMowedMeadow = 16,
        Grazing = 17
    }
}
