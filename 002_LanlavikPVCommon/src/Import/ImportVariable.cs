using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>A variable of an imported concept and the file column it is read from.</summary>
    public class ImportVariable
    {
        /// <summary>Name of the file column (at most 40 characters).</summary>
        public string ColumnName { get; set; }

        /// <summary>Resource of the column's translated name.</summary>
        public string ColumnResourceId { get; set; }

        public int? ColumnNumber { get; set; }

        /// <summary>Id of the product variable the column fills; empty while none is chosen.</summary>
        public Guid VariablePVId { get; set; }

        /// <summary>Code of the product variable (VAR_...).</summary>
        public string VariablePVCode { get; set; }

        /// <summary>The variable this one stands for when it is one part of it.</summary>
        public Guid MainVariablePVId { get; set; }

        /// <summary>Concept of the variable (that of the import or a linked one).</summary>
        public Concept Concept { get; set; }

        public EntityKey VariableConceptId { get; set; }

        public VariableTypeKind TypeKind { get; set; }

        public int? MaxLength { get; set; }

        /// <summary>True when the values of the variable need a unit.</summary>
        public bool NeedsUnit { get; set; }

        public Guid? UnitId { get; set; }

        /// <summary>The variable giving the unit of this one when it has no UnitId.</summary>
        public ImportVariable UnitVariable { get; set; }

        public bool IsAssociated { get; set; }

        public bool IsNaming { get; set; }

        public bool IsRequired { get; set; }

        public bool IsReferential { get; set; }

        public bool IsKeptInTraceMode { get; set; }

        public bool? IsAssociationLabel { get; set; }

        public int? AssociationLabelOrder { get; set; }

        public bool? CanChooseColumn { get; set; }
    }
}
