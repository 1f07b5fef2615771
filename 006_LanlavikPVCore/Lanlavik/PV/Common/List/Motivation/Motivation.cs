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

        public string Code { get; set; }

        /// <summary>Code of the motivation in the SIEX declarations.</summary>
        public string SiexCode { get; set; }

        /// <summary>Function right needed to use the motivation; null when none.</summary>
        public int? FunctionnalRightId { get; set; }

        /// <summary>The referential motivation it stands for.</summary>
        public Guid ReferentialId { get; set; }
    }
}
