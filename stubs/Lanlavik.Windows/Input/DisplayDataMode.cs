// Stand-in for the maker's framework class Lanlavik.Windows.Input.DisplayDataMode: a way a screen shows its data (as text,
// on the map...), known by its id.
namespace Lanlavik.Windows.Input
{
    public class DisplayDataMode
    {
        public DisplayDataMode(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public override bool Equals(object obj) => obj is DisplayDataMode other && other.Id == Id;

        public override int GetHashCode() => Id?.GetHashCode() ?? 0;

        public override string ToString() => Id;
    }
}
