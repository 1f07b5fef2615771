namespace Lanlavik.PV.Common.Localization
{
    /// <summary>
    /// Uppercase two-letter country codes. Compare them with matching case.
    /// </summary>
    public static class ManagedCountryList
    {
        public static readonly string Fr = "FR";
        public static readonly string Gb = "GB";
        public static readonly string Be = "BE";
        public static readonly string Ch = "CH";
        public static readonly string Ca = "CA";
        public static readonly string Nl = "NL";
        public static readonly string It = "IT";
        public static readonly string Es = "ES";
        public static readonly string Pt = "PT"; //Potugal
        public static readonly string Ro = "RO";
    }
}
