using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>The lookup entities of one list as the server sends them to the client's loading lists, of any type
    /// (the client casts them back to the type of its list).</summary>
    public class LookupEntityCollection : List<object>
    {
        public LookupEntityCollection()
        {
        }

        /// <summary>A collection of the items of any list; none when it is null.</summary>
        public LookupEntityCollection(IEnumerable items)
            : base(items?.Cast<object>() ?? Enumerable.Empty<object>())
        {
        }
    }
}
