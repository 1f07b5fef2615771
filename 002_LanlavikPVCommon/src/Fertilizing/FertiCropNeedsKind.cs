namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Codes of the ways a ferti crop's needs are computed (the crop's FertiCropNeedsKindCode): proportional to the yield,
    /// to the variety, to the variety and department, to the variety, yield and department, or as a meadow. Each code is
    /// its own name.
    /// </summary>
    public static class FertiCropNeedsKind
    {
        public const string MEADOW = "MEADOW";

        public const string PROPORTIONAL = "PROPORTIONAL";

        public const string PROPYIELD = "PROPYIELD";

        public const string PROPVARIETY = "PROPVARIETY";

        public const string PROPVARDEPT = "PROPVARDEPT";

        public const string PROPVARYIELDDEPT = "PROPVARYIELDDEPT";
    }
}
