namespace Lanlavik.PV.Common.Import
{
    /// <summary>Decimal separator of the numbers of a text/CSV file.</summary>
    public enum DecimalSeparator
    {
        Comma,
        Coma = 1,
        Dot = 2
    }
}
