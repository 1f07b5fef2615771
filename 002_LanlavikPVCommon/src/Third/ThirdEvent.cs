using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third
{
    /// <summary>An event of a third (PV.ThirdEvent): the third, its date and its kind.</summary>
    public class ThirdEvent
    {
        public Guid ThirdId { get; set; }

        public DateTime Date { get; set; }

        public ThirdEventKind Kind { get; set; }

        public int DomainId { get; set; }
    }
}
