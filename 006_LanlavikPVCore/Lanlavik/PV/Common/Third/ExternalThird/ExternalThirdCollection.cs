/*
 * A List<ExternalThird> with an empty constructor and one that copies the given items in their
 * order.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.ExternalThird
{
    /// <summary>A list of ExternalThird.</summary>
    public class ExternalThirdCollection : List<ExternalThird>
    {
        public ExternalThirdCollection()
        {
        }

        public ExternalThirdCollection(IEnumerable<ExternalThird> items)
            : base(items)
        {
        }
    }
}
