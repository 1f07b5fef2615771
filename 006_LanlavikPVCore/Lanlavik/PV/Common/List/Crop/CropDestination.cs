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
        Pastures = 12,

        // The destinations the ferti prints give a meadow by its farming mode.
        PermanentConvertibleGrassland = 13,
        GrassLandPermanentProductive = 14,
        PermanentConvertibleGrasslandDehydratable = 15,
        GrasslandProductivePermanentEnruled = 16,
        Hey = 17,
        LatePasture = 18,
        ExclusiveMowedMeadow = 19,
        Grazing = 20,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (numbers chosen past
        // the others: each destination is a value of its own, as the crop exports list one entry a value)
        Ensiled = 25,
        EnsiledExportedGrass = 21,
        Grazed = 26,
        GreenCut = 27,
        Ground = 22,
        IntensiveGrazing = 28,
        MungEarly = 23,
        MungLate = 24
    }
}
