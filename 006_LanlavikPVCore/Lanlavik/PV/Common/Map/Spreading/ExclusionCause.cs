using System;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>A cause of spreading exclusion (a kind of excluded area), for a farm group or for all.</summary>
    public class ExclusionCause
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Comment { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid ObjectBusinessKindId { get; set; }

        public Guid MapObjectId { get; set; }

        /// <summary>The id of the cause in the source it was imported from; null when it is an original.</summary>
        public string SourceId { get; set; }
    }
}
