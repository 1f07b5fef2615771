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
        /// <summary>The printing-zone screen's name of a value the user set directly.</summary>
        Set = UserInput,
        Code = 3,
        InitialValueCached = 4,
        /// <summary>The plot screens' name of a value the user entered in the screen.</summary>
        UserInterface = UserInput,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        UpdateSourceTrigger = 5,
        /// <summary>The spreading unit screen's name of a value the user entered in the screen.</summary>
        UI = UserInput,
        /// <summary>Set by the code (the plot screen's name of the change the views make without a user).</summary>
        Method = None
    }
}
