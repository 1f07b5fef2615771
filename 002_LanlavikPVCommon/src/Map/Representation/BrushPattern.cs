using System;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>Fill pattern of a brush (PV.BrushPattern), drawn from a resource.</summary>
    public class BrushPattern
    {
        /// <summary>Id standing for "no pattern" (a plain fill); a fixed id apart from an unset Guid.Empty; both are stored as no pattern reference.</summary>
        public static readonly Guid IdNoBrush = new Guid("00000000-0000-0000-0000-000000000001");

        public Guid Id { get; set; }

        /// <summary>Key of the resource that draws the pattern.</summary>
        public string ResourceId { get; set; }
    }
}
