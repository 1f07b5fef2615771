/*
 * String constants naming the variable codes an EDI import uses, each value equal to its own name,
 * so a key reads the same in code and in data.
 */
namespace Lanlavik.PV.Common.Import
{
    /// <summary>The variable codes an EDI import recognises its items by (the key is the code itself).</summary>
    public static class KeyListEDI
    {
        /// <summary>
        /// Being const, these values are compiled into calling assemblies, so changing one requires
        /// rebuilding those callers.
        /// </summary>
        public const string VAR_ACTIONSTATUS_CODE = "VAR_ACTIONSTATUS_CODE";
        public const string VAR_DRAP_NAME = "VAR_DRAP_NAME";
        public const string VAR_FERTILIZER_ID = "VAR_FERTILIZER_ID";
        public const string VAR_FERTILIZER_RECOGNITIONID = "VAR_FERTILIZER_RECOGNITIONID";
        public const string VAR_HARVESTYEAR_NAME = "VAR_HARVESTYEAR_NAME";
        public const string VAR_PLOTHISTORY_CODE = "VAR_PLOTHISTORY_CODE";
        public const string VAR_PLOTHISTORY_ID = "VAR_PLOTHISTORY_ID";
        public const string VAR_PLOT_NAME = "VAR_PLOT_NAME";
        public const string VAR_SUPPLYKIND_ID = "VAR_SUPPLYKIND_ID";
        public const string VAR_UNITKIND_UNITNAME = "VAR_UNITKIND_UNITNAME";
    }
}
