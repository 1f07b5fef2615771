namespace Lanlavik.PV.Common.Printing.Report
{
    /// <summary>Kind of data a report prints.</summary>
    public enum PrintingDataKind
    {
        None = 0,
        STANDARD = 1,
        CUSTOMIZED = 2,

        // The names the printing DALs give the two kinds: the publisher's reports, and those of the customer.
        System = STANDARD,
        Lanlavik = STANDARD,
        Customer = CUSTOMIZED,
        Custumer = CUSTOMIZED,
        Customized = CUSTOMIZED,
        CurrentUser = CUSTOMIZED,
        Imported = CUSTOMIZED,
        // The names the print screens give them: the publisher's documents and reports (generic, native, system, IW
        // layouts), and the customer's (specific, custom, input, RDLC layouts, imported reports).
        GenericPrintings = STANDARD,
        NativeData = STANDARD,
        SystemInput = STANDARD,
        Iw = STANDARD,
        SpecificPrintings = CUSTOMIZED,
        CustomData = CUSTOMIZED,
        Input = CUSTOMIZED,
        Rdlc = CUSTOMIZED,
        Report = CUSTOMIZED
    }
}
