using System;

namespace Lanlavik.PV.Common.Guidance
{
    /// <summary>A reference point of guidance (PV.ReferencePoint) of a farm group, drawn by a map object.</summary>
    public class ReferencePoint
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid MapObjectId { get; set; }
    }
}
