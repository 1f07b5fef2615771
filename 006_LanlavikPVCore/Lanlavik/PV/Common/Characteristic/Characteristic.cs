using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Characteristic
{
    /// <summary>
    /// A user-defined characteristic (variable) of a concept: its kind and the settings of that kind
    /// (text length, numeric digits and bounds, list items).
    /// </summary>
    public class Characteristic
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Tooltip { get; set; }

        public CharacteristicKind Kind { get; set; }

        public bool IsVisible { get; set; }

        public bool IsVisibleInMaster { get; set; }

        public string UnitName { get; set; }

        public bool IsSystem { get; set; }

        /// <summary>Place of the characteristic among those of its concept (CharacteristicOrder).</summary>
        public int Order { get; set; }

        public Concept Concept { get; set; }

        /// <summary>Maximum length of a text value (AlphaNumeric and List kinds).</summary>
        public short? MaxLength { get; set; }

        /// <summary>Number of integer digits (Numeric kind).</summary>
        public short? IntegerNumber { get; set; }

        /// <summary>Number of decimal digits (Numeric kind).</summary>
        public short? DecimalNumber { get; set; }

        public decimal? MinValue { get; set; }

        public decimal? MaxValue { get; set; }

        public List<BotaSpe> BotanicalSpecies { get; set; } = new List<BotaSpe>();

        public List<ItemListVariable> ItemLists { get; set; } = new List<ItemListVariable>();
    }
}
