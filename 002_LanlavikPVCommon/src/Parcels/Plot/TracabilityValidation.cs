using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The traceability validation state of a plot: validated or not, when and by whom; a new plot starts with an
    /// empty one.</summary>
    public class TracabilityValidation
    {
        public bool IsValid { get; set; }

        public DateTime? ValidationDate { get; set; }

        public Guid? UserId { get; set; }

        /// <summary>True when the validation holds nothing: not valid, no date and no user.</summary>
        public bool IsEmpty()
        {
            return !IsValid && ValidationDate == null && UserId == null;
        }
    }
}
