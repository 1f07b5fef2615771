using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// The user's rights on the import functions, as the import screens read them: the import management (function 146,
    /// the one the business object import form checks before it offers deletions), and the import of the parcel data
    /// shared at the team's level (no id is given for it: "345", chosen past those used, as for the plot screen's
    /// functions in FunctionKeys). A function the user is not given grants nothing.
    /// </summary>
    public static class RightsDB
    {
        public static RightType sz_GESTION_IMPORT => RightOf("146");

        public static RightType sz_GESTION_IMPORT_PARCELSTRANSV => RightOf("345");

        private static RightType RightOf(string functionId)
        {
            return FunctionManager.Instance.GetFunction(functionId)?.RightType ?? RightType.None;
        }
    }
}
