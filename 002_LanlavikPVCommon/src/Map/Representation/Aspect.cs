using System;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>An aspect (how an object is drawn on the maps).</summary>
    public class Aspect
    {
        public Guid Id { get; set; }
    }
}
