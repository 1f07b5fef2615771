// Stand-in for the maker's framework enum Lanlavik.Data.EditState: where an edited object stands in its edit. The client
// code names one state under several names; each alias has the value of the state it names.
namespace Lanlavik.Data
{
    public enum EditState
    {
        /// <summary>No edit is open: the object shows what was last committed.</summary>
        None = 0,
        NotEditing = None,
        Nothing = None,
        NoEdit = None,
        Display = None,
        View = None,
        Unchanged = None,
        Unmodified = None,
        Default = None,
        Null = None,
        Original = None,

        /// <summary>A new object is under its first edit.</summary>
        Adding = 1,
        Added = Adding,
        New = Adding,

        /// <summary>An existing object is under edit.</summary>
        Edit = 2,
        Edition = Edit,
        EditInProgress = Edit,
        Updating = Edit,

        /// <summary>The object is being linked to another one.</summary>
        Linking = 3,

        /// <summary>The object is marked for deletion.</summary>
        Deleted = 4,
    }
}
