/*
 * Describes a guidance's equipment setup: optional equipment and vehicle ids, attach point,
 * offsets, tool and cover widths, a section count and section values.
 */
using System;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>How the equipment of a guidance is set up (its sections, widths and offsets).</summary>
    public class GuidanceEquipment
    {
        public Guid? EquipmentId { get; set; }

        public Guid? VehiculeId { get; set; }

        public string EquipmentName { get; set; }

        public int AttachPoint { get; set; }

        public int HelpSection { get; set; }

        public int OffsetSide { get; set; }

        public int OffsetValue { get; set; }

        public int PositionEquipment { get; set; }

        /// <summary>
        /// Section1 to Section8 are fixed fields, so no more than eight section values fit in this
        /// type.
        /// </summary>
        public int SectionCount { get; set; }

        public int Section1 { get; set; }

        public int Section2 { get; set; }

        public int Section3 { get; set; }

        public int Section4 { get; set; }

        public int Section5 { get; set; }

        public int Section6 { get; set; }

        public int Section7 { get; set; }

        public int Section8 { get; set; }

        public int ToolWidth { get; set; }

        public int WidthCover { get; set; }
    }
}
