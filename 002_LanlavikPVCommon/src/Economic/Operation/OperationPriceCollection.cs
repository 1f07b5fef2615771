/*
 * A list of OperationPrice items that can start empty or as a copy of another sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Economic.Operation
{
    public class OperationPriceCollection : List<OperationPrice>
    {
        public OperationPriceCollection()
        {
        }

        /// <summary>
        /// A null sequence makes this constructor throw.
        /// </summary>
        public OperationPriceCollection(IEnumerable<OperationPrice> operationPrices)
        : base(operationPrices)
        {
        }
    }
}
