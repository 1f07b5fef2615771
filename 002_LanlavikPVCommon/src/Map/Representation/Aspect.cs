using System;

namespace Lanlavik.PV.Common.Map.Representation
{
    /// <summary>An aspect (PV.Aspect): how a map object is drawn (its point, line and surface aspects).</summary>
    public class Aspect
    {
        public Guid Id { get; set; }
    }
}
