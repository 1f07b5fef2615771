namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The printings of spreading units the spreading unit print screens offer (the list, the numbered map). The numbers are chosen (the first commit gives none): the names in alphabetical order
    /// from 1.
    /// </summary>
    public enum SpreadingUnitPrintings
    {
        MapNumbered = 1,
        SpreadingUnitList = 2
    }
}
