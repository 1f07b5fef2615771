// Stand-in for the maker's framework enum Lanlavik.IC.Core.Representation.HatchTypes: the hatching of a surface.
namespace Lanlavik.IC.Core.Representation
{
    public enum HatchTypes
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
        Fdiagonal = 3,
        Bdiagonal = 4,
        Cross = 5,
        DiagCross = 6
    }
}
