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
        /// <summary>A field in a specific islet rotation (the ferti ceilings count its pastures).</summary>
        FieldInSpecificIlotRotation = 10,
        Forages = 11,
        Pastures = 12
    }
}
