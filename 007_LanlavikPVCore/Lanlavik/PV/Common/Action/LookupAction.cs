using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>An action as the action lookups list it: its operation, dates, duration, status and order.</summary>
    public class LookupAction
    {
        [Key]
        public Guid ActionId { get; set; }

        public DateTime? StartingDate { get; set; }

        public DateTime? EndingDate { get; set; }

        public int Duration { get; set; }

        public int ActionStatusId { get; set; }

        public string Comment { get; set; }

        public string OperationName { get; set; }

        public int ActionOrder { get; set; }
    }
}
