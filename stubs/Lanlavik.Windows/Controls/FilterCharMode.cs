// Stand-in for the maker's framework enum Lanlavik.Windows.Controls.FilterCharMode: how an input control reads the
// characters of a property's FilterChar.
namespace Lanlavik.Windows.Controls
{
    public enum FilterCharMode
    {
        /// <summary>No filtering.</summary>
        None = 0,
        /// <summary>The characters are accepted besides the ones the input kind accepts.</summary>
        Include = 1,
        /// <summary>The characters are the only ones accepted.</summary>
        IncludesAsAuthorized = 2,
        Authorized = IncludesAsAuthorized,
        AllowFilter = IncludesAsAuthorized,
        ValidateAllowed = IncludesAsAuthorized,
        AllowedCharacters = IncludesAsAuthorized,
        /// <summary>The (ASCII) characters are accepted besides the ones the input kind accepts.</summary>
        Ascii = Include,
        /// <summary>The characters are refused.</summary>
        Reject = 3,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        ReplaceByPlusMinusChar = 4,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        AllowFilterChar = 5,
        /// <summary>The characters are kept besides the ones the input kind accepts (the settings screens' name).</summary>
        Keep = Include
    }
}
