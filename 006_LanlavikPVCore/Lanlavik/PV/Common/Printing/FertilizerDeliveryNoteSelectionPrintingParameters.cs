namespace Lanlavik.PV.Common.Printing
{
    /// <summary>
    /// The parameters of the printing of the chosen fertilizer delivery notes.
    /// </summary>
    public class FertilizerDeliveryNoteSelectionPrintingParameters : DetailPrintingParameters
    {
    }
}
