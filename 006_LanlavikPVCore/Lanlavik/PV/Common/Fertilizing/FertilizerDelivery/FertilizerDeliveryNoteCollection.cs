/*
 * A List of FertilizerDeliveryNote, built empty or from an existing sequence of notes copied in
 * their order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.FertilizerDelivery
{
    public class FertilizerDeliveryNoteCollection : List<FertilizerDeliveryNote>
    {
        public FertilizerDeliveryNoteCollection()
        {
        }

        public FertilizerDeliveryNoteCollection(IEnumerable<FertilizerDeliveryNote> notes)
        : base(notes)
        {
        }
    }
}
