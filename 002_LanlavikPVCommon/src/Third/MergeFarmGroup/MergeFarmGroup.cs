using System;

namespace Lanlavik.PV.Common.Third.MergeFarmGroup
{
    /// <summary>The merge of farm groups the screen prepares: the group the others are merged into.</summary>
    public class MergeFarmGroup
    {
        public Guid MergeFarmGroupDestinationId { get; set; }
    }
}
