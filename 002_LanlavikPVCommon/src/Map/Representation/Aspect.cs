using System;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>An aspect (PV.Aspect): how a map object is drawn (its point, line and surface aspects).</summary>
    public class Aspect
    {
        public Aspect()
        {
        }

        /// <summary>A new aspect (a new id) drawn as the given one, with copies of its surface, point and line aspects,
        /// as an entity copied from the referential gets an aspect of its own; a null aspect gives a new aspect with
        /// nothing to draw.</summary>
        public Aspect(Aspect aspect)
        {
            Id = Guid.NewGuid();
            if (aspect != null)
            {
                AspectSurface = aspect.AspectSurface == null ? null : Lanlavik.Data.CloneableManager.DeepCopy(aspect.AspectSurface);
                AspectPoint = aspect.AspectPoint == null ? null : Lanlavik.Data.CloneableManager.DeepCopy(aspect.AspectPoint);
                AspectLine = aspect.AspectLine == null ? null : Lanlavik.Data.CloneableManager.DeepCopy(aspect.AspectLine);
            }
        }

        public Guid Id { get; set; }

        /// <summary>A copy of the aspect (the same id, copies of its surface, point and line aspects), to edit apart.</summary>
        public Aspect Clone()
        {
            return new Aspect(this) { Id = Id };
        }

        /// <summary>The aggregate the aspect heads (its surface, point and line aspects): it copies the aspect's tree.</summary>
        public AggregateProperty ParentAggregateProperty => Tree;

        private static readonly AggregateProperty Tree = new AggregateProperty();

        /// <summary>The aggregate of an aspect and its surface, point and line aspects.</summary>
        public sealed class AggregateProperty
        {
            /// <summary>A new aspect (a new id) drawn as the given one, with copies of its surface, point and line aspects.</summary>
            public Aspect CloneTree(Aspect aspect) => new Aspect(aspect);
        }

        /// <summary>How the object is drawn as a surface (null when it has none).</summary>
        public AspectSurface AspectSurface { get; set; }

        /// <summary>How the object is drawn as a point (null when it has none).</summary>
        public AspectPoint AspectPoint { get; set; }

        /// <summary>How the object is drawn as a line (null when it has none).</summary>
        public AspectLine AspectLine { get; set; }
    }
}
