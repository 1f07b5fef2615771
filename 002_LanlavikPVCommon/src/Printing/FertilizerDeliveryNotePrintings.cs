namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The printings of fertilizer delivery notes the delivery note print screens offer (the list, the output note). The numbers are chosen (the first commit gives none): the names in alphabetical order
    /// from 1.
    /// </summary>
    public enum FertilizerDeliveryNotePrintings
    {
        FertilizerDeliveryNoteListPrinting = 1,
        OutputFertilizerDeliveryNote = 2
    }
}
