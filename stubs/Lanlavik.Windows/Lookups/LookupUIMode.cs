// Stand-in for the maker's framework enum Lanlavik.Windows.Lookups.LookupUIMode: how a lookup shows its content and takes
// the values chosen in it (a list dropped down under the field, several values at once, a dialog box, the lookup's own
// choice, a code field beside the value field each checked).
namespace Lanlavik.Windows.Lookups
{
    public enum LookupUIMode
    {
        Open,
        Multiple,
        Dialog,
        Auto,
        CodeViewAndValueViewValidation
    }
}
