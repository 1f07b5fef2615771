/*
 * A list of MovementInvoice items that can start empty or be filled from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Harvest
{
    public class MovementInvoiceCollection : List<MovementInvoice>
    {
        public MovementInvoiceCollection()
        {
        }

        /// <summary>
        /// Copies the items in; a null sequence throws.
        /// </summary>
        public MovementInvoiceCollection(IEnumerable<MovementInvoice> items)
            : base(items)
        {
        }
    }
}
