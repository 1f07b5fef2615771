using System;

namespace Lanlavik.PV.Common.Map.SIE
{
    /// <summary>An element of ecological interest (PV.SIE) of a farm for a harvest year: a hedge, a pond, a strip..., on an islet or not.</summary>
    public class SIE
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        /// <summary>Islet the element lies on; null when none.</summary>
        public Guid? IsletId { get; set; }

        public int SIEKindId { get; set; }

        public int? IAEKindId { get; set; }

        /// <summary>Length entered (PV.SIE.Length).</summary>
        public decimal InputLength { get; set; }

        /// <summary>Surface entered, in the user's surface unit.</summary>
        public decimal? InputSurface { get; set; }

        /// <summary>Surface of the drawing, in the user's surface unit.</summary>
        public decimal? PlanSurface { get; set; }

        /// <summary>True when the element counts in the set-aside (PV.SIE.OnSTA = 1).</summary>
        public bool OnSTA { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }

        /// <summary>Length of the element's geometry on the plan.</summary>
        public decimal? PlanLength { get; set; }

        public SIE Clone() => (SIE)MemberwiseClone();
    }
}
