namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Codes of the kinds of N need of a ferti crop (the reference value "TypeDeBesoinN"): proportional to the yield
    /// goal, by variety, by department, by variety and department, by variety, yield and department, by yield, or a
    /// meadow's need.
    /// </summary>
    public static class FertiCropNeedsKind
    {
        public const string PROPORTIONAL = "PROPORTIONAL";
        public const string PROPVARDEPT = "PROPVARDEPT";
        public const string PROPVARIETY = "PROPVARIETY";
        public const string PROPVARYIELDDEPT = "PROPVARYIELDDEPT";
        public const string PROPYIELD = "PROPYIELD";
        public const string MEADOW = "MEADOW";
    }
}
