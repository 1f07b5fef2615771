// Stand-in for the maker's framework class Lanlavik.IC.Core.GeoLabel: the label of a map object.
namespace Lanlavik.IC.Core
{
    public class GeoLabel
    {
        public GeoLabel(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }
}
