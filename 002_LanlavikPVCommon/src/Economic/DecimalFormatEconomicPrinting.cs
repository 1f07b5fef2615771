namespace Lanlavik.PV.Common.Economic
{
    /// <summary>Number of decimals the amounts of the economic documents are printed with; stored by number in the printing settings.</summary>
    public enum DecimalFormatEconomicPrinting
    {
        Undefined = 0,
        Integer = 1,
        DeuxDecimal = 2,
        Max_2B = 3,
        FiveDecimals = 4,
        SevenDecimals = 5,
        NoPrecision = 6,
        ExtendPrecision = 7,
        SolutionFormat = 8,
        FormatProduit = 9,
        Unit = 10,
        Result = 11
    }
}
