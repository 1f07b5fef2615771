using Lanlavik.IC.Common;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Map.SNA
{
    /// <summary>Filter of the SNA objects.</summary>
    public class SnaFilter : FilterBase
    {
        /// <summary>Box the objects must intersect.</summary>
        public Rectangle2d? GeometryBounding { get; set; }
    }
}
