// Stand-in for the maker's framework enum Lanlavik.CodeDom.MethodAccessibilityKind: the accessibility the code generator
// gives an accessor it writes (None: it writes no such accessor).
namespace Lanlavik.CodeDom
{
    public enum MethodAccessibilityKind
    {
        None,
        Public
    }
}
