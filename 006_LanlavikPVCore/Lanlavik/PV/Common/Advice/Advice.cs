using System;

namespace Lanlavik.PV.Common.Advice
{
    /// <summary>An advice given to a farm: its closing and publication state (bytes, 1 = yes) and the third who closed it.</summary>
    public class Advice
    {
        public Guid Id { get; set; }

        public byte IsClosed { get; set; }

        public DateTime? ClosingDate { get; set; }

        public byte IsPublished { get; set; }

        public Guid ThirdId { get; set; }
    }
}
