/*
 * Carries one day of Mileos results for a plot as a plain data holder with settable properties and
 * no logic.
 */
using System;

namespace Lanlavik.PV.Engine.Mileos.Entities
{
    /// <summary>
    /// The disease risk indices Mileos gives for a plot on a day, with its treatment advice.
    /// </summary>
    public class MileosIndices
    {
        public DateTime Date { get; set; }

        public MileosResultOrigin Origin { get; set; }

        public string Status { get; set; }

        public string Advice { get; set; }

        /// <summary>
        /// Risk and the measures after it are nullable, so a value that was not provided stays null
        /// instead of reading as zero.
        /// </summary>
        public int? Risk { get; set; }

        public int? Protection { get; set; }

        public decimal? Rain { get; set; }

        public decimal? RemainingRainfastness { get; set; }

        public decimal? ContaminationIndex { get; set; }

        public decimal? CumulativeContaminationWeight { get; set; }

        public decimal? ProducedSpores { get; set; }

        public decimal? SporulationIndex { get; set; }

        public decimal? SporulationPotential { get; set; }

        /// <summary>
        /// Null when no treatment date is set, whereas Date is a non-nullable DateTime and always
        /// holds a value.
        /// </summary>
        public DateTime? TreatmentDateAdviced { get; set; }

        public string TypeProductAdviced { get; set; }

        public DateTime? UpdatedAt { get; set; }

        public bool IsFromScheduledTask { get; set; }
    }
}
