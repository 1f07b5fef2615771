using System;

namespace Lanlavik.PV.Common.List.Motivation
{
    /// <summary>A motivation (reason) of an action, from the farm's lists.</summary>
    public class Motivation
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        /// <summary>1 when the item is offered in the lists, 0 when hidden.</summary>
        public short IsVisible { get; set; }
    }
}
