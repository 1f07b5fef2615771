// Stand-in for the maker's framework class Lanlavik.IC.Core.GeometryRef: a geometry held by a map sheet, with its id,
// its aspect and its bounding box.
using System;
using Lanlavik.IC.Core.Geometries;

namespace Lanlavik.IC.Core
{
    public class GeometryRef
    {
        public GeometryRef(Guid id, GeometryBase geometry, Guid idAspect, Bounding bounding)
        {
            Id = id;
            Geometry = geometry;
            IdAspect = idAspect;
            Bounding = bounding;
        }

        public Guid Id { get; }

        public GeometryBase Geometry { get; }

        public Guid IdAspect { get; }

        public Bounding Bounding { get; }
    }
}
