namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Why no fertilizing method is known for a plot. The first commit names each cause under several names (the server's
    /// loaders and services, the client's screen and its message switch): one value a cause, the other names aliases.
    /// The numbers are chosen (the cause is not stored).
    /// </summary>
    public enum UnknownMethodCause
    {
        /// <summary>The method is known.</summary>
        None = 0,
        NoUnknownMethodCause = None,
        No = None,
        Normal = None,
        DEFAULT = None,

        /// <summary>The plot has no crop.</summary>
        CropMissing = 1,
        CROP_UNDEFINED = CropMissing,
        CropIdIsNull = CropMissing,
        NullCrop = CropMissing,

        /// <summary>The crop has no ferti crop, hence no formula.</summary>
        FertiCropIdIsNull = 2,
        FERTI_CROP_UNDEFINED = FertiCropIdIsNull,
        CropWithoutFormula = FertiCropIdIsNull,

        /// <summary>No method (main formula) is found for the crop (the screen then says the crop is missing when it is).</summary>
        CropAndOakMissing = 3,
        CROP_UNDEFINE_METHOD = CropAndOakMissing,
        UnknownFormula = CropAndOakMissing,
        MainFormulaCodeNotFound = CropAndOakMissing,

        /// <summary>The haulms are stripped: the crop's actions and previous inputs no longer hold.</summary>
        HaulmStripping = 4
    }
}
