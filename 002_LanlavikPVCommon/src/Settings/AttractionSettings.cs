using System;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>Map attraction (snapping) settings of a company or of one of its individuals: whether the mouse is
    /// attracted, within what size, onto what (points, segments) and on which sheets.</summary>
    public class AttractionSettings : SettingsBase
    {
        /// <summary>Third of an individual's row; empty for the company row.</summary>
        public Guid ThirdId { get; set; }

        /// <summary>Whether the mouse attraction is active (stored as a small int).</summary>
        public short IsMouseAttractionActive { get; set; }

        public int AttractionSize { get; set; }

        public AttractWhereKind AttractWhereKind { get; set; }

        public AttractSheetKind AttractSheetKind { get; set; }
    }
}
