/*
 * A List of Operation, built empty or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.Operation
{
    /// <summary>A list of Operation.</summary>
    public class OperationCollection : List<Operation>
    {
        public OperationCollection()
        {
        }

        /// <summary>
        /// Copies in order; null input throws.
        /// </summary>
        public OperationCollection(IEnumerable<Operation> items)
            : base(items)
        {
        }
    }
}
