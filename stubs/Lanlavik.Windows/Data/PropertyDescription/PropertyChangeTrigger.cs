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
        Code = 3,
        InitialValueCached = 4
    }
}
