// Stand-in for the maker's framework class Lanlavik.State: a state a module can be in (opened from another screen, in a
// modal form, on the time line...), known by its name.
namespace Lanlavik
{
    public class State
    {
        public State(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }
}
