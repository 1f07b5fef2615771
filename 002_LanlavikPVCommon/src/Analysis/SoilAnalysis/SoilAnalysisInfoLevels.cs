namespace Lanlavik.PV.Common.Analysis.SoilAnalysis
{
    /// <summary>
    /// The parts of a soil analysis, one bit each: the parts a load reads (the DAL tests them as flags, the screens
    /// combine Elements, Granulometry and Micronutrients) and the part a value belongs to (where its violations are
    /// written).
    /// </summary>
    [System.Flags]
    public enum SoilAnalysisInfoLevels
    {
        None = 0,
        Description = 4,
        Sample = 8,
        Lines = 16,
        Values = 32,
        CropInfo = 64,
        Unit = 128,
        Granulometry = 256,
        Elements = 512,
        Micronutrients = 1024,
        /// <summary>The interpretation of the measures (their element classes): no block of its own is read.</summary>
        Interpretations = 2048,
        /// <summary>The attached documents: no block of its own is read.</summary>
        Attachments = 4096,
        CommonNecessary = Description,
        ElementsInformations = Elements,
        Value = Values,
        // The names the soil analysis DAL and its synchronisation give the parts: the common fields are the
        // description, the results are the three groups of measures.
        Common = Description,
        GranulometricData = Granulometry,
        ElementAnalysisData = Elements,
        MicroNutrient = Micronutrients,
        Results = Granulometry | Elements | Micronutrients,
        /// <summary>The analyses as the map shows them (their description).</summary>
        SoilAnalysis = Description,
        /// <summary>The analyses the console merge loads to save them again: their description and their measures.</summary>
        Doses = Description | Results,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        /// <summary>The analyses as the input screen lists them on opening (their description).</summary>
        File = Description,
        Range = 2
    }
}
