using System;

namespace Lanlavik.PV.Common.Map.Secondary
{
    /// <summary>A secondary object of the map (an object of a business kind, for a farm group).</summary>
    public class SecondaryObject
    {
        public Guid Id { get; set; }

        public Guid ObjectBusinessKindId { get; set; }

        public Guid? FarmGroupId { get; set; }

        public Guid MapObjectId { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }
    }
}
