// Stand-in for the maker's framework enum of the lookup's text modes (Lanlavik.Windows.Controls.Lookup.Mode): whether the
// text typed in the field is completed from the list.
namespace Lanlavik.Windows.Controls
{
    public enum LookupMode
    {
        /// <summary>The text typed is completed from the list.</summary>
        Completion,
        /// <summary>The value is only chosen in the list: no text is completed.</summary>
        NoCompletion
    }
}
