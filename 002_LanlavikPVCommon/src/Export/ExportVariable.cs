namespace Lanlavik.PV.Common.Export
{
    /// <summary>A variable an export writes and the file column it goes to (PV.IE_Variable).</summary>
    public class ExportVariable
    {
        /// <summary>Code the variable is written under (its PV code, trimmed).</summary>
        public string AliasCode { get; set; }

        public string ColumnName { get; set; }

        public int? ColumnNumber { get; set; }

        public VariableTypeKind TypeKind { get; set; }

        public int? MaxLength { get; set; }
    }
}
