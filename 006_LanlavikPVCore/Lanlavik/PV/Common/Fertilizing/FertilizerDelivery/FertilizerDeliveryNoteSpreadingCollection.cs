/*
 * A List of spreadings, built empty or by copying a sequence of them.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.FertilizerDelivery
{
    /// <summary>The spreadings of a delivery note.</summary>
    public class FertilizerDeliveryNoteSpreadingCollection : List<FertilizerDeliveryNoteSpreading>
    {
        public FertilizerDeliveryNoteSpreadingCollection()
        {
        }

        /// <summary>
        /// Copies the items in order; a null sequence throws ArgumentNullException.
        /// </summary>
        public FertilizerDeliveryNoteSpreadingCollection(IEnumerable<FertilizerDeliveryNoteSpreading> spreadings) : base(spreadings)
        {
        }
    }
}
