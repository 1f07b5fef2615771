using Lanlavik.Data;

namespace Lanlavik.PV.Common.Parcels.Plot.Graph
{
    /// <summary>The graphs of a plot's popup on the map (the chart id a sheet's legend keeps; numbers in the order the popup
    /// names them). Each one's resource id is its own name, the popup's key for it.</summary>
    public enum Graph
    {
        [EnumValueDescription("Home")]
        Home = 0,

        [EnumValueDescription("Ferti")]
        Ferti = 1,

        [EnumValueDescription("Cost")]
        Cost = 2,

        [EnumValueDescription("Profitability")]
        Profitability = 3
    }
}
