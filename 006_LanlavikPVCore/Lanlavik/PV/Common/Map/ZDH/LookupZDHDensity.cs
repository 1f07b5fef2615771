using System;

namespace Lanlavik.PV.Common.Map.ZDH
{
    /// <summary>A density of a hedge zone (ZDH), with the aspect it is drawn with.</summary>
    public class LookupZDHDensity
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public Guid AspectId { get; set; }
    }
}
