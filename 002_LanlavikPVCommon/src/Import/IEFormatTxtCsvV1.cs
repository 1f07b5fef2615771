namespace Lanlavik.PV.Common.Import
{
    /// <summary>Layout of a text/CSV import or export file (version 1): separators, character set and date format.</summary>
    public class IEFormatTxtCsvV1 : IEParameterConverterBase
    {
        public ColumnSeparator ColumnSep { get; set; }

        public DecimalSeparator DecimalSep { get; set; }

        public CharSystem CharSys { get; set; }

        public StringSeparator StringSep { get; set; }

        public bool IsFirstRowHeader { get; set; }

        /// <summary>True when the converter calls a web service (PV.IEFormat.NeedCallWebService).</summary>
        public bool NeedCallWS { get; set; }

        /// <summary>The country the solution is managed for (its ManagedCountry number).</summary>
        public int Country { get; set; }

        /// <summary>How dates are written in the file; Undefined leaves it for the user to choose.</summary>
        public FormatDate FileFormatDate { get; set; }
    }
}
