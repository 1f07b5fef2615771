namespace Lanlavik.PV.Common.Import
{
    /// <summary>Column separator of a text/CSV file.</summary>
    public enum ColumnSeparator
    {
        SemiColon,
        Caret = 1,
        Comma = 2,
        Semi = 3,
        Space = 4,
        Tab = 5,
        Tabulation = 6
    }
}
