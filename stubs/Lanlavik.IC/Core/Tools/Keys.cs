// Stand-in for the maker's framework enum Lanlavik.IC.Core.Tools.Keys: the keyboard keys a map tool reacts to (the
// usual virtual-key codes).
namespace Lanlavik.IC.Core.Tools
{
    public enum Keys
    {
        None = 0,
        A = 65,
        C = 67
    }
}
