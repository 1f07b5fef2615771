namespace Lanlavik.PV.Engine.Printing
{
    /// <summary>
    /// How a print task outputs its document. The numbers are chosen (the first commit gives none); the other names the
    /// callers give are the same outputs: shown (Display), written to a file (Export, Printable), sent to the printer
    /// (Print, Printing, Real).
    /// </summary>
    public enum PrintingKinds
    {
        /// <summary>Shown in a preview.</summary>
        Preview = 1,
        /// <summary>Exported to a PDF file.</summary>
        PDF = 2,
        /// <summary>Sent to the printer.</summary>
        Printer = 3,
        /// <summary>Sent by fax: the file name is the document name.</summary>
        Fax = 4,
        /// <summary>The documents of a grouped printing (the asynchronous group printing task).</summary>
        GroupDocumentPrinting = 5,
        Display = Preview,
        Export = PDF,
        Printable = PDF,
        Print = Printer,
        Printing = Printer,
        Real = Printer,
        /// <summary>The group printing test's name of the grouped printing of documents.</summary>
        Group = GroupDocumentPrinting
    }
}
