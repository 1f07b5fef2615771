namespace Lanlavik.PV.Common.Import
{
    /// <summary>Delimiter of the text values of a text/CSV file.</summary>
    public enum StringSeparator
    {
        None
    }
}
