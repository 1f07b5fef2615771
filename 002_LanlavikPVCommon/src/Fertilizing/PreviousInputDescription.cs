/*
 * Holds the mineral intake doses of past campaigns per element, plus the organic fertilizers
 * supplied; each dose is nullable, so a missing dose stays distinct from zero.
 */
using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Intakes of the previous campaigns on a fertilizing plot: mineral doses per element and the organic fertilizers supplied.</summary>
    public class PreviousInputDescription
    {
        public PreviousInputFertilizerCollection PreviousInputFertilizers { get; set; }

        /// <summary>
        /// Only calcium has the Minus3 to Minus5 doses, and nitrogen has only a previous dose.
        /// </summary>
        public int? Minus3MineralIntakeDoseCa { get; set; }

        public int? Minus4MineralIntakeDoseCa { get; set; }

        public int? Minus5MineralIntakeDoseCa { get; set; }

        public int? PenultimateMineralIntakeDoseCa { get; set; }

        public int? PenultimateMineralIntakeDoseK { get; set; }

        public int? PenultimateMineralIntakeDoseMG { get; set; }

        public int? PenultimateMineralIntakeDoseP { get; set; }

        public int? PreviousMineralIntakeDoseCa { get; set; }

        public int? PreviousMineralIntakeDoseK { get; set; }

        public int? PreviousMineralIntakeDoseMG { get; set; }

        public int? PreviousMineralIntakeDoseN { get; set; }

        public int? PreviousMineralIntakeDoseP { get; set; }
    }
}
