/*
 * A List of IntakeDose, built empty, with a starting capacity, or copied from a sequence.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing
{
    public class IntakeDoseCollection : List<IntakeDose>
    {
        public IntakeDoseCollection()
        {
        }

        /// <summary>
        /// Reserves room ahead; a negative capacity throws ArgumentOutOfRangeException.
        /// </summary>
        public IntakeDoseCollection(int capacity)
            : base(capacity)
        {
        }

        public IntakeDoseCollection(IEnumerable<IntakeDose> intakeDoses)
            : base(intakeDoses)
        {
        }
    }
}
