using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>
    /// Sets of ferti crop codes the rules test a crop against (winter canola, winter cereals, winter lin, pastures).
    /// The codes of these sets are data rows not in the first commit; the sets hold none of them.
    /// </summary>
    public static class FertiDataCode
    {
        public static readonly HashSet<string> WinterCanolaCodes = new HashSet<string>();

        public static readonly HashSet<string> WinterCerealCodes = new HashSet<string>();

        public static readonly HashSet<string> WinterLinCodes = new HashSet<string>();

        /// <summary>Ferti crops of pastures, whose fertilization follows the pasture rules.</summary>
        public static readonly HashSet<string> PasturedFertiCropCodes = new HashSet<string>();

        /// <summary>Ferti crops of canola, which the Farmstar N advice leaves out.</summary>
        public static readonly HashSet<string> CanolaCodes = new HashSet<string>();

        /// <summary>Ferti crops the Farmstar tool handles.</summary>
        public static readonly HashSet<string> FarmstarCompatibleCropCodes = new HashSet<string>();
    }
}
