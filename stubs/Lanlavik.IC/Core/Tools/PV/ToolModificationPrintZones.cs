// Stand-ins for the maker's framework classes Lanlavik.IC.Core.Tools.PV.ToolModificationFreePrintZone and
// ToolModificationPredefPrintZone: the edit of a print zone, a rectangle (a parallelogram with a right angle at B), and
// the part of it the pointer is over.
using Lanlavik.IC.Core.Tools.Modification;

namespace Lanlavik.IC.Core.Tools.PV
{
    public class ToolModificationFreePrintZone : ToolModificationParallelogram
    {
        public new enum Zones
        {
            None,
            Zone,
            TopLimit,
            BottomLimit,
            LeftLimit,
            RightLimit,
            TopLeftCorner,
            TopRightCorner,
            BottomLeftCorner,
            BottomRightCorner
        }

        public ToolModificationFreePrintZone(string srsId) : base(srsId)
        {
            AngleABCFixed = true;
        }
    }

    public class ToolModificationPredefPrintZone : ToolModificationParallelogram
    {
        public new enum Zones
        {
            None,
            Zone
        }

        public ToolModificationPredefPrintZone(string srsId) : base(srsId)
        {
            AngleABCFixed = true;
        }
    }
}
