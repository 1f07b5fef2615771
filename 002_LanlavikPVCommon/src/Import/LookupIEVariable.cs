using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// A variable an import can fill, as a lookup list shows it: its key is the variable with the concept it is read for
    /// (its own or a linked one) and the concept of the linked key it belongs to.
    /// </summary>
    public class LookupIEVariable
    {
        [Key]
        public Guid Id { get; set; }

        [Key]
        public int ConceptId { get; set; }

        [Key]
        public int? VariableConceptId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        /// <summary>The text the list shows: the name, preceded by the concept's name for a linked concept's variable.</summary>
        public string LookupText { get; set; }

        public VariableTypeKind TypeKind { get; set; }

        /// <summary>The kinds of unit the variable's values may be given in.</summary>
        public UnitKinds UnitKinds { get; set; }

        public bool IsRequired { get; set; }

        public bool IsNaming { get; set; }

        public bool NeedsUnit { get; set; }

        /// <summary>True when the variable labels an association with a linked concept's items.</summary>
        public bool IsAssociable { get; set; }
    }
}
