/*
 * A named list type of LookupFertilizerDeliveryNote entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote
{
    public class LookupFertilizerDeliveryNoteCollection : System.Collections.Generic.List<LookupFertilizerDeliveryNote>
    {
    }
}
