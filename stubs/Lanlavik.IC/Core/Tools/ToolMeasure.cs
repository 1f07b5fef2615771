// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolMeasure: the tool measuring distances and
// surfaces drawn on the map.
namespace Lanlavik.IC.Core.Tools
{
    public class ToolMeasure : Tool
    {
    }
}
