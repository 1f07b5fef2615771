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
        GenericPrintings = 3,
        Input = 4,
        Iw = 5,
        Rdlc = 6,
        Report = 7,
        SpecificPrintings = 8,
        SystemInput = 9
    }
}
