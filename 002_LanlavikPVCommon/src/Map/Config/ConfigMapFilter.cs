using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.Config
{
    /// <summary>Filter of a map's configuration: the map, whether the referential data are loaded and whether the rights are applied.</summary>
    public class ConfigMapFilter : FilterBase
    {
        public int MapId { get; set; }

        public bool LoadReferentialData { get; set; }

        public bool IsNotRightApplied { get; set; }
    }
}
