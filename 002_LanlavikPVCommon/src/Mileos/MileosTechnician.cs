using System;

namespace Lanlavik.PV.Common.Mileos
{
    /// <summary>A technician of the Mileos service (table PV.MileosTechnician), as its technicians list gives it.</summary>
    public class MileosTechnician
    {
        public Guid Id { get; set; }

        public int InternalId { get; set; }

        public string Firstname { get; set; }

        public string Lastname { get; set; }

        public string Society { get; set; }

        public string Kind { get; set; }

        public bool IsVisible { get; set; }

        public DateTime UpdatedUTCDate { get; set; }
    }
}
