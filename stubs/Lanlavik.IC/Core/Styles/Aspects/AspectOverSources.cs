// Stand-in for the maker's framework enum Lanlavik.IC.Core.Styles.Aspects.AspectOverSources: where the aspect drawn over
// a tool's geometry comes from (none, or a temporary aspect of the tool's own).
namespace Lanlavik.IC.Core.Styles.Aspects
{
    public enum AspectOverSources
    {
        None,
        Temporary
    }
}
