using System;

namespace Lanlavik.PV.Common.Map.Znt
{
    /// <summary>An area excluded by an untreated zone, as the devices synchronise it.</summary>
    public class ExcludedZntAreaSync
    {
        public Guid Id { get; set; }

        public Guid MapObjectId { get; set; }

        public Guid ZntKindId { get; set; }
    }
}
