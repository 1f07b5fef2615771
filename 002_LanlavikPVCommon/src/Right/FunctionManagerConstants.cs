/*
 * Maps each name to an id string. Numbered members hold the digits after C_, and the others hold
 * their own name.
 */
namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Ids of the functions (rights) the rules read and compute. C_nnn is the function whose id is
    /// the number nnn; the named ones are computed functions known by their name.
    /// </summary>
    public static class FunctionManagerConstants
    {
        /// <summary>
        /// Members are sorted as text, not by number: C_10262 comes before C_114, and C_19 comes
        /// after C_186. Insert a new id by its characters to keep that order. All are const, so
        /// callers compile the values in and must be rebuilt when a value changes.
        /// </summary>
        public const string C_10262 = "10262";
        public const string C_10549 = "10549";
        public const string C_10550 = "10550";
        public const string C_10554 = "10554";
        public const string C_10557 = "10557";
        public const string C_10560 = "10560";
        public const string C_10570 = "10570";
        public const string C_10572 = "10572";
        public const string C_10573 = "10573";
        public const string C_10574 = "10574";
        public const string C_10580 = "10580";
        public const string C_10581 = "10581";
        public const string C_10582 = "10582";
        public const string C_10583 = "10583";
        public const string C_10584 = "10584";
        public const string C_10585 = "10585";
        public const string C_10586 = "10586";
        public const string C_10587 = "10587";
        public const string C_10588 = "10588";
        public const string C_114 = "114";
        public const string C_118 = "118";
        public const string C_119 = "119";
        public const string C_125 = "125";
        public const string C_127 = "127";
        public const string C_143 = "143";
        public const string C_162 = "162";
        public const string C_181 = "181";
        public const string C_183 = "183";
        public const string C_184 = "184";
        public const string C_186 = "186";
        public const string C_19 = "19";
        public const string C_195 = "195";
        public const string C_212 = "212";
        public const string C_237 = "237";
        public const string C_238 = "238";
        public const string C_239 = "239";
        public const string C_243 = "243";
        public const string C_245 = "245";
        public const string C_260 = "260";
        public const string C_269 = "269";
        public const string C_275 = "275";
        public const string C_28 = "28";
        public const string C_303 = "303";
        public const string C_308 = "308";
        public const string C_319 = "319";
        public const string C_320 = "320";
        public const string C_323 = "323";
        public const string C_326 = "326";
        public const string C_4 = "4";
        public const string C_6 = "6";
        public const string C_68 = "68";
        /// <summary>
        /// The calculator methods pass ids as literals such as "99" rather than C_99, and some ids
        /// they test, such as "130" and "178", have no member here. Searching for a constant name
        /// therefore does not find every use of an id.
        /// </summary>
        public const string C_99 = "99";
        /// <summary>
        /// For the named ids the string equals the member name. Renaming a member without touching
        /// its value keeps the id, while changing the value changes the id itself.
        /// </summary>
        public const string C_ClientSettings = "C_ClientSettings";
        public const string C_ConfigUpdater = "C_ConfigUpdater";
        public const string C_DiagnosisSettings = "C_DiagnosisSettings";
        public const string C_GroupPrintingSettings = "C_GroupPrintingSettings";
        public const string C_ImperialCountryAndClientSettings = "C_ImperialCountryAndClientSettings";
        public const string C_MinimalDoseAlertSettings = "C_MinimalDoseAlertSettings";
        public const string C_PLOTSETTING = "C_PLOTSETTING";
        public const string C_PlotUserSettings = "C_PlotUserSettings";
        public const string C_UpdatesSettings = "C_UpdatesSettings";
        /// <summary>
        /// SamlSettings has no C_ prefix in either its name or its value, unlike the other named
        /// ids.
        /// </summary>
        public const string SamlSettings = "SamlSettings";
    }
}
