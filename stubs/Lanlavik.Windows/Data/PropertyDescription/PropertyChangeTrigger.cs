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
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        UpdateSourceTrigger = 3
    }
}
