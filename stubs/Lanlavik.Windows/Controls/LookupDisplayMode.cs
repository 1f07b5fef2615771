// Stand-in for the maker's framework enum Lanlavik.Windows.Controls.LookupDisplayMode: how a lookup field shows its value:
// as text only, or as text the user may type with the lookup's list beside it (mixed).
namespace Lanlavik.Windows.Controls
{
    public enum LookupDisplayMode
    {
        Mixed = 0,
        TextAndLookupView = Mixed,
        Text = 1,
        TextOnly = Text
    }
}
