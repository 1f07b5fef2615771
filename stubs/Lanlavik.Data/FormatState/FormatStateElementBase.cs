// Stand-in for the maker's framework class Lanlavik.Data.FormatState.FormatStateElementBase: the saved layout of one element of a
// screen (a control, a grid, the form itself), known by its name.
namespace Lanlavik.Data.FormatState
{
    public abstract class FormatStateElementBase
    {
        public string Name { get; set; }
    }
}
