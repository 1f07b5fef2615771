using System;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map.Labels;

namespace Lanlavik.PV.Common.Map
{
    /// <summary>A map object as streamed to the map: its geometry (WKB), bounds, area, label and owner.</summary>
    public class PVMapObject
    {
        /// <summary>The column of the map object's business kind (PV.MapObject), as the rows are read by it.</summary>
        public const string ColumnObjectBusinessKindId = "ObjectBusinessKindId";

        public Guid Id { get; set; }

        /// <summary>A copy of the map object with a geometry (WKB) of its own, as a plot linked to another gets a map
        /// object of its own drawn as the other's.</summary>
        public PVMapObject Clone()
        {
            var copy = (PVMapObject)MemberwiseClone();
            copy.Wkb = Wkb == null ? null : (byte[])Wkb.Clone();
            return copy;
        }

        public byte[] Wkb { get; set; }

        public GeometryType GeometryType { get; set; }

        public Rectangle2d Bounding { get; set; }

        public double Area { get; set; }

        public string Label { get; set; }

        public LabelPosition LabelPosition { get; set; }

        public Guid IdAspect { get; set; }

        public string SrsId { get; set; }

        public Guid SheetId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }

        public Guid OwnerId { get; set; }
    }
}
