/*
 * Carries the guidance settings of one equipment, keyed by EquipmentId. These cover working
 * widths, distances between antenna, axles, couplings and working point, nozzle and section
 * settings, sequencing values and several kind members. The numeric members are non-nullable, so
 * one that is never set reads as zero rather than as missing.
 */
using System;

namespace Lanlavik.PV.Common.Equipment
{
    /// <summary>Guidance settings of an equipment (PV.EquipmentGuidance).</summary>
    public class EquipmentGuidance
    {
        public Guid EquipmentId { get; set; }

        /// <summary>Working width.</summary>
        public decimal Width { get; set; }

        // Columns of PV.EquipmentGuidance as the equipment DAL writes them (int, smallint, decimal; the kinds by their id).
        public int AGAcqui { get; set; }

        public int AGAgrAR { get; set; }

        public int AGAgrAV { get; set; }

        public decimal AttachPoint { get; set; }

        public decimal DistanceAntennaCenter { get; set; }

        public decimal DistanceAntennaRearAxle { get; set; }

        public decimal DistanceBetweenAxle { get; set; }

        public decimal DistanceEquipmentRearAxle { get; set; }

        public decimal DistanceRearAxleFrontCoupling { get; set; }

        public decimal DistanceRearAxleRearCoupling { get; set; }

        public decimal DistAttachToAxle { get; set; }

        public decimal DistAxleToWork { get; set; }

        public decimal HeightAntenna { get; set; }

        /// <summary>
        /// HelpSection, IsMotorized, StateAtStop and StateManual are shorts rather than bools. They
        /// hold numbers, so code reading them compares values instead of testing a flag.
        /// </summary>
        public short HelpSection { get; set; }

        public short IsMotorized { get; set; }

        public int NozzClose { get; set; }

        public int NozzCover { get; set; }

        /// <summary>
        /// NozzNum1 to NozzNum16 are sixteen separate properties rather than an array, so code that
        /// walks them must name each one in turn.
        /// </summary>
        public int NozzNum1 { get; set; }

        public int NozzNum2 { get; set; }

        public int NozzNum3 { get; set; }

        public int NozzNum4 { get; set; }

        public int NozzNum5 { get; set; }

        public int NozzNum6 { get; set; }

        public int NozzNum7 { get; set; }

        public int NozzNum8 { get; set; }

        public int NozzNum9 { get; set; }

        public int NozzNum10 { get; set; }

        public int NozzNum11 { get; set; }

        public int NozzNum12 { get; set; }

        public int NozzNum13 { get; set; }

        public int NozzNum14 { get; set; }

        public int NozzNum15 { get; set; }

        public int NozzNum16 { get; set; }

        public int NozzOpen { get; set; }

        public decimal OffsetValue { get; set; }

        public int OpenCloseTime { get; set; }

        /// <summary>
        /// Section1 to Section8 are fixed properties, and SectionCount is kept apart from them with
        /// nothing tying the two together. With a SectionCount of 3, Section4 to Section8 still
        /// exist and each reads zero unless set.
        /// </summary>
        public decimal Section1 { get; set; }

        public decimal Section2 { get; set; }

        public decimal Section3 { get; set; }

        public decimal Section4 { get; set; }

        public decimal Section5 { get; set; }

        public decimal Section6 { get; set; }

        public decimal Section7 { get; set; }

        public decimal Section8 { get; set; }

        public int SectionCount { get; set; }

        public decimal SequencingOffset { get; set; }

        public int SequencingOneCount { get; set; }

        public decimal SequencingToolTwoWidth { get; set; }

        public int SequencingTwoCount { get; set; }

        public short StateAtStop { get; set; }

        public short StateManual { get; set; }

        public decimal WidthCover { get; set; }

        public decimal SequencingMarkeringWidth { get; set; }

        public AttachType AttachType { get; set; }

        public DirectionalWheels DirectionalWheels { get; set; }

        public OffsetSide OffsetSide { get; set; }

        public PositionAntenna PositionAntenna { get; set; }

        public PositionEquipment PositionEquipment { get; set; }

        public SequencingMode SequencingMode { get; set; }
    }
}
