namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The PER documents the PER print screen tells apart by their code: the percentages document, the only one with
    /// settings of its own (whether the print is provisional). The numbers are chosen (the first commit gives none),
    /// None 0.
    /// </summary>
    public enum PERPrinting
    {
        None = 0,
        PERPercentages = 1
    }
}
