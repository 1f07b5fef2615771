// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolGeneral: the general settings of a map engine, the
// spatial reference system the map is shown in (web Mercator unless set).
namespace Lanlavik.IC.Core.Tools
{
    public class ToolGeneral
    {
        public string DefaultMapSrs { get; set; } = "EPSG:3857";
    }
}
