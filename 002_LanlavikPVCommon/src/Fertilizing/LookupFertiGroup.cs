using System;

namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>A fertilization group (a range of values between Min and Max) as a lookup list shows it.</summary>
    public class LookupFertiGroup
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public decimal? Min { get; set; }

        public decimal? Max { get; set; }

        public int Order { get; set; }
    }
}
