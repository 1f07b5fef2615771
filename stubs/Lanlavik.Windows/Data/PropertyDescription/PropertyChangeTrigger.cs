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
        /// <summary>The names of a value the user entered in the screen (UserInterface, User).</summary>
        UserInterface = UserInput,
        User = UserInput
    }
}
