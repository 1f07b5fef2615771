namespace Lanlavik.PV.Common.Localization
{
    /// <summary>
    /// Lowercase two-letter language codes, unlike the uppercase country codes.
    /// </summary>
    public static class ManagedLanguageList
    {
        public static readonly string Fr = "fr";
        public static readonly string En = "en";
        public static readonly string Ro = "ro";
        public static readonly string Nl = "nl";
        public static readonly string It = "it";
        public static readonly string Es = "es";
        public static readonly string De = "de";
        public static readonly string Pt = "pt";
    }
}
