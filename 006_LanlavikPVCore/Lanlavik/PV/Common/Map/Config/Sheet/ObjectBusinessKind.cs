using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Map.Config.Sheet
{
    /// <summary>Business kind of the objects of a map sheet, with the kind of map object it draws.</summary>
    public class ObjectBusinessKind
    {
        public System.Guid Id { get; set; }

        public ObjectKind ObjectKind { get; set; }

        public string Name { get; set; }

        /// <summary>1 for a kind the system made, else 0.</summary>
        public short IsSystem { get; set; }

        public Lanlavik.IC.Core.Geometries.GeometryType GeometryType { get; set; }

        public string Icon { get; set; }

        public bool IsDefault { get; set; }

        public bool Visible { get; set; }

        public int DisplayOrder { get; set; }

        public System.Guid? AssociatedExclusionCauseId { get; set; }

        public Representation.Aspect Aspect { get; set; }

        /// <summary>Resource of the name of the publisher's kinds (their Name is null).</summary>
        public string ResourceId { get; set; }

        /// <summary>True when the input form opens once an object of the kind is drawn.</summary>
        public bool OpenModalAfterCreated { get; set; }

        public System.Guid? ParentObjectBusinessKindId { get; set; }

        public ObjectBusinessKind Clone() => (ObjectBusinessKind)MemberwiseClone();
    }
}
