namespace Lanlavik.PV.Common.Import
{
    /// <summary>Layout of a text/CSV import or export file (version 1): separators, character set and date format.</summary>
    public class IEFormatTxtCsvV1
    {
        public ColumnSeparator ColumnSep { get; set; }

        public DecimalSeparator DecimalSep { get; set; }

        public CharSystem CharSys { get; set; }

        /// <summary>How dates are written in the file; Undefined leaves it for the user to choose.</summary>
        public FormatDate FileFormatDate { get; set; }
    }
}
