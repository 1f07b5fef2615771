// Stand-in for the maker's framework enum Lanlavik.Windows.Data.PropertyDescription.PropertyChangeTrigger: what set a
// view property (None: the code).
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public enum PropertyChangeTrigger
    {
        None = 0,
        UserInput = 1,
        EntityChanged = 2,
        /// <summary>The plot screens' name of a value the user entered.</summary>
        UserModification = UserInput,
        // The supply, fertilizing and economic screens' names: a value the user entered (User, UserInteraction, View, EditedValueUI), set by the code (Setter, Programmatic), or by a reloaded entity (Server, InitializationOfEntityView).
        EditedValueUI = UserInput,
        InitializationOfEntityView = EntityChanged,
        Programmatic = None,
        Server = EntityChanged,
        Setter = None,
        User = UserInput,
        UserInteraction = UserInput,
        View = UserInput,
        Code = 3,
        InitialValueCached = 4
    }
}
