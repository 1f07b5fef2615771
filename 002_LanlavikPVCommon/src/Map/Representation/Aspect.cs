using System;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>An aspect (PV.Aspect): how a map object is drawn (its point, line and surface aspects).</summary>
    public class Aspect
    {
        public Guid Id { get; set; }

        /// <summary>How the object is drawn as a surface (null when it has none).</summary>
        public AspectSurface AspectSurface { get; set; }

        /// <summary>How the object is drawn as a point (null when it has none).</summary>
        public AspectPoint AspectPoint { get; set; }

        /// <summary>How the object is drawn as a line (null when it has none).</summary>
        public AspectLine AspectLine { get; set; }
    }
}
