namespace Lanlavik.PV.Common.Import
{
    /// <summary>
    /// Category of an import/export (PV.IE.ImportCategoryId). 1 and 2 are set by BORule (Lanlavik-right
    /// functions, others); the data imports are the category 3 rows that LoadIEService shares across domains.
    /// </summary>
    public enum IECategory
    {
        Data = 3
    }
}
