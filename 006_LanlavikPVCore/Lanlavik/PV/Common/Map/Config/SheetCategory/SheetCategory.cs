using System;

namespace Lanlavik.PV.Common.Map.Config.SheetCategory
{
    /// <summary>A category of map sheets of a domain.</summary>
    public class SheetCategory
    {
        public Guid Id { get; set; }

        public int DomainId { get; set; }

        public string Name { get; set; }

        public short IsSystem { get; set; }
    }
}
