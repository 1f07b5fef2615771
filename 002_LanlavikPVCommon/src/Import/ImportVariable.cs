using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>A variable of an imported concept and the file column it is read from.</summary>
    public class ImportVariable
    {
        /// <summary>Name of the file column (at most 40 characters).</summary>
        public string ColumnName { get; set; }

        /// <summary>Id of the product variable the column fills; empty while none is chosen.</summary>
        public Guid VariablePVId { get; set; }

        public EntityKey VariableConceptId { get; set; }

        /// <summary>True when the values of the variable need a unit.</summary>
        public bool NeedsUnit { get; set; }

        public Guid? UnitId { get; set; }
    }
}
