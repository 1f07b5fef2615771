namespace Lanlavik.PV.Common.Import
{
    /// <summary>Column separator of a text/CSV file.</summary>
    public enum ColumnSeparator
    {
        SemiColon
    }
}
