using System;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>A point of a guidance (PV.GuidancePoint), drawn by a map object.</summary>
    public class GuidancePoint
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid GuidanceId { get; set; }
    }
}
