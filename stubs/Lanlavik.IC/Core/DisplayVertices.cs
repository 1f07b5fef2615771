// Stand-in for the maker's framework enum Lanlavik.IC.Core.DisplayVertices: how the map engine draws the vertices of the
// geometries (not at all, as a dot, a plus or a square), and whose vertices (the active objects' or all of them).
namespace Lanlavik.IC.Core
{
    public enum DisplayVertices
    {
        NONE,
        DOT,
        PLUS,
        SQUARE,
        /// <summary>The vertices of the active objects.</summary>
        Activ,
        /// <summary>The vertices of all objects.</summary>
        Real
    }
}
