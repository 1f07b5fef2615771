using System;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>An object business kind as the lookups list it: its object kind and geometry, aspect, icon, the exclusion cause it is associated with, and whether the modal opens once an object is drawn.</summary>
    public class LookupObjectBusinessKind
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid SheetBusinessKindId { get; set; }

        public ObjectKind ObjectKind { get; set; }

        public GeometryType GeometryType { get; set; }

        public Guid? AspectId { get; set; }

        public string Icon { get; set; }

        public bool IsDefault { get; set; }

        public bool OpenModalAfterCreated { get; set; }

        public Guid? AssociatedOBKId { get; set; }
    }
}
